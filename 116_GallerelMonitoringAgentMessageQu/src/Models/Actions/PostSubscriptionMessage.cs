/*
 * Adds to PostMessage the topic and subscription names, each bound to a camel-case JSON key.
 */
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Actions
{
    using System;

    public class PostSubscriptionMessage : PostMessage
    {
        [JsonProperty("topicName")]
        public String TopicName { get; set; }

        [JsonProperty("subscriptionName")]
        public String SubscriptionName { get; set; }
    }
}
