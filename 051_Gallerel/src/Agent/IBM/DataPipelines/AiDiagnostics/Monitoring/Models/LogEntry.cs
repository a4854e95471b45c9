/*
 * Reads one structured log record from JSON. Each property takes the key named in its attribute,
 * and context fields sit in the nested Properties object.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
public class LogEntry
{
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    [JsonPropertyName("Level")]
    public string? Level { get; set; }

    [JsonPropertyName("MessageTemplate")]
    public string? MessageTemplate { get; set; }

    [JsonPropertyName("RenderedMessage")]
    public string? RenderedMessage { get; set; }

    /// <summary>
    /// The exception arrives as text, not as an exception object.
    /// </summary>
    [JsonPropertyName("Exception")]
    public string? Exception { get; set; }

    [JsonPropertyName("Properties")]
    public LogProperties? Properties { get; set; }
}
