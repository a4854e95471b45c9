using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Specific Servicebus queues
    /// </summary>
    public class SpecificServiceBusQueues : QuotaTimeLimit
    {
        /// <summary>
        /// Service Bus Instance
        /// </summary>
        public string ServiceBusName { get; set; }

        /// <summary>
        /// Queue name.
        /// </summary>
        public string QueueName { get; set; }

        /// <summary>
        /// Service Bus Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Removes specific message
        /// </summary>
        public bool DeleteMessageOnResubmit { get; set; }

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
