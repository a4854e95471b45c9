/*
 * Maps one CLEF log entry from JSON, with each property bound to the key named in its attribute;
 * nested context goes into LogProperties.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Represents a single log entry in CLEF format
/// </summary>
public class LogEntry
{
	/// <summary>
	/// Timestamp is not nullable, so a missing key leaves default(DateTimeOffset).
	/// </summary>
	[JsonPropertyName("Timestamp")]
	public DateTimeOffset Timestamp
	{
		get; set;
	}

	[JsonPropertyName("Level")]
	public string? Level { get; set; }

	[JsonPropertyName("MessageTemplate")]
	public string? MessageTemplate { get; set; }

	[JsonPropertyName("RenderedMessage")]
	public string? RenderedMessage { get; set; }

	[JsonPropertyName("Exception")]
	public string? Exception { get; set; }

	[JsonPropertyName("Properties")]
	public LogProperties? Properties { get; set; }
}
