using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Specific Servicebus subscriptions
    /// </summary>
    public class SpecificServiceBusSubscriptionsInTopic : QuotaTimeLimit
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
        /// Subscription name.
        /// </summary>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Service Bus Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Excluded from JSON, so this value is never read from or written to the serialized
        /// settings.
        /// </summary>
        [JsonIgnore]
        public bool Exists { get; set; }

        /// <summary>
        /// Excluded from JSON like Exists, so it only lives on the object in memory.
        /// </summary>
        [JsonIgnore]
        public int ApplicationId { get; set; }
    }
}
