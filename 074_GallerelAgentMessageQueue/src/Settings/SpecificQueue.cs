/*
 * A specific Service Bus queue entry that must name its queue.
 */
namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificQueue : SpecificEntityWithIgnoreDateTimeUtc
{
    public bool DeleteMessageOnResubmit { get; set; }

    public required string QueueName { get; set; }
}
