/*
 * One log category entry: its name, whether it is enabled, and its retention policy.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;

public class LogSettings
{
    [JsonProperty("category")]
    public string Category { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("retentionPolicy")]
    public RetentionPolicy RetentionPolicy { get; set; }
}
