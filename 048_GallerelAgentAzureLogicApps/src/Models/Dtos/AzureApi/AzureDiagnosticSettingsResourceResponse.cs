using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AzureDiagnosticSettingsResourceResponse.
/// </summary>
public class AzureDiagnosticSettingsResourceResponse
{
    /// <summary>
    /// Gets or sets the DiagnosticSettingsResources.
    /// </summary>
    [JsonPropertyName("value")]
    public List<DiagnosticSettingsResourceDto> DiagnosticSettingsResources { get; set; }
}
