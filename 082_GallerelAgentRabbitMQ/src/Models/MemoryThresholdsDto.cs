/*
 * Carries memory threshold settings as JSON; EvaluationType is inherited from NewBaseType, and
 * both the quota pair and the limit pair hold integer warning and error levels.
 */
namespace Gallerel.Agent.RabbitMQ.Models;

public class MemoryThresholdsDto : NewBaseType
{
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("warningQuota")]
    public int WarningQuota { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorQuota")]
    public int ErrorQuota { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("warningLimit")]
    public int WarningLimit { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorLimit")]
    public int ErrorLimit { get; set; }
}
