using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Specific Servicebus topics
    /// </summary>
    public class SpecificServiceBusTopics : QuotaTimeLimit
    {
        /// <summary>
        /// Service Bus Instance
        /// </summary>
        public string ServiceBusName { get; set; }

        /// <summary>
        /// Topic name.
        /// </summary>
        public string TopicName { get; set; }

        /// <summary>
        /// Service Bus Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Excluded from JSON, so this value is never read from or written to the serialized
        /// settings. The subscription list below starts empty rather than null.
        /// </summary>
        [JsonIgnore]
        public bool Exists { get; set; }

        /// <summary>
        /// Excluded from JSON like Exists, so it only lives on the object in memory.
        /// </summary>
        [JsonIgnore]
        public int ApplicationId { get; set; }

        /// <summary>
        /// Removes specific message
        /// </summary>
        public bool DeleteMessageOnResubmit { get; set; }

        /// <summary>
        /// Set the specific subscription.
        /// </summary>
        [JsonProperty("SpecificSubscription")]
        public List<SpecificServiceBusSubscriptionsInTopic> SpecificSubscriptionsInTopic { get; set; } = new List<SpecificServiceBusSubscriptionsInTopic>();
    }
}
