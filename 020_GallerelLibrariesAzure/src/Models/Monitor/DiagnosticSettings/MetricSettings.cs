/*
 * One metric category entry: its name, whether it is enabled, its retention policy, and a time
 * grain string.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;

public class MetricSettings
{
    [JsonProperty("category")]
    public string Category { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("retentionPolicy")]
    public RetentionPolicy RetentionPolicy { get; set; }

    [JsonProperty("timeGrain")]
    public string TimeGrain { get; set; }
}
