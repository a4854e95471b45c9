/*
 * Carries disk threshold settings as JSON, with camelCase names fixed by the attributes: a
 * description, an evaluation type, and integer warning and error limits.
 */
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.Models;

public class DiskThresholdsDto
{
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("evaluationType")]
    public EvaluationType EvaluationType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("warningLimit")]
    public int WarningLimit { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("errorLimit")]
    public int ErrorLimit { get; set; }
}
