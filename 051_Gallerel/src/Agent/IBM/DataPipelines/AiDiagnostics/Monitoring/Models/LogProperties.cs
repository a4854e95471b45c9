/*
 * Context fields nested under a log record's Properties object.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
public class LogProperties
{
    [JsonPropertyName("SourceContext")]
    public string? SourceContext { get; set; }

    /// <summary>
    /// This is not nullable, so a missing key leaves it at 0.
    /// </summary>
    [JsonPropertyName("ThreadId")]
    public int ThreadId { get; set; }

    /// <summary>
    /// These keys are camelCase, unlike the ones above, and default JSON matching is
    /// case-sensitive.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string? SubscriptionId { get; set; }

    [JsonPropertyName("resourceGroupName")]
    public string? ResourceGroupName { get; set; }

    [JsonPropertyName("siteName")]
    public string? SiteName { get; set; }
}
