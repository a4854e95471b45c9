using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Models.Boomi;

/// <summary>
/// Retry settings: their own list of schedule entries plus the maximum retry count.
/// </summary>
public class ScheduleRetry
{
    [JsonPropertyName("@type")]
    public string Type { get; set; }

    [JsonPropertyName("Schedule")]
    public Schedule[] Schedule { get; set; }

    [JsonPropertyName("maxRetry")]
    public long MaxRetry { get; set; }
}
