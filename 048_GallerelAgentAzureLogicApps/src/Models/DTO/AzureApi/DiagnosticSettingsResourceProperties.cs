/*
 * Holds the properties of an Azure diagnostic setting: the destinations, given as ids of an event
 * hub rule, a service bus rule, a storage account or a workspace, plus the log and metric settings
 * to send.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;
using LogSettingsDto = Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings.LogSettings;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class DiagnosticSettingsResourceProperties
    {
        [JsonPropertyName("eventHubAuthorizationRuleId")]
        public string EventHubAuthorizationRuleId { get; set; }

        [JsonPropertyName("eventHubName")]
        public string EventHubName { get; set; }

        [JsonPropertyName("logAnalyticsDestinationType")]
        public string LogAnalyticsDestinationType { get; set; }

        /// <summary>
        /// Logs use the library's LogSettings type through the LogSettingsDto alias. Metrics use
        /// MetricSettings from the same namespace.
        /// </summary>
        [JsonPropertyName("logs")]
        public List<LogSettingsDto> Logs { get; set; }

        [JsonPropertyName("metrics")]
        public List<MetricSettings> Metrics { get; set; }

        [JsonPropertyName("serviceBusRuleId")]
        public string ServiceBusRuleId { get; set; }

        [JsonPropertyName("storageAccountId")]
        public string StorageAccountId { get; set; }
        [JsonPropertyName("workspaceId")]
        public string WorkspaceId { get; set; }
    }
}
