/*
 * Retention for a category: written under the capitalized key "Days" with the day count, alongside
 * enabled.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;

public class RetentionPolicy
{
    [JsonProperty("Days")]
    public int Days { get; set; }

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
