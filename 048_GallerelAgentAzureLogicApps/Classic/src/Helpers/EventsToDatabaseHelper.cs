/*
 * Moves Logic Apps diagnostic events from an Event Hub into the agent database in steps that
 * depend on each other. TryGetEventBodyFromEventData turns an event into UTF-8 text, and
 * ConvertEventDataToConsumptionEventHubRecords parses that text into Consumption runtime records.
 * LogConsumptionEventData or LogStandardEventData then stores a record set. Both store paths go
 * through Insert, which compresses the whole set with Compress and writes it as one row.
 * DeserializeCompressed is the inverse of Compress. The settings passed to the constructor are
 * only read, for the connection string and the debug text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

using Azure.Messaging.EventHubs;

using Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;
using Gallerel.Libraries.Azure.Models.ResourceLogs;
using Gallerel.Libraries.Common.Generic;

using Newtonsoft.Json;

using Gallerel.Agent.AzureLogicApps.DAL;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    /// <summary>
    /// Turns the diagnostic log events an Event Hub delivers into records of the agent database:
    /// each event's records are stored GZip-compressed JSON in WorkflowRunRecords, from where they
    /// are sorted into the workflow runs.
    /// </summary>
    internal class EventsToDatabaseHelper : Log4NetHelper
    {
        private readonly ExtendedServiceSettings _settings;
        private readonly SubscriptionSettings _subscriptionSettings;
        private readonly EventHubSettings _eventHubSettings;
        private readonly DbSubscription _dbSubscription;

        public EventsToDatabaseHelper(ref ExtendedServiceSettings settings, SubscriptionSettings subscriptionSettings, EventHubSettings eventHubSettings, DbSubscription dbSubscription)
            : base(settings.EnableDebugOutput, "EventsToDatabaseHelper")
        {
            _settings = settings;
            _subscriptionSettings = subscriptionSettings;
            _eventHubSettings = eventHubSettings;
            _dbSubscription = dbSubscription;
        }

        /// <summary>
        /// The event's body as UTF-8 text.
        /// </summary>
        public string TryGetEventBodyFromEventData(EventData eventData)
        {
            // A null event or a null body gives an empty string rather than null, which
            // ConvertEventDataToConsumptionEventHubRecords then turns into a null result.
            return eventData?.EventBody == null ? string.Empty : Encoding.UTF8.GetString(eventData.EventBody.ToArray());
        }

        /// <summary>
        /// The Logic Apps (Consumption) runtime records of an event body: {"records":[...]}.
        /// </summary>
        public EventHubRecords<WorkflowRuntimeLog> ConvertEventDataToConsumptionEventHubRecords(EventData eventData, string eventBody, SequentialGuid correlationId)
        {
            if (string.IsNullOrWhiteSpace(eventBody))
            {
                // Callers must check for null here, because LogConsumptionEventData reads
                // Records.Count directly.
                return null;
            }

            // Malformed JSON makes JsonConvert throw. The ?. chain lets the debug line report 0
            // when the result or its records are null.
            var records = JsonConvert.DeserializeObject<EventHubRecords<WorkflowRuntimeLog>>(eventBody);
            Log4NetDebug($"{correlationId}: {records?.Records?.Count ?? 0} records in event {eventData?.SequenceNumber} of '{_eventHubSettings.EventHubName}', subscription '{_subscriptionSettings.AzureId}'");
            return records;
        }

        public bool LogConsumptionEventData(EventHubRecords<WorkflowRuntimeLog> eventHubRecords, SequentialGuid correlationId)
        {
            return Insert(eventHubRecords, eventHubRecords.Records.Count, correlationId);
        }

        public bool LogStandardEventData(EventHubRecords<FunctionAppLog> eventHubRecords, SequentialGuid correlationId)
        {
            return Insert(eventHubRecords, eventHubRecords.Records.Count, correlationId);
        }

        private bool Insert<T>(T records, int count, SequentialGuid correlationId)
        {
            // A new DapperContext is built from the connection string on every call, and the whole
            // record set becomes one compressed row. The method returns true whenever the insert
            // does not throw; a database failure comes back as the exception Sync.Run rethrows,
            // never as false.
            Sync.Run(new WorkflowRunRecordsDataAccess(new DapperContext(_settings.MonitorAgentConnectionString)).InsertAsync(Compress(records)));
            Log4NetDebug($"{correlationId}: stored {count} records for subscription '{_dbSubscription?.AzureName ?? _subscriptionSettings.Name}'");
            return true;
        }

        /// <summary>
        /// The value as GZip-compressed UTF-8 JSON.
        /// </summary>
        public static byte[] Compress<T>(T value)
        {
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.None));

            using (var destination = new MemoryStream())
            {
                // The GZipStream must be disposed before ToArray, because disposing writes the
                // last compressed block and the GZip footer. ToArray still works on the
                // MemoryStream after the GZipStream has closed it.
                using (var gzipStream = new GZipStream(destination, CompressionMode.Compress))
                {
                    gzipStream.Write(json, 0, json.Length);
                }

                return destination.ToArray();
            }
        }

        /// <summary>
        /// The value Compress wrote; no bytes give a new T.
        /// </summary>
        public static T DeserializeCompressed<T>(byte[] bytes) where T : new()
        {
            // Null or zero-length input gives a fresh T, such as an empty record set, instead of
            // an error. Bytes that are not GZip make the GZipStream throw InvalidDataException
            // while they are read.
            if (bytes == null || bytes.Length == 0)
            {
                return new T();
            }

            using (var source = new MemoryStream(bytes))
            using (var gzipStream = new GZipStream(source, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzipStream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }
}
