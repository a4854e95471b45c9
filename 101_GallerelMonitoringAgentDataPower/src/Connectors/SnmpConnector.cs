/*
 * Runs an SNMP trap receiver for one configured DataPower device and stores the log notifications
 * it receives. The constructor builds the whole SharpSnmpLib pipeline from a DataPowerSnmp entry:
 * community membership for v1 and v2, an optional v3 user with authentication and privacy, and
 * handlers for v1 and v2/v3 traps. It then binds the trap port on all IPv4 and IPv6 addresses and
 * starts the engine, so a constructed instance is already listening until Stop is called. Both
 * trap handlers pass the PDU and enterprise OID to ExtractData, which matches the OID against two
 * notification models and inserts the result tagged with the device id.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using Lextm.SharpSnmpLib.Security;
using Gallerel.MonitoringAgent.DataPower.DAL.Data;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using Gallerel.MonitoringAgent.DataPower.WorkerItems;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Text;
using Gallerel.MonitoringAgent.DataPower.Connectors;
using Lextm.SharpSnmpLib.Messaging;
using System.Net;

namespace Gallerel.MonitoringAgent.DataPower.Connectors
{
    public class SnmpConnector
    {
        /// <summary>
        /// One logger shared by all instances, used when the listener cannot start and when a trap
        /// cannot be stored.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (SnmpConnector)");

        private readonly SnmpEngine _engine;
        private readonly LogNotificationsDataAccess logNotificationsDataAccess;
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Device id attached to every notification this connector inserts; read once from the
        /// configuration.
        /// </summary>
        private Guid _dataPowerId;

        public SnmpConnector(DataPowerSnmp obj, ref ExtendedServiceSettings settings)
        {
            // DataPowerId is marked JsonIgnore in DataPowerSnmp, so it must be assigned after
            // loading; .Value throws InvalidOperationException when it is null.
            _dataPowerId = obj.DataPowerId.Value;
            _settings = settings;
            logNotificationsDataAccess = new LogNotificationsDataAccess(_settings.MonitorAgentConnectionString);

            // The configured community strings feed only the v1 and v2 membership providers below.
            var read = new OctetString(obj.ReadCommunity);
            var write = new OctetString(obj.WriteCommunity);

            ObjectStore store = new ObjectStore();

            // membership handlers
            var membership = new Version1MembershipProvider(read, write);
            var membership2 = new Version2MembershipProvider(read, write);
            // The v3 provider takes no communities; v3 access rests on the user registry set on
            // the listener further down.
            var membership3 = new Version3MembershipProvider(); // v3 is based on User
            var membershipNode = new ComposedMembershipProvider(new IMembershipProvider[] { membership, membership2, membership3 });

            // message handlers
            var trapv1handler = new TrapV1MessageHandler();
            var trapv2handler = new TrapV2MessageHandler();
            var informRequestHandler = new InformRequestMessageHandler();

            trapv1handler.MessageReceived += WatcherTrapV1Received;
            trapv2handler.MessageReceived += WatcherTrapV2Received;
            informRequestHandler.MessageReceived += WatcherInformRequestReceived;

            var mappingV1 = new HandlerMapping("v1", "TRAPV1", trapv1handler);
            // v3 traps use the same TRAPV2 message type, so one mapping sends both versions to the
            // v2 handler.
            var mappingV2 = new HandlerMapping("v2,v3", "TRAPV2", trapv2handler);
            var mappingV2Inform = new HandlerMapping("v2", "INFORM", informRequestHandler);

            var factory = new MessageHandlerFactory(new[] { mappingV1, mappingV2Inform, mappingV2 });

            // listener
            var listener = new Listener();

            // A user registry is only built for v3 with security level 1 or 2; v3 at level 0 keeps
            // the listener's default users.
            if (obj.SnmpVersion == VersionCode.V3)
            {
                List<User> passwords = new List<User>();
                var userName = new OctetString(obj.SecurityName);
                // At level 0 the default provider is chosen, but no user is built from it at that
                // level.
                var authDigest = obj.SecurityLevel > 0 ? RequestWorkerItem.GetAuthenticationProviderByName(obj.AuthenticationProtocol, obj.AuthenticationPassword) : DefaultAuthenticationProvider.Instance;
                // Parsed for every v3 configuration, whatever the level, so an odd-length
                // ContextEngineID makes construction throw even at level 0.
                byte[] contextEngineId = StringToByteArray(obj.ContextEngineID);

                if (obj.SecurityLevel == 2)
                {
                    IPrivacyProvider des;

                    // PrivacyProtocol 1 selects DES and 4 selects AES; any other value at level 2
                    // uses DefaultPrivacyProvider over the same authentication provider.
                    if (obj.PrivacyProtocol == 1)
                    {
                        if (DESPrivacyProvider.IsSupported)
                        {
                            des = new DESPrivacyProvider(new OctetString(obj.PrivacyPassword), authDigest)
                            {
                                EngineId = new OctetString(contextEngineId),
                            };
                        }
                        else
                        {
                            Console.WriteLine("DES (ECB) is not supported by .NET Core.");
                            // Throwing here aborts the constructor before the engine exists, so no
                            // listener is started for this device.
                            throw new NotSupportedException("DES (ECB) is not supported by .NET Core.");
                        }
                    }
                    else if (obj.PrivacyProtocol == 4)
                    {
                        if (AESPrivacyProvider.IsSupported)
                        {
                            des = new AESPrivacyProvider(new OctetString(obj.PrivacyPassword), authDigest)
                            {
                                EngineId = new OctetString(contextEngineId),
                            };
                        }
                        else
                        {
                            Console.WriteLine("AES128 is not supported by .NET Core.");
                            throw new NotSupportedException("AES128 is not supported by .NET Core.");
                        }
                    }
                    else
                    {
                        des = new DefaultPrivacyProvider(authDigest)
                        {
                            EngineId = new OctetString(contextEngineId),
                        };
                    }

                    passwords.Add(new User(userName, des));

                    listener.Users = new UserRegistry(passwords.ToArray());
                }
                else if (obj.SecurityLevel == 1)
                {
                    // Level 1 is authentication without a cipher: DefaultPrivacyProvider only
                    // wraps the authentication provider.
                    passwords.Add(new User(userName, new DefaultPrivacyProvider(authDigest)
                    {
                        EngineId = new OctetString(contextEngineId),
                    }));

                    listener.Users = new UserRegistry(passwords.ToArray());
                }
            }

            var factory2 = new SnmpApplicationFactory(store, membershipNode, factory);
            _engine = new SnmpEngine(factory2, listener, new EngineGroup());

            // Two bindings on the same port, one per address family, so traps sent over either
            // IPv4 or IPv6 are received.
            _engine.Listener.AddBinding(new IPEndPoint(IPAddress.Any, obj.TrapPort));
            _engine.Listener.AddBinding(new IPEndPoint(IPAddress.IPv6Any, obj.TrapPort));

            // Subscribed before Start so errors raised while the engine runs reach a handler.
            _engine.ExceptionRaised += WatcherTrapError;
            try
            {
                _engine.Start();
            }
            catch (Exception ex)
            {
                string message = string.Format("Could not start SNMP Trap listener on port {0}", obj.TrapPort);
                _log.Error(message, ex);
                // The rethrown exception names the port and keeps the original as inner exception,
                // so the caller gets no connector for this device.
                throw new Exception(message, ex);
            }
        }

        public void Stop()
        {
            _engine.Stop();
        }

        private void WatcherInformRequestReceived(object sender, InformRequestMessageReceivedEventArgs e)
        {
        }


        private void WatcherTrapV2Received(object sender, TrapV2MessageReceivedEventArgs e)
        {
            var pdu = e.TrapV2Message.Pdu();
            var oid = e.TrapV2Message.Enterprise;

            ExtractData(pdu, oid);
        }

        private void WatcherTrapError(object sender, ExceptionRaisedEventArgs e)
        {
        }

        /// <summary>
        /// Adds the seconds to the Unix epoch and returns a UTC DateTime; for example 86400 gives
        /// 1970-01-02 00:00 UTC.
        /// </summary>
        internal DateTime ConvertUnixTimeToDateTimeString(uint unixTime)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return dtDateTime.AddSeconds(unixTime);
        }

        private void WatcherTrapV1Received(object sender, TrapV1MessageReceivedEventArgs e)
        {
            var pdu = e.TrapV1Message.Pdu();
            var oid = e.TrapV1Message.Enterprise;

            ExtractData(pdu, oid);
        }

        /// <summary>
        /// The enterprise OID picks the model: DpLogNotification or DpLogInternalNotification. A
        /// trap with any other OID is ignored without logging.
        /// </summary>
        private void ExtractData(ISnmpPdu pdu, ObjectIdentifier messageType)
        {
            try
            {
                if (DpLogNotification.OID == messageType)
                {
                    var model1 = DpLogNotification.Create(_dataPowerId, pdu.Variables);

                    // Timestamps before 1990 are replaced by the agent's current UTC time; a trap
                    // whose time field is zero parses to a value near the epoch and falls into
                    // this case.
                    if (model1.LogDateTime < new DateTime(1990, 1, 1))
                    {
                        // No DateTime Info exist. Let's use MA current time.
                        model1.LogDateTime = DateTime.UtcNow;
                    }

                    logNotificationsDataAccess.Insert(model1);
                }
                else if (DpLogInternalNotification.OID == messageType)
                {
                    var model2 = DpLogInternalNotification.Create(_dataPowerId, pdu.Variables);
                    logNotificationsDataAccess.Insert(model2);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not store SNMP trap notification", ex);
            }
        }


        /// <summary>
        /// Reads two hex digits per byte at even offsets; "0A1f" gives {0x0A, 0x1F}. An empty
        /// string gives an empty array, and a non-hex pair makes Convert.ToByte throw
        /// FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            if (hex.Length % 2 == 1)
            {
                throw new Exception("The binary key cannot have an odd number of digits");
            }

            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Builds each byte from the pair at 2i and 2i+1 by shifting the first digit four bits
        /// left; for "A7", (10 &lt;&lt; 4) + 7 = 167.
        /// </summary>
        public static byte[] StringToByteArrayFastest(string hex)
        {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// Character codes below 58 ('0' to '9', codes 48 to 57) lose 48; all others lose 55, so
        /// 'B' (66) gives 11.
        /// </summary>
        public static int GetHexVal(char hex)
        {
            int val = hex;
            return val - (val < 58 ? 48 : 55);
        }

        /// <summary>
        /// Writes each byte as two lowercase hex digits, so {0x0A, 0xFF} becomes "0aff", which
        /// StringToByteArray reads back to the same bytes.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Joins the arcs with dots, so {1, 3, 6} becomes "1.3.6"; an empty array gives an empty
        /// string.
        /// </summary>
        public static string InstanceToString(uint[] instance)
        {
            StringBuilder hex = new StringBuilder();
            foreach (uint b in instance)
            {
                if (hex.Length == 0)
                    hex.Append(b);
                else
                    hex.AppendFormat(".{0}", b);
            }
            return hex.ToString();
        }
    }
}
