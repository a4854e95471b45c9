using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    /// <summary>
    /// Adds dead-letter settings to the core queue fields. MaxDeliveries is 0 unless the JSON sets
    /// it.
    /// </summary>
    [Serializable()]
    public class AnypointMQQueueWithDLQCoreDetails : AnypointMQQueueCoreDetails
    {
        public AnypointMQQueueWithDLQCoreDetails()
        {
        }

        /// <summary>
        /// Not used.
        /// </summary>
        [JsonProperty("deadLetterQueueId")]
        public string DeadLetterQueueId { get; set; }

        /// <summary>
        /// Back office property. Not used.
        /// </summary>
        [JsonProperty("maxDeliveries")]
        public int MaxDeliveries { get; set; }
    }
}
