/*
 * Queue statistics read from JSON as series for one destination. Each counter (stored, in flight,
 * visible, sent, received, acked) is a list of Messages entries, and each entry pairs a date
 * string with a value string.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable]
    public class AnypointMqStats
    {
        [JsonProperty("destination")]
        public string Destination { get; set; }

        [JsonProperty("messages")]
        public List<Messages> Messages { get; set; }

        [JsonProperty("inflightMessages")]
        public List<Messages> InflightMessages { get; set; }

        [JsonProperty("messagesVisible")]
        public List<Messages> MessagesVisible { get; set; }

        [JsonProperty("messagesSent")]
        public List<Messages> MessagesSent { get; set; }

        [JsonProperty("messagesReceived")]
        public List<Messages> MessagesReceived { get; set; }

        /// <summary>
        /// Newtonsoft matches property names without regard to case when reading, so a
        /// messagesAcked field also binds here. Writing emits the capitalized name.
        /// </summary>
        [JsonProperty("MessagesAcked")]
        public List<Messages> MessagesAcked { get; set; }
    }
}
