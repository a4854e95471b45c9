using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class AnypointMQQueueCoreDetails
    {
        /// <summary>
        /// Defaults apply to new and deserialized instances alike. Values present in the JSON
        /// replace them after construction.
        /// </summary>
        public AnypointMQQueueCoreDetails()
        {
            DefaultTtl = 120000;
            Type = "queue";
        }

        /// <summary>
        /// Indicates if the queued data is encrypted.
        /// </summary>
        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        /// <summary>
        /// Back office property.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }


        /// <summary>
        /// Back office property.
        /// </summary>
        [JsonProperty("fifo")]
        public bool Fifo { get; set; }

        /// <summary>
        /// Back office property.
        /// </summary>
        [JsonProperty("defaultTtl")]
        public long DefaultTtl { get; set; }

        /// <summary>
        /// Back office property.
        /// </summary>
        [JsonProperty("deadLetterSources")]
        public string[] DeadLetterSources { get; set; }
    }
}
