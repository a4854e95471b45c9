using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using IBM.WMQ;
using Gallerel.LogAgent.IBMIntegrationBus.Models;
using Gallerel.Libraries.IBM.MQ;
using Gallerel.Libraries.IBM.MQ.Models;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.LogAgent.IBMIntegrationBus.Helpers;

namespace Gallerel.LogAgent.IBMIntegrationBus.WorkItems
{
    public class IBMIntegrationBusWorkItem : WorkItem
    {
        /// <summary>
        /// Static logger shared by every instance, named by a fixed string rather than by the
        /// source.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("IBMIntegrationBusWorkItem");
        private readonly ExtendedServiceSettings _extendedSettings;

        /// <summary>
        /// This holds the same WmqSource object that was passed in, and Run appends a slash to its
        /// LogAPI in place.
        /// </summary>
        private readonly Models.Settings.WmqSource _wmqSource;
        private Version _logAPIVersion;
        /// <summary>
        /// GetMessagesAndLog sets this when a get finds no message or a pass throws. FetchMessages
        /// reads it after each pass to stop draining.
        /// </summary>
        private bool _stopFetching;

        /// <summary>
        /// The settings are cast to ExtendedServiceSettings, so any other IServiceSettings type
        /// throws InvalidCastException here.
        /// </summary>
        internal IBMIntegrationBusWorkItem(double interval,
                                           string currentUser,
                                           ref IServiceSettings settings,
                                           string log4netName,
                                           Models.Settings.WmqSource wmqSource) : base(interval, currentUser, ref settings, log4netName)
        {
            WorkItemName = $"IBMIntegrationBusWorkItem ({wmqSource.Name})";
            _extendedSettings = (ExtendedServiceSettings)settings;
            _wmqSource = wmqSource;
        }

