/*
 * Event Hubs namespace properties read from JSON, layered on EventHubStatus.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.EventHubs
{
    public class NamespaceProperties : EventHubStatus
    {
        /// <summary>
        /// Created and updated times stay raw strings; no date parsing happens here.
        /// </summary>
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        /// <summary>
        /// Missing boolean or integer keys leave false or 0, not null.
        /// </summary>
        [JsonProperty("isAutoInflateEnabled")]
        public bool IsAutoInflateEnabled { get; set; }

        [JsonProperty("kafkaEnabled")]
        public bool KafkaEnabled { get; set; }

        [JsonProperty("maximumThroughputUnits")]
        public int MaximumThroughputUnits { get; set; }

        [JsonProperty("metricId")]
        public string MetricId { get; set; }

        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }

        [JsonProperty("serviceBusEndpoint")]
        public string ServiceBusEndpoint { get; set; }

        [JsonProperty("updatedAt")]
        public string UpdatedAt { get; set; }
    }
}
