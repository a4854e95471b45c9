using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Represents a structured log entry (Serilog JSON format).
/// </summary>
public class LogEntry
{
    /// <summary>
    /// Gets or sets the Timestamp.
    /// </summary>
    [JsonPropertyName("Timestamp")]
    public DateTimeOffset Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the Level.
    /// </summary>
    [JsonPropertyName("Level")]
    public string? Level { get; set; }

    /// <summary>
    /// Gets or sets the MessageTemplate.
    /// </summary>
    [JsonPropertyName("MessageTemplate")]
    public string? MessageTemplate { get; set; }

    /// <summary>
    /// Gets or sets the RenderedMessage.
    /// </summary>
    [JsonPropertyName("RenderedMessage")]
    public string? RenderedMessage { get; set; }

    /// <summary>
    /// Gets or sets the Exception.
    /// </summary>
    [JsonPropertyName("Exception")]
    public string? Exception { get; set; }

    /// <summary>
    /// Gets or sets the Properties.
    /// </summary>
    [JsonPropertyName("Properties")]
    public LogProperties? Properties { get; set; }
}
