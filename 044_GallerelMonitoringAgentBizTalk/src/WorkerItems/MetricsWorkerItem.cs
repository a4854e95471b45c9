/*
 * Runs on each timer tick and moves the newest health samples from the shared per-counter history
 * queues into the ValueMetrics graph buffers on _sourceManager, always under
 * _sourceManager.PerformanceCountersLock. Before that it can stop early on a standby cluster node,
 * move old Metrics.json throttling data into the database once, and refresh the metrics manager
 * for the local time zone. After the buffers are updated it evicts idle counters. At most once a
 * minute it saves the throttling buffers as hourly maxima through _metricsManager, and it writes
 * the full snapshot to Metrics.json unless High Availability is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Service.Contracts;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    public class MetricsWorkerItem : WorkItem
    {
        private readonly Models.ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        private readonly MetricsManager _metricsManager;
        /// <summary>
        /// Stops a Run from starting while an earlier one is still going; it is set before the try
        /// block and cleared in its finally, so early returns inside the try also clear it.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Starts at construction time, so the first save happens on the first Run that is more
        /// than one minute after the item was created.
        /// </summary>
        private DateTime _lastSave = DateTime.UtcNow;

        /// <summary>
        /// The settings argument is cast to ExtendedServiceSettings, so any other IServiceSettings
        /// implementation throws InvalidCastException here; the ref arguments are only read and
        /// stored.
        /// </summary>
        internal MetricsWorkerItem(ref SourceManager sourceManager, ref MetricsManager metricsManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, null)
        {
            WorkItemName = "MetricsWorkerItem";

            _sourceManager = sourceManager;
            _metricsManager = metricsManager;
            _settings = (Models.ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Writes only while DebugFlag.DebugMode is on; errors go straight through LogError and are
        /// written either way.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
            {
                Log(msg);
            }
        }

        // Keep snapshots in memory that are used for Graph endpoint
        protected override void Run()
        {
            // Returns before the try, so an overlapping call leaves _isRunning as the running call
            // set it.
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;

            try
            {
                // Check if HA mode is enabled and verify this node is the active master before collecting metrics
                if (_settings.HighAvailability && _settings.UseMonitorAgentDatabase)
                {
                    // IsActiveMasterNode returns true when the check itself fails, so a node that
                    // cannot learn its role still collects. The return below still runs the
                    // finally, which clears _isRunning.
                    if (!IsActiveMasterNode())
                    {
                        LogDebug("This node is in standby mode. Metrics collection skipped.");
                        return;
                    }
                    LogDebug("This node is the active master. Proceeding with metrics collection.");
                }

                // Check if we should attempt to migrate data from Metrics.json to database on service startup
                if (_settings.UseMonitorAgentDatabase && _metricsManager != null && _metricsManager.TestConnection())
                {
                    // Called on every Run while the database is reachable; the file-exists and
                    // archived-file checks inside it make later calls return early once a
                    // migration has archived the file.
                    AttemptMetricsJsonMigrationIfNeeded();
                }

                var executionTime = new Stopwatch();
                executionTime.Start();

                // A failed Refresh is only logged, so the in-memory graph update below still runs
                // when the database is unhealthy.
                if (_metricsManager != null && _metricsManager.TestConnection())
                {
                    try
                    {
                        var timeZone = _metricsManager.GetTimeZone(System.TimeZone.CurrentTimeZone.StandardName);
                        _metricsManager.Refresh(timeZone);
                    }
                    catch (Exception ex)
                    {
                        LogError("Failed to archive metrics data to database. TimeZone Standard Name: '" + System.TimeZone.CurrentTimeZone.StandardName + "'.", ex);
                    }
                }

                // Update internal Graph array
                // Fill buffer from snapshot that contains latest values

                // SUSPENDED INSTANCES
                var instancesStatistics = _sourceManager.GetInstancesMetrics();

                // Each service id gets its own queue of capacity 300, created the first time that
                // id appears; the lock is taken per statistic because the dictionary is shared
                // with other users of PerformanceCountersLock.
                foreach (InstancesStatistic instancesStatistic in instancesStatistics)
                {
                    Guid serviceId = instancesStatistic.ServiceId;

                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        if (!_sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.ContainsKey(serviceId))
                        {
                            _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.Add(serviceId, new Libraries.Models.Generic.Queues.FixedSizedQueue<IStatistic>(300));
                        }

                        _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory[serviceId].Enqueue(instancesStatistic);
                    }
                }

                KeyValuePair<Guid, Libraries.Models.Generic.Queues.FixedSizedQueue<IStatistic>>[] dictionarySuspendedInstanceSafeCopy;


                lock (_sourceManager.PerformanceCountersLock)
                {
                    // ToArray copies the entries under the lock so the loop below does not
                    // enumerate a dictionary that another thread, or the cleanup step, may change.
                    // The queues inside are still shared objects, which is why each PushData takes
                    // the lock again.
                    dictionarySuspendedInstanceSafeCopy = _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.ToArray();
                }


                foreach (var item in dictionarySuspendedInstanceSafeCopy)
                {
                    // Services whose queue is empty are skipped; otherwise the newest sample's
                    // LogDateTime is passed as the time of the push.
                    IStatistic lastData = item.Value.GetLastOrDefault();

                    if (lastData != null)
                    {
                        lock (_sourceManager.PerformanceCountersLock)
                        {
                            // The metrics entry is created lazily, on the first Run that finds a
                            // sample for that key.
                            if (!_sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics.ContainsKey(item.Key))
                            {
                                _sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics.Add(item.Key, new ValueMetrics());
                            }

                            _sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics[item.Key].PushData(item.Value, lastData.LogDateTime);
                        }
                    }
                }

                // THROTTLING
                KeyValuePair<string, Libraries.Models.Generic.Queues.FixedSizedQueue<IStatistic>>[] dictionaryThrottlingSafeCopy;


                lock (_sourceManager.PerformanceCountersLock)
                {
                    // Run never adds to ThrottlingLastHistory; it only reads it here and prunes it
                    // in CleanupStalePerformanceCounters, so keys appear here only once samples
                    // for them have been queued.
                    dictionaryThrottlingSafeCopy = _sourceManager._performanceCountersMetrics.ThrottlingLastHistory.ToArray();
                }


                foreach (var item in dictionaryThrottlingSafeCopy)
                {
                    IStatistic lastData = item.Value.GetLastOrDefault();

                    if (lastData != null)
                    {
                        lock (_sourceManager.PerformanceCountersLock)
                        {
                            if (!_sourceManager._performanceCountersMetrics.ThrottlingMetrics.ContainsKey(item.Key))
                            {
                                _sourceManager._performanceCountersMetrics.ThrottlingMetrics.Add(item.Key, new ValueMetrics());
                            }

                            _sourceManager._performanceCountersMetrics.ThrottlingMetrics[item.Key].PushData(item.Value, lastData.LogDateTime);

                        }
                    }
                }

                // SPOOL
                IStatistic spoolLastData;
                lock (_sourceManager.PerformanceCountersLock)
                {                   
                    // Spool and tracking data each have a single history queue, not a dictionary
                    // per counter. The save block later treats a LastUpdated still at
                    // DateTime.MinValue as "no data yet".
                    spoolLastData = _sourceManager._performanceCountersMetrics.SpoolHistory.GetLastOrDefault();
                }

                if (spoolLastData != null)
                {
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        _sourceManager._performanceCountersMetrics.SpoolMetrics.PushData(_sourceManager._performanceCountersMetrics.SpoolHistory, spoolLastData.LogDateTime);
                    }
                }

                // TRACKING DATA
                IStatistic trackingLastData;
                lock (_sourceManager.PerformanceCountersLock)
                {                   
                    trackingLastData = _sourceManager._performanceCountersMetrics.TrackingDataHistory.GetLastOrDefault();
                }

                if (trackingLastData != null)
                {
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        _sourceManager._performanceCountersMetrics.TrackingDataMetrics.PushData(_sourceManager._performanceCountersMetrics.TrackingDataHistory, trackingLastData.LogDateTime);
                    }
                }

                // Evict in-memory entries that no longer correspond to an active counter, so the dictionaries
                // stay bounded over time instead of growing with every throttling/suspended-instance counter ever seen.
                CleanupStalePerformanceCounters();

                // The test is strict: with _lastSave at 12:00:00, a Run at 12:01:00 does not save
                // but one at 12:01:01 does. The real gap between saves is therefore one minute
                // plus up to one Run interval.
                DateTime timeStamp = DateTime.UtcNow;
                // Save data every minute
                if (_lastSave.AddMinutes(1) < timeStamp)
                {
                    // The snapshot holds throttling, spool and tracking data only; the
                    // suspended-instance metrics stay in memory for the graphs.
                    var graphSnapshot = new MetricsModel();

                    // THROTTLING
                    KeyValuePair<string, ValueMetrics>[] dictionaryThrottlingSafeCopy2;

                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        dictionaryThrottlingSafeCopy2 = _sourceManager._performanceCountersMetrics.ThrottlingMetrics.ToArray();
                    }

                    foreach (var item in dictionaryThrottlingSafeCopy2)
                    {
                        var itemInFile = new MetricsInFile
                        {
                            Name = item.Key,
                            Throttling = new ThrottlingMetricsInFile(item.Value),
                        };

                        graphSnapshot.Metrics.Add(itemInFile);
                    }


                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        ValueMetrics spoolMetrics = _sourceManager._performanceCountersMetrics.SpoolMetrics;

                        // Spool and TrackingData are left unassigned on the snapshot when their
                        // buffers have never been updated.
                        if (spoolMetrics.LastUpdated > DateTime.MinValue)
                        {
                            graphSnapshot.Spool = new SpoolMetricsInFile(spoolMetrics);
                        }

                        ValueMetrics trackingMetrics = _sourceManager._performanceCountersMetrics.TrackingDataMetrics;
                        if (trackingMetrics.LastUpdated > DateTime.MinValue)
                        {
                            graphSnapshot.TrackingData = new TrackingDataMetricsInFile(trackingMetrics);
                        }
                    }

                    // SUSPENDED INSTANCES are not persisted
                    bool databasePersistenceSucceeded = false;

                    // Primary strategy: Persist throttling metrics to database when available
                    if (_settings.UseMonitorAgentDatabase && _metricsManager != null)
                    {
                        if (_metricsManager.TestConnection())
                        {
                            // The snapshot array taken above is used, so the database receives the
                            // same counters as the file.
                            databasePersistenceSucceeded = PersistThrottlingMetricsToDatabase(dictionaryThrottlingSafeCopy2, timeStamp);

                            if (!databasePersistenceSucceeded)
                            {
                                LogError("Failed to persist throttling metrics to the monitoring database. Metrics.json will still be updated when not running in High Availability mode.");
                            }
                        }
                        else
                        {
                            LogError("Monitoring database connection test failed. Metrics.json will still be updated when not running in High Availability mode.");
                        }
                    }

                    // Fallback/Compatibility: Always persist to file when NOT in High Availability mode
                    // When HA is enabled, skip file persistence and rely 100% on database
                    if (!_settings.HighAvailability)
                    {
                        try
                        {
                            SourceManager.WriteToMetricsFileJson(graphSnapshot);
                        }
                        catch (Exception jsonEx)
                        {
                            // The rethrow goes to the outer catch and skips the _lastSave update,
                            // so the next Run tries the whole save again at once instead of a
                            // minute later.
                            LoadAndLogNewtonsoftAssembly(graphSnapshot, jsonEx); // helpful diagnostics
                            throw;
                        }

                        LogDebug("Metrics persisted to Metrics.json (agent installation directory)");
                    }
                    else if (!databasePersistenceSucceeded)
                    {
                        // High Availability mode but database persistence failed - this is a critical failure
                        LogError("High Availability mode requires database persistence, but it failed. Metrics data could not be saved.");
                    }

                    // Updated even when the database write failed, so a failed database save is
                    // not retried until the next minute.
                    _lastSave = timeStamp;
                }

                // Reached only when no exception and no standby return happened, so those Runs log
                // no timing.
                LogDebug($"Time used to archive graph data {executionTime.Elapsed.TotalMilliseconds} ms");

                executionTime.Stop();
            }
            catch (Exception ex)
            {
                LogError("Failed to archive graph data", ex);
            }
            finally
            {
                _isRunning = false;
            }
        }

        // Log Newtonsoft type/assembly info to aid debugging when a runtime MethodAccessException occurs
        private void LoadAndLogNewtonsoftAssembly<T>(T settingsModel, Exception ex)
        {
            // JObject.FromObject serializes the model, so t is the JObject type of the
            // Newtonsoft.Json assembly that actually loaded at runtime. That is the assembly whose
            // name and location are then logged.
            System.Type t = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel).GetType();
            System.Reflection.Assembly asm = t.Assembly;

            var info = new System.Text.StringBuilder();
            info.AppendLine("o type:             " + t.FullName);
            info.AppendLine("o assembly:         " + asm.FullName);
            info.AppendLine("o assembly location:" + asm.Location);
            info.AppendLine();

            // The Newtonsoft.Json that JToken actually binds to at runtime
            System.Reflection.Assembly jtokenAssembly = typeof(Newtonsoft.Json.Linq.JToken).Assembly;
            info.AppendLine("JToken assembly:    " + jtokenAssembly.FullName);
            info.AppendLine("JToken location:    " + jtokenAssembly.Location);
            info.AppendLine("File version:       " + System.Diagnostics.FileVersionInfo.GetVersionInfo(jtokenAssembly.Location).FileVersion);
            info.AppendLine($"Loaded from GAC:    {jtokenAssembly.GlobalAssemblyCache} (an older 13.0.x in the GAC wins over the shipped copy; all share AssemblyVersion 13.0.0.0)");
            info.AppendLine();

            // Also log which assembly supplied the Formatting type for comparison
            info.AppendLine("Formatting assembly:" + typeof(Newtonsoft.Json.Formatting).Assembly.FullName);
            info.AppendLine("Formatting location:" + typeof(Newtonsoft.Json.Formatting).Assembly.Location);

            // GetMethod also finds inherited public methods, so this reports whether the runtime
            // JObject type has a public ToString that takes exactly one Formatting argument.
            System.Reflection.MethodInfo methodInfo = t.GetMethod("ToString", new Type[] { typeof(Newtonsoft.Json.Formatting) });

            info.AppendLine();
            info.AppendLine($"Method found:       {(methodInfo != null)}");
            info.AppendLine($"Method:             {methodInfo}");

            LogError("Failed to write Metrics.json due to incompatible Newtonsoft.Json versions. " + info.ToString() + ". Origin exception: ", ex);
        }

        // Idle timeouts for the in-memory performance counter dictionaries. Counters that stop being reported
        // keep their map entries forever otherwise.
        internal static readonly TimeSpan ThrottlingIdleTimeToLive = TimeSpan.FromHours(48);
        /// <summary>
        /// Both cutoffs are taken from DateTime.UtcNow and compared with each sample's LogDateTime.
        /// For example, a throttling counter last logged at 10:00 is evicted by the first cleanup
        /// after 10:00 two days later, and a suspended-instance entry after seven days.
        /// </summary>
        internal static readonly TimeSpan SuspendedInstancesIdleTimeToLive = TimeSpan.FromDays(7);

        /// <summary>
        /// Removes dictionary entries (and their history queues) whose last sample is older than <paramref name="cutoff"/>.
        /// Empty history queues are treated as stale too.
        /// Caller must hold the performance counters lock.
        /// </summary>
        internal static List<TKey> RemoveStaleEntries<TKey, TMetrics>(
            Dictionary<TKey, Libraries.Models.Generic.Queues.FixedSizedQueue<IStatistic>> history,
            Dictionary<TKey, TMetrics> metrics,
            DateTime cutoff)
        {
            // ToList makes the key list complete before anything is removed, because removing from
            // a Dictionary while enumerating it throws InvalidOperationException. The test is
            // strict: with cutoff 10:00, a last sample at 09:59 is removed and one at exactly
            // 10:00 is kept. Only keys present in history are looked at, so a metrics entry with
            // no history entry is never removed here. Dictionary.Remove on a missing key returns
            // false and does not throw.
            List<TKey> stale = history
                .Where(kv =>
                {
                    IStatistic last = kv.Value.GetLastOrDefault();
                    return last == null || last.LogDateTime < cutoff;
                })
                .Select(kv => kv.Key)
                .ToList();

            foreach (TKey key in stale)
            {
                history.Remove(key);
                metrics.Remove(key);
            }

            return stale;
        }

        /// <summary>
        /// Both pairs are pruned under one lock acquisition, so a reader holding the lock never
        /// sees a history entry removed without its metrics entry.
        /// </summary>
        private void CleanupStalePerformanceCounters()
        {
            DateTime now = DateTime.UtcNow;
            Models.BizTalkPerformanceCounters counters = _sourceManager._performanceCountersMetrics;

            lock (_sourceManager.PerformanceCountersLock)
            {
                RemoveStaleEntries(counters.ThrottlingLastHistory, counters.ThrottlingMetrics, now - ThrottlingIdleTimeToLive);
                RemoveStaleEntries(counters.SuspendedInstancesLastHistory, counters.SuspendedInstancesMetrics, now - SuspendedInstancesIdleTimeToLive);
            }
        }

        /// <summary>
        /// Persists throttling metrics to the database with MaxHourly aggregation
        /// </summary>
        /// <returns>True if persistence succeeded, false if it failed</returns>
        private bool PersistThrottlingMetricsToDatabase(KeyValuePair<string, ValueMetrics>[] throttlingMetricsSnapshot, DateTime currentTime)
        {
            try
            {
                // Each counter is stored under its key with a Throttling_ prefix; for example, key
                // Host1 becomes Throttling_Host1.
                foreach (var throttlingItem in throttlingMetricsSnapshot)
                {
                    // Counters with no throttling sample yield an empty dictionary and are
                    // skipped. The method still returns true, even when the snapshot is empty.
                    var metricValues = CreateMetricValuesFromThrottling(throttlingItem.Value, currentTime);

                    if (metricValues.Count > 0)
                    {
                        _metricsManager.AddUtcMaxHourly($"Throttling_{throttlingItem.Key}", metricValues);
                    }
                }

                // The count is the snapshot length, including counters that were skipped for
                // having no value.
                LogDebug($"Successfully persisted {throttlingMetricsSnapshot.Length} throttling metrics to database");

                return true;
            }
            catch (Exception ex)
            {
                // One exception ends the loop, but the counters before it have already been passed
                // to AddUtcMaxHourly, so a false result can follow a partial write.
                LogError("Failed to persist throttling metrics to database, falling back to file persistence", ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a dictionary of metric values (pairs of interval type and value) from the last throttling statistics
        /// </summary>
        private Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> CreateMetricValuesFromThrottling(ValueMetrics valueMetrics, DateTime currentTime)
        {
            // Keyed by interval type and timestamp, so it holds at most one value per pair; this
            // method adds at most one entry.
            var metricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>();

            try
            {
                // Take only the latest sample here; MaxHourly aggregation happens at persistence time.
                var throttlingStat = valueMetrics.PastHour?.GetLastOrDefault() as ThrottlingStatistic;
                if (throttlingStat != null)
                {
                    // The value is stamped with currentTime, not the sample's LogDateTime: the
                    // save time during normal runs, and the file's LastUpdated during migration.
                    AddThrottlingMetricValue(metricValues, throttlingStat, currentTime, MetricIntervalTypes.Hourly);
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to create metric values from throttling data", ex);
            }

            return metricValues;
        }

        /// <summary>
        /// Adds a throttling metric value to the dictionary using the specified interval type
        /// </summary>
        private void AddThrottlingMetricValue(Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> metricValues, ThrottlingStatistic throttlingStat, DateTime dateTime, MetricIntervalTypes intervalType)
        {
            // Calculate maximum of both throttling states
            double maxThrottlingState = Math.Max(double.IsNaN(throttlingStat.MessageDeliveryThrottlingState) ? 0 : throttlingStat.MessageDeliveryThrottlingState,
                                                 double.IsNaN(throttlingStat.MessagePublishingThrottlingState) ? 0 : throttlingStat.MessagePublishingThrottlingState);

            var metricValue = new MetricValue
            {
                // Store as 8-byte double to preserve high-precision decimals and full range
                Value = BitConverter.GetBytes(maxThrottlingState),
                DateTime = dateTime,
                MetricIntervalType = intervalType
            };

            var metricKey = new KeyValuePair<MetricIntervalTypes, ZonedDateTime>(
                intervalType,
                new ZonedDateTime { DateTime = dateTime, Zone = null });

            // The indexer overwrites any value already stored for the same interval and timestamp
            // instead of throwing as Add would.
            metricValues[metricKey] = metricValue;
        }

        /// <summary>
        /// Attempts to migrate data from Metrics.json to database on startup if migration hasn't been completed yet.
        /// </summary>
        private void AttemptMetricsJsonMigrationIfNeeded()
        {
            try
            {
                string metricsJsonPath = GetMetricsJsonPath();

                if (!File.Exists(metricsJsonPath))
                {
                    LogDebug("No Metrics.json file found, no migration needed");
                    return;
                }

                // Check if a migrated file already exists to avoid migrating the same data twice
                string[] migratedFileArray = Directory.GetFiles(Path.GetDirectoryName(metricsJsonPath), "Metrics.json.migrated.*");
                if (migratedFileArray.Length > 0)
                {
                    LogDebug($"Migration already completed. Found archived file: {migratedFileArray[0]}");
                    return;
                }

                LogDebug("Metrics.json file found and no previous migration detected. Attempting migration to database...");

                // Read and parse Metrics.json
                MetricsModel graphData = ReadMetricsFromJsonFile(metricsJsonPath);

                // A read or parse failure returns null after being logged, and the file stays
                // where it is, so the migration is tried again on the next Run.
                if (graphData == null || graphData.Metrics.Count == 0)
                {
                    LogDebug("Metrics.json file is empty or contains no valid data to migrate");
                    return;
                }

                int migrationCount = 0;
                // Migrate throttling metrics to database (only recent data within retention period)
                foreach (var metricItem in graphData.Metrics)
                {
                    if (metricItem.Throttling != null)
                    {
                        // Only migrate data from the last 7 days to avoid overwhelming the database
                        if (metricItem.Throttling.LastUpdated >= DateTime.UtcNow.AddDays(-7))
                        {
                            var valueMetrics = new ValueMetrics(metricItem.Throttling);
                            var metricValues = CreateMetricValuesFromThrottling(valueMetrics, metricItem.Throttling.LastUpdated);
                            
                            if (metricValues.Count > 0)
                            {
                                // If this throws, the catch below skips archiving. The next Run
                                // then sends the metrics that were already written a second time.
                                _metricsManager.AddUtcMaxHourly($"Throttling_{metricItem.Name}", metricValues);
                                migrationCount++;
                            }
                        }
                    }
                }

                // When nothing is recent enough, the file is not archived, so it is read and
                // parsed again on later Runs.
                if (migrationCount > 0)
                {
                    LogDebug($"Successfully migrated {migrationCount} metrics from Metrics.json to database");

                    // Archive the original file to prevent reprocessing
                    string archivePath = metricsJsonPath + ".migrated." + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    File.Move(metricsJsonPath, archivePath);
                    LogDebug($"Metrics.json archived to {archivePath}");
                }
                else
                {
                    LogDebug("No recent data found in Metrics.json to migrate");
                }

            }
            catch (Exception ex)
            {
                LogError("Failed to migrate Metrics.json to database. Will retry on next execution when database is available.", ex);
            }
        }

        /// <summary>
        /// Returns the path to Metrics.json in the agent installation directory.
        /// </summary>
        private static string GetMetricsJsonPath()
        {
            return SourceManager.GetMetricsFilePath();
        }

        /// <summary>
        /// Reads and parses a Metrics.json file into a MetricsModel.
        /// </summary>
        private MetricsModel ReadMetricsFromJsonFile(string filePath)
        {
            try
            {
                string jsonContent = File.ReadAllText(filePath);
                // DeserializeObject returns null for empty or null JSON content, which the caller
                // treats the same as a failed read.
                return JsonConvert.DeserializeObject<MetricsModel>(jsonContent);
            }
            catch (Exception ex)
            {
                LogError("Failed to read or parse Metrics.json from " + filePath, ex);
                return null;
            }
        }

        /// <summary>
        /// Determines if this node is the active master in a High Availability cluster.
        /// </summary>
        private bool IsActiveMasterNode()
        {
            try
            {
                // The field is copied to a local IServiceSettings variable because a ref argument
                // must be a variable of exactly the parameter type. A new HighAvailabilityManager
                // is built on every call, so once per Run when High Availability is on.
                IServiceSettings serviceSettings = _settings;
                var haManager = new HighAvailabilityManager(ref serviceSettings);
                return haManager.IsActiveMaster();
            }
            catch (Exception ex)
            {
                LogError("Failed to determine HA master status, defaulting to active", ex);
                return true; // Default to active on error to ensure metrics collection doesn't stop completely
            }
        }
    }
}
