/*
 * Carries queue threshold settings as JSON: an evaluation type, integer warning and error quotas
 * and limits, and warning and error time spans kept as raw strings.
 */
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.Models;

public class QueueThresholdsDto
{
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("evaluationType")]
    public EvaluationType EvaluationType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("warningQuota")]
    public int WarningQuota { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorQuota")]
    public int ErrorQuota { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("warningLimit")]
    public int WarningLimit { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorLimit")]
    public int ErrorLimit { get; set; }

    /// <summary>
    /// Stored as text rather than TimeSpan; this class does no parsing or format check on it.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("warningTimeSpan")]
    public string WarningTimeSpan { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorTimeSpan")]
    public string ErrorTimeSpan { get; set; }
}
