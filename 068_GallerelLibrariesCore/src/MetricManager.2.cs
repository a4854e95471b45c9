/*
 * Passes metric reads and writes straight to the Metrics data layer, with no caching. The second
 * constructor takes a Metrics instance so that one can be supplied instead of built from the
 * connection string. Only saving into a log point is wrapped in a read committed transaction.
 */
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Base.Time;
using System.Collections.Generic;

namespace Gallerel.Libraries.Core
{
    public class MetricManager : BaseManager
    {
        private readonly Metrics _metricsContext;

        /// <summary>
        /// Builds the default Metrics from the same connection string and user, then delegates to
        /// the injecting constructor.
        /// </summary>
        public MetricManager(string connectionString, string currentUser) :
           this(connectionString, currentUser, new Metrics(connectionString, currentUser))
        {
        }

        public MetricManager(string connectionString, string currentUser, Metrics metrics) : base(connectionString, currentUser)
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

        /// <summary>
        /// Saves the metric in a read committed transaction, then passes back the inserted metric.
        /// </summary>
        public Metric SaveInLogPoint(LogPoint logPoint, Metric metric, System.Guid correlationId)
        {
            // The transaction helper returns the lambda's result, so the caller receives the
            // metric as the insert returns it.
            return TransactionScopeFactory.InReadCommittedTransaction(() => _metricsContext.InsertInLogPoint(logPoint, metric, GetGuid(correlationId)));
        }

        public void MergeValues(List<Metric> saveToDatabase, System.Guid correlationId)
        {
            // Runs without the transaction scope used by SaveInLogPoint, and the whole list goes
            // to the data layer in one call.
            _metricsContext.MergeValues(saveToDatabase, GetGuid(correlationId));
        }
    }
}
