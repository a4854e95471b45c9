/*
 * Wraps a single date, kept as an unparsed string under the date key.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models;

public class IgnoreDate
{
    [JsonPropertyName("date")]
    public string Date { get; set; }
}
