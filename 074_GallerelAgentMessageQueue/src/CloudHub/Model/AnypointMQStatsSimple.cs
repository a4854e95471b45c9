/*
 * Flat queue statistics read from JSON: a destination with a single count of messages and a single
 * count of in-flight messages.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    public class AnypointMQStatsSimple
    {
        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("messages")]
        public long Messages { get; set; }

        [JsonProperty("inflightMessages")]
        public long InflightMessages { get; set; }
    }

}
