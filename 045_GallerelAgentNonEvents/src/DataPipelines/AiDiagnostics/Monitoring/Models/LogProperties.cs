/*
 * Context values nested in a LogEntry's Properties object, each bound to an exact JSON key.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models
{
    public class LogProperties
    {
        [JsonPropertyName("ThreadId")]
        public int ThreadId { get; set; }

        [JsonPropertyName("SourceContext")]
        public string SourceContext { get; set; } = string.Empty;

        /// <summary>
        /// These three keys are camelCase while ThreadId and SourceContext are PascalCase. The
        /// attributes match each key exactly, and a missing key leaves an empty string.
        /// </summary>
        [JsonPropertyName("subscriptionId")]
        public string SubscriptionId { get; set; } = string.Empty;

        [JsonPropertyName("resourceGroupName")]
        public string ResourceGroupName { get; set; } = string.Empty;

        [JsonPropertyName("siteName")]
        public string SiteName { get; set; } = string.Empty;
    }
}
