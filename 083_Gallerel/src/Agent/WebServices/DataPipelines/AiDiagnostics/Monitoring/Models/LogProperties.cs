/*
 * Maps the nested Properties object of a log event, where the JSON key names differ in case from
 * field to field.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;

public class LogProperties
{
    [JsonPropertyName("ThreadId")]
    public int ThreadId { get; set; }
    
    [JsonPropertyName("SourceContext")]
    public string SourceContext { get; set; } = string.Empty;
    
    /// <summary>
    /// This key and the two below it are camelCase, unlike ThreadId and SourceContext.
    /// </summary>
    [JsonPropertyName("subscriptionId")]
    public string SubscriptionId { get; set; } = string.Empty;
    
    [JsonPropertyName("resourceGroupName")]
    public string ResourceGroupName { get; set; } = string.Empty;
    
    [JsonPropertyName("siteName")]
    public string SiteName { get; set; } = string.Empty;
}
