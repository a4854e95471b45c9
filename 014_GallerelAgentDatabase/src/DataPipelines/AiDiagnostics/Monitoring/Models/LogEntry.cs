/*
 * Deserialization targets for one structured JSON log record. JsonPropertyName fixes each JSON key
 * exactly, so keys such as "Timestamp" and "subscriptionId" must appear as written.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;

public class LogEntry
{
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("Level")]
    public string Level { get; set; }

    [JsonPropertyName("MessageTemplate")]
    public string MessageTemplate { get; set; }

    [JsonPropertyName("RenderedMessage")]
    public string RenderedMessage { get; set; }

    [JsonPropertyName("Exception")]
    public string Exception { get; set; }

    /// <summary>
    /// Nested object holding the record's context values; SubscriptionId, ResourceGroupName and
    /// SiteName use lower-camel keys, unlike the top-level fields.
    /// </summary>
    [JsonPropertyName("Properties")]
    public LogProperties Properties { get; set; }
}

public class LogProperties
{
    [JsonPropertyName("SourceContext")]
    public string SourceContext { get; set; }

    [JsonPropertyName("ThreadId")]
    public int ThreadId { get; set; }

    [JsonPropertyName("subscriptionId")]
    public string SubscriptionId { get; set; }

    [JsonPropertyName("resourceGroupName")]
    public string ResourceGroupName { get; set; }

    [JsonPropertyName("siteName")]
    public string SiteName { get; set; }
}
