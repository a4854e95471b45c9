/*
 * Turns the raw performance-counter histories held by a SourceManager into rolling metrics on each
 * scheduled Run, and saves them. A Run skips itself on an HA standby node, may migrate an old
 * Metrics.json into the monitoring database, and refreshes the database metrics. It then queues
 * fresh suspended-instance statistics, pushes the latest throttling, suspended-instance, spool and
 * tracking histories into their ValueMetrics, and prunes counters that went quiet. At most once a
 * minute it writes the throttling metrics to the database, to Metrics.json, or to both. Every
 * access to the shared _performanceCountersMetrics collections in this class happens inside
 * SourceManager.PerformanceCountersLock.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    public class MetricsWorkerItem : WorkItem
    {
        readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        private readonly MetricsManager _metricsManager;
        /// <summary>
        /// Re-entrancy guard: set at the start of Run so that an overlapping call returns at once,
        /// and cleared in Run's finally block, including on the early standby return.
        /// </summary>
        private bool _isRunning;
        /// <summary>
        /// Starts at construction time, so the first save happens on the first Run that comes more
        /// than one minute after the worker is created, not on the very first Run.
        /// </summary>
        private DateTime _lastSave = DateTime.UtcNow;
        /// <summary>
        /// Keeps only the passed references. The settings must actually be an
        /// ExtendedServiceSettings, or the cast below throws InvalidCastException and the worker is
        /// never built.
        /// </summary>
        internal MetricsWorkerItem(ref SourceManager sourceManager, ref MetricsManager metricsManager,
            double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            WorkItemName = "MetricsWorkerItem";
            _sourceManager = sourceManager;
            _metricsManager = metricsManager;
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Debug messages are written at Information level, and only while DebugFlag.DebugMode is
        /// on.
        /// </summary>
        protected void LogDebug(string msg)
        {
            if (DebugFlag.DebugMode)
                Log(msg, LogLevel.Information);
        }

        protected override void Run()
        {
            if (_isRunning) return;
            _isRunning = true;

            try
            {
                // Check if this node should execute metrics collection in HA mode
                if (_settings.HighAvailability && _settings.UseMonitorAgentDatabase)
                {
                    // This is checked only when both HighAvailability and UseMonitorAgentDatabase
                    // are set; with HA on but no database, every node collects. Returning here
                    // still runs the finally block, so _isRunning is cleared.
                    if (!IsActiveMasterNode())
                    {
                        LogDebug("This node is in standby mode. Metrics collection skipped.");
                        return;
                    }
                    LogDebug("This node is the active master. Proceeding with metrics collection.");
                }

                // Check for one-time migration from Metrics.json if database is available
                if (_settings.UseMonitorAgentDatabase && _metricsManager != null && _metricsManager.TestConnection())
                {
                    // Runs before the refresh and the collection below, and only when the database
                    // answers TestConnection; a failed migration is logged inside and does not
                    // stop the Run.
                    AttemptMetricsJsonMigrationIfNeeded();
                }

                var sw = new Stopwatch();
                sw.Start();

                // Refresh the database metrics whenever the database is available, regardless of HA setting
                if (_metricsManager != null && _metricsManager.TestConnection())
                {
                    // The time zone is looked up by the machine's local standard-time name. Any
                    // lookup or refresh failure is logged, and the Run goes on to the local
                    // collection.
                    try
                    {
                        var timeZone = _metricsManager.GetTimeZone(System.TimeZone.CurrentTimeZone.StandardName);

                        _metricsManager.Refresh(timeZone);
                    }
                    catch (Exception ex)
                    {
                        LogError($"Failed to archive metrics data to database. TimeZone Standard Name: '{System.TimeZone.CurrentTimeZone.StandardName}'.", ex);
                    }
                }

                // Collect suspended instances content into local metrics
                foreach (var instancesStatistic in _sourceManager.GetInstancesMetrics())
                {
                    // Each statistic is appended to a per-service FixedSizedQueue of capacity 300,
                    // created the first time a ServiceId is seen. The check and the add happen
                    // under one lock, so two writers cannot add the same key.
                    var id = instancesStatistic.ServiceId;
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        if (!_sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.ContainsKey(id))
                        {
                            _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.Add(id, new FixedSizedQueue<IStatistic>(300));
                        }
                        _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory[id].Enqueue(instancesStatistic);
                    }
                }

                KeyValuePair<Guid, FixedSizedQueue<IStatistic>>[] statisticsValues;
                lock (_sourceManager.PerformanceCountersLock)
                {
                    // Copying the dictionary to an array under the lock lets the loop below run
                    // without holding the lock, and without failing if another thread adds or
                    // removes a key meanwhile. The lock is then taken again for each entry's
                    // write.
                    statisticsValues = _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.ToArray();
                }

                foreach (var statisticsValue in statisticsValues)
                {
                    // Services whose queue holds no statistic are skipped; otherwise the whole
                    // queue is pushed, stamped with the time of its latest statistic.
                    var lastStatistic = statisticsValue.Value.GetLastOrDefault();
                    if (lastStatistic == null)
                        continue;
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        if (!_sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics.ContainsKey(statisticsValue.Key))
                        {
                            _sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics.Add(statisticsValue.Key, new ValueMetrics());
                        }
                        _sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics[statisticsValue.Key].PushData(statisticsValue.Value,
                                lastStatistic.LogDateTime);
                    }
                }

                KeyValuePair<string, FixedSizedQueue<IStatistic>>[] throttlingValues;
                lock (_sourceManager.PerformanceCountersLock)
                {
                    // Same snapshot-then-push pattern as the suspended instances, keyed by counter
                    // name instead of service id.
                    throttlingValues = _sourceManager._performanceCountersMetrics.ThrottlingLastHistory.ToArray();
                }

                foreach (var valueCounter in throttlingValues)
                {
                    var lastPerfStat = valueCounter.Value.GetLastOrDefault();
                    if (lastPerfStat == null)
                        continue;
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        if (!_sourceManager._performanceCountersMetrics.ThrottlingMetrics.ContainsKey(valueCounter.Key))
                        {
                            _sourceManager._performanceCountersMetrics.ThrottlingMetrics.Add(valueCounter.Key, new ValueMetrics());
                        }
                        _sourceManager._performanceCountersMetrics.ThrottlingMetrics[valueCounter.Key].PushData(valueCounter.Value,
                                lastPerfStat.LogDateTime);
                    }
                }

                IStatistic lastSpoolStat;
                lock (_sourceManager.PerformanceCountersLock)
                {
                    // Spool and tracking each have a single history. Its last statistic is read in
                    // one lock section and pushed in a second, and nothing is pushed while the
                    // history is empty.
                    lastSpoolStat = _sourceManager._performanceCountersMetrics.SpoolHistory.GetLastOrDefault();
                }
                if (lastSpoolStat != null)
                {
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        _sourceManager._performanceCountersMetrics.SpoolMetrics.PushData(_sourceManager._performanceCountersMetrics.SpoolHistory,
                            lastSpoolStat.LogDateTime);
                    }
                }

                IStatistic lastTrackingStat;
                lock (_sourceManager.PerformanceCountersLock)
                {
                    lastTrackingStat = _sourceManager._performanceCountersMetrics.TrackingDataHistory.GetLastOrDefault();
                }
                if (lastTrackingStat != null)
                {
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        _sourceManager._performanceCountersMetrics.TrackingDataMetrics.PushData(_sourceManager._performanceCountersMetrics.TrackingDataHistory,
                            lastTrackingStat.LogDateTime);
                    }
                }

                // Cleanup stale performance counters to prevent memory bloat
                CleanupStalePerformanceCounters();

                // One timestamp serves for the save-interval check and as the time stamped on
                // database values, and is then stored as _lastSave.
                var currentTime = DateTime.UtcNow;

                // Saves at most once a minute: with _lastSave at t, a Run at t+59s skips this
                // block and one at t+61s saves. Stale counters are pruned just before this, so
                // pruned counters are never saved.
                if (_lastSave.AddMinutes(1) < currentTime)
                {
                    // Always persist throttling metrics to database when available (regardless of HA setting)
                    var metricsModel = new MetricsModel();
                    // The model is built even in HA mode, where only the snapshot reaches the
                    // database; it carries one entry per throttling counter.
                    KeyValuePair<string, ValueMetrics>[] throttlingMetricsSnapshot;
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        throttlingMetricsSnapshot = _sourceManager._performanceCountersMetrics.ThrottlingMetrics.ToArray();
                    }
                    foreach (var valueMetrics in throttlingMetricsSnapshot)
                    {
                        var metricsInFile = new MetricsInFile()
                        {
                            Name = valueMetrics.Key,
                            Throttling = new ThrottlingMetricsInFile(valueMetrics.Value)
                        };
                        metricsModel.Metrics.Add(metricsInFile);
                    }

                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        var spoolMetrics = _sourceManager._performanceCountersMetrics.SpoolMetrics;
                        // A LastUpdated still at DateTime.MinValue means no data was ever pushed,
                        // so in that case the spool and tracking sections are left out of the
                        // model.
                        if (spoolMetrics.LastUpdated > DateTime.MinValue)
                        {
                            metricsModel.Spool = new SpoolMetricsInFile(spoolMetrics);
                        }

                        var trackingMetrics = _sourceManager._performanceCountersMetrics.TrackingDataMetrics;
                        if(trackingMetrics.LastUpdated > DateTime.MinValue)
                        {
                            metricsModel.TrackingData = new TrackingDataMetricsInFile(trackingMetrics);
                        }
                    }

                    // Stays false when the database is disabled or unreachable, or when the write
                    // throws; this value decides the HA-mode error below.
                    var persisted = false;
                    if (_settings.UseMonitorAgentDatabase && _metricsManager != null)
                    {
                        if (_metricsManager.TestConnection())
                        {
                            persisted = PersistThrottlingMetricsToDatabase(throttlingMetricsSnapshot, currentTime);

                            if (!persisted)
                            {
                                LogError("Failed to persist throttling metrics to the monitoring database. Metrics.json will still be updated when not running in High Availability mode.", null);
                            }
                        }
                        else
                        {
                            LogError("Monitoring database connection test failed. Metrics.json will still be updated when not running in High Availability mode.", null);
                        }
                    }

                    // Only write to Metrics.json when NOT in HA mode (agent installation directory)
                    if (!_settings.HighAvailability)
                    {
                        try
                        {
                            // A write failure is logged with Newtonsoft.Json assembly diagnostics
                            // and rethrown to the outer catch, which skips the _lastSave update,
                            // so the save is tried again on the next Run.
                            SourceManager.WriteToMetricsFileJson(metricsModel);
                        }
                        catch (Exception ex)
                        {
                            LoadAndLogNewtonsoftAssembly(metricsModel, ex);

                            throw;
                        }

                        LogDebug("Metrics persisted to Metrics.json (agent installation directory)");
                    }
                    else if(!persisted)
                    {
                        LogError("High Availability mode requires database persistence, but it failed. Metrics data could not be saved.", null);
                    }

                    // Reached even when database persistence failed in HA mode, so that case waits
                    // a full minute before trying again.
                    _lastSave = currentTime;
                }

                // Timing is logged only on a Run that reaches this point; exceptions and the
                // standby return skip it.
                var timeSpent = sw.Elapsed;
                LogDebug($"Time used to archive graph data {timeSpent.TotalMilliseconds} ms");
                sw.Stop();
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

        /// <summary>
        /// Builds a report for the JObject made from the model and for JToken and Formatting: which
        /// Newtonsoft.Json assembly each came from and where it was loaded from. It also checks
        /// whether that JObject type has a ToString method whose only parameter is Formatting, then
        /// logs the report with the original exception.
        /// </summary>
        private void LoadAndLogNewtonsoftAssembly<T>(T settingsModel, Exception ex)
        {
            // ----------------------------
            // Runtime assembly diagnostics
            // ----------------------------
            var runtimeType = JObject.FromObject(settingsModel).GetType();
            Assembly runtimeAsm = runtimeType.Assembly;

            var sb = new System.Text.StringBuilder();
            sb.AppendLine("o type:             " + runtimeType.FullName);
            sb.AppendLine("o assembly:         " + runtimeAsm.FullName);
            sb.AppendLine("o assembly location:" + runtimeAsm.Location);
            sb.AppendLine();
            sb.AppendLine("JToken assembly:    " + typeof(JToken).Assembly.FullName);
            sb.AppendLine("JToken location:    " + typeof(JToken).Assembly.Location);
            sb.AppendLine();
            sb.AppendLine("Formatting assembly:" + typeof(Formatting).Assembly.FullName);
            sb.AppendLine("Formatting location:" + typeof(Formatting).Assembly.Location);

            // Check for the exact overload your code uses
            var method = runtimeType.GetMethod("ToString", new[] { typeof(Formatting) });
            // method is null when GetMethod finds no public ToString whose parameter list is
            // exactly one Formatting.
            sb.AppendLine();
            sb.AppendLine($"Method found:       {method != null}");
            sb.AppendLine($"Method:             {method}");

            // ----------------------------
            // Final combined error message
            // ----------------------------
            LogError("Failed to write Metrics.json due to incompatible Newtonsoft.Json versions. " + sb + ". Origin exception: ", ex);
        }

        /// <summary>
        /// Prunes counters whose queue is empty or whose newest statistic is older than the cutoff:
        /// 48 hours for throttling counters and 7 days for suspended-instance services. Example: a
        /// throttling counter last logged 49 hours ago is dropped along with its metrics, while a
        /// service last logged 3 days ago is kept. Times are compared against UtcNow.
        /// </summary>
        private void CleanupStalePerformanceCounters()
        {
            var currentTime = DateTime.UtcNow;
            var cleanupThreshold = currentTime.AddHours(-48); // Remove counters that haven't been used in 48 hours
            var staleInstancesThreshold = currentTime.AddDays(-7); // More conservative for suspended instances

            // The whole prune runs under one lock, so each history dictionary and its metrics
            // dictionary lose the same keys together.
            lock (_sourceManager.PerformanceCountersLock)
            {
            // Cleanup throttling performance counters
            var staleThrottlingKeys = new List<string>();
            // Keys are gathered first and removed in a second loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            foreach (var kvp in _sourceManager._performanceCountersMetrics.ThrottlingLastHistory)
            {
                var lastStat = kvp.Value.GetLastOrDefault();
                if (lastStat == null || lastStat.LogDateTime < cleanupThreshold)
                {
                    staleThrottlingKeys.Add(kvp.Key);
                }
            }

            foreach (var staleKey in staleThrottlingKeys)
            {
                _sourceManager._performanceCountersMetrics.ThrottlingLastHistory.Remove(staleKey);
                _sourceManager._performanceCountersMetrics.ThrottlingMetrics.Remove(staleKey);
            }

            // Cleanup suspended instances performance counters
            var staleInstancesKeys = new List<Guid>();
            foreach (var kvp in _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory)
            {
                var lastStat = kvp.Value.GetLastOrDefault();
                if (lastStat == null || lastStat.LogDateTime < staleInstancesThreshold)
                {
                    staleInstancesKeys.Add(kvp.Key);
                }
            }

            foreach (var staleKey in staleInstancesKeys)
            {
                _sourceManager._performanceCountersMetrics.SuspendedInstancesLastHistory.Remove(staleKey);
                _sourceManager._performanceCountersMetrics.SuspendedInstancesMetrics.Remove(staleKey);
            }
            } // End lock
        }

        /// <summary>
        /// Writes each counter as a series named "Throttling_" plus the counter name through
        /// AddUtcMaxHourly, skipping counters with no throttling statistic in the past hour; the
        /// logged count is the snapshot length, skipped counters included. The first exception ends
        /// the loop and returns false, and counters already written stay written.
        /// </summary>
        private bool PersistThrottlingMetricsToDatabase(KeyValuePair<string, ValueMetrics>[] throttlingMetricsSnapshot, DateTime currentTime)
        {
            try
            {
                foreach (var performanceCounterItem in throttlingMetricsSnapshot)
                {
                    var metricValues = CreateMetricValuesFromThrottling(performanceCounterItem.Value, currentTime);

                    if (metricValues.Count > 0)
                    {
                        _metricsManager.AddUtcMaxHourly("Throttling_" + performanceCounterItem.Key, metricValues);
                    }
                }

                LogDebug($"Successfully persisted {throttlingMetricsSnapshot.Length} throttling metrics to database");
                return true;
            }
            catch (Exception ex)
            {
                LogError("Failed to persist throttling metrics to database, falling back to file persistence", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns at most one entry, an hourly value from the last statistic in PastHour. The
        /// dictionary comes back empty when PastHour is null or empty, when its last item is not a
        /// ThrottlingStatistic, or when building the value throws.
        /// </summary>
        private Dictionary<KeyValuePair<MetricIntervalTypes, Gallerel.Libraries.Models.Generic.Base.Time.ZonedDateTime>, MetricValue> CreateMetricValuesFromThrottling(ValueMetrics valueMetrics, DateTime currentTime)
        {
            var metricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, Gallerel.Libraries.Models.Generic.Base.Time.ZonedDateTime>, MetricValue>();

            try
            {
                // Create a metric value from the latest throttling statistic of the past hour
                if (valueMetrics.PastHour?.GetLastOrDefault() is ThrottlingStatistic statistics)
                {
                    AddThrottlingMetricValue(metricValues, statistics, currentTime, MetricIntervalTypes.Hour);
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to create metric values from throttling data", ex);
            }

            return metricValues;
        }

        /// <summary>
        /// Math.Max returns NaN if either side is NaN, so each NaN state is replaced by 0 first:
        /// delivery NaN and publishing 4 store 4, and both NaN store 0. The double is kept as
        /// BitConverter's 8 bytes in the machine's byte order. The key pairs the interval type with
        /// a ZonedDateTime whose Zone is null, so a second value for the same interval and time
        /// overwrites the first.
        /// </summary>
        private void AddThrottlingMetricValue(Dictionary<KeyValuePair<MetricIntervalTypes, Gallerel.Libraries.Models.Generic.Base.Time.ZonedDateTime>, MetricValue> metricValues,
            ThrottlingStatistic throttlingStat, DateTime dateTime, MetricIntervalTypes intervalType)
        {
            // Store the maximum throttling state as the primary metric value
            var maxThrottlingState = Math.Max(
                double.IsNaN(throttlingStat.MessageDeliveryThrottlingState) ? 0 : throttlingStat.MessageDeliveryThrottlingState,
                double.IsNaN(throttlingStat.MessagePublishingThrottlingState) ? 0 : throttlingStat.MessagePublishingThrottlingState
            );

            var metricValue = new MetricValue
            {
                Value = BitConverter.GetBytes(maxThrottlingState), // Store as double converted to bytes
                DateTime = dateTime,
                MetricIntervalType = intervalType
            };

            var key = new KeyValuePair<MetricIntervalTypes, Gallerel.Libraries.Models.Generic.Base.Time.ZonedDateTime>(intervalType, new Gallerel.Libraries.Models.Generic.Base.Time.ZonedDateTime
            {
                DateTime = dateTime,
                Zone = null // UTC
            });

            metricValues[key] = metricValue;
        }

        /// <summary>
        /// Attempts to migrate historical data from Metrics.json to database if the file exists.
        /// This method runs once per metrics collection cycle until migration succeeds.
        /// </summary>
        private void AttemptMetricsJsonMigrationIfNeeded()
        {
            try
            {
                var metricsJsonPath = GetMetricsJsonPath();

                if (!File.Exists(metricsJsonPath))
                {
                    LogDebug("No Metrics.json file found, no migration needed");
                    return;
                }

                // Check if archived migration files already exist
                var existingArchives = Directory.GetFiles(Path.GetDirectoryName(metricsJsonPath), "Metrics.json.migrated.*");

                // Any archive from an earlier migration stops migration for good, even when a new
                // Metrics.json has since been written in that directory, so the data is migrated
                // only once.
                if (existingArchives.Length > 0)
                {
                    LogDebug($"Migration already completed. Found archived file: {existingArchives[0]}");
                    return;
                }

                LogDebug("Metrics.json file found and no previous migration detected. Attempting migration to database...");

                var metricsModel = ReadMetricsFromJsonFile(metricsJsonPath);

                if (metricsModel == null || metricsModel.Metrics.Count == 0)
                {
                    // Returns without archiving, so an empty or unreadable file is read again on
                    // every Run while the database is reachable.
                    LogDebug("Metrics.json file is empty or contains no valid data to migrate");
                    return;
                }

                var migratedCount = 0;

                // Migrate throttling metrics updated within the previous 7 days
                foreach (var metric in metricsModel.Metrics)
                {
                    if (metric.Throttling != null)
                    {
                        // Only counters updated in the last 7 days move over, and each stored
                        // value is stamped with the file's LastUpdated, not with the current time.
                        if (metric.Throttling.LastUpdated >= DateTime.UtcNow.AddDays(-7))
                        {
                            var valueMetrics = new ValueMetrics(metric.Throttling);
                            var metricValues = CreateMetricValuesFromThrottling(valueMetrics, metric.Throttling.LastUpdated);

                            if (metricValues.Count > 0)
                            {
                                _metricsManager.AddUtcMaxHourly("Throttling_" + metric.Name, metricValues);
                                migratedCount++;
                            }
                        }
                    }
                }

                // The file is renamed only when at least one counter was written; if every counter
                // is older than 7 days, the file stays and is read again on each Run. The archive
                // suffix is local time in yyyyMMdd_HHmmss form. If AddUtcMaxHourly throws partway,
                // the catch leaves the file unrenamed, so counters already written are sent again
                // on the next attempt.
                if (migratedCount > 0)
                {
                    LogDebug($"Successfully migrated {migratedCount} metrics from Metrics.json to database");

                    // Archive the Metrics.json file after successful migration
                    var archivedPath = $"{metricsJsonPath}.migrated.{DateTime.Now:yyyyMMdd_HHmmss}";
                    File.Move(metricsJsonPath, archivedPath);

                    LogDebug($"Metrics.json archived to {archivedPath}");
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
        /// Gets the path to the Metrics.json file in the agent installation directory
        /// </summary>
        private static string GetMetricsJsonPath() => SourceManager.GetMetricsFilePath();

        /// <summary>
        /// Reads metrics data from the Metrics.json file
        /// </summary>
        /// <param name="filePath">Path to the Metrics.json file</param>
        /// <returns>Deserialized MetricsModel, or null if file cannot be read or parsed</returns>
        private MetricsModel ReadMetricsFromJsonFile(string filePath)
        {
            try
            {
                var jsonText = File.ReadAllText(filePath);
                var metricsModel = JsonConvert.DeserializeObject<MetricsModel>(jsonText);

                return metricsModel;
            }
            catch (Exception ex)
            {
                LogError($"Failed to read or parse Metrics.json from {filePath}", ex);
                return null;
            }
        }

        /// <summary>
        /// Checks if this agent node is currently the active master in HA configuration
        /// </summary>
        /// <returns>True if this node is the active master, false if standby</returns>
        private bool IsActiveMasterNode()
        {
            try
            {
                // Copied into an IServiceSettings local because a ref argument must be a variable
                // of exactly the parameter type, and the field is readonly and typed
                // ExtendedServiceSettings. A new HighAvailabilityManager is built on every call.
                IServiceSettings serviceSettings = _settings;
                var haManager = new HighAvailabilityManager(ref serviceSettings);
                return haManager.IsActiveMaster();
            }
            catch (Exception ex)
            {
                LogError("Failed to determine HA master status, defaulting to active", ex);
                // On error the node counts as active, so every node that cannot decide its status
                // collects metrics.
                return true; // Default to active mode on error
            }
        }
    }
}
