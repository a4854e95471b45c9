namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Class SpecificTopic.
    /// Implements the <see cref="SpecificEntity" />
    /// </summary>
    /// <seealso cref="SpecificEntity" />
    public class SpecificTopic : SpecificEntity
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string TopicName { get; set; }

        /// <summary>
        /// Gets or sets the topic settings.
        /// </summary>
        /// <value>The topic settings.</value>
        public QuotaTimeLimit TopicSettings { get; set; }

        /// <summary>
        /// Gets or sets the specific subscriptions.
        /// </summary>
        /// <value>The specific subscriptions.</value>
        [JsonProperty(PropertyName = "SpecificSubscription")]
        public List<SpecificTopicSubscription> SpecificTopicSubscriptions { get; set; } = new();
    }
}
