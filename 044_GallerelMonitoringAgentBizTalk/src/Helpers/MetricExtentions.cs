/*
 * Adds a Clone extension for Metric that builds a new instance from five of the source object's
 * property values.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

using VALRITO.Libraries.Models.Generic.Metrics.Storage;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class MetricExtentions
    {
        /// <summary>
        /// Clone Metric.
        /// </summary>
        /// <param name="metric">Metric object to be cloned.</param>
        /// <returns>A cloned Metric object.</returns>
        public static Metric Clone(this Metric metric)
        {
            // Only these five properties are set on the new object; a null metric throws
            // NullReferenceException at the first property read.
            return new Metric()
            {
                MetricId = metric.MetricId,
                
                Name = metric.Name,                
                MetricDataType = metric.MetricDataType,
                MetricIntervalTypes = metric.MetricIntervalTypes,
                
                
                Timestamp = metric.Timestamp
            };
        }
    }
}
