using System;

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels
{
    /// <summary>
    /// Type of queue.
    /// </summary>
    public enum QueueType
    {
        /// <summary>
        /// Queue containing messages to be processed.
        /// </summary>
        Active = 0,

        /// <summary>
        /// Queue containing messages that could not be delivered to any receiver, or messages that could not be processed.
        /// </summary>
        DeadLetter = 1,

        /// <summary>
        /// Scheduled queue as a value of QueueType
        /// </summary>
        Scheduled = 2
    }

    /// <summary>
    /// Type of topic subscription.
    /// </summary>
    public enum TopicSubscriptionType
    {
        /// <summary>
        /// Active Topic Subscription.
        /// </summary>
        Active = 0,
        
        /// <summary>
        /// Deadletter Topic Subscription.
        /// </summary>
        DeadLetter = 1,
        /// <summary>
        /// Scheduled subscription with the same numeric value as QueueType.Scheduled; the explicit
        /// values in both enums line up (0, 1, 2), so reordering or renumbering one breaks any cast
        /// or mapping between them.
        /// </summary>
        Scheduled = 2
    }
}