        /// <summary>
        /// Both API checks run before any queue connection, so no message is taken off the queue
        /// while the log API is unreachable.
        /// </summary>
        protected override void Run()
        {
            if (_extendedSettings.IsUserInteractive)
            {
                Console.WriteLine("Start run (interactive mode)");
            }

            // A blank address only logs an error and returns; nothing is thrown to the caller.
            if (string.IsNullOrWhiteSpace(_wmqSource.LogAPI))
            {
                LogError("Aborting the Run, The LogAPI address is missing in the configuration.");
                return;
            }

            // add slash if missing from Url.
            if (!_wmqSource.LogAPI.EndsWith("/"))
            {
                _wmqSource.LogAPI = $"{_wmqSource.LogAPI}/";
            }

            // A new manager is built on every run. Timeout is not set yet, so the version request
            // uses the client's default timeout.
            var logAPI = new LogApiConnectionManager(_wmqSource.LogAPI);

            ApiResponse restResult;

            // Get the Version of the API to determine when to use Batch operations...
            try
            {
                // Get version
                if (_logAPIVersion == null || _logAPIVersion == Version.Parse("0.0.0.0"))
                {
                    // A non-OK status only logs, and leaves the version null for one-by-one
                    // posting. An OK status with a null or blank body also leaves it null.
                    var apiResult = logAPI.GetRequest("api/Information/Version");

                    if (apiResult.StatusCode == HttpStatusCode.OK)
                    {
                        if (!string.IsNullOrWhiteSpace(apiResult.Body))
                        {
                            _logAPIVersion = Version.Parse(apiResult.Body);

                            var batchOperationString = _logAPIVersion > Version.Parse("5.5.0.28") ? "will" : "will not";
                            Log4NetDebug($"The LogAPI on address: {_wmqSource.LogAPI} is in version: {_logAPIVersion}, Batch operations {batchOperationString} be used");
                        }
                    }
                    else
                    {
                        LogError($"There is a problem to get the Version of the LogAPI on address: {_wmqSource.LogAPI}. Response body={apiResult.Body}", apiResult.Exception);
                    }
                }
            }
            catch (Exception)
            {
                _logAPIVersion = Version.Parse("0.0.0.0");
                Log4NetDebug($"The LogAPI on address: {_wmqSource.LogAPI} is in version: {_logAPIVersion}, Batch operations will NOT be used");
            }

            // Default is 60 sec
            logAPI.Timeout = 60;

            Log4NetDebug($"Before request to LogAPI, timeout = {logAPI.Timeout}" );

            // The liveness check uses the 60 set above. That timeout also applies to every post in
            // this run, because the same manager is passed on.
            restResult = logAPI.GetRequest("api/IsAlive");

            Log4NetDebug($"After request to LogAPI, timeout = {logAPI.Timeout}");

            // Only a 404 aborts with an error here. Other failures fall through to the warning at
            // the end of Run.
            if (restResult.StatusCode == HttpStatusCode.NotFound)
            {
                var message = $"Aborting the Run; There is a problem contacting the Log API with address {_wmqSource.LogAPI}, Exception: {restResult.Exception.Message}";

                if (_extendedSettings.IsUserInteractive)
                {
                    Console.WriteLine(message);
                }

                LogError(message);
                return;
            }

            // Continues only on OK with a body of exactly "true". The check is case-sensitive, so
            // "True" or a quoted "\"true\"" ends in the warning below.
            if (restResult.StatusCode == HttpStatusCode.OK && restResult.Body == "true")
            {
                if (_extendedSettings.IsUserInteractive)
                {
                    Console.WriteLine("The LogAPI Is Alive");
                }

                // The handler is disposed on every exit from this block, including the rethrow.
                using (var mQHandler = new MQHandler())
                {
                    // The connection counts as local only when the configured server equals the
                    // machine name exactly, including case.
                    var isLocalConnection = _wmqSource.Server == Environment.MachineName;

                    try
                    {
                        Log4NetDebug("Establishing connection with the IBM MQ messaging system...");

                        // Credentials are passed only when a username is configured. The password
                        // goes through ProtectedString's explicit string conversion.
                        if (!string.IsNullOrWhiteSpace(_wmqSource.Username))
                        {
                            mQHandler.Connect(_wmqSource.Manager, string.Empty, false, _wmqSource.UseSSL, isLocalConnection, _wmqSource.Port, _wmqSource.Channel, _wmqSource.Server, _wmqSource.Username, (string)_wmqSource.Password, _wmqSource.SSLCipherSpec, _wmqSource.SSLKeyRepository, null, null);
                        }
                        else
                        {
                            mQHandler.Connect(_wmqSource.Manager, string.Empty, false, _wmqSource.UseSSL, isLocalConnection, _wmqSource.Port, _wmqSource.Channel, _wmqSource.Server, null, null, _wmqSource.SSLCipherSpec, _wmqSource.SSLKeyRepository, null, null);
                        }

                        Log4NetDebug("Successfully established the connection with the IBM MQ messaging system.");

                        if (_extendedSettings.IsUserInteractive)
                        {
                            Console.WriteLine("Established a successful connection with IBM MQ messaging system");
                        }

                        FetchMessages(logAPI, mQHandler);

                        // Returning here skips the "not available" warning at the end of Run.
                        return;
                    }
                    catch (Exception ex)
                    {
                        if (_extendedSettings.IsUserInteractive)
                        {
                            Libraries.Common.Gallerel.ConsoleApp.WriteLine($"There is a problem ({ex.Message}) to connect with the IBM MQ Messaging system. {ex}", ConsoleColor.Red);
                        }

                        LogError($"There is a problem ({ex.Message}) to connect with the IBM MQ Messaging system.", ex);

                        // This catch also surrounds FetchMessages, so fetch errors rethrown there
                        // are logged a second time with the connection wording before reaching the
                        // caller.
                        throw;
                    }
                }
            }

            // Reached when IsAlive answers with anything other than 404 that is not OK with the
            // body "true".
            LogWarning("The LogAPI is currently not available");
        }

