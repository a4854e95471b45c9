/*
 * Builds the chart data for health-check graphs and writes it into the caller's response object.
 * Spool and tracking-data counts are read as stored metrics from the monitor agent database,
 * coloured by the current health status, and re-queried once over a wider time window when every
 * point is NaN. Throttling lines come from the performance-counter metrics, or from their
 * last-history queues when no metrics exist; those shared collections are copied or read only
 * under `PerformanceCountersLock`. Suspended instances become a new stacked bar response returned
 * through `OkSingle`; every other path fills `response` in place and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using CsvHelper;
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.Colors;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using ExtendedServiceSettings = Gallerel.MonitoringAgent.BizTalk.Models.ExtendedServiceSettings;

namespace Gallerel.MonitoringAgent.BizTalk;

public partial class ServiceApi : ServiceApiBase, IBizTalkContract
{
    #region Metrics_DynamicValues

    /// <summary>
    /// Chooses the chart by `resourceName` and fills `response` with `Name`, `Labels`, `Datasets`
    /// and sometimes `Options`. A null return means the result is already in `response`; only the
    /// suspended-instances branch returns a separate object, and it leaves the passed `response`
    /// untouched.
    /// </summary>
    private ApiCollection HandleGraphHealthCheck(GraphAction graphAction, GraphLineResponse response, string resourceName)
    {
        if (Strings.Compare(resourceName, "Spool count"))
        {
            response.Name = "Spool Count";

            // When the monitor agent database is not used or cannot be reached, only `Name` is set
            // and the method still returns null, so the chart carries no data series.
            if (_settings.UseMonitorAgentDatabase)
            {
                var dataAccess = new MetricsDataAccess(_settings.MonitorAgentConnectionString);

                if (dataAccess.CanConnect)
                {
                    var metricsManager = EnsureMetricsManagerInitialized();
                    // The null-conditional means a null manager from
                    // `EnsureMetricsManagerInitialized` is treated the same as an unknown metric.
                    var metric = metricsManager?.GetMetric("MsgBox_SpoolCount");

                    // Without a stored metric a green, empty "No spool rows" series is shown
                    // instead, unless some dataset is already present.
                    if (metric == null)
                    {
                        if ((response.Datasets?.Count ?? 0) == 0)
                        {
                            response.Labels = [];
                            var dataSet = new LineDoubleDataSet
                            {
                                label = "No spool rows",
                                data = []
                            }.SetColor(GallerelColor.Green);
                            response.Datasets.Add(dataSet);
                        }

                        return null;
                    }

                    // Besides the values, returns through `out` the sample timestamps and an
                    // optional time zone that the labels below depend on.
                    var metricData = GetMetricsData(graphAction, metric, dataAccess, out var dateTimes, out var timeZone);

                    // Existing labels are kept, so a chart that already has an x-axis keeps it;
                    // the widened retry below overwrites labels unconditionally.
                    if ((response.Labels?.Count ?? 0) == 0)
                    {
                        if (timeZone != null)
                        {
                            // The stored times are shifted back by the zone's offset before
                            // conversion, e.g. offset "02:00:00" turns 12:00 into 10:00, then into
                            // a Unix timestamp; a negative offset such as "-05:00:00" moves times
                            // forward five hours.
                            var utcOffset = TimeSpan.Parse(timeZone.UtcOffset, CultureInfo.InvariantCulture);
                            response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt.Subtract(utcOffset))).ToList();
                        }
                        else
                        {
                            response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt)).ToList();
                        }
                    }

                    // The series is named after `response.Name` and aligned to the same
                    // `dateTimes` that produced the labels.
                    var lineDoubleDataSet = metricData.ConvertToLineDoubleDataSet(response.Name, dateTimes);
                    response.Datasets.Add(lineDoubleDataSet);

                    // The colour reflects the current spool health status from
                    // `HealthCheckHelper`, not the plotted values, so an old spike can still be
                    // drawn green.
                    switch (HealthCheckHelper.GetSpoolStatusCode())
                    {
                        case ResourceStatusCode.Success:
                            lineDoubleDataSet.SetColor(GallerelColor.Green);
                            break;
                        case ResourceStatusCode.Warning:
                            lineDoubleDataSet.SetColor(GallerelColor.Yellow);
                            break;
                        default:
                            lineDoubleDataSet.SetColor(GallerelColor.Red);
                            break;
                    }
                    
                    // If ALL values are NaN, then adjust the TimeRange if possible and resend results
                    if (lineDoubleDataSet.data.All(double.IsNaN))
                    {
                        // The original range is kept so it can be put back on the shared
                        // `graphAction` after the retry.
                        var currentTimeRange = graphAction.Options.TimeRange;
                        string customTimeRange = null;

                        // These are constant patterns, so matching is exact string equality: 15
                        // minutes or one hour widens to a day, a day widens to a week, and any
                        // other range gets no retry. Only one widening step happens per call.
                        if (currentTimeRange is TimeRangePast15Min or TimeRangePastHour)
                        {
                            customTimeRange = TimeRangePastDay;
                        }
                        else if (currentTimeRange is TimeRangePastDay)
                        {
                            customTimeRange = TimeRangePastWeek;
                        }

                        // When no wider range applies, the all-NaN series stays in the response as
                        // it is.
                        if (customTimeRange != null)
                        {
                            // Swap custom timerange
                            graphAction.Options.TimeRange = customTimeRange;

                            // Reuses the `dateTimes` and `timeZone` variables, so the labels and
                            // dataset below are built from the widened query only.
                            var metricDataSecondRun = GetMetricsData(graphAction, metric, dataAccess, out dateTimes, out timeZone);

                            // The time scale is rebuilt for the widened range so the axis matches
                            // the new labels.
                            response.Options = GetTimeScale(graphAction);

                            if (timeZone != null)
                            {
                                var utcOffset = TimeSpan.Parse(timeZone.UtcOffset, CultureInfo.InvariantCulture);
                                response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt.Subtract(utcOffset))).ToList();
                            }
                            else
                            {
                                response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt)).ToList();
                            }

                            // Built from the second run's `dateTimes`, so each point lines up with
                            // the replaced labels.
                            var lineDoubleDataSetSecondRun = metricDataSecondRun.ConvertToLineDoubleDataSet(response.Name, dateTimes);

                            switch (HealthCheckHelper.GetSpoolStatusCode())
                            {
                                case ResourceStatusCode.Success:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Green);
                                    break;
                                case ResourceStatusCode.Warning:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Yellow);
                                    break;
                                default:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Red);
                                    break;
                            }

                            // Clearing removes everything in `Datasets`, not only the all-NaN
                            // series added above, so the widened series ends up alone.
                            response.Datasets.Clear();
                            response.Datasets.Add(lineDoubleDataSetSecondRun);

                            // Swap back to original TimeRange
                            graphAction.Options.TimeRange = currentTimeRange;
                        }
                    }

                    // Gives the chart a green "No spool rows" placeholder with an empty x-axis if
                    // no dataset ended up in the response.
                    if ((response.Datasets?.Count ?? 0) == 0)
                    {
                        response.Labels = [];
                        var dataSet = new LineDoubleDataSet
                        {
                            label = "No spool rows",
                            data = []
                        }.SetColor(GallerelColor.Green);
                        response.Datasets.Add(dataSet);
                    }
                }
            }

            return null; // Because response is processed.
        }

        // Same flow as the spool chart, using the tracking-data metric and the tracking-data
        // health status.
        if (Strings.Compare(resourceName, "Tracking Data count"))
        {
            response.Name = "Tracking Data Count";

            if (_settings.UseMonitorAgentDatabase)
            {
                var dataAccess = new MetricsDataAccess(_settings.MonitorAgentConnectionString);

                if (dataAccess.CanConnect)
                {
                    var metricsManager = EnsureMetricsManagerInitialized();
                    // A missing "MsgBox_TrackingDataCount" metric leads to the green "No Tracking
                    // Data rows" placeholder below.
                    var metric = metricsManager?.GetMetric("MsgBox_TrackingDataCount");

                    if (metric == null)
                    {
                        if ((response.Datasets?.Count ?? 0) == 0)
                        {
                            response.Labels = [];
                            var dataSet = new LineDoubleDataSet
                            {
                                label = "No Tracking Data rows",
                                data = []
                            }.SetColor(GallerelColor.Green);
                            response.Datasets.Add(dataSet);
                        }

                        return null;
                    }

                    // The first query uses the caller's time range; its timestamps become labels
                    // only if the response has none yet.
                    var metricData = GetMetricsData(graphAction, metric, dataAccess, out var dateTimes, out var timeZone);

                    if ((response.Labels?.Count ?? 0) == 0)
                    {
                        if (timeZone != null)
                        {
                            var utcOffset = TimeSpan.Parse(timeZone.UtcOffset, CultureInfo.InvariantCulture);
                            response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt.Subtract(utcOffset))).ToList();
                        }
                        else
                        {
                            response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt)).ToList();
                        }
                    }

                    var lineDoubleDataSet = metricData.ConvertToLineDoubleDataSet(response.Name, dateTimes);
                    response.Datasets.Add(lineDoubleDataSet);

                    // Colour comes from `GetTrackingDataStatusCode`: Success is green, Warning
                    // yellow, and every other code, including ones added later, red.
                    switch (HealthCheckHelper.GetTrackingDataStatusCode())
                    {
                        case ResourceStatusCode.Success:
                            lineDoubleDataSet.SetColor(GallerelColor.Green);
                            break;
                        case ResourceStatusCode.Warning:
                            lineDoubleDataSet.SetColor(GallerelColor.Yellow);
                            break;
                        default:
                            lineDoubleDataSet.SetColor(GallerelColor.Red);
                            break;
                    }
                    
                    // If ALL values are NaN, then adjust the TimeRange if possible and resend results
                    if (lineDoubleDataSet.data.All(double.IsNaN))
                    {
                        var currentTimeRange = graphAction.Options.TimeRange;
                        string customTimeRange = null;

                        // Same one-step widening as for the spool chart: 15 minutes or one hour
                        // becomes a day, and a day becomes a week.
                        if (currentTimeRange is TimeRangePast15Min or TimeRangePastHour)
                        {
                            customTimeRange = TimeRangePastDay;
                        }
                        else if (currentTimeRange is TimeRangePastDay)
                        {
                            customTimeRange = TimeRangePastWeek;
                        }

                        if (customTimeRange != null)
                        {
                            // Swap custom timerange
                            graphAction.Options.TimeRange = customTimeRange;

                            // The second query overwrites `dateTimes` and `timeZone`, which the
                            // label conversion below relies on.
                            var metricDataSecondRun = GetMetricsData(graphAction, metric, dataAccess, out dateTimes, out timeZone);

                            response.Options = GetTimeScale(graphAction);

                            if (timeZone != null)
                            {
                                var utcOffset = TimeSpan.Parse(timeZone.UtcOffset, CultureInfo.InvariantCulture);
                                response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt.Subtract(utcOffset))).ToList();
                            }
                            else
                            {
                                response.Labels = dateTimes.Select(dt => DateTimeToUnixTimestamp(dt)).ToList();
                            }

                            var lineDoubleDataSetSecondRun = metricDataSecondRun.ConvertToLineDoubleDataSet(response.Name, dateTimes);

                            switch (HealthCheckHelper.GetTrackingDataStatusCode())
                            {
                                case ResourceStatusCode.Success:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Green);
                                    break;
                                case ResourceStatusCode.Warning:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Yellow);
                                    break;
                                default:
                                    lineDoubleDataSetSecondRun.SetColor(GallerelColor.Red);
                                    break;
                            }

                            // Replaces every dataset with the widened series, so the all-NaN first
                            // attempt is not drawn next to it.
                            response.Datasets.Clear();
                            response.Datasets.Add(lineDoubleDataSetSecondRun);

                            // Swap back to original TimeRange
                            graphAction.Options.TimeRange = currentTimeRange;
                        }
                    }

                    // Placeholder used when nothing was plotted; it keeps the chart renderable
                    // with no labels.
                    if ((response.Datasets?.Count ?? 0) == 0)
                    {
                        response.Labels = [];
                        var dataSet = new LineDoubleDataSet
                        {
                            label = "No Tracking Data rows",
                            data = []
                        }.SetColor(GallerelColor.Green);
                        response.Datasets.Add(dataSet);
                    }
                }
            }

            // Tracking results stay in `response`; the caller gets null here too.
            return null; // Because response is processed.
        }

        // Throttling and suspended instances are reached only past this point, so both need the
        // performance-counter metrics to exist.
        var performanceCountersMetrics = _sourceManager._performanceCountersMetrics;

        if (performanceCountersMetrics == null)
        {
            return null;
        }

        // Polls every 50 ms until the source manager's update finishes, blocking this thread for
        // as long as the update runs.
        while (performanceCountersMetrics.IsUpdating)
        {
            Thread.Sleep(50);
        }

        // `string.Equals` is an ordinal, case-sensitive comparison, unlike the `Strings.Compare`
        // checks above.
        if (resourceName.Equals("Throttling"))
        {
            response.Name = "Throttling";

            // The snapshots let the loops below run without holding the lock for the whole chart
            // build.
            KeyValuePair<string, ValueMetrics>[] throttlingMetricsCopy;
            KeyValuePair<string, FixedSizedQueue<IStatistic>>[] throttlingLastHistoryCopy = null;
            var useRealtime = false;

            lock (_sourceManager.PerformanceCountersLock)
            {
                // Stored throttling metrics take priority; only when there are none are the
                // last-history queues read as real-time data.
                if (performanceCountersMetrics.ThrottlingMetrics.Count > 0)
                {
                    throttlingMetricsCopy = performanceCountersMetrics.ThrottlingMetrics.ToArray();
                }
                else
                {
                    // The empty array keeps `throttlingMetricsCopy` definitely assigned, although
                    // the real-time path never reads it.
                    throttlingMetricsCopy = [];

                    // Copy the ThrottlingLastHistory
                    throttlingLastHistoryCopy = performanceCountersMetrics.ThrottlingLastHistory.ToArray();

                    // Chooses the queue-based loop below; `throttlingLastHistoryCopy` is non-null
                    // only in this case.
                    useRealtime = true;
                }
            }

            if (!useRealtime)
            {
                // Each throttling metric key can add several datasets to the same line chart.
                foreach (var metric in throttlingMetricsCopy)
                {
                    List<IStatistic> throttlingOperationalStatCounters;

                    // The lock is taken again for each metric because both the metric values and
                    // the history queues are shared with the updater.
                    lock (_sourceManager.PerformanceCountersLock)
                    {
                        throttlingOperationalStatCounters = GetMetricsData(graphAction, metric.Value);

                        // A metric with no points for the requested range falls back to the
                        // real-time queue with the same key, if one exists.
                        if (throttlingOperationalStatCounters == null || throttlingOperationalStatCounters.Count == 0)
                        {
                            if (performanceCountersMetrics.ThrottlingLastHistory.TryGetValue(metric.Key, out var queue))
                            {
                                throttlingOperationalStatCounters = queue.GetData();
                            }
                        }
                    }

                    // Metrics that have no data from either source add nothing to the chart.
                    if (throttlingOperationalStatCounters != null && throttlingOperationalStatCounters.Count > 0)
                    {
                        // The x-axis comes from the first metric with data; later metrics are
                        // drawn against those labels, one label per statistic.
                        if ((response.Labels?.Count ?? 0) == 0)
                        {
                            foreach (var statistics in throttlingOperationalStatCounters)
                            {
                                response.Labels.Add(GetUnixTime(statistics));
                            }
                        }

                        // The helper turns one metric's statistics into one or more integer line
                        // datasets named from `metric.Key`.
                        response.Datasets.AddRange(ThrottlingHelper.ConvertThrottlingsToLineIntDataSet(metric.Key, throttlingOperationalStatCounters));
                    }
                }
            }
            else
            {
                // Iterates the snapshot taken under the lock, but `GetData` still reads each live
                // queue.
                foreach (var metric in throttlingLastHistoryCopy)
                {
                    // Take metrics from real-time queues
                    var throttlingOperationalStatCounters = metric.Value.GetData();

                    // Empty queues are skipped, so a key with no samples yet adds neither labels
                    // nor lines.
                    if (throttlingOperationalStatCounters != null && throttlingOperationalStatCounters.Count > 0)
                    {
                        if ((response.Labels?.Count ?? 0) == 0)
                        {
                            foreach (var statistics in throttlingOperationalStatCounters)
                            {
                                response.Labels.Add(GetUnixTime(statistics));
                            }
                        }

                        // Same conversion as for stored metrics, so both sources produce datasets
                        // of the same shape.
                        response.Datasets.AddRange(ThrottlingHelper.ConvertThrottlingsToLineIntDataSet(metric.Key, throttlingOperationalStatCounters));
                    }
                }
            }

            // A green "No throttling" placeholder stands in when neither source produced a
            // dataset.
            if ((response.Datasets?.Count ?? 0) == 0)
            {
                response.Labels = [];
                var dataSet = new LineDoubleDataSet
                              {
                                  label = "No throttling",
                                  data = []
                              }.SetColor(GallerelColor.Green);
                response.Datasets.Add(dataSet);
            }

            return null; // Because response is processed.
        }

        // Unlike the other branches, this one builds and returns its own bar response instead of
        // filling `response`.
        if (resourceName.Equals("Suspended instances"))
        {
            // Both axes are stacked, so "Ended today" and "Active now" are drawn as one column
            // under the single "Today" label.
            var graphBarResponse = new GraphBarResponse
            {
                Options = new ScalesOptions
                {
                    scales = new XYAxesScales
                    {
                        XAxes = [new BarXAxesStackedScale { stacked = true }],
                        YAxes = [new BarYAxesStackedScale { stacked = true }]
                    }
                },
                Labels = ["Today"]
            };

            // Makes sure a list exists before the `Count` check and the `Add` calls below.
            graphBarResponse.Datasets ??= [];

            var dataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
            // Stays -1 when the database cannot be reached, and that -1 is what the "Active now"
            // bar shows.
            long activeNow = -1;
            if (dataAccess.CanConnect)
            {
                // Blocks until the query finishes; `GetResult` rethrows the query's own exception
                // instead of an `AggregateException`.
                activeNow = dataAccess.CountAllActiveAsync(_settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
            }

            graphBarResponse.Name = "Suspended Instances";

            if (graphBarResponse.Datasets.Count == 0)
            {
                // The "Ended today" bar is added only for the "Aggregated" option, and it sits
                // beneath "Active now" in the stack.
                if (graphAction.Options is not null and { Name: "Aggregated" })
                {
                    long endedToday = -1;
                    if (dataAccess.CanConnect)
                    {
                        // The day runs from start to end of the current UTC day, so "today"
                        // follows UTC and not the server's local date.
                        var now         = DateTime.UtcNow;
                        var startOfDay  = DateTimes.StartOf(now, DateTimes.Unit.Day);
                        var endOfDay    = DateTimes.EndOf(now, DateTimes.Unit.Day);
                        endedToday = dataAccess.CountAllEndedAsync(startOfDay, endOfDay, _settings.SqlCommandTimeoutSeconds).GetAwaiter().GetResult();
                    }

                    // Like `activeNow`, `endedToday` stays -1 when there is no connection; the
                    // cast to `int` matches the bar's integer data.
                    var suspendedEndedToday = new BarIntDataSet
                                              {
                                                  label = "Ended today",
                                                  data  = [(int)endedToday]
                                              }.SetColor(GallerelColor.Blue);
                    graphBarResponse.Datasets.Add(suspendedEndedToday);
                }
                var suspendedActiveNow = new BarIntDataSet
                                         {
                                             label = "Active now",
                                             data  = [(int)activeNow]
                                         };

                // Both comparisons are strict: with a warning threshold of 10 and an error
                // threshold of 50, 10 is green, 11 yellow, 50 yellow and 51 red.
                if (activeNow > _settings.SuspendedInstancesThreshold.ErrorThreshold)
                {
                    suspendedActiveNow.SetColor(GallerelColor.Red);
                }
                else if (activeNow > _settings.SuspendedInstancesThreshold.WarningThreshold)
                {
                    suspendedActiveNow.SetColor(GallerelColor.Yellow);
                }
                else
                {
                    suspendedActiveNow.SetColor(GallerelColor.Green);
                }

                graphBarResponse.Datasets.Add(suspendedActiveNow);
            }

            // Wraps the new bar response for the caller; the `response` argument is left
            // unchanged.
            return OkSingle(graphBarResponse);
        }

        // Names that match no branch return null and leave `response` unchanged, after the wait
        // for counter updates above.
        return null;
    }

    #endregion
}
