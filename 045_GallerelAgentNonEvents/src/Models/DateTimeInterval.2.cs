/*
 * Holds a start and end offset, serialized by System.Text.Json as start and end.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

public class DateTimeInterval
{
    [JsonPropertyName("start")]
    public DateTimeOffset Start { get; set; }

    [JsonPropertyName("end")]
    public DateTimeOffset End { get; set; }
}
