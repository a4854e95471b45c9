/*
 * Event Grid topic properties that also inherit provisioningState from EventGridStatus, so a
 * single deserialization fills both.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.Libraries.Azure.Models.EventGrids
{
    public class EventGridTopicProperties : EventGridStatus
    {
        [JsonProperty("endpoint")]
        public string Endpoint { get; set; }

        [JsonProperty("inputSchema")]
        public string InputSchema { get; set; }

        /// <summary>
        /// Typed Guid, so a "metricResourceId" that is not a GUID string makes deserialization
        /// fail.
        /// </summary>
        [JsonProperty("metricResourceId")]
        public Guid MetricResourceId { get; set; }

        [JsonProperty("publicNetworkAccess")]
        public string PublicNetworkAccess { get; set; }
    }

    public class EventGridStatus
    {
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }
    }
}
