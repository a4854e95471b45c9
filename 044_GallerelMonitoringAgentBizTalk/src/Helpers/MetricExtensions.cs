/*
 * Extension methods on Metric: one copies its descriptive fields into a new Metric, and one turns
 * it into a line data set by delegating to HealthCheckHelper.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
	using Gallerel.Libraries.Models.Generic.Metrics.Storage;

    public static class MetricExtensions
    {
        public static Metric Clone(this Metric metric)
        {
            // Only MetricId, Name, MetricDataType, MetricIntervalTypes and Timestamp are copied.
            // Every other property of the new Metric keeps its default.
            return new Metric
            {
                MetricId = metric.MetricId,
                Name = metric.Name,
                MetricDataType = metric.MetricDataType,
                MetricIntervalTypes = metric.MetricIntervalTypes,
                Timestamp = metric.Timestamp,
            };
        }
    
        /// <summary>
        /// The metric's values as a graph line, one point a time.
        /// </summary>
        public static Gallerel.Libraries.Models.Generic.Metrics.DataSet.LineDoubleDataSet ConvertToLineDoubleDataSet(this Metric metric, string name, System.Collections.Generic.List<System.DateTime> dateTimes) =>
            HealthCheckHelper.ConvertToLineDoubleDataSet(metric, name, dateTimes);
    }
}