        /// <summary>
        /// Reads the depth, processes that many messages, and repeats until the queue reports zero
        /// or a pass finds no gettable message or fails,
        /// so messages that arrive during a pass are picked up by the next pass.
        /// </summary>
        private void FetchMessages(LogApiConnectionManager logAPI, MQHandler mQHandler)
        {
            try
            {
                // Two handles are opened on the same queue, one for depth inquiry and one for
                // gets. Each is closed explicitly and then disposed by its using block.
                using (var queueForInquiry = mQHandler.GetAccessQueueForInquiry(_wmqSource.Queue))
                {
                    int queueDepth;

                    using (var queueForGetAccess = mQHandler.GetAccessQueueForGet(_wmqSource.Queue))
                    {
                        // Loop and get all messages in the queue
                        do
                        {
                            // The depth is read again before each pass, so the loop follows
                            // messages that arrive while it runs.
                            queueDepth = mQHandler.QueueDepth(_wmqSource.Queue, queueForInquiry);

                            if (queueDepth == 0)
                            {
                                break;
                            }

                            if (_extendedSettings.IsUserInteractive)
                            {
                                Console.WriteLine($"Current queue: {_wmqSource.Queue}, depth: {queueDepth}");
                            }

                            Log4NetDebug($"Current queue {_wmqSource.Queue}, depth: {queueDepth}");

                            // A pass takes at most queueDepth messages. If the depth is 4 and 2
                            // more arrive meanwhile, those 2 wait for the next pass.
                            GetMessagesAndLog(logAPI, mQHandler, queueDepth, queueForGetAccess, _wmqSource);

                            // A zero depth breaks before the while test, so this loop ends only
                            // through a break or an exception.
                            if (_stopFetching)
                            {
                                break;
                            }
                        } while (queueDepth > 0);

                        queueForGetAccess.Close();
                    }
                    queueForInquiry.Close();
                }
            }
            catch (Exception ex)
            {
                // Rethrown, so Run's catch logs the failure again and passes it on.
                LogError($"There is a problem to fetch messages from the queue: {_wmqSource.Queue}", ex);

                throw;
            }
        }

