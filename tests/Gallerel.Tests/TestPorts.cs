using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Gallerel.Tests;

/// <summary>
/// Ports for the tests' hosts and stand-ins, taken below the range outgoing connections draw theirs from
/// (ip_local_port_range), so no connection takes one between its check and its use: each is free when handed out
/// and handed out once a run. Hosts start on threads of their own, where a failure fails only the test.
/// </summary>
internal static class TestPorts
{
    // The fixed ports of .ci/run's servers and of the tests; the classic tests take theirs 4000 lower.
    private static readonly int[] Fixed = [2121, 2222, 4369, 5040, 5432, 5672, 8048, 8080, 8128, 15672, 16144, 25672, 61613, 61616, .. Enumerable.Range(30100, 11)];
    private static readonly object Gate = new();
    private static int _next = Ephemeral() - 1 - Environment.ProcessId % 2000;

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

    /// <summary>
    /// Runs the entry point of the program's assembly with the arguments for a free port, and returns the port once
    /// the host it builds has started (or its start ends or takes a minute). A start that fails for its port taken
    /// meanwhile is tried again on another.
    /// </summary>
    public static int Start(Type program, Func<int, string[]> args)
    {
        for (var attempt = 1; ; attempt++)
        {
            var port = FreePort();
            var started = new ManualResetEventSlim();
            var ended = new ManualResetEventSlim();
            Exception? failed = null;
            var thread = new Thread(() =>
            {
                try { program.Assembly.EntryPoint!.Invoke(null, [args(port)]); }
                catch (Exception e) { failed = e; Console.Error.WriteLine(e); }
                finally { ended.Set(); }
            }) { IsBackground = true };
            // The host is told by its HostBuilt event, raised on the thread that builds it.
            using (DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
                   {
                       if (listener.Name == "Microsoft.Extensions.Hosting")
                           listener.Subscribe(new Observer<KeyValuePair<string, object?>>(e =>
                           {
                               if (e.Key == "HostBuilt" && Thread.CurrentThread == thread)
                                   ((IHost)e.Value!).Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStarted.Register(started.Set);
                           }));
                   })))
            {
                thread.Start();
                WaitHandle.WaitAny([started.WaitHandle, ended.WaitHandle], TimeSpan.FromMinutes(1));
            }

            if (started.IsSet || failed?.ToString().Contains("address already in use") != true || attempt == 3) return port;
        }
    }

    /// <summary>Runs main on a background thread; what it throws is written out instead of ending the test process.</summary>
    public static void Run(Action main) => new Thread(() =>
    {
        try { main(); }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }) { IsBackground = true }.Start();

    private sealed class Observer<T>(Action<T> next) : IObserver<T>
    {
        public void OnNext(T value) => next(value);
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    private static int Ephemeral()
    {
        try { return int.Parse(File.ReadAllText("/proc/sys/net/ipv4/ip_local_port_range").Split()[0]); }
        catch (IOException) { return 32768; }
    }
}
