/*
 * Counts events per log point into time buckets and persists them. CreateMetrics defines the
 * event-count metric, and Add increments every metric of a log point in one bucket per enabled
 * interval. Complete copies the buckets held by the keyed log points onto the given ones, saving a
 * missing event-count metric first, then merges all values through MetricManager in one call. The
 * managers are created lazily with this helper's connection string and user.
 */
using System.Collections.Concurrent;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Helpers;
public class LogPointMetricHelper : BaseManager
{
    private const string EVENTS_IN_LOG_POINT = "Number of events";
    private readonly string _domainUser;

    private AuditManager privateAuditManager;
    private SystemParameterManager privateSystemParameterManager;
    private MetricManager privateMetricManager;

    public LogPointMetricHelper(string connectionString, string domainUser) : base(connectionString, domainUser)
    {
        _domainUser = domainUser;
    }

    internal AuditManager AuditManager => GetManager(ref privateAuditManager);
    internal SystemParameterManager SystemParameterManager => GetManager(ref privateSystemParameterManager);
    internal MetricManager MetricManager => GetManager(ref privateMetricManager);

    /// <summary>
    /// Creates the manager by reflection on first access through its (connection string, user)
    /// constructor and stores it in the referenced field. Later accesses return that same instance.
    /// </summary>
    private TManager GetManager<TManager>(ref TManager privateManager)
    {
        if (privateManager == null)
        {
            var newManager = Activator.CreateInstance(typeof(TManager), _connectionString, _domainUser);
            privateManager = (TManager)newManager;
        }
        return privateManager;
    }

    /// <summary>
    /// Returns a new list on every call, holding one integer metric enabled for minute, hour, day
    /// and month buckets.
    /// </summary>
    public List<Metric> CreateMetrics()
    {
        var list = new List<Metric>()
        {
            new() {
                Name = EVENTS_IN_LOG_POINT,
                MetricDataType = MetricDataTypes.Integer,
                MetricIntervalTypes = MetricIntervalTypes.Minute | MetricIntervalTypes.Hour | MetricIntervalTypes.Day | MetricIntervalTypes.Month }
        };

        return list;
    }

    public void Add(LogPoint logPoint, DateTime eventDateTimeUtc)
    {
        // Every metric of the log point is counted, not only the event-count metric. Each metric
        // skips the intervals it doesn't enable.
        foreach (var metric in logPoint.Metrics)
        {
            AddOrUpdateMetric(eventDateTimeUtc, metric, MetricIntervalTypes.Minute, DateTimes.Unit.Minutes);
            AddOrUpdateMetric(eventDateTimeUtc, metric, MetricIntervalTypes.Hour, DateTimes.Unit.Hour);
            AddOrUpdateMetric(eventDateTimeUtc, metric, MetricIntervalTypes.Day, DateTimes.Unit.Day);
            AddOrUpdateMetric(eventDateTimeUtc, metric, MetricIntervalTypes.Month, DateTimes.Unit.Month);
        }
    }

    private static void AddOrUpdateMetric(DateTime eventDateTimeUtc, Metric metric, MetricIntervalTypes metricIntervalType, DateTimes.Unit startOf)
    {
        if (metric.MetricIntervalTypes.HasFlag(metricIntervalType))
        {

            if (metric.MetricValues == null)
            {
                metric.MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>();
            }

            // The bucket key pairs the interval type with the interval start from StartOf, so all
            // events in the same interval reach one MetricValue.
            var startDateOfInterval = DateTimes.StartOf(eventDateTimeUtc, startOf);

            var metricValueKey = new KeyValuePair<MetricIntervalTypes, DateTime>(metricIntervalType, startDateOfInterval);

            // An existing bucket gets 1 passed to AddLongValue. A new bucket is created with
            // SetLongValue of 1, so the first event starts it.
            if (metric.MetricValues.TryGetValue(metricValueKey, out var metricValue1))
            {
                metricValue1.AddLongValue(metric, 1);
            }
            else
            {
                var metricValue =
                    new MetricValue { MetricIntervalType = metricIntervalType, DateTime = startDateOfInterval };
                metricValue.SetLongValue(metric, 1);

                if (!metric.MetricValues.TryAdd(metricValueKey, metricValue))
                {
                    metric.MetricValues[metricValueKey].AddLongValue(metric, 1);
                }
            }
        }
    }

    public void Complete(List<LogPoint> logPoints, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPointsWithData)
    {
        // One sequential GUID is used for both the metric saves and the final merge in this pass.
        var sequentialGuid = SequentialGuid.NewSequentialGuid();

        var allMetricsForAllLogPoints = new List<Metric>();
        foreach (var logPoint in logPoints)
        {
            // cacheKey = EndpointId + MessageTypeId
            var cacheKey = new KeyValuePair<int, int>(logPoint.EndPoint.EndPointId.Value, logPoint.MessageType.MessageTypeId.Value);

            //The metric should always exist here.
            //But, if it perhaps doesn't exist, don't fail, the stuff below this will come to the rescue and create the metric

            var eventCounterMetric = logPoint.Metrics.SingleOrDefault(m => m.Name == EVENTS_IN_LOG_POINT);

            if (eventCounterMetric == null)
            {
                eventCounterMetric = logPointsWithData[cacheKey].Metrics.Single(m => m.Name == EVENTS_IN_LOG_POINT);

                // A missing event-count metric is saved against the log point from the cached
                // definition. The instance returned by the save is the one added.
                eventCounterMetric = MetricManager.SaveInLogPoint(
                     logPoint,
                     eventCounterMetric,
                     GetGuid((Guid)sequentialGuid));

                logPoint.Metrics.Add(eventCounterMetric);
            }

            // The metric's values are replaced by the cached log point's buckets rather than added
            // to them, so the merge receives the cached entry's counts.
            eventCounterMetric.MetricValues = logPointsWithData[cacheKey].Metrics.Single(m => m.Name == EVENTS_IN_LOG_POINT).MetricValues; ;

            allMetricsForAllLogPoints.Add(eventCounterMetric);
        }

        // The merge runs once for all collected metrics rather than once per log point.
        MetricManager.MergeValues(allMetricsForAllLogPoints, GetGuid((Guid)sequentialGuid));
    }
}
