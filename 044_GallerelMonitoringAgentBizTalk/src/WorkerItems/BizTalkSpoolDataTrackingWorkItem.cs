/*
 * Runs one cycle of BizTalk MessageBox spool and tracking-data collection, hands the results to a
 * SourceManager for health and XML reporting, and stores per-period maximums through a
 * MetricsManager. Run returns early if a previous cycle is still flagged as running. When high
 * availability and the agent database are both configured, it also returns early on a standby
 * node. Otherwise it blocks on a HealthCheckHelper check bounded by a timeout. Spool statistics,
 * then tracking statistics, are each turned into hourly, daily, weekly and monthly maximums,
 * pushed to the SourceManager and reset on the helper. Exceptions inside the cycle are logged and
 * not rethrown.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

#region

using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

#endregion

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    ///     BizTalk MessageBox spool data tracking.
    /// </summary>
    public class BizTalkSpoolDataTrackingWorkItem : WorkItem
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (BizTalkSpoolDataTrackingWorkItem)");

        /// <summary>
        ///     The settings
        /// </summary>
        private readonly ExtendedServiceSettings _settings;

        /// <summary>
        ///     Source helper object
        /// </summary>
        private readonly SourceManager _sourceManager;

        private readonly MetricsManager _metricsManager;
        /// <summary>
        /// Checked at the start of Run so an overlapping call returns without work; set only inside
        /// the try block, so the finally always clears it.
        /// </summary>
        private bool _isRunning;

        internal BizTalkSpoolDataTrackingWorkItem(
            ref SourceManager sourceManager,
            ref MetricsManager metricsManager,
            double interval,
            string currentUser,
            ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _metricsManager = metricsManager;
            // The cast throws InvalidCastException unless the supplied settings object is an
            // ExtendedServiceSettings.
            _settings = (ExtendedServiceSettings)settings;
            WorkItemName = nameof(BizTalkSpoolDataTrackingWorkItem);
        }

        protected override void Run()
        {
            if (_isRunning)
                return;

            // A fresh correlation id is pushed onto the log4net context for each cycle, so every
            // log line of the cycle carries it; the using block pops it again.
            var ndcCorrId = Guid.NewGuid();
            using (log4net.NDC.Push(ndcCorrId.ToString()))
            {
                if (_settings.HighAvailability && _settings.UseMonitorAgentDatabase)
                {
                    // On a standby node the skip is recorded with the SourceManager and no
                    // statistics are read.
                    if (!IsActiveMasterNode())
                    {
                        LogDebug("This node is in standby mode. Spool/Tracking data collection skipped.");
                        _sourceManager.MarkHealthCheckSpoolSkipped();
                        return;
                    }

                    LogDebug("This node is the active master. Proceeding with Spool/Tracking data collection.");
                }

                // Elapsed time is reported in both the success and the failure log message.
                var startNew = new Stopwatch();
                startNew.Start();

                try
                {
                    _isRunning = true;

                    LogDebug("BizTalkSpoolDataTrackingWorkItem: Starting data collection cycle");

                    IServiceSettings serviceSettings = _settings;
                    var helper = new HealthCheckHelper(ref serviceSettings);

                    // Add explicit timeout protection to prevent service hanging
                    using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(_settings.SqlCommandTimeoutSeconds + 5)))
                    {
                        var listResources = helper
                            .DoSpoolDataTrackingCheckAsync(cts.Token)
                            .GetAwaiter()
                            .GetResult();

                        // Health-check resources are handed over before the statistics are turned
                        // into metrics.
                        _sourceManager.ResourcesUpdateHealthCheckSpool(listResources);
                    }

                    // Update spool metrics for dashboard visualization
                    UpdateSpoolMetrics(helper);

                    // Push spool metrics to Helper for XML reporting
                    _sourceManager.PushSpoolMetrics(helper.GetSpoolMetrics());
                    // Must come after both UpdateSpoolMetrics and PushSpoolMetrics, since both
                    // read the spool metrics from the helper.
                    helper.ResetSpoolStatistics();

                    // Update tracking data metrics for dashboard visualization
                    UpdateTrackingDataMetrics(helper);

                    // Push tracking data metrics to Helper for XML reporting
                    _sourceManager.PushTrackingDataMetrics(helper.GetTrackingDataMetrics());
                    // Same ordering rule as the spool reset: both reads of the tracking metrics
                    // come first.
                    helper.ResetTrackingDataStatistic();

                    LogDebug("Time used to do spool and tracking data " + 
                        TimeSpans.ToReadableString(startNew.Elapsed, 1, TimeSpans.DisplayFormat.Long));

                    startNew.Stop();
                }
                catch (Exception exception)
                {
                    // A failure anywhere in the cycle, including the timeout, is logged with the
                    // time spent so far; the flag is still cleared by the finally.
                    _log.Error("Failed to do spool and tracking data, " + 
                        TimeSpans.ToReadableString(startNew.Elapsed, 1, TimeSpans.DisplayFormat.Long), exception);
                }
                finally
                {
                    _isRunning = false;
                }
            }
        }

        private void UpdateSpoolMetrics(HealthCheckHelper helper)
        {
            // Casting to IStatistic lets spool and tracking data share AddMetricValues. ToList
            // fixes the set so the four groupings below run over the same items.
            var spoolStatistics = helper.GetSpoolMetrics().Cast<IStatistic>().ToList();
            LogDebug(string.Format("UpdateSpoolMetrics: Found {0} spool statistics", spoolStatistics.Count));
            
            if (spoolStatistics.Count > 0)
            {
                // Keyed by interval type plus period start, so each period of each scope appears
                // once.
                var metricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>();

                // Use helper method to calculate intervals for each time scope
                AddMetricValues(ref metricValues, spoolStatistics, MetricIntervalTypes.Hourly, DateTimes.Unit.Hour, SpoolMax);
                // Example: samples at 10:15 and 10:45 on one day yield one hourly entry at 10:00
                // and one daily entry at midnight, each holding the larger count; the weekly scope
                // starts at the ISO week start.
                AddMetricValues(ref metricValues, spoolStatistics, MetricIntervalTypes.Daily, DateTimes.Unit.Day, SpoolMax);
                AddMetricValues(ref metricValues, spoolStatistics, MetricIntervalTypes.Weekly, DateTimes.Unit.WeekISO, SpoolMax);
                AddMetricValues(ref metricValues, spoolStatistics, MetricIntervalTypes.Monthly, DateTimes.Unit.Month, SpoolMax);
                
                LogDebug(string.Format("UpdateSpoolMetrics: Created {0} metric values for persistence", metricValues.Count));
                
                // Persist metrics to database if monitoring database is enabled
                if (_metricsManager != null && _metricsManager.TestConnection())
                {
                    _metricsManager.AddUtcMaxHourly("MsgBox_SpoolCount", metricValues);
                    LogDebug("UpdateSpoolMetrics: Successfully persisted spool metrics to database");
                }
                else
                {
                    // A failed or absent metrics store is a warning only when the agent database
                    // is meant to be used; otherwise it is only a debug note.
                    if (_settings.UseMonitorAgentDatabase)
                    {
                        _log.Warn("UpdateSpoolMetrics: MetricsManager is null or cannot connect to database");
                    }
                    else
                    {
                        LogDebug("UpdateSpoolMetrics: Monitoring database not enabled, skipping metric persistence");
                    }
                }
            }
            else
            {
                LogDebug("UpdateSpoolMetrics: No spool statistics found to process");
            }
        }

        /// <summary>
        /// Groups the statistics by the start of their period, takes the selector's maximum per
        /// group and stores it as the 4 bytes of BitConverter.GetBytes in machine byte order.
        /// Dictionary.Add throws on a duplicate key. GroupBy keys are distinct within one call, and
        /// each call uses its own interval type, so the four calls never collide.
        /// </summary>
        private static void AddMetricValues(
            ref Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> metricValues,
            List<IStatistic> statistics,
            MetricIntervalTypes metricIntervalType,
            DateTimes.Unit startOf,
            Func<IGrouping<DateTime, IStatistic>, int> maxSelector)
        {
            foreach (var grouping in statistics.GroupBy(s => DateTimes.StartOf(s.LogDateTime, startOf)))
            {
                var buffer = BitConverter.GetBytes(maxSelector(grouping));
                metricValues.Add(new KeyValuePair<MetricIntervalTypes, ZonedDateTime>(metricIntervalType, new ZonedDateTime
                {
                    DateTime = grouping.Key,
                    Zone = null
                }), new MetricValue
                {
                    DateTime = grouping.Key,
                    MetricIntervalType = metricIntervalType,
                    Value = buffer
                });
            }
        }

        private static int SpoolMax(IGrouping<DateTime, IStatistic> group)
        {
            // Throws InvalidCastException if any item is not a SpoolStatistic. Groups from GroupBy
            // are never empty, so Max always has a value.
            return (int)group.Cast<SpoolStatistic>().Max(s => s.SpoolCount);
        }

        private void UpdateTrackingDataMetrics(HealthCheckHelper helper)
        {
            // Mirrors UpdateSpoolMetrics, but without debug logging and without a warning when the
            // store is absent or unreachable.
            var trackingStatistics = helper.GetTrackingDataMetrics().Cast<IStatistic>().ToList();
            if (trackingStatistics.Count > 0)
            {
                var metricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>();

                AddMetricValues(ref metricValues, trackingStatistics, MetricIntervalTypes.Hourly, DateTimes.Unit.Hour, TrackingDataMax);
                AddMetricValues(ref metricValues, trackingStatistics, MetricIntervalTypes.Daily, DateTimes.Unit.Day, TrackingDataMax);
                AddMetricValues(ref metricValues, trackingStatistics, MetricIntervalTypes.Weekly, DateTimes.Unit.WeekISO, TrackingDataMax);
                AddMetricValues(ref metricValues, trackingStatistics, MetricIntervalTypes.Monthly, DateTimes.Unit.Month, TrackingDataMax);
                
                // Persist metrics to database if monitoring database is enabled
                if (_metricsManager != null && _metricsManager.TestConnection())
                {
                    _metricsManager.AddUtcMaxHourly("MsgBox_TrackingDataCount", metricValues);
                }
            }
        }

        private static int TrackingDataMax(IGrouping<DateTime, IStatistic> group)
        {
            // Same contract as SpoolMax, for TrackingDataStatistic items.
            return (int)group.Cast<TrackingDataStatistic>().Max(s => s.TrackingDataCount);
        }

        /// <summary>
        /// Determines whether the current node is designated as the active master in a high availability setup.
        /// </summary>
        private bool IsActiveMasterNode()
        {
            // A new manager is built on each call. Any exception counts as active, so collection
            // still runs when the HA status cannot be read.
            try
            {
                IServiceSettings serviceSettings = _settings;
                var haManager = new HighAvailabilityManager(ref serviceSettings);
                return haManager.IsActiveMaster();
            }
            catch (Exception ex)
            {
                _log.Error("Failed to determine HA master status, defaulting to active", ex);
                // If we can't determine HA status, default to allowing execution (fail-safe)
                return true;
            }
        }

        protected void LogDebug(string msg)
        {
            // Writes through the base Log only when the global debug flag or the EnableDebugOutput
            // setting is on.
            if (DebugFlag.DebugMode || _settings.EnableDebugOutput)
                Log(msg);
        }
    }
}
