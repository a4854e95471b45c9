/*
 * Reports whether an action succeeded through a status flag and a message that defaults to empty.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

public class ExecutedActionMessage
{
    [JsonPropertyName("statusOk")]
    public bool StatusOk { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;
}
