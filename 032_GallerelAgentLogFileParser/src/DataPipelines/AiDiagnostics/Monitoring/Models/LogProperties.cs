using System.Text.Json.Serialization;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;

/// <summary>
/// Additional properties found in structured logs.
/// </summary>
public class LogProperties
{
    /// <summary>
    /// Gets or sets the SourceContext.
    /// </summary>
    [JsonPropertyName("SourceContext")]
    public string? SourceContext { get; set; }

    /// <summary>
    /// Gets or sets the ThreadId.
    /// </summary>
    [JsonPropertyName("ThreadId")]
    public int? ThreadId { get; set; }

    // Azure Specific Fields

    /// <summary>
    /// Gets or sets the SubscriptionId.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the ResourceGroupName.
    /// </summary>
    [JsonPropertyName("resourceGroupName")]
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the SiteName.
    /// </summary>
    [JsonPropertyName("siteName")]
    public string? SiteName { get; set; }
}
