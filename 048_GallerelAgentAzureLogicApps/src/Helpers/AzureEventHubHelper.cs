/*
 * Reads events from an Event Hub through the Event Processor SDK and writes the records they carry
 * to the database through EventsToDatabaseHelper. TryToStartConnectionAsync builds the
 * EventProcessorClient over a blob container, registers three handlers and starts processing.
 * ProcessEventHandler passes each event to OnMessage, which skips FunctionAppLogs bodies, converts
 * the rest to consumption records and logs them. Each partition is checkpointed at most once per
 * ten minutes, and only after an event is handled successfully. Stop halts the processor and
 * removes the handlers, so it must follow a successful start.
 */
using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Consumer;
using Azure.Messaging.EventHubs.Primitives;
using Azure.Messaging.EventHubs.Processor;
using Azure.Messaging.EventHubs.Producer;
using Azure.Storage.Blobs;
using Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;


namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    /// <summary>
    /// This class will be responsible to all the Integration with the EventHub by the EventProcessor SDK
    /// </summary>
    internal class AzureEventHubHelper : Log4NetHelper
    {
        /// <summary>
        /// Starting value for every partition's checkpoint time, set ten minutes before
        /// construction so the first successful event on each partition checkpoints at once.
        /// </summary>
        private DateTime _lastCheckpointDateTime;
        /// <summary>
        /// Time of the last checkpoint per partition id; the SDK can run the event handler for
        /// several partitions at the same time, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> _lastCheckpointByPartition = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Assigned only by TryToStartConnectionAsync; Stop and UnregisterHandlers dereference it
        /// and need that start to have run.
        /// </summary>
        private EventProcessorClient processor;
        private Models.ExtendedServiceSettings _settings;
        private readonly DbSubscription _dbSubscription;
        private readonly SubscriptionSettings _subscriptionSettings;

        /// <summary>
        /// Does body extraction, conversion to records and the database writes that this class
        /// drives.
        /// </summary>
        private readonly EventsToDatabaseHelper _eventsToDatabaseHelper;

        /// <summary>
        /// Logs the consumption based event records (custom events from logic app) through the events to database helper.
        /// </summary>
        private bool TryToLogConsumptionEventData(SequentialGuid correlationId, Gallerel.Libraries.Azure.Models.ResourceLogs.EventHubRecords<WorkflowRuntimeLog> eventHubRecords)
        {
            // Any exception becomes false, which a caller can treat like a failed write and so
            // withhold the checkpoint.
            try
            {
                return _eventsToDatabaseHelper.LogConsumptionEventData(eventHubRecords, correlationId);
            }
            catch (Exception exception)
            {
                _log.Error("Encountered a problem while trying to log consumption based LogEventData", exception);
            }
            return false;
        }


        /// <summary>
        /// Logs the standard based event records (custom events from logic app) through the events to database helper.
        /// </summary>
        private bool TryToLogStandardEventData(SequentialGuid correlationId, Gallerel.Libraries.Azure.Models.ResourceLogs.EventHubRecords<FunctionAppLog> eventHubRecords)
        {
            // Same pattern as the consumption variant: an exception is logged and reported as
            // false.
            try
            {
                return _eventsToDatabaseHelper.LogStandardEventData(eventHubRecords, correlationId);
            }
            catch (Exception exception)
            {
                _log.Error("Encountered a problem while trying to log standard based LogEventData", exception);
            }
            return false;
        }

        public Models.Settings.EventHubSettings EventHubSettings { get; set; }

        public AzureEventHubHelper(
            ref Models.ExtendedServiceSettings settings,
            SubscriptionSettings subscriptionSettings,
            EventHubSettings eventHubSettings,
            string currentUser,
            DbSubscription dbSubscription)
            : base(settings.EnableDebugOutput, "AzureEventHubHelper")
        {
            _settings = settings;
            this.EventHubSettings = eventHubSettings;
            _dbSubscription = dbSubscription;
            _subscriptionSettings = subscriptionSettings;

            // The settings field, not the constructor argument, is passed by reference, so both
            // helpers share one reference to it.
            _eventsToDatabaseHelper = new EventsToDatabaseHelper(ref _settings, this._subscriptionSettings, this.EventHubSettings, this._dbSubscription);

            // Ten minutes back means "now minus ten minutes" at the first event is already later,
            // so the first success triggers a checkpoint.
            _lastCheckpointDateTime = DateTime.Now.AddMinutes(-10);


        }

        /// <summary>
        /// Can throw exceptions
        /// </summary>
        internal async Task TryToStartConnectionAsync()
        {
            try
            {
                // "$Default" is the consumer group every Event Hub has, so no extra group needs to
                // be created.
                var consumerGroup = "$Default";

                // The blob container stores the processor's checkpoints and partition ownership.
                var storageClient = new BlobContainerClient(EventHubSettings.StorageConnectionString, EventHubSettings.StorageContainerName);

                // Caching and an optional proxy are set before the client is built, because the
                // options are fixed once the client exists.
                var options = CreateEventProcessorClientOptions(this.EventHubSettings.WebProxy);
                processor = new EventProcessorClient(
                    storageClient, consumerGroup, EventHubSettings.EventHubConnectionString, EventHubSettings.EventHubName, options);


                // The handlers must be attached before StartProcessingAsync, which does not start
                // without event and error handlers.
                processor.ProcessEventAsync += this.ProcessEventHandler;
                processor.ProcessErrorAsync += this.ProcessErrorHandler;
                processor.PartitionInitializingAsync += this.InitializeEventHandler;


                var startProcessingTask = processor.StartProcessingAsync();

                // Polls every 10 ms until the start task leaves WaitingForActivation, so its
                // outcome can be checked here rather than lost.
                do
                {
                    await Task.Delay(10);
                } while (startProcessingTask.Status == TaskStatus.WaitingForActivation);



                // On failure the settings are marked invalid before the exception leaves, so
                // callers can see the hub is unusable.
                if (startProcessingTask.Status == TaskStatus.Faulted || startProcessingTask.Exception != null)
                {
                    var msg = "There is a problem to start the connection with the Event Hub: '" + EventHubSettings.EventHubName + "', Storage: '" + EventHubSettings.StorageContainerName + "'";

                    this.EventHubSettings.IsValid = false;

                    // If the task is faulted but has no exception, a plain exception is thrown
                    // from this line instead; either way the general catch below logs it again and
                    // rethrows.
                    var ex = startProcessingTask.Exception ?? throw new Exception("Processing Task is in faulted status");
                    _log.Error(msg, ex);

                    throw ex;
                }


                // Reached only when the start task did not fault.
                this.EventHubSettings.IsValid = true;

            }
            catch (FormatException ex)
            {
                // Only a FormatException gets the malformed-connection-string message; every other
                // failure, including the rethrown start exception, takes the generic branch.
                this.ValidateEventHubSettingsAndLogError(ex, $"There is a problem to start the event hub connection due to a malformed connection string ({ex.Source}).Please review the connection strings in use");
                throw;
            }
            catch (Exception ex)
            {
                this.ValidateEventHubSettingsAndLogError(ex, $"There is a problem to start the event hub connection");
                throw;
            }
        }

        /// <summary>
        /// Set EventHub setting to IsValid to false
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msg"></param>
        private void ValidateEventHubSettingsAndLogError(Exception ex, string msg)
        {
            // EventHubSettings is a public settable property, and a null value could itself be
            // what failed in the try block, so it is checked before use.
            if (EventHubSettings != null)
                this.EventHubSettings.IsValid = false;

            _log.Error(msg, ex);
        }


        /// <summary>
        /// Method that will handle the stopping of the listening process.
        /// </summary>
        internal void Stop()
        {

            // Throws if EventHubSettings is null or if TryToStartConnectionAsync never created the
            // processor.
            var stopMessage = "Stopping the Event Hub " + EventHubSettings.EventHubName;
            if (_settings.IsUserInteractive)
                Console.WriteLine(stopMessage);

            Log4NetDebug(stopMessage);

            this.StopProcessingAndClosing();


            return;
        }

        private void StopProcessingAndClosing()
        {
            if (_settings.IsUserInteractive)
                Console.WriteLine("Start to stop Event hub processor");

            Log4NetDebug("Start to stop Event hub processor");

            // Blocks the caller until the processor has stopped. Handlers are removed only
            // afterwards, so events still in flight reach them.
            this.processor.StopProcessingAsync().GetAwaiter().GetResult();

            UnregisterHandlers();
            Log4NetDebug("Event hub processor Stopped");
        }


        /// <summary>
        /// Processes the event data and logs the records it contains
        /// </summary>
        /// <param name="eventData"></param>
        private bool OnMessage(EventData eventData)
        {
            try
            {
                // Returns true when the event is done with, either logged or deliberately skipped.
                // Returns false when it failed, which stops the caller from checkpointing for it.
                Log4NetDebug("New Event from the EventHub,  EventDataMessageId: " + eventData.MessageId);

                // One correlation id ties the conversion and the database write of this event
                // together.
                var correlationId = SequentialGuid.NewSequentialGuid();

                var eventBody = _eventsToDatabaseHelper.TryGetEventBodyFromEventData(eventData);

                // This part will skip the logging of messages containing FunctionAppLogs
                var isSpecialCasesForExcludeWords = eventBody.Contains("FunctionAppLogs");
                // Returning true lets the event count toward a checkpoint even though nothing was
                // written.
                if (isSpecialCasesForExcludeWords)
                {
                    Log4NetDebug("Skipped FunctionAppLogs record. Body: " + eventBody);
                    return true;
                }

                // A null result, null Records or an empty list all fall to the else branch, which
                // only logs the raw event.
                var eventHubRecord = _eventsToDatabaseHelper.ConvertEventDataToConsumptionEventHubRecords(eventData, eventBody, correlationId);
                if (eventHubRecord != null && eventHubRecord.Records != null && eventHubRecord.Records.Count > 0)
                {
                    return TryToLogConsumptionEventData(correlationId, eventHubRecord);
                }
                else
                {
                    // Counted as handled so an event with no records does not hold back the
                    // checkpoint.
                    this.Log(eventData);
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Covers conversion errors and a null body reaching Contains; false keeps this
                // event from triggering a checkpoint.
                _log.Fatal("There is a problem while trying to convert EventData To EventHubRecords. Pending a retry operation", ex);
                return false;
            }
        }

        private void Log(EventData eventData)
        {
            try
            {
                // Serialization can throw on the event's content, so it has its own try to keep a
                // logging failure from reaching OnMessage.
                Log4NetDebug($"EventData does not contain any EventHubRecords {JsonConvert.SerializeObject(eventData, Formatting.None)}");
            }
            catch (Exception ex)
            {
                this._log.Error("There is a problem with Serialize eventData Object", ex);
            }
        }

        private EventProcessorClientOptions CreateEventProcessorClientOptions(string webProxy = null)
        {
            // CacheEventCount is how many events the SDK hands out per read from its buffer;
            // PrefetchCount is how many it fetches ahead from the service.
            EventProcessorClientOptions options = new EventProcessorClientOptions
            {
                CacheEventCount = 100,
                PrefetchCount = 300
            };

            // The SDK applies a proxy only with the WebSockets transport, so setting a proxy also
            // switches the transport from plain AMQP.
            if (!string.IsNullOrWhiteSpace(webProxy))
            {
                this.Log4NetDebug("WebProxy is set to '" + webProxy + "', use TransportType = EventHubsTransportType.AmqpWebSockets");
                options.ConnectionOptions = new EventHubConnectionOptions
                {
                    TransportType = EventHubsTransportType.AmqpWebSockets,
                    Proxy = new WebProxy(webProxy)
                };
            }

            return options;
        }


        private EventHubProducerClient GetEventHubProducerClient()
        {
            // Builds a new producer for the same hub and connection string on each call; the
            // caller owns and must dispose it.
            return new EventHubProducerClient(EventHubSettings.EventHubConnectionString, EventHubSettings.EventHubName);
        }

        private async Task<Task> ProcessEventHandler(ProcessEventArgs eventArgs)
        {

            try
            {
                // Once the processor is stopping, the event is neither handled nor checkpointed,
                // so it is read again on the next start.
                var isCancellationRequested = eventArgs.CancellationToken.IsCancellationRequested;
                if (isCancellationRequested)
                {
                    Log4NetDebug($"Skipped to Update the Checkpoint as the CancellationToken is set. {eventArgs.Data?.SequenceNumber}, from Event Hub {EventHubSettings.EventHubName} was received on partition: '{eventArgs.Partition?.PartitionId}', SubscriptionId (AzureId): {this._subscriptionSettings.AzureId}");

                    return Task.CompletedTask;
                }


                // Writes the information about the message to the debug log
                var debugOutputMessage = "Start to process incoming eventArgs from the Event Hub " + EventHubSettings.EventHubName + ". Subscription (AzureId): " + this._subscriptionSettings.AzureId + ".";
                this.Log4NetDebug(debugOutputMessage);

                // HasEvent is false when the SDK calls the handler without data; this is logged
                // and nothing is checkpointed.
                if (eventArgs.HasEvent)
                {

                    this.Log4NetDebug("Event data received, " + debugOutputMessage);


                    var processPartition = eventArgs.Partition.PartitionId;



                    this.Log4NetDebug($"Message information about a Run: '{eventArgs.Data.SequenceNumber}' from Event Hub {EventHubSettings.EventHubName} was received on partition: '{processPartition}', SubscriptionId (AzureId): {this._subscriptionSettings.AzureId}");

                    // Runs synchronously on the SDK's handler call, so the next event on this
                    // partition waits until it returns.
                    var isMessagePassed = this.OnMessage(eventArgs.Data);

                    if (isMessagePassed)
                    {
                        // Each partition keeps its own timestamp, so a checkpoint written for
                        // one partition does not postpone checkpoints on other partitions.
                        // Events handled since the last checkpoint are read again after a
                        // restart.
                        if (DateTime.Now.AddMinutes(-10) > _lastCheckpointByPartition.GetOrAdd(processPartition, _lastCheckpointDateTime))
                        {
                            // Example: construction at 12:00 gives a seed of 11:50. A success at
                            // 12:01 checkpoints, since 11:51 is after 11:50. At 12:05 it skips,
                            // since 11:55 is before 12:01. At 12:12 it checkpoints again. The
                            // checkpoint records this event's position.
                            await eventArgs.UpdateCheckpointAsync(eventArgs.CancellationToken);
                            // Updated only after the checkpoint call returns. If it throws, the
                            // catch below logs it and the next success on this partition tries
                            // again.
                            _lastCheckpointByPartition[processPartition] = DateTime.Now;
                            this.Log4NetDebug($"Update Checkpoint after logging operation. {eventArgs.Data.SequenceNumber}");

                        }
                    }
                    else
                    {
                        // No checkpoint is written for a failed event. A later successful event on
                        // the same partition can still checkpoint a position past it.
                        this.Log4NetDebug($"Skipped Update Checkpoint after logging operation. {eventArgs.Data.SequenceNumber} from Event Hub {EventHubSettings.EventHubName} was received on partition: '{processPartition}', SubscriptionId (AzureId): {this._subscriptionSettings.AzureId}");

                    }

                }
                else
                {
                    this._log.Fatal("eventArgs.Data is NULL - this , SubscriptionId (AzureId): " + this._subscriptionSettings.AzureId);
                }



            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so one bad event does not reach the
                // processor.
                _log.Error($"EventHub event handler failed to process events. Exception: {ex}");
                if (_settings.IsUserInteractive)
                    Console.WriteLine("ProcessEventHandler - CatchBlock. Exception: {0}", ex);
            }


            return Task.CompletedTask;
        }
        private Task ProcessErrorHandler(ProcessErrorEventArgs eventArgs)
        {
            try
            {

                Log4NetDebug($"ProcessErrorHandler Trying to log an exception from the event hub");

                // Exception is dereferenced directly; an exception thrown here falls to the catch
                // below. PartitionId can be empty for errors that are not tied to a partition.
                this._log.Error("Error in the EventProcessorClient: Partition '" + eventArgs.PartitionId + "': an unhandled exception was encountered; Operation '" + eventArgs.Operation + "'; Exception: " + eventArgs.Exception.Message);

                if (_settings.IsUserInteractive)
                {
                    Console.WriteLine("Error in the EventProcessorClient");
                    Console.WriteLine("Partition '" + eventArgs.PartitionId + "': an unhandled exception was encountered.");
                    Console.WriteLine("Operation '" + eventArgs.Operation + "'" );
                    Console.WriteLine("Event Hub exception received: {0}", eventArgs.Exception.Message);
                }

            }
            catch (Exception ex)
            {

                _log.Error($"ProcessErrorHandler - CatchBlock. Exception: {ex}");

                if (_settings.IsUserInteractive)
                    Console.WriteLine("ProcessErrorHandler - CatchBlock. Exception:: {0}", ex);
            }
            return Task.CompletedTask;
        }

        // Sets the default starting position used when no checkpoint exists for the partition.
        private Task InitializeEventHandler(PartitionInitializingEventArgs args)
        {
            try
            {
                var cancellationRequested = args.CancellationToken.IsCancellationRequested;
                if (cancellationRequested)
                {
                    return Task.CompletedTask;
                }

                Console.WriteLine("Initialize partition: " + args.PartitionId);
                // Used only when the blob store holds no checkpoint for the partition, so events
                // enqueued before this moment on a new partition are never read.
                EventPosition startingPosition = EventPosition.FromEnqueuedTime(DateTimeOffset.UtcNow);
                args.DefaultStartingPosition = startingPosition;

            }
            catch (Exception ex)
            {
                // The default position stays unset on error, so the SDK falls back to its own
                // default for that partition.
                Console.WriteLine("InitializeEventHandler - Error occurred while trying to requesting a default starting point for the partition when no checkpoint is found. Exception:: {0}", ex);
                _log.Error("Error occurred while trying to requesting a default starting point for the partition when no checkpoint found");
            }
            return Task.CompletedTask;
        }
        private void UnregisterHandlers()
        {
            // Each handler removed here is one attached in TryToStartConnectionAsync, so a later
            // start on the same instance can attach them again.
            this.processor.ProcessEventAsync -= this.ProcessEventHandler;
            this.processor.ProcessErrorAsync -= this.ProcessErrorHandler;
            this.processor.PartitionInitializingAsync -= this.InitializeEventHandler;

        }
    }
}
