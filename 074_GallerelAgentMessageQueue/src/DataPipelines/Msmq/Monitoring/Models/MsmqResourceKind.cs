namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models
{
    /// <summary>
    /// MSMQ resource kind used for per-resource configuration.
    /// </summary>
    public enum MsmqResourceKind
    {
        /// <summary>
        /// Computer-level settings are defaults; each queue kind below can carry its own overrides.
        /// </summary>
        Computer,
        PrivateQueue,
        PublicQueue,
        SystemQueue,
        /// <summary>
        /// Journal queues are configured separately from the queue they belong to.
        /// </summary>
        JournalQueue
    }
}
