using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class AnypointMQQueueDetails : AnypointMQQueueWithDLQCoreDetails
    {
        /// <summary>
        /// Runs after the base constructors, so a new instance has lock TTL 10000, delay 20000,
        /// DefaultTtl 120000 and type "queue".
        /// </summary>
        public AnypointMQQueueDetails()
        {
            DefaultLockTtl = 10000;
            DefaultDelay = 20000;
        }

        /// <summary>
        /// Name of the queue.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Back office property. Not used
        /// </summary>
        [JsonProperty("defaultLockTtl")]
        public long DefaultLockTtl { get; set; }

        /// <summary>
        /// Back office property. Not used
        /// </summary>
        [JsonProperty("defaultDelay")]
        public long DefaultDelay { get; set; }

        /// <summary>
        /// Back office property. Not used
        /// </summary>
        [JsonProperty("exchangeId")]
        public string ExchangeId { get; set; }

        /// <summary>
        /// Back office property. Not used
        /// </summary>
        [JsonProperty("queueId")]
        private string QueueId
        {
            // QueueId is private but carries JsonProperty, so Newtonsoft uses it: queueId in the
            // JSON fills Name, and Name is written back out as queueId.
            get { return Name; }
            set { Name = value; }
        }
    }
}
