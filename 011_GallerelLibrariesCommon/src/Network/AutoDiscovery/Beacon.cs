using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Gallerel.Libraries.Common.Network.AutoDiscovery;

/// <summary>
/// Answers the probes of its type on the local network. Probes are UDP datagrams holding the beacon type, sent to
/// DiscoveryPort (shared by every beacon on a machine); the beacon answers from its own port with
/// "{type}\n{BeaconData}".
/// </summary>
public class Beacon : IDisposable
{
    public const int DiscoveryPort = 35891;

    private readonly string _beaconType;
    private readonly UdpClient _listener;
    private readonly UdpClient _sender;

    public Beacon(string beaconType, ushort advertisedPort)
    {
        _beaconType = beaconType;
        _listener = new UdpClient { ExclusiveAddressUse = false };
        _listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _listener.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoveryPort));
        _sender = new UdpClient(new IPEndPoint(IPAddress.Any, advertisedPort));
    }

    public string BeaconData { get; set; }

    public void Start()
    {
        _listener.BeginReceive(ProbeReceived, null);
    }

    private void ProbeReceived(IAsyncResult ar)
    {
        IPEndPoint remote = null;
        byte[] bytes;
        try
        {
            bytes = _listener.EndReceive(ar, ref remote);
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (SocketException)
        {
            bytes = null;
        }

        if (bytes != null && Encoding.UTF8.GetString(bytes) == _beaconType)
        {
            var answer = Encoding.UTF8.GetBytes(_beaconType + "\n" + BeaconData);
            _sender.Send(answer, answer.Length, remote);
        }

        try
        {
            _listener.BeginReceive(ProbeReceived, null);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        _listener.Close();
        _sender.Close();
    }
}
