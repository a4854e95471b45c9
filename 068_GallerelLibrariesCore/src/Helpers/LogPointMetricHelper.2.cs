/*
 * Counts events per log point into time buckets and then saves those counts as metrics.
 * CreateMetrics supplies the event-count metric definition. Add increments one bucket per interval
 * flag the metric has enabled, covering minutes, hours, days and months, for each metric of a log
 * point. Complete makes sure each log point has a saved event-count metric and copies onto it the
 * bucket values collected in the dictionary it is given. It then merges all of them in one call
 * under a single correlation id. The audit, system parameter and metric managers are created on
 * first use and reused afterwards.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core.Helpers
{
    public class LogPointMetricHelper : BaseManager
    {
        private const string EVENTS_IN_LOG_POINT = "Number of events";
        private readonly string _domainUser;

        private AuditManager privateAuditManager;
        internal AuditManager AuditManager => GetManager(ref privateAuditManager);

        private SystemParameterManager privateSystemParameterManager;
        internal SystemParameterManager SystemParameterManager => GetManager(ref privateSystemParameterManager);

        private MetricManager privateMetricManager;
        internal MetricManager MetricManager => GetManager(ref privateMetricManager);

        /// <summary>
        /// Creates the manager on first use by calling its constructor with the connection string
        /// and domain user. The instance is stored in the referenced field, so later calls return
        /// the same one.
        /// </summary>
        private T GetManager<T>(ref T privateManager)
        {
            if (privateManager == null)
            {
                object manager = Activator.CreateInstance(typeof(T), new object[]
                {
                    _connectionString,
                    _domainUser
                });

                privateManager = (T)manager;
            }
            return privateManager;
        }

        public LogPointMetricHelper(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            _domainUser = domainUser;
        }

        public List<Metric> CreateMetrics()
        {
            return new List<Metric>()
            {
                new Metric()
                {
                     // Add only fills buckets for the interval flags set here, so this metric gets
                     // minute, hour, day and month counts.
                     Name = EVENTS_IN_LOG_POINT,
                     MetricDataType = MetricDataTypes.Count,
                     MetricIntervalTypes= MetricIntervalTypes.Minutes | MetricIntervalTypes.Hours | MetricIntervalTypes.Days | MetricIntervalTypes.Months
                }
            };
        }

        public void Add(LogPoint logPoint, DateTime eventDateTimeUtc)
        {
            var metrics = logPoint.Metrics;

            foreach (Metric m in metrics)
            {
                AddOrUpdateMetric(eventDateTimeUtc, m, MetricIntervalTypes.Minutes, DateTimes.Unit.Minutes);
                AddOrUpdateMetric(eventDateTimeUtc, m, MetricIntervalTypes.Hours, DateTimes.Unit.Hours);
                AddOrUpdateMetric(eventDateTimeUtc, m, MetricIntervalTypes.Days, DateTimes.Unit.Days);
                AddOrUpdateMetric(eventDateTimeUtc, m, MetricIntervalTypes.Months, DateTimes.Unit.Months);
            }
        }

        /// <summary>
        /// Does nothing unless the metric has this interval flag. The bucket key pairs the interval
        /// type with the event time passed through DateTimes.StartOf for the matching unit.
        /// </summary>
        private static void AddOrUpdateMetric(DateTime eventDateTimeUtc, Metric metric, MetricIntervalTypes metricIntervalType, DateTimes.Unit startOf)
        {
            if (metric.MetricIntervalTypes.HasFlag(metricIntervalType))
            {
                // The bucket dictionary is created on the first counted event for this metric.
                if (metric.MetricValues == null)
                {
                    metric.MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>();
                }

                var udtUtc = DateTimes.StartOf(eventDateTimeUtc, startOf);
                var dictKey = new KeyValuePair<MetricIntervalTypes, DateTime>(metricIntervalType, udtUtc);

                // Check then add is not atomic. If two threads add the same new bucket, TryAdd
                // keeps one and the other's count of 1 is added to it.
                if (metric.MetricValues.TryGetValue(dictKey, out var metricValue))
                {
                    metricValue.AddLongValue(metric, 1); // Add +1

                    return;
                }
                else
                {
                    // New configured metric, add it
                    var metricValueToAdd = new MetricValue()
                    {
                        MetricIntervalType = metricIntervalType,
                        DateTime = udtUtc
                    };

                    // A new bucket starts at 1, so the event that creates it is counted once.
                    metricValueToAdd.SetLongValue(metric, 1); // Add first

                    if (!metric.MetricValues.TryAdd(dictKey, metricValueToAdd))
                    {
                        metric.MetricValues[dictKey].AddLongValue(metric, 1);
                    }
                }
            }
        }

        // Complete adding Log Point Metrics
        public void Complete(List<LogPoint> logPoints, ConcurrentDictionary<KeyValuePair<int, int>, LogPoint> logPointsWithData)
        {
            // One correlation id is shared by every metric save and the final merge of this call.
            var correlationId = SequentialGuid.NewSequentialGuid();

            var metrics = new List<Metric>();

            foreach (var c in logPoints)
            {
                // Keys the collected data by endpoint id and message type id. Both must have
                // values, or reading Value throws InvalidOperationException.
                var key = new KeyValuePair<int, int>(c.EndPoint.EndPointId.Value, c.MessageType.MessageTypeId.Value);

                // SingleOrDefault throws if the log point holds more than one metric with this
                // name.
                var metric = c.Metrics.SingleOrDefault(m => m.Name == EVENTS_IN_LOG_POINT);

                // With no saved event-count metric, the definition is taken from the collected log
                // point and saved against this log point. The returned metric is then attached to
                // it.
                if (metric == null)
                {
                    // Add a new metric

                    metric = logPointsWithData[key].Metrics.Single(m => m.Name == EVENTS_IN_LOG_POINT); // Fetch from local cache

                    metric = this.MetricManager.SaveInLogPoint(c, metric, GetGuid(correlationId));

                    c.Metrics.Add(metric);
                }

                // The metric's values are replaced by the buckets collected for the matching log
                // point, so the merge sends those counts. A log point with no entry in
                // logPointsWithData makes the indexer throw KeyNotFoundException.
                metric.MetricValues = logPointsWithData[key].Metrics.Single(m => m.Name == EVENTS_IN_LOG_POINT).MetricValues;
                metrics.Add(metric);
            }

            // All metrics are merged in one call after the loop.
            MetricManager.MergeValues(metrics, GetGuid(correlationId));
        }
    }
}
