namespace Gallerel.Agent.MessageQueue.Services.Msmq;

/// <summary>
/// Constants for MSMQ sizing and thresholds used across the agent.
/// </summary>
internal static class MsmqConstants
{
    /// <summary>
    /// Value reported by MSMQ for queues with no size limit.
    /// When EFFECTIVE_QUOTA == 4294967295, the queue has infinite quota.
    /// Also returned by QueueInfo.MaximumQueueSize for unlimited queues.
    /// </summary>
    public const long InfiniteQueueSize = 4294967295L;
}
