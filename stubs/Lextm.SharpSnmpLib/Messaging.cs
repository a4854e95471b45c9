// Stands in for Lextm.SharpSnmpLib.Messaging: v1/v2c messages, the get-next walk, the UDP listener; SNMPv3 (USM) is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum WalkMode
    {
        /// <summary>
        /// SharpSnmpLib also has WalkMode.Default, but this stub names only WithinSubtree, and
        /// WalkAsync never reads its mode argument.
        /// </summary>
        WithinSubtree
    }

    /// <summary>A v1 or v2c message: version, community and PDU.</summary>
    public class CommunityMessage : ISnmpMessage
    {
        internal CommunityMessage(VersionCode version, OctetString community, ISnmpPdu pdu)
        {
            Version = version;
            Community = community;
            PduValue = pdu;
        }

        public VersionCode Version { get; }

        public OctetString Community { get; }

        internal ISnmpPdu PduValue { get; }

        public ISnmpPdu Pdu() => PduValue;

        internal byte[] ToBytes()
        {
            var pdu = (Pdu)PduValue;
            return Ber.Sequence(0x30, Ber.Integer((int)Version), Ber.Encode(Community),
                Ber.Sequence((int)pdu.TypeCode, Ber.Integer(pdu.RequestId), Ber.Integer(pdu.ErrorStatus), Ber.Integer(pdu.ErrorIndex), Ber.VarBinds(pdu.Variables)));
        }

        /// <summary>Reads a v1/v2c message; a v3 message or anything else that is not one throws.</summary>
        internal static CommunityMessage Parse(byte[] buffer)
        {
            var pos = 0;
            Ber.Read(buffer, ref pos, out _);
            var version = (VersionCode)Ber.ReadInteger(buffer, ref pos);
            if (version != VersionCode.V1 && version != VersionCode.V2)
                throw new NotSupportedException($"SNMP version {version} messages are not read by this stand-in");
            var community = (OctetString)Ber.ReadData(buffer, ref pos);
            var tag = Ber.Read(buffer, ref pos, out _);
            if (tag == (int)SnmpType.TrapV1Pdu)
            {
                var enterprise = (ObjectIdentifier)Ber.ReadData(buffer, ref pos);
                var agent = Ber.ReadData(buffer, ref pos);
                var generic = (int)Ber.ReadInteger(buffer, ref pos);
                var specific = (int)Ber.ReadInteger(buffer, ref pos);
                var timeStamp = (uint)Ber.ReadInteger(buffer, ref pos, true);
                var trapPdu = new Pdu { TypeCode = SnmpType.TrapV1Pdu, Variables = Ber.ReadVarBinds(buffer, ref pos) };
                return new TrapV1Message(community, trapPdu, enterprise, new IPAddress(((OtherData)agent).Content), generic, specific, timeStamp);
            }

            var pdu = new Pdu
            {
                TypeCode = (SnmpType)tag,
                RequestId = (int)Ber.ReadInteger(buffer, ref pos),
                ErrorStatus = (int)Ber.ReadInteger(buffer, ref pos),
                ErrorIndex = (int)Ber.ReadInteger(buffer, ref pos),
                Variables = Ber.ReadVarBinds(buffer, ref pos)
            };
            switch (pdu.TypeCode)
            {
                case SnmpType.TrapV2Pdu: return new TrapV2Message(version, community, pdu);
                case SnmpType.InformRequestPdu: return new InformRequestMessage(version, community, pdu);
                default: return new CommunityMessage(version, community, pdu);
            }
        }
    }

    public sealed class TrapV1Message : CommunityMessage
    {
        internal TrapV1Message(OctetString community, ISnmpPdu pdu, ObjectIdentifier enterprise, IPAddress agentAddress, int generic, int specific, uint timeStamp)
            : base(VersionCode.V1, community, pdu)
        {
            Enterprise = enterprise;
            AgentAddress = agentAddress;
            Generic = generic;
            Specific = specific;
            TimeStamp = timeStamp;
        }

        public ObjectIdentifier Enterprise { get; }
        public IPAddress AgentAddress { get; }
        public int Generic { get; }
        public int Specific { get; }
        public uint TimeStamp { get; }
    }

    /// <summary>
    /// A v2c trap. Its Enterprise is the value of snmpTrapOID.0; the PDU's variables are the ones
    /// that follow sysUpTime.0 and snmpTrapOID.0.
    /// </summary>
    public sealed class TrapV2Message : CommunityMessage
    {
        internal static readonly ObjectIdentifier SysUpTime = new ObjectIdentifier("1.3.6.1.2.1.1.3.0");
        internal static readonly ObjectIdentifier TrapOid = new ObjectIdentifier("1.3.6.1.6.3.1.1.4.1.0");

        internal TrapV2Message(VersionCode version, OctetString community, Pdu pdu)
            : base(version, community, new Pdu { TypeCode = pdu.TypeCode, RequestId = pdu.RequestId, Variables = pdu.Variables.Where(v => v.Id != SysUpTime && v.Id != TrapOid).ToList() })
        {
            Enterprise = pdu.Variables.Where(v => v.Id == TrapOid).Select(v => v.Data as ObjectIdentifier).FirstOrDefault();
        }

        public ObjectIdentifier Enterprise { get; }
    }

    public sealed class InformRequestMessage : CommunityMessage
    {
        internal InformRequestMessage(VersionCode version, OctetString community, Pdu pdu) : base(version, community, pdu)
        {
            RequestPdu = pdu;
        }

        internal Pdu RequestPdu { get; }
    }

    /// <summary>An SNMPv3 report; this stand-in has no USM, so none is ever received.</summary>
    public sealed class ReportMessage : ISnmpMessage
    {
        private ReportMessage()
        {
        }

        public VersionCode Version => VersionCode.V3;

        public ISnmpPdu Pdu() => throw new NotSupportedException(Messenger.NoV3);
    }

    public sealed class Discovery
    {
        internal Discovery()
        {
        }

        /// <summary>
        /// This always throws. SharpSnmpLib instead sends a discovery request to the receiver and
        /// returns the agent's report, which v3 requests then carry.
        /// </summary>
        public ReportMessage GetResponse(int timeout, IPEndPoint receiver) => throw new NotSupportedException(Messenger.NoV3);
    }

    public sealed class GetNextRequestMessage : ISnmpMessage
    {
        public GetNextRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
        {
            // Every argument except the version is dropped. SharpSnmpLib builds an SNMPv3 get-next
            // request from them, whereas here Pdu and GetResponseAsync throw.
            Version = version;
        }

        public VersionCode Version { get; }

        public ISnmpPdu Pdu() => throw new NotSupportedException(Messenger.NoV3);

        public Task<ISnmpMessage> GetResponseAsync(IPEndPoint receiver) => throw new NotSupportedException(Messenger.NoV3);
    }

    public static class Messenger
    {
        internal const string NoV3 = "SNMPv3 (user-based security) is not available in this SharpSnmpLib stand-in";

        private static int _messageId;
        private static int _requestId;

        /// <summary>How long one get-next request waits for its response.</summary>
        internal static int Timeout = 5000;

        public static int NextMessageId => Interlocked.Increment(ref _messageId);

        public static int NextRequestId => Interlocked.Increment(ref _requestId);

        public static int MaxMessageSize => 1472;

        public static Discovery GetNextDiscovery(SnmpType type) => new Discovery();

        /// <summary>
        /// Walks the subtree under <paramref name="table"/> with get-next requests, adding each
        /// variable to <paramref name="list"/>, and returns how many were added. The walk ends at the
        /// first variable outside the subtree, at the end of the MIB view, or (v1) at noSuchName;
        /// any other error status or an unanswered request throws.
        /// </summary>
        public static Task<int> WalkAsync(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, WalkMode mode)
        {
            if (version == VersionCode.V3)
                throw new NotSupportedException(NoV3);

            return Task.Run(() =>
            {
                using (var udp = new UdpClient(endpoint.AddressFamily))
                {
                    udp.Client.ReceiveTimeout = Timeout;
                    var count = 0;
                    var current = table;
                    while (true)
                    {
                        var request = new Pdu { TypeCode = SnmpType.GetNextRequestPdu, RequestId = NextRequestId, Variables = new List<Variable> { new Variable(current) } };
                        var bytes = new CommunityMessage(version, community, request).ToBytes();
                        udp.Send(bytes, bytes.Length, endpoint);

                        CommunityMessage response;
                        do
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] received;
                            try
                            {
                                received = udp.Receive(ref from);
                            }
                            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                            {
                                throw new TimeoutException($"No SNMP response from {endpoint} in {Timeout} ms", ex);
                            }
                            response = CommunityMessage.Parse(received);
                        }
                        while (((Pdu)response.Pdu()).RequestId != request.RequestId);

                        var pdu = (Pdu)response.Pdu();
                        if (pdu.ErrorStatus == 2 && version == VersionCode.V1)
                            return count;
                        if (pdu.ErrorStatus != 0)
                            throw new InvalidOperationException($"SNMP error status {pdu.ErrorStatus} (index {pdu.ErrorIndex}) from {endpoint}");

                        var next = pdu.Variables[0];
                        if (next.Data.TypeCode == SnmpType.EndOfMibView || !next.Id.IsBelow(table))
                            return count;

                        list.Add(next);
                        count++;
                        current = next.Id;
                    }
                }
            });
        }
    }

    public sealed class ExceptionRaisedEventArgs : EventArgs
    {
        public ExceptionRaisedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>Receives SNMP datagrams on its bindings, each on its own thread, from Start to Stop.</summary>
    public sealed class Listener
    {
        private readonly List<IPEndPoint> _bindings = new List<IPEndPoint>();
        private readonly List<UdpClient> _sockets = new List<UdpClient>();

        /// <summary>
        /// This stub never reads Users. SharpSnmpLib's listener looks users up in this registry to
        /// authenticate and decrypt v3 messages, which this stub does not accept.
        /// </summary>
        public UserRegistry Users { get; set; } = new UserRegistry(new User[0]);

        internal event Action<CommunityMessage, IPEndPoint, UdpClient> MessageReceived;

        internal event EventHandler<ExceptionRaisedEventArgs> ExceptionRaised;

        public void AddBinding(IPEndPoint endpoint)
        {
            _bindings.Add(endpoint);
        }

        public void Start()
        {
            foreach (var endpoint in _bindings)
            {
                var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                if (endpoint.AddressFamily == AddressFamily.InterNetworkV6)
                    socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, true);
                try
                {
                    socket.Bind(endpoint);
                }
                catch
                {
                    socket.Close();
                    Stop();
                    throw;
                }
                var udp = new UdpClient { Client = socket };
                _sockets.Add(udp);
                new Thread(() => Receive(udp)) { IsBackground = true, Name = "SNMP listener " + endpoint }.Start();
            }
        }

        public void Stop()
        {
            foreach (var udp in _sockets)
                udp.Close();
            _sockets.Clear();
        }

        private void Receive(UdpClient udp)
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] buffer;
                try
                {
                    buffer = udp.Receive(ref from);
                }
                catch (Exception) when (!_sockets.Contains(udp))
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }

                try
                {
                    MessageReceived?.Invoke(CommunityMessage.Parse(buffer), from, udp);
                }
                catch (Exception ex)
                {
                    ExceptionRaised?.Invoke(this, new ExceptionRaisedEventArgs(ex));
                }
            }
        }
    }
}
