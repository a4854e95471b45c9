using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

/// <summary>
/// Represents the AzureApiLocationsResponse.
/// </summary>
public class AzureApiLocationsResponse
{
    /// <summary>
    /// Gets or sets the Locations.
    /// </summary>
    [JsonPropertyName("value")]
    public List<LocationDto> Locations { get; set; }
}