        /// <summary>
        /// Gets up to depth messages and maps each to a LogEvent. Each event is added to a
        /// size-limited batch or posted on its own, depending on _logAPIVersion. Rejected messages
        /// go to the bad-messages queue.
        /// </summary>
        private void GetMessagesAndLog(LogApiConnectionManager logAPI,
                                       MQHandler mQHandler,
                                       int depth,
                                       MQQueue getAccessQueue,
                                       Models.Settings.WmqSource source)
        {
            var watch = new Stopwatch();
            watch.Start();

            List<(MQMessage message, LogEvent logEvent)> logEventCollection = new List<(MQMessage message, LogEvent logEvent)>();
            // Counted size rather than true size: every message adds at least 1000 (see below).
            long currentBatchSize = 0;
            int postToLogAPICount = 0;
            // Reset at the start of each pass, so a stop from an earlier pass never carries over.
            _stopFetching = false;

            try
            {
                // Loop and get all messages in the queue
                for (int messageCount = 0; messageCount < depth; messageCount++)
                {
                    Log4NetDebug($"Fetching next message from the queue: '{getAccessQueue.Name}'...");

                    var message = GetNextMessage(mQHandler, getAccessQueue);

                    // GetNextMessage returns null when the queue has fewer messages than the depth
                    // said. The pending batch is posted and the outer loop is told to stop.
                    if (message == null)
                    {
                        _stopFetching = true;

                        // One last time, post batch
                        if (logEventCollection.Count > 0)
                        {
                            postToLogAPICount++;

                            Log4NetDebug($"GetMessagesAndLog: Posting Batch of LogEvents from queue: '{getAccessQueue.Name}', totalSize: {currentBatchSize}, queue depth: {messageCount + 1}/{depth} (depth at time of entry), Log Events: {logEventCollection.Count()}, time spent: {TimeSpans.ToReadableString(TimeSpans.Floor(watch.Elapsed, 1))}. Batch operation count: {postToLogAPICount}");
                            PostLogEventsToLogAPI(mQHandler, source.BadMessages.QueueName, logAPI, logEventCollection);
                        }

                        Log4NetDebug($"GetMessagesAndLog: Completed Posting Batch of LogEvents from queue: '{getAccessQueue.Name}', totalSize: {currentBatchSize}, queue depth: {messageCount + 1}/{depth} (depth at time of entry), Log Events: {logEventCollection.Count()}, time spent: {TimeSpans.ToReadableString(TimeSpans.Floor(watch.Elapsed, 1))}. Batch operation count: {postToLogAPICount}");

                        return;
                    }

                    // Reads the whole body as a string, which moves the message's read position.
                    // SendToBackoutQueue seeks back to 0 before it logs a payload.
                    var msgBodyRAW = message.ReadString(message.MessageLength);

                    var msgProperties = mQHandler.GetMessageProperties(message);

                    LogEvent logEvent;

                    try
                    {
                        // A mapping failure sends the message to the bad-messages queue and moves
                        // on. The message still counts toward depth.
                        logEvent = CreateLogEvent(message, msgBodyRAW, msgProperties);
                    }
                    catch (Exception)
                    {
                        SendToBackoutQueue(mQHandler, source.BadMessages.QueueName, message);
                        continue;
                    }

                    if (_logAPIVersion != null && _logAPIVersion > Version.Parse("5.5.0.28"))
                    {
                        logEventCollection.Add((message, logEvent));
                        // A 300-byte message counts as 1000 and a 2,000,000-byte message counts as
                        // 2,000,000, so 5000 small messages fill one batch.
                        currentBatchSize += Math.Max(message.MessageLength, 1000); // count - the larger of body length & 1K

                        // max Batch is 5MB || When Peek current index is queue depth, then it is the end of the queue.
                        if (currentBatchSize >= 5000000 || messageCount == depth - 1)
                        {
                            // Flushes once the count reaches 5,000,000, or on the pass's last
                            // index. With depth 3 that index is 2. The limit is checked after
                            // adding, so one message can push a batch past it.
                            postToLogAPICount++;
                            PostLogEventsToLogAPI(mQHandler, source.BadMessages.QueueName, logAPI, logEventCollection);

                            Log4NetDebug($"GetMessagesAndLog: Posted Batch of LogEvents, totalSize: {currentBatchSize}, queue depth: {messageCount + 1}/{depth} (depth at time of entry), Log Events: {logEventCollection.Count()}, time spent: {TimeSpans.ToReadableString(TimeSpans.Floor(watch.Elapsed, 1))}. Batch operation count: {postToLogAPICount}");

                            // The count and the list are reset together, so the next batch starts
                            // empty.
                            currentBatchSize = 0;
                            logEventCollection.Clear();
                        }
                    }
                    else
                    {
                        // One by one method
                        PostLogEventToLogAPI(mQHandler, source.BadMessages.QueueName, logAPI, logEvent, message);
                    }
                }

                // Post what is left of the batch, e.g. when the last message went to backout
                if (logEventCollection.Count > 0)
                {
                    // Items remain here when the pass's last message failed mapping and was
                    // skipped by the continue, so the last-index flush never ran.
                    postToLogAPICount++;
                    PostLogEventsToLogAPI(mQHandler, source.BadMessages.QueueName, logAPI, logEventCollection);
                    logEventCollection.Clear();
                }
            }
            catch (Exception ex)
            {
                // An exception here drops the rest of this pass without rethrowing; unposted batch
                // messages go to the bad-messages queue and the outer loop stops for this run.
                LogError("There is a problem with the Log Event, or sending it to the Log API. The input data may be bad.", ex);

                // Only items still in the list are re-queued. Batches already posted were cleared,
                // so their messages are not sent again.
                foreach (var item in logEventCollection)
                {
                    SendToBackoutQueue(mQHandler, source.BadMessages.QueueName, item.message);
                }

                logEventCollection.Clear();
                _stopFetching = true;
            }

            // Elapsed time is floored before formatting and covers the whole pass, including
            // posts.
            Log4NetDebug($"GetMessagesAndLog, time to read from queue '{getAccessQueue.Name}' and Log all messages to the Log API: {TimeSpans.ToReadableString(TimeSpans.Floor(watch.Elapsed, 1))}");
        }

