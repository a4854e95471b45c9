/*
 * One structured log record read with System.Text.Json, with each property bound to a fixed key by
 * JsonPropertyName so that any naming policy leaves the keys unchanged.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models
{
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
}
