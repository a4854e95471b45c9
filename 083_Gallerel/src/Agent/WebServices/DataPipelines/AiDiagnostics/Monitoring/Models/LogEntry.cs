/*
 * Maps one structured log event read from JSON, with each property bound to the key named in its
 * attribute; text fields start empty and Properties starts as a new object, so a missing key
 * leaves no null.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;

public class LogEntry
{
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }
    
    [JsonPropertyName("Level")]
    public string Level { get; set; } = string.Empty;
    
    [JsonPropertyName("MessageTemplate")]
    public string MessageTemplate { get; set; } = string.Empty;
    
    [JsonPropertyName("RenderedMessage")]
    public string RenderedMessage { get; set; } = string.Empty;
    
    [JsonPropertyName("Exception")]
    public string Exception { get; set; } = string.Empty;
    
    [JsonPropertyName("Properties")]
    public LogProperties Properties { get; set; } = new();
}
