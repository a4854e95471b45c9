/*
 * Holds the evaluationType JSON property shared by derived threshold DTOs.
 */
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.Models;

public class NewBaseType
{
    [System.Text.Json.Serialization.JsonPropertyName("evaluationType")]
    public EvaluationType EvaluationType { get; set; }
}
