using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

/// <summary>
/// Represents the ActionCorrelationDTO.
/// </summary>
public class ActionCorrelationDTO : CorrelationDTO
{
    /// <summary>
    /// Gets or sets the ActionTrackingId.
    /// </summary>
    [JsonPropertyName("actionTrackingId")]
    public string ActionTrackingId { get; set; }
}