        private LogEvent CreateLogEvent(MQMessage message, string msgBodyRAW, List<MessageProperty> msgProperties)
        {
            string bodyWithoutExtensions;

            if (msgBodyRAW.ToLower().Contains(" wmb:")) // IBM IS or IBM ACE
            {
                // Remove WMB: Attributes that breaks XML
                bodyWithoutExtensions = Regex.Replace(msgBodyRAW, " wmb:([A-Za-z]{1,}=)", " $1", RegexOptions.IgnoreCase);   // Remove "wmb:" namespace

                // Re-add namespace "wmb"
                bodyWithoutExtensions = Regex.Replace(bodyWithoutExtensions, @" xmlns:wmb=([0-9A-Za-z:\/\/\.]+)>", @" xmlns:wmb=""$1"">", RegexOptions.IgnoreCase); // Re-add namespace
            }
            else // IBM IIB
            {
                // Same two steps with the "mon" prefix. Bodies without " wmb:" take this branch
                // even if they contain no "mon:" either.
                bodyWithoutExtensions = Regex.Replace(msgBodyRAW, " mon:([A-Za-z]{1,}=)", " $1", RegexOptions.IgnoreCase);   // Remove "mon:" namespace

                // Re-add namespace "mon"
                bodyWithoutExtensions = Regex.Replace(bodyWithoutExtensions, @" xmlns:mon=([0-9A-Za-z:\/\/\.]+)>", @" xmlns:mon=""$1"">", RegexOptions.IgnoreCase);  // Re-add namespace
            }

            // PutDateTime's ticks are reused with the kind set to UTC and no conversion. The
            // source's default status code and message type name are passed through.
            var logEvent = Helpers.MessageMappingHelper.CreateLogEvent(bodyWithoutExtensions,
                                                                       new DateTime(message.PutDateTime.Ticks, DateTimeKind.Utc),
                                                                       _wmqSource.DefaultLogStatusCode,
                                                                       _wmqSource.DefaultMessageTypeName);

            // Add Source Id if SourceId is provided otherwise the DEFAULT source id 0 that we be used.
            logEvent.LogAgentValueId = _wmqSource.LogAgentId;

            // This is an exact, case-sensitive match, so only an OriginalMessageTypeName of
            // "Monitoring Event" gets the extra context flag.
            if (logEvent.OriginalMessageTypeName == "Monitoring Event")
            {
                // If this is a monitoring event, then there will/might be a value of Message type name in the Body, extract that...
                logEvent.Context.Add("ExtendedProperties/1.0#MessageTypeExtractFromBody", "true");
            }

            // Add the Message Properties to the Context as "externalProperties"
            if (msgProperties != null)
            {
                if (msgProperties.Count > 0)
                {
                    foreach (var property in msgProperties)
                    {
                        // Each property becomes a context entry whose key is the property name
                        // behind the fixed prefix "IBMMQ.Properties/1.0#".
                        logEvent.Context.Add("IBMMQ.Properties/1.0#" + property.Key, property.Value);
                    }
                }
            }

            return logEvent;
        }

