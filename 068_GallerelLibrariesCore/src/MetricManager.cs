/*
 * Passes metric reads and writes through to the Metrics data context. Only inserting a metric for
 * a log point is wrapped in a read-committed transaction; MergeValues writes without one.
 */
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Base.Time;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    public class MetricManager : Interfaces.BaseManager
    {
        private readonly Metrics _metricsContext;

        public MetricManager(string connectionString, string currentUser)
            : this(connectionString, currentUser, new Metrics(connectionString, currentUser))
        {
        }

        /// <summary>
        /// Takes an existing Metrics context, which the other constructor builds from the
        /// connection string and user.
        /// </summary>
        public MetricManager(string connectionString, string currentUser, Metrics metrics)
            : base(connectionString, currentUser)
        {
            _metricsContext = metrics;
        }

        public List<Metric> GetMetricValues(List<Metric> metrics, MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange)
        {
            return _metricsContext.SelectValues(metrics, metricIntervalType, dateTimeRange);
        }

        public List<MetricValue> GetMetricValuesInLogPoints(MetricIntervalTypes metricIntervalType, DateTimeRange dateTimeRange)
        {
            return _metricsContext.SelectValuesInLogPoints(metricIntervalType, dateTimeRange);
        }

        public Metric SaveInLogPoint(LogPoint logPoint, Metric metric, Guid correlationId)
        {
            // The insert runs inside the transaction helper, and the metric it returns is passed
            // back to the caller.
            return TransactionScopeFactory.InReadCommittedTransaction(() =>
            {
                return this._metricsContext.InsertInLogPoint(logPoint, metric, GetGuid(correlationId));
            });
        }
        
        public void MergeValues(List<Metric> saveToDatabase, Guid correlationId)
        {
            // The whole list goes to the data context in a single call, outside any transaction
            // opened here.
            this._metricsContext.MergeValues(saveToDatabase, GetGuid(correlationId));
        }
    }
}
