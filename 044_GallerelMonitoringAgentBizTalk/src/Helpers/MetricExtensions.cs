namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
	using Gallerel.Libraries.Models.Generic.Metrics.Storage;

    /// <summary>
    /// Copying helpers for metric definitions.
    /// </summary>
    public static class MetricExtensions
    {
        /// <summary>
        /// Shallow copy: MetricIntervalTypes is shared by reference if it is a reference type.
        /// </summary>
        public static Metric Clone(this Metric metric)
        {
            return new Metric
            {
                MetricId = metric.MetricId,
                Name = metric.Name,
                MetricDataType = metric.MetricDataType,
                MetricIntervalTypes = metric.MetricIntervalTypes,
                Timestamp = metric.Timestamp,
            };
        }
    }
}
