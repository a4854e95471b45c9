using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Gallerel.Classic.Tests
{
    /// <summary>
    /// Ports for the tests' hosts and stand-ins, taken below the range outgoing connections draw theirs from
    /// (ip_local_port_range), so no connection takes one between its check and its use: each is free when handed
    /// out and handed out once a run.
    /// </summary>
    internal static class TestPorts
    {
        // The fixed ports of .ci/run's servers and of the tests; the net tests take theirs 4000 higher.
        private static readonly int[] Fixed = new[] { 2121, 2222, 4369, 5040, 5432, 5672, 8048, 8080, 8128, 15672, 16144, 25672, 61613, 61616 }.Concat(Enumerable.Range(30100, 11)).ToArray();
        private static readonly object Gate = new object();
        private static int _next = Ephemeral() - 4001 - Process.GetCurrentProcess().Id % 2000;

        public static int FreePort()
        {
            lock (Gate)
            {
                while (true)
                {
                    var port = _next--;
                    if (Fixed.Contains(port)) continue;
                    try
                    {
                        var listener = new TcpListener(IPAddress.Any, port);
                        listener.Start();
                        listener.Stop();
                        return port;
                    }
                    catch (SocketException) { }
                }
            }
        }

        private static int Ephemeral()
        {
            try { return int.Parse(File.ReadAllText("/proc/sys/net/ipv4/ip_local_port_range").Split()[0]); }
            catch (IOException) { return 32768; }
        }
    }
}
