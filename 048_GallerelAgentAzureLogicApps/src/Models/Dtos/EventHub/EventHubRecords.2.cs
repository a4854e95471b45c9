/*
 * Wraps a JSON "records" array as a list of T; null when absent.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub;

public class EventHubRecords<T>
{
    [JsonPropertyName("records")]
    public List<T>? Records { get; set; }
}
