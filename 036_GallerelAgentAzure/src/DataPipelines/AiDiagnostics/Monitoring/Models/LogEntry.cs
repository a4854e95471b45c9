/*
 * Defines the JSON shape of one structured log record and its nested properties for
 * System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;

public class LogEntry
{
    /// <summary>
    /// Explicit names keep the mapping independent of any naming policy, and System.Text.Json
    /// matches them case-sensitively by default.
    /// </summary>
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("Level")]
    public string Level { get; set; } = string.Empty;

    [JsonPropertyName("MessageTemplate")]
    public string MessageTemplate { get; set; } = string.Empty;

    [JsonPropertyName("RenderedMessage")]
    public string RenderedMessage { get; set; } = string.Empty;

    /// <summary>
    /// Exception and Properties are nullable, so records without them deserialize to null.
    /// </summary>
    [JsonPropertyName("Exception")]
    public string? Exception { get; set; }

    [JsonPropertyName("Properties")]
    public LogProperties? Properties { get; set; }
}

public class LogProperties
{
    [JsonPropertyName("SourceContext")]
    public string? SourceContext { get; set; }

    /// <summary>
    /// ThreadId is a non-nullable int, so a record that omits it deserializes to 0.
    /// </summary>
    [JsonPropertyName("ThreadId")]
    public int ThreadId { get; set; }

    /// <summary>
    /// These three keys are camelCase in the JSON, unlike the PascalCase keys above.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string? SubscriptionId { get; set; }

    [JsonPropertyName("resourceGroupName")]
    public string? ResourceGroupName { get; set; }

    [JsonPropertyName("siteName")]
    public string? SiteName { get; set; }
}
