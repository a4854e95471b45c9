/*
 * A specific topic with its own TopicSettings thresholds and subscriptions, which Newtonsoft
 * serializes under "SpecificSubscription".
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificTopic : SpecificEntity
{
    public required string TopicName { get; set; }

    [JsonProperty("SpecificSubscription")] public List<SpecificTopicSubscription> SpecificTopicSubscriptions { get; set; } = new();

    public QuotaTimeLimit TopicSettings { get; set; } = new();
}
