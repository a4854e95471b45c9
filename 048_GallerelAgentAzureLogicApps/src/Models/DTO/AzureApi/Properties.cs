/*
 * Holds diagnostic destination settings. Storage, service bus, workspace and destination type are
 * typed as object, so any JSON value, including null, is accepted.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class Properties
    {
        [JsonPropertyName("storageAccountId")]
        public object StorageAccountId { get; set; }

        [JsonPropertyName("serviceBusRuleId")]
        public object ServiceBusRuleId { get; set; }

        [JsonPropertyName("workspaceId")]
        public object WorkspaceId { get; set; }

        [JsonPropertyName("eventHubAuthorizationRuleId")]
        public string EventHubAuthorizationRuleId { get; set; }

        [JsonPropertyName("eventHubName")]
        public string EventHubName { get; set; }

        [JsonPropertyName("logAnalyticsDestinationType")]
        public object LogAnalyticsDestinationType { get; set; }

        /// <summary>
        /// Both lists start empty. A new instance, or one whose JSON lacks the key, therefore
        /// yields an empty list rather than null.
        /// </summary>
        [JsonPropertyName("metrics")]
        public List<Metric> Metrics { get; set; } = new List<Metric>();

        [JsonPropertyName("logs")]
        public List<Log> Logs { get; set; } = new List<Log>();
    }
}
