/*
 * Moves messages from one IBM MQ queue into the log database. GetMessages connects with the
 * configured options and checks that an active log database is reachable. It then fetches messages
 * one at a time and passes each to OnMessage until the queue reports no message or the stop flag
 * is set. OnMessage either stores the raw body as the payload or deserializes it from XML into a
 * CloudEvent. Each path then builds an Event and a context dictionary through one of the two
 * GetModelFromContract overloads and hands them to ExternalLogManager.Log. Each event logged
 * increments a counter that GetMessages resets and ResultGetMessages reads, so the result belongs
 * to the most recent run.
 */
using Gallerel.Libraries.IBM.MQ;
using Gallerel.Libraries.IBM.MQ.Models;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log;
using log4net;
using Gallerel.Service.CloudLoggerService.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Gallerel.Service.CloudLoggerService.Helpers
{
    internal class IBMMqHelper
    {
        internal static readonly ILog log = LogManager.GetLogger("IBMMQHelper");
        /// <summary>
        /// Set by Stop, including when OnMessage fails to write a CloudEvent. It is read only in
        /// the fetch loop's condition, so it ends the run after the message in progress.
        /// </summary>
        private bool _stop;

        static TimeSpan receiveTimeout = TimeSpan.FromSeconds(15);

        object _timeoutCommandLock = new object();
        private IBMMQOption ibmmqOptions;
        /// <summary>
        /// Number of events handed to Log during the current GetMessages run. A message that is
        /// rejected or fails is not counted.
        /// </summary>
        private long _count;
        private ExtendedServiceSettings _settings;

        private LogDatabasesManager _databaseManager;
        private ExternalLogManager _logManager;
        private string _currentUser;

        /// <summary>
        /// Both managers are built from the same connection string and user, so the availability
        /// check and the event writes go to the same store.
        /// </summary>
        public IBMMqHelper(ref ExtendedServiceSettings settings,IBMMQOption options, string currentUser)
        {
            this._settings = settings;
            this.ibmmqOptions = options;
            this._logManager = new ExternalLogManager(settings.ConnectionString, currentUser);
            this._databaseManager = new LogDatabasesManager(settings.ConnectionString, currentUser);
            this._currentUser = currentUser;
        }

        internal void GetMessages()
        {
            // Reset at the start so ResultGetMessages reports only this run, not a running total
            // across calls.
            _count = 0;

            try
            {
                // The using block disposes the handler whether the loop ends normally, by an MQ
                // exception or by any other exception.
                using (MQHandler mqHandler = new MQHandler())
                {
                    try
                    {
                        // A connection failure is logged with the queue name and rethrown to the
                        // outer handler, which ends the run without fetching anything.
                        mqHandler.Connect(ibmmqOptions.IBMMQ.Manager, "", false,
                            false, false, ibmmqOptions.IBMMQ.Port, ibmmqOptions.IBMMQ.Channel,
                            ibmmqOptions.IBMMQ.Server, ibmmqOptions.IBMMQ.Username, ibmmqOptions.IBMMQ.Password);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Failed to connect to queue '{ibmmqOptions.IBMMQ.Queue}'.", ex);
                        throw;
                    }

                    if (mqHandler != null)
                    {
                        try
                        {
                            // Check that database is available
                            if (IsDatabaseAvailable())
                            {

                                if (_settings.EnableDebugOutput)
                                {
                                    log.Debug($"Starting to get message from queue '{ibmmqOptions.IBMMQ.Queue}'.");
                                }

                                // A single default options object is reused for every fetch in the
                                // loop.
                                IBM.WMQ.MQGetMessageOptions gmo = new IBM.WMQ.MQGetMessageOptions();

                                bool morework = false;
                                do
                                {
                                    IBM.WMQ.MQMessage receivedMsg = mqHandler.GetMessage(ibmmqOptions.IBMMQ.Queue, gmo, null);
                                    OnMessage(mqHandler, receivedMsg);
                                    // The loop continues only while a message came back and Stop
                                    // has not been called. The usual way out is the no-message
                                    // exception handled below.
                                    morework = receivedMsg != null;
                                } while (morework && !_stop);

                                if (_settings.EnableDebugOutput)
                                {
                                    log.Debug($"Finished getting message from queue '{ibmmqOptions.IBMMQ.Queue}'.");
                                }

                            }
                            else
                            {
                                log.Fatal("Gallerel Database not available. Please check the connection string.");
                            }
                        }
                        catch (IBM.WMQ.MQException mqex)
                        {
                            // MQRC_NO_MSG_AVAILABLE is how IBM MQ reports an empty queue, so it is
                            // treated as a normal finish and logged only at debug level. Any other
                            // reason code is an error.
                            if (mqex.ReasonCode != IBM.WMQ.MQC.MQRC_NO_MSG_AVAILABLE)
                            {
                                log.Error($"Error getting message from queue '{ibmmqOptions.IBMMQ.Queue}'.", mqex);
                            }
                            else
                            {
                                if (_settings.EnableDebugOutput)
                                {
                                    log.Debug($"Finished getting message from queue '{ibmmqOptions.IBMMQ.Queue}'.");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception also ends the loop. Events logged before it
                            // remain counted in _count.
                            log.Error($"Error getting message from queue '{ibmmqOptions.IBMMQ.Queue}'.", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns false if no active log database is selected, if IsAvailable rejects it, or if
        /// either call throws. The throwing case is logged as fatal.
        /// </summary>
        private bool IsDatabaseAvailable()
        {
            try
            {
                var logdatabase = this._databaseManager.SelectActiveLogDatabase();
                if (logdatabase == null)
                {
                    return false;
                }

                return this._databaseManager.IsAvailable(logdatabase);
            }
            catch (Exception ex)
            {
                log.Fatal("Gallerel Database not available. Please check the connection string.");
                return false;
            }
        }

        internal long ResultGetMessages()
        {
            return _count;
        }

        /// <summary>
        /// Has no effect on a message already being processed; the flag is checked only between
        /// fetches.
        /// </summary>
        internal void Stop()
        {
            _stop = true;
        }

        //https://stackoverflow.com/questions/1879395/how-to-generate-a-stream-from-a-string
        public static Stream GenerateStreamFromString(string s)
        {
            // The writer is flushed but not disposed, because disposing it would also close the
            // returned stream. Position is reset to 0 so the XML reader starts at the first
            // character.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        private void OnMessage(MQHandler mqHandler, IBM.WMQ.MQMessage receivedMsg)
        {
            // The whole body is read once as a string and reused by both branches: as the stored
            // payload or as the XML to deserialize.
            string messages = receivedMsg.ReadString(receivedMsg.MessageLength);

            // Each message property is copied into the context under the prefix "IM.IBMMQ/1.0#".
            // For example, property MsgType=Order becomes key "IM.IBMMQ/1.0#MsgType" with value
            // "Order". A key already in the context makes Dictionary.Add throw, which the
            // surrounding catch logs.
            IList<MessageProperty> messageProperties = mqHandler.GetMessageProperties(receivedMsg);

            if (ibmmqOptions.IBMMQ.IsPayloadLogger)
            {
                //Contract is a copy of the message payload

                try
                {
                    IDictionary<string, string> context;
                    Event e = GetModelFromContract(mqHandler, receivedMsg,  out context,  "Event");

                    foreach (MessageProperty property in messageProperties)
                    {
                        AddIfNotEmpty(context, $"IM.IBMMQ/1.0#{property.Key}", property.Value);
                    }

                    // Added unconditionally, so the context is never empty in this branch and the
                    // null-on-empty step below does not change it here.
                    AddIfNotEmpty(context, "IM.DefaultProperties/1.0#MessageTypeExtractFromBody", "true");

                    // An event whose timestamp is still DateTimeOffset.MinValue is rejected and
                    // not counted. Here the timestamp comes from the message put time.
                    if (e.LogDateTime > DateTimeOffset.MinValue)
                    {
                        e.AgentSourceId = (long)ibmmqOptions.LogAgentValueId;
                        if (context != null && context.Count == 0)
                        {
                            context = null;
                        }

                        // In payload mode the body is re-encoded as UTF-8 and stored with the
                        // event. The CloudEvent branch passes null instead.
                        Guid? eventId = _logManager.Log(e, Encoding.UTF8.GetBytes(messages), context);
                        _count = _count + 1;
                        if (_settings.EnableDebugOutput)
                        {
                            log.Debug($"Logged event with id '{eventId}'. LogDateTime='{e.LogDateTime}'");
                        }
                    }
                    else
                    {
                        log.Error($"CloudEvent could not be logged to Gallerel log database. Invalid conversion, LogDateTime is not accepted. The event will not be logged to IM.");
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged, and the loop moves on to the next message.
                    // The CloudEvent branch instead calls Stop.
                    log.Error($"Could not log event tom Gallerel log database", ex);
                }
                

            }
            else
            {
                // Message uses CloudEvent Contract as payload

                try
                {
                    // Deserialize to CloudEvent Contract
                    CloudEvent cloudEvent;
                    try
                    {
                        // The root element is overridden, so the XML must have a root element
                        // named "log" to map onto CloudEvent. Any deserialization error is logged
                        // and the method returns without logging an event.
                        XmlRootAttribute xRoot = new XmlRootAttribute();
                        xRoot.ElementName = "log";
                        xRoot.IsNullable = false;
                        XmlSerializer serializer = new XmlSerializer(typeof(CloudEvent), xRoot);
                        System.Xml.XmlReader reader = System.Xml.XmlReader.Create(GenerateStreamFromString(messages));
                        cloudEvent = (CloudEvent)serializer.Deserialize(reader);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Could not convert XML to object.", ex);
                        return;
                    }


                    // If the result is null, the raw string is written to the debug log before the
                    // error, to help diagnose bad input.
                    if (cloudEvent == null)
                    {
                        if (_settings.EnableDebugOutput)
                        {
                            log.Debug($"string to Convert to CloudEvent: '{messages}'");
                        }
                        log.Error($"The data could not be converted to a CloudEvent, check the input!");
                        return;
                    }




                    try
                    {
                        // Map CloudEvent to Generic Contract.
                        IDictionary<string, string> context;
                        Event e = GetModelFromContract(cloudEvent, out context, "Event");

                        foreach (MessageProperty property in messageProperties)
                        {
                            AddIfNotEmpty(context, $"IM.IBMMQ/1.0#{property.Key}", property.Value);
                        }

                        if (e.LogDateTime > DateTimeOffset.MinValue)
                        {
                            e.AgentSourceId = (long)ibmmqOptions.LogAgentValueId;
                            // An empty context is replaced by null, so Log receives null rather
                            // than an empty dictionary.
                            if (context != null && context.Count == 0)
                            {
                                context = null;
                            }

                            Guid? eventId = _logManager.Log(e, null, context);
                            _count = _count + 1;
                            if (_settings.EnableDebugOutput)
                            {
                                log.Debug($"Logged event with id '{eventId}'. LogDateTime='{e.LogDateTime}'");
                            }
                        }
                        else
                        {
                            log.Error($"CloudEvent could not be logged to Gallerel log database. Invalid conversion, LogDateTime is not accepted. The event will not be logged to IM.");
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Could not log event to Gallerel log database", ex);
                        // A failed write ends the fetch loop after this message, so no further
                        // messages are pulled while writes to the log database fail.
                        Stop();
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Overall error on message '{messages}'", ex);
                }
            }

        }



        /// <summary>
        /// Returns bytes as concatenated numbers.
        /// </summary>
        /// <param name="bytes">Input.</param>
        /// <returns></returns>
        private string BytesToStringNumbers(byte[] bytes)
        {
            // Concatenates each byte's decimal value, padded to at least two digits, with no
            // separator. For example, bytes {5, 200, 17} give "05" + "200" + "17" = "0520017".
            // Null gives an empty string, which AddIfNotEmpty then skips.
            if (bytes == null)
            {
                return string.Empty;
            }

            string id = string.Empty;

            for (int i = 0; i < bytes.Length; i++)
            {
                id = id + $"{bytes[i].ToString().PadLeft(2, '0')}";
            }

            return id;
        }


        private Event GetModelFromContract(MQHandler mqHandler, IBM.WMQ.MQMessage e, out IDictionary<string, string> context, string processingModuleName)
        {
            IList<MessageProperty> messageProperties = mqHandler.GetMessageProperties(e);

            // Context for payload mode comes from the MQ message descriptor: message id, put time,
            // correlation id and total length.
            context = new Dictionary<string, string>();
            AddIfNotEmpty(context, "CloudEvent#MessageId", BytesToStringNumbers(e.MessageId));
            AddIfNotEmpty(context, "CloudEvent#InitialTimestamp", e.PutDateTime.ToString());
            AddIfNotEmpty(context, "CloudEvent#CorrelationId", BytesToStringNumbers(e.CorrelationId));
            AddIfNotEmpty(context, "CloudEvent#MessageSize", e.TotalMessageLength.ToString());

            // The dictionary is rebuilt in key order. The property entries OnMessage adds
            // afterwards go into the rebuilt dictionary.
            context = context.OrderBy(c => c.Key).ToDictionary(x => x.Key, x => x.Value);

            // The configured type name is the default, and a MsgType property overrides it. If
            // several MsgType properties exist, the last one wins.
            string originalMessageTypeName = this.ibmmqOptions.OriginalMessageTypeName;
            foreach (MessageProperty messageProperty in messageProperties)
            {
                if (messageProperty.Key == "MsgType")
                {
                    originalMessageTypeName = messageProperty.Value;
                }
            }

            return new Event
            {
                LogDateTime = new DateTimeOffset(e.PutDateTime),
                AgentSourceId = (long)ibmmqOptions.LogAgentValueId,
                EndpointName = $"{this.ibmmqOptions.IBMMQ.Manager}/{this.ibmmqOptions.IBMMQ.Queue}",
                EndpointUri = $"ibmmq://{this.ibmmqOptions.IBMMQ.Server}/{this.ibmmqOptions.IBMMQ.Manager}/{this.ibmmqOptions.IBMMQ.Queue}",
                EndpointTypeId = ibmmqOptions.EndPointTypeId,
                EndpointDirection = (byte)Gallerel.Libraries.Model.Config.Direction.Receive,
                OriginalMessageTypeName = originalMessageTypeName,
                LogText = string.Empty,
                LogStatusId = 0,
                ProcessingModuleName = processingModuleName,
                ProcessingModuleType = "Cloud Logger",
                ApplicationInterchangeId = BytesToStringNumbers(e.CorrelationId),
                Size = e.TotalMessageLength, // Number of bytes
                ProcessingState = ProcessingState.Started
            };

        }

        /// <summary>
        /// Maps a deserialized CloudEvent to an Event. The CloudEvent string fields become
        /// "CloudEvent#" context entries, and only non-blank values are kept.
        /// </summary>
        private Event GetModelFromContract(CloudEvent e, out IDictionary<string, string> context, string processingModuleName)
        {
            context = new Dictionary<string, string>();
            AddIfNotEmpty(context, "CloudEvent#MessageId", e.messageId);
            AddIfNotEmpty(context, "CloudEvent#InitialMessageId", e.initialMessageId);
            AddIfNotEmpty(context, "CloudEvent#InitialTimestamp", e.initialTimestamp);
            AddIfNotEmpty(context, "CloudEvent#CorrelationId", e.correlationId);
            AddIfNotEmpty(context, "CloudEvent#ContractId", e.contractId);
            AddIfNotEmpty(context, "CloudEvent#IntegrationId", e.integrationId);
            AddIfNotEmpty(context, "CloudEvent#PhysicalId", e.physicalId);
            AddIfNotEmpty(context, "CloudEvent#MessageSize", e.messageSize);
            AddIfNotEmpty(context, "CloudEvent#TransactionStatus", e.transactionStatus);
            AddIfNotEmpty(context, "CloudEvent#TransactionId", e.transactionId);
            AddIfNotEmpty(context, "CloudEvent#ApplicationId", e.applicationId);
            AddIfNotEmpty(context, "CloudEvent#Sequence", e.sequence);

            // The CloudEvent entries are sorted first. The logical id entries are added after that
            // step, so the sort does not cover them.
            context = context.OrderBy(c => c.Key).ToDictionary(x => x.Key, x => x.Value);
            AddIfNotEmpty(context, "LogicalId", e.logicalId);
            if (e.logicalIds != null)
            {
                foreach (KeyValuePair<string, string> logicalIds in e.logicalIds.OrderBy(l => l.Key))
                {
                    // Each logical id pair becomes "LogicalId#key". Unlike AddIfNotEmpty, blank
                    // values are added as they are.
                    context.Add($"LogicalId#{logicalIds.Key}", logicalIds.Value);
                }
            }

            // Only a correlation id that parses as a GUID becomes LocalInterchangeId. Any other
            // value leaves it null, while the raw string stays in the context.
            Guid? correlationId = null;
            Guid itemId;
            if (Guid.TryParse(e.correlationId, out itemId))
            {
                correlationId = itemId;
            }

            // A messageSize that is not numeric leaves Size null; the original text is still in
            // the context.
            long? messageSize = null;
            long itemLogId;
            if (long.TryParse(e.messageSize, out itemLogId))
            {
                messageSize = itemLogId;
            }

            // Local times are converted to UTC. Unspecified times are either relabelled as UTC
            // with their ticks kept or treated as local and converted, depending on the setting.
            // UTC times pass through unchanged. For example, an unspecified 10:00 on a UTC+2 host
            // becomes 10:00 UTC with the setting on and 08:00 UTC with it off.
            DateTime logDateTime = e.timestamp;

            if (e.timestamp.Kind == DateTimeKind.Local)
            {
                logDateTime = logDateTime.ToUniversalTime();
            }
            else
            {
                if (e.timestamp.Kind == DateTimeKind.Unspecified)
                {
                    if (this._settings.AdjustUnspecifiedLogDateTimeToUtc)
                    {
                        logDateTime = new DateTime(logDateTime.Ticks, DateTimeKind.Utc);
                    }
                    else
                    {
                        logDateTime = logDateTime.ToUniversalTime();
                    }
                }
            }

            // Unlike the payload overload, the type name here is always the configured value, and
            // level, endpoint and process come from the CloudEvent's own methods.
            return new Event
            {
                LogDateTime = logDateTime,
                AgentSourceId = (long)ibmmqOptions.LogAgentValueId,
                EndpointName = e.GetEndPointName(),
                EndpointUri = e.GetEndPointUri(),
                EndpointTypeId = ibmmqOptions.EndPointTypeId,
                EndpointDirection = e.GetEndPointDirection(),
                OriginalMessageTypeName = ibmmqOptions.OriginalMessageTypeName,
                LogText = e.text,
                LogStatusId = e.GetLevel(),
                ProcessingMachineName = GetHostName(e),
                ProcessName = e.GetProcessName(),
                ProcessingModuleName = processingModuleName,
                ProcessingModuleType = "Cloud Logger",
                ApplicationInterchangeId = e.transactionId,
                LocalInterchangeId = correlationId,
                Size = messageSize, // Number of bytes
                ProcessingState = ProcessingState.Started
            };
        }

        /// <summary>
        /// Returns "name (ip)" when both are present, otherwise whichever is non-blank. If the IP
        /// is blank, hostName is returned as it is, even if it is null or blank.
        /// </summary>
        private string GetHostName(CloudEvent e)
        {
            if (string.IsNullOrWhiteSpace(e.hostIp))
            {
                return e.hostName;
            }

            if (string.IsNullOrWhiteSpace(e.hostName))
            {
                return e.hostIp;
            }

            return string.Format("{0} ({1})", e.hostName, e.hostIp);
        }

        /// <summary>
        /// Skips null, empty and whitespace values. Dictionary.Add throws if the key already
        /// exists, so callers must keep keys distinct.
        /// </summary>
        private void AddIfNotEmpty(IDictionary<string, string> context, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                context.Add(key, value);
            }
        }
    }


}
