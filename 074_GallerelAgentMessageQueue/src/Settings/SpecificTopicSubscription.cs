/*
 * A specific subscription entry that must name both its subscription and its topic.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificTopicSubscription : SpecificEntityWithIgnoreDateTimeUtc
{
    public bool DeleteMessageOnResubmit { get; set; }

    public required string SubscriptionName { get; set; }

    public required string TopicName { get; set; }
}
