/*
 * Single-number stats for one destination: the total and in-flight message counts, each 0 when
 * absent from the JSON.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

public class AnypointMQStatsSimple
{
    [JsonProperty("destination")]
    public string? Destination { get; set; }

    [JsonProperty("messages")]
    public long Messages { get; set; }

    [JsonProperty("inflightMessages")]
    public long InflightMessages { get; set; }
}
