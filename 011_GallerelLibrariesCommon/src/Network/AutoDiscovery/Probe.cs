/*
 * Start arms an asynchronous receive loop and a timer that probes at once and then every Interval.
 * AnswerReceived records each matching answer by sender endpoint, and SendProbe prunes stale
 * entries and reports the rest. The timer thread and the receive callback share _beacons, so each
 * touches it only under its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gallerel.Libraries.Common.Network.AutoDiscovery;

/// <summary>
/// Looks for the beacons of one type: every two seconds it sends the type to Beacon.DiscoveryPort (broadcast and
/// this machine) and hands BeaconsUpdated the beacons that answered in the last ten seconds, ordered by address.
/// </summary>
public class Probe : IDisposable
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(10);

    private readonly string _beaconType;
    private readonly UdpClient _client;
    /// <summary>
    /// Keyed by the sender's endpoint, so a beacon's repeated answers overwrite its entry and
    /// refresh LastAdvertised.
    /// </summary>
    private readonly Dictionary<IPEndPoint, BeaconLocation> _beacons = new();
    private Timer _timer;

    public Probe(string beaconType)
    {
        _beaconType = beaconType;
        // Port 0 takes any free port; beacons reply to the probe's source endpoint, which is this
        // client.
        _client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
    }

    public event Action<IEnumerable<BeaconLocation>> BeaconsUpdated;

    public void Start()
    {
        _client.BeginReceive(AnswerReceived, null);
        _timer = new Timer(_ => SendProbe(), null, TimeSpan.Zero, Interval);
    }

    private void SendProbe()
    {
        var bytes = Encoding.UTF8.GetBytes(_beaconType);
        foreach (var address in new[] { IPAddress.Broadcast, IPAddress.Loopback })
        {
            try
            {
                _client.Send(bytes, bytes.Length, new IPEndPoint(address, Beacon.DiscoveryPort));
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
                return;
            }
        }

        List<BeaconLocation> current;
        lock (_beacons)
        {
            // Keys are copied first because removing while enumerating would throw. With a last
            // answer at 0.5 s, the 10 s tick still lists the beacon and the 12 s tick drops it.
            foreach (var old in _beacons.Where(b => DateTime.UtcNow - b.Value.LastAdvertised > Lifetime).Select(b => b.Key).ToList())
                _beacons.Remove(old);
            // The list is a snapshot, so handlers run outside the lock; the event fires on every
            // tick, even when no beacons are left.
            current = _beacons.Values.OrderBy(b => b.Address, IPEndPointComparer.Instance).ToList();
        }

        BeaconsUpdated?.Invoke(current);
    }

    private void AnswerReceived(IAsyncResult ar)
    {
        IPEndPoint remote = null;
        try
        {
            var text = Encoding.UTF8.GetString(_client.EndReceive(ar, ref remote));
            // Answers are "{type}\n{data}". Splitting at the first newline lets the data hold
            // newlines, and answers of another type are ignored.
            var split = text.IndexOf('\n');
            if (split >= 0 && text.Substring(0, split) == _beaconType)
            {
                lock (_beacons)
                    _beacons[remote] = new BeaconLocation(remote, text.Substring(split + 1), DateTime.UtcNow);
            }
        }
        catch (ObjectDisposedException)
        {
            return;
        }
        catch (SocketException)
        {
        }

        try
        {
            _client.BeginReceive(AnswerReceived, null);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _client.Close();
    }
}
