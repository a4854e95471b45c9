using log4net;
using Microsoft.Azure.EventHubs.Processor;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.LogRestApi;
using Microsoft.Azure.EventHubs;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// The EventProcessor that will eventually process each EventData
    /// that is read from an EventHub instance.
    /// </summary>
    public class AzureEventHubProcessor : IEventProcessor
    {
        /// <summary>
        /// The logger is static, so every partition processor writes through the same log4net
        /// logger, named after this class.
        /// </summary>
        internal static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);

        private ExtendedServiceSettings _settings;
        private AzureEventHubConfiguration _configuration;
        private AzureEventHubHelper _azureEventHubHelper;
        private LogApiConnectionManager _logAPI;
        private Gallerel.Libraries.Core.ExternalLogManager _logManager;
        private Stopwatch checkpointStopWatch;
        private long _count = 0;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="azureEventHubHelper"></param>
        /// <param name="settings"></param>
        /// <param name="configuration"></param>
        /// <param name="currentUser"></param>
        /// <param name="numCreated">The number of EventProcessors that have been created (as part of the EventProcessorHost lifetime).</param>
        public AzureEventHubProcessor(PartitionContext context, AzureEventHubHelper azureEventHubHelper, ref ExtendedServiceSettings settings,
            AzureEventHubConfiguration configuration, string currentUser, int numCreated)
        {
            _settings = settings;
            _configuration = configuration;
            _azureEventHubHelper = azureEventHubHelper;

            // Only one sink is created here: _logManager or _logAPI. OnMessage checks the same
            // UseConfigurationDatabase flag to pick one, so the other field stays null and is
            // never used.
            if (configuration.UseConfigurationDatabase)
            {
                _logManager = GeneralHelper.ConnectToDatabase(currentUser, configuration.ConfigurationDatabaseConnectionString);
            }
            else
            {
                _logAPI = new LogApiConnectionManager(configuration.LogAPI);
            }
        }

        /// <summary>
        /// Close the processor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public Task CloseAsync(PartitionContext context, CloseReason reason)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Open the processor
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public Task OpenAsync(PartitionContext context)
        {
            // The stopwatch starts when the partition is opened. Checkpointing in
            // ProcessEventsAsync happens after every batch, whatever the elapsed time.
            this.checkpointStopWatch = new Stopwatch();
            this.checkpointStopWatch.Start();
            return Task.FromResult<object>(null);
        }

        
        /// <summary>
        /// Called when underlying Event Hub reports an error while receiving events.
        /// </summary>
        /// <param name="context">Partition information for the event hub</param>
        /// <param name="error">The Exception reported by Event Hub</param>
        /// <returns></returns>
        public Task ProcessErrorAsync(PartitionContext context, Exception error)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by processor host to indicate that events are to be processed.
        /// </summary>
        /// <param name="context">Information about the partition</param>
        /// <param name="messages">The batch of events to process</param>
        /// <returns></returns>
        public Task ProcessEventsAsync(PartitionContext context, IEnumerable<EventData> messages)
        {
            // Events are handled one by one, in order. The checkpoint is only requested after the
            // whole batch has been passed to OnMessage.
            foreach (EventData eventData in messages)
            {
                OnMessage(eventData);
            }

            // The checkpoint covers every event in the batch, including ones that were only logged
            // as errors, so those are not read again after a restart.
            return context.CheckpointAsync();
        }

        private void OnMessage(EventData receivedMsg)
        {
            LogEvent _logEvent;
            // This stays null if decoding fails. Deserializing null then throws, and the catch
            // below logs it and returns.
            string incomingMessage = null;
            bool sinkFailed = false;

            try
            {
                incomingMessage = Encoding.UTF8.GetString(receivedMsg.Body.Array, receivedMsg.Body.Offset, receivedMsg.Body.Count);
            }
            catch { }


            try
            {
                try
                {
                    // A JSON literal null gives a null result rather than an exception, which is
                    // why the null check follows.
                    _logEvent = JsonConvert.DeserializeObject<LogEvent>(incomingMessage);
                }
                catch (System.Exception ex)
                {
                    log.Error($"Could not convert JSON to object, moved to DLQ '{ incomingMessage }'", ex);
                    return;
                }

                if (_logEvent == null)
                {
                    log.Error($"The data could not be converted to a LogEvent, check the input!");
                    return;
                }

                try
                {
                    // A LogDateTime equal to DateTimeOffset.MinValue, the default for a missing
                    // date, is rejected. Any later date is accepted.
                    if (_logEvent.LogDateTime > DateTimeOffset.MinValue)
                    {
                        // Replace rules are applied before the event goes to either sink, so both
                        // the database and the API get the rewritten event.
                        GeneralHelper.ApplyReplaceRules(_logEvent, _configuration.ReplaceRules);

                        if (_configuration.UseConfigurationDatabase)
                        {
                            //// Log to database
                            GeneralHelper.LogEventToDatabaseWithRetry(_logManager, null, _logEvent, Guid.NewGuid());

                            // Increase number of logged messages
                            _count++;
                        }
                        else
                        {
                            // Log to Web API
                            var logResponse = _logAPI.LogEvent(_logEvent);

                            // Only an HTTP 200 whose receipt reports Success counts as logged. A
                            // 200 with any other status is logged as an error and not retried.
                            if (logResponse.StatusCode == HttpStatusCode.OK)
                            {
                                var logReceipt = JsonConvert.DeserializeObject<LogReceipt>(logResponse.Body);

                                if (logReceipt.Status == LogReceiptStatus.Ok)
                                {
                                    _count++;
                                }
                                else
                                {
                                    log.Error($"Event could not be logged to the LogAPI, moved to DLQ, Error: {logReceipt.ErrorMessage}");
                                }
                            }
                            else
                            {
                                // A non-200 body may not be JSON, for example when a proxy
                                // answers. Parse failures are ignored, and the error is logged
                                // from the status code and exception alone.
                                LogReceipt logReceipt = null;
                                // If only Proxy then we will have a RAW answer.
                                try
                                {
                                    logReceipt = JsonConvert.DeserializeObject<LogReceipt>(logResponse.Body);
                                }
                                catch { }

                                log.Error($"Event could not be logged to the LogAPI, moved to DLQ, HTTP Error: { logResponse.StatusCode }", logResponse.Exception);
                            }
                        }
                    }
                    else
                    {
                        // The raw message is written as Base64 so that control characters or line
                        // breaks in it cannot break the log line.
                        log.Error($"Event could not be logged to the LogAPI, moved to DLQ, Invalid conversion, LogDateTime is not accepted. The event will not be logged to Gallerel. Base64 '{ Convert.ToBase64String(Encoding.UTF8.GetBytes(incomingMessage)) }'.");
                    }
                }
                catch (System.Exception ex)
                {
                    // Log to log file
                    log.Error("Could not log event, will try again later", ex);
                    // Any sink failure stops the hub helper before rethrowing.
                    _azureEventHubHelper.Stop();
                    // The outer catch below lets this rethrow pass, so the exception leaves
                    // OnMessage and the checkpoint for the batch is not taken.
                    sinkFailed = true;
                    throw;
                }
            }
            catch (Exception ex) when (!sinkFailed)
            {
                // This catches everything not handled above, except the rethrow from the sink
                // failure, and logs the raw message text.
                log.Error($"Overall error, moved to DLQ '{ incomingMessage }'", ex);
            }
        }
    }
}
