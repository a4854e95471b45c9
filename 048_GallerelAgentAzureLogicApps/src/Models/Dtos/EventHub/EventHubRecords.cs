using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

/// <summary>
/// Represents the EventHubRecords.
/// </summary>
public class EventHubRecords<T>
{
    /// <summary>
    /// Gets or sets the Records.
    /// </summary>
    [JsonPropertyName("records")]
    public List<T> Records { get; set; }
}
