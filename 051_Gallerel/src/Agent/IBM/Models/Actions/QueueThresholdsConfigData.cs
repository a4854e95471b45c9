/*
 * JSON shape for a queue's threshold configuration. Its time spans are nullable strings, whereas
 * TimeLimit stores TimeSpan values, so a value must be parsed when moving between the two.
 */
using Gallerel.Agent.IBM.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.Agent.IBM.Models.Actions;

public class QueueThresholdsConfigData
{
    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("evaluationType")]
    public EvaluationType EvaluationType { get; set; }

    /// <summary>
    /// Null means the field was missing from the JSON.
    /// </summary>
    [JsonProperty("warningTimeSpan")]
    public string? WarningTimeSpan { get; set; }

    [JsonProperty("errorTimeSpan")]
    public string? ErrorTimeSpan { get; set; }

    /// <summary>
    /// Integer limits and quotas default to 0 when they are absent from the payload.
    /// </summary>
    [JsonProperty("warningLimit")]
    public int WarningLimit { get; set; }

    [JsonProperty("errorLimit")]
    public int ErrorLimit { get; set; }

    [JsonProperty("warningQuota")]
    public int WarningQuota { get; set; }

    [JsonProperty("errorQuota")]
    public int ErrorQuota { get; set; }
}
