/*
 * Holds the context values nested under an entry's Properties key, bound by the JSON names given.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Represents additional context properties in log entries
/// </summary>
public class LogProperties
{
	[JsonPropertyName("SourceContext")]
	public string? SourceContext { get; set; }

	/// <summary>
	/// ThreadId is a plain int, so an absent key reads as 0.
	/// </summary>
	[JsonPropertyName("ThreadId")]
	public int ThreadId { get; set; }

	/// <summary>
	/// These three keys start lowercase, unlike the keys above, so the JSON must use those exact
	/// names.
	/// </summary>
	[JsonPropertyName("subscriptionId")]
	public string? SubscriptionId { get; set; }

	[JsonPropertyName("resourceGroupName")]
	public string? ResourceGroupName { get; set; }

	[JsonPropertyName("siteName")]
	public string? SiteName { get; set; }
}
