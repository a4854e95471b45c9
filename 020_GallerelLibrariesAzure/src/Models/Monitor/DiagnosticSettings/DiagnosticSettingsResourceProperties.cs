/*
 * JSON model of where a diagnostic setting sends data (event hub, Log Analytics workspace, storage
 * account or Service Bus rule, each given by id or name) and which log and metric categories it
 * covers. Destinations left unset stay null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;

public class DiagnosticSettingsResourceProperties
{
    [JsonProperty("eventHubAuthorizationRuleId")]
    public string EventHubAuthorizationRuleId { get; set; }

    [JsonProperty("eventHubName")]
    public string EventHubName { get; set; }

    [JsonProperty("logAnalyticsDestinationType")]
    public string LogAnalyticsDestinationType { get; set; }

    [JsonProperty("logs")]
    public List<LogSettings> Logs { get; set; }

    [JsonProperty("metrics")]
    public List<MetricSettings> Metrics { get; set; }

    [JsonProperty("serviceBusRuleId")]
    public string ServiceBusRuleId { get; set; }

    [JsonProperty("storageAccountId")]
    public string StorageAccountId { get; set; }

    [JsonProperty("workspaceId")]
    public string WorkspaceId { get; set; }
}