        /// <summary>
        /// Failures here are logged and swallowed, so the caller's loop continues. A message that
        /// cannot be put is left only in the log, with its payload.
        /// </summary>
        private void SendToBackoutQueue(MQHandler mQHandler, string queueName, MQMessage message)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(queueName))
                {
                    mQHandler.PutMessage(queueName, message, mQHandler.GetAccessQueueForPut(queueName));
                }
                else
                {
                    // Rewinds before reading, because the body was already read once while
                    // mapping.
                    message.Seek(0);
                    LogError("There is a problem to Put the message back on queue: " + queueName + ". Payload: '" + message.ReadString(message.MessageLength) + "'");
                }
            }
            catch (Exception ex)
            {
                message.Seek(0);
                LogError("There is a problem to Put the message back on queue: " + queueName + ". Payload: '" + message.ReadString(message.MessageLength) + "'", ex);
            }
        }

        private void PostLogEventsToLogAPI(MQHandler mQHandler, string queueName, LogApiConnectionManager logAPI, List<(MQMessage message, LogEvent logEvent)> logEvents)
        {
            // The events are serialized in list order, and the receipts below are matched back to
            // messages by that order.
            var postResult = logAPI.PostRequest("api/LogEvent/Batch", JsonConvert.SerializeObject(logEvents.Select(l => l.logEvent)));

            // The receipt at index b pairs with logEvents[b]. For example, with receipts [Ok,
            // Error, Ok], only the second message goes to the bad-messages queue.
            if (postResult.StatusCode == HttpStatusCode.OK)
            {
                // Get the Processed status for the received List of Log Events, we need to find out if Some Events need to be resend...
                var logReceipt = JsonConvert.DeserializeObject<List<LogReceipt>>(postResult.Body).Select((a, b) => (logEvents[b].message, a)).Where(l => l.a.Status == LogReceiptStatus.Error);

                if (logReceipt.Count() == 0)
                {
                    Log4NetDebug("Successful post of LogEvents");
                }
                else
                {
                    foreach (var failed in logReceipt)
                    {
                        var message = $"Events could not be logged to the LogAPI, Error: {failed.Item2.ErrorMessage}";
                        LogError(message);
                        SendToBackoutQueue(mQHandler, queueName, failed.Item1);
                    }
                }
            }
            else
            {
                // Any non-OK status re-queues the whole batch, because no per-event receipts are
                // available.
                var message = $"Events could not be logged to the LogAPI, HTTP Error: {postResult.StatusCode}, Response Body: {postResult.Body}";
                LogError(message, postResult.Exception);

                // Send back all messages from this batch operation!  
                foreach (var logEvent in logEvents)
                {
                    SendToBackoutQueue(mQHandler, queueName, logEvent.message);
                }
            }
        }

        /// <summary>
        /// Used when batching is off. An HTTP failure, or a receipt with any status other than Ok,
        /// re-queues this one message.
        /// </summary>
        private void PostLogEventToLogAPI(MQHandler mQHandler, string queueName, LogApiConnectionManager logAPI, LogEvent logEvent, MQMessage message)
        {
            var apiResult = logAPI.PostRequest("api/LogEvent", JsonConvert.SerializeObject(logEvent));

            if (apiResult.StatusCode == HttpStatusCode.OK)
            {
                var logReceipt = JsonConvert.DeserializeObject<LogReceipt>(apiResult.Body);

                if (logReceipt.Status == LogReceiptStatus.Ok)
                {
                    Log4NetDebug("Successful post of LogEvent");
                }
                else
                {
                    var message2 = $"Event could not be logged to the LogAPI, Error: {logReceipt.ErrorMessage}";
                    LogError(message2);
                    SendToBackoutQueue(mQHandler, queueName, message);
                }
            }
            else
            {
                var message2 = $"Event could not be logged to the LogAPI, HTTP Error: {apiResult.StatusCode}, Body: {apiResult.Body}";
                LogError(message2, apiResult.Exception);
                SendToBackoutQueue(mQHandler, queueName, message);
            }
        }

        /// <summary>
        /// Reason code 2033 becomes null, which ends the pass in GetMessagesAndLog. Every other
        /// MQException is rethrown.
        /// </summary>
        private MQMessage GetNextMessage(MQHandler mQHandler, MQQueue getAccessQueue)
        {
            try
            {
                return mQHandler.GetMessage(_wmqSource.Queue, getAccessQueue);
            }
            catch (MQException ex)
            {
                if (ex.ReasonCode == 2033)
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Debug messages are written only when EnableDebugOutput is set. LogError and LogWarning
        /// do not depend on it.
        /// </summary>
        protected void Log4NetDebug(string message)
        {
            if (_extendedSettings.EnableDebugOutput)
            {
                _log.Debug(message);
            }
        }
    }
}
