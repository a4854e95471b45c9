using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models
{
    /// <summary>
    /// Represents a log entry.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Gets or sets the timestamp of the log entry.
        /// </summary>
        [JsonPropertyName("Timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the log level (e.g., Information, Warning, Error).
        /// </summary>
        [JsonPropertyName("Level")]
        public string Level { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the message template.
        /// </summary>
        [JsonPropertyName("MessageTemplate")]
        public string MessageTemplate { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the rendered message.
        /// </summary>
        [JsonPropertyName("RenderedMessage")]
        public string RenderedMessage { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the exception information if present.
        /// </summary>
        [JsonPropertyName("Exception")]
        public string Exception { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the properties of the log entry.
        /// </summary>
        [JsonPropertyName("Properties")]
        public LogProperties Properties { get; set; } = new LogProperties();
    }

    /// <summary>
    /// Represents the properties of a log entry.
    /// </summary>
    public class LogProperties
    {
        /// <summary>
        /// Gets or sets the thread ID.
        /// </summary>
        [JsonPropertyName("ThreadId")]
        public int ThreadId { get; set; }

        /// <summary>
        /// Gets or sets the source context.
        /// </summary>
        [JsonPropertyName("SourceContext")]
        public string SourceContext { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the subscription ID if available.
        /// </summary>
        [JsonPropertyName("subscriptionId")]
        public string SubscriptionId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the resource group name if available.
        /// </summary>
        [JsonPropertyName("resourceGroupName")]
        public string ResourceGroupName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the site name if available.
        /// </summary>
        [JsonPropertyName("siteName")]
        public string SiteName { get; set; } = string.Empty;
    }
}
