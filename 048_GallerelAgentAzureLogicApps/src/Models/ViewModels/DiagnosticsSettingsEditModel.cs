using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model for editing diagnostics settings for a Logic App
/// </summary>
public class DiagnosticsSettingsEditModel
{
    /// <summary>
    /// Gets or sets the name of the Diagnostic.
    /// </summary>
    /// <value>The name of the Diagnostic.</value>
    [JsonPropertyName("diagnosticsName")]
    public string? DiagnosticsName { get; set; }

    /// <summary>
    /// Gets or sets the event hub authorization rule identifier.
    /// </summary>
    /// <value>The event hub authorization rule identifier.</value>	
    [JsonPropertyName("eventHubAuthorizationRuleId")]
    public string? EventHubAuthorizationRuleId { get; set; }

    /// <summary>
    /// Gets or sets the name of the event hub.
    /// </summary>
    /// <value>The name of the event hub.</value>
    [JsonPropertyName("eventHubName")]
    public string EventHubName { get; set; } = null!;

    /// <summary>
    /// ResourceUri (ResourceGroupId)
    /// </summary>
    [JsonPropertyName("resourceUri")]
    public string ResourceUri { get; set; } = null!;

    /// <summary>
    /// Diagnostics Location.
    /// </summary>
    [JsonPropertyName("location")]
    public string LogicAppsLocation { get; set; } = null!;

    /// <summary>
    /// The type of the logic app
    /// </summary>
    [JsonPropertyName("logicAppType")]
    public LogicAppsType LogicAppType { get; set; }

    /// <summary>
    /// A DiagnosticSettingRequestBody object containing deitils of settings
    /// </summary>
    [JsonPropertyName("body")]
    public DiagnosticSettingRequestBody? Body { get; set; }
}
