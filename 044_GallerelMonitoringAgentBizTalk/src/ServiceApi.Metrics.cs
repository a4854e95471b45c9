/*
 * The graph helpers the ServiceApi parts call: the metrics manager made on first use, the stored
 * values of a metric over the graph's time range, the in-memory history of a health value over
 * that range, the time axis of each range and Unix times of the labels, and the suspended
 * instances graph of one application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Options;
using Gallerel.Libraries.Models.Generic.Metrics.Options.DisplayFormat;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.BizTalk.Models.Metrics;
using TimeZone = Gallerel.Libraries.Models.Generic.Metrics.Storage.TimeZone;

namespace Gallerel.MonitoringAgent.BizTalk
{
    public partial class ServiceApi
    {
        private readonly object _metricsManagerLock = new object();

        /// <summary>
        /// The metrics manager Core hands over, or one made here on first use when the Monitoring
        /// database is activated; null without that database.
        /// </summary>
        private MetricsManager EnsureMetricsManagerInitialized()
        {
            if (_metricsManager != null || !_settings.UseMonitorAgentDatabase)
                return _metricsManager;

            lock (_metricsManagerLock)
            {
                if (_metricsManager == null)
                {
                    IServiceSettings settings = _settings;
                    var metricsManager = new MetricsManager(ref settings);
                    metricsManager.Init();
                    _metricsManager = metricsManager;
                }
            }

            return _metricsManager;
        }

        /// <summary>
        /// The interval and span that a graph's time range reads stored values in.
        /// </summary>
        internal static (MetricIntervalTypes Interval, DateTimeRange Range) GetMetricsRange(string timeRange, DateTime utcNow)
        {
            switch (timeRange)
            {
                case TimeRangePast15Min:
                    return (MetricIntervalTypes.Hourly, new DateTimeRange(utcNow.AddMinutes(-15), utcNow));
                case TimeRangePastHour:
                    return (MetricIntervalTypes.Hourly, new DateTimeRange(utcNow.AddHours(-1), utcNow));
                case TimeRangePastWeek:
                    return (MetricIntervalTypes.Daily, new DateTimeRange(utcNow.AddDays(-7), utcNow));
                case TimeRangeLastMonth:
                    var startOfThisMonth = new DateTime(utcNow.Year, utcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                    return (MetricIntervalTypes.Daily, new DateTimeRange(startOfThisMonth.AddMonths(-1), startOfThisMonth));
                case TimeRangeThisMonth:
                    return (MetricIntervalTypes.Daily, new DateTimeRange(new DateTime(utcNow.Year, utcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc), utcNow));
                default:
                    return (MetricIntervalTypes.Hourly, new DateTimeRange(utcNow.AddDays(-1), utcNow));
            }
        }

        /// <summary>
        /// The metric with its stored values over the graph's time range, in time order, and the
        /// time zone they were stored in.
        /// </summary>
        private Metric GetMetricsData(GraphAction graphAction, Metric metric, MetricsDataAccess dataAccess, out List<DateTime> dateTimes, out TimeZone timeZone)
        {
            var (interval, range) = GetMetricsRange(graphAction.Options?.TimeRange, DateTime.UtcNow);
            timeZone = EnsureMetricsManagerInitialized()?.GetTimeZone("UTC");

            var withValues = dataAccess.SelectValues(metric, interval, range, timeZone);
            dateTimes = (withValues.MetricValues ?? new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>())
                .Select(v => v.Key.Value.DateTime).Distinct().OrderBy(d => d).ToList();

            return withValues;
        }

        /// <summary>
        /// The part of a health value's in-memory history that the graph's time range shows: the
        /// minute values for up to an hour, the quarter-hour values for a day, the two-hour values
        /// beyond.
        /// </summary>
        private static List<IStatistic> GetMetricsData(GraphAction graphAction, ValueMetrics valueMetrics)
        {
            if (valueMetrics == null)
                return null;

            var now = DateTime.UtcNow;
            switch (graphAction.Options?.TimeRange)
            {
                case TimeRangePast15Min:
                    return valueMetrics.PastHour.Where(s => s.LogDateTime >= now.AddMinutes(-15)).ToList();
                case TimeRangePastHour:
                    return valueMetrics.PastHour.ToList();
                case TimeRangePastDay:
                    return valueMetrics.PastDay.ToList();
                default:
                    return valueMetrics.PastWeek.ToList();
            }
        }

        /// <summary>
        /// A time x axis whose step and label format follow the graph's time range.
        /// </summary>
        private static ScalesResponsiveTooltipsOptions GetTimeScale(GraphAction graphAction)
        {
            var (unit, unitStepSize, displayFormat) = graphAction?.Options?.TimeRange switch
            {
                TimeRangePast15Min => ("minute", 1, (IDisplayFormat)new DisplayFormatMinute { minute = "HH:mm" }),
                TimeRangePastHour => ("minute", 5, new DisplayFormatMinute { minute = "HH:mm" }),
                TimeRangePastDay => ("minute", 180, new DisplayFormatMinute { minute = "MMM D, HH:mm" }),
                _ => ("day", 1, new DisplayFormatDay { day = "MMM D" })
            };

            return new ScalesResponsiveTooltipsOptions
            {
                responsive = true,
                tooltips = new { mode = "index", intersect = false },
                scales = new XYAxesScales
                {
                    XAxes = [new BarXAxesStackedTimeScale { time = new TimeScale { unit = unit, unitStepSize = unitStepSize, displayFormats = displayFormat, tooltipFormat = unit == "day" ? TooltipFormatDateOnly : TooltipFormatFullDateTime } }],
                    YAxes = [new LineYAxesLableTicksBeginAtZeroScale(string.Empty)]
                }
            };
        }

        /// <summary>
        /// Unix time in milliseconds of a UTC time (the graph labels).
        /// </summary>
        internal static double DateTimeToUnixTimestamp(DateTime dateTime) =>
            new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeMilliseconds();

        private static double GetUnixTime(IStatistic statistic) => DateTimeToUnixTimestamp(statistic.LogDateTime);

        /// <summary>
        /// The resumable suspended instances of one application, summed over its services, as
        /// the instance work item last counted them.
        /// </summary>
        private void HandleGraphSuspendedResumable(GraphAction graphAction, GraphLineResponse response, string applicationName)
        {
            var applicationId = _sourceManager._applications.Values.FirstOrDefault(a => Strings.Compare(a.Name, applicationName, true))?.ApplicationId;
            if (applicationId == null)
                return;

            response.Name = "Suspended instance(s) (resumable)";

            var history = (_sourceManager._instancesMetrics ?? new List<InstancesStatistic>())
                .Where(s => s.ApplicationId == applicationId)
                .GroupBy(s => s.LogDateTime)
                .OrderBy(g => g.Key)
                .Select(g => (IStatistic)new InstancesStatistic { ApplicationId = applicationId.Value, LogDateTime = g.Key, SuspendedResumableInstances = g.Sum(s => s.SuspendedResumableInstances) })
                .ToList();

            if ((response.Labels?.Count ?? 0) == 0)
                response.Labels = history.Select(GetUnixTime).ToList();

            response.Datasets.AddRange(InstanceHelper.ConvertInstancesToLineIntDataSet(applicationName, history, InstanceStatus.Suspended));
        }
    }
}
