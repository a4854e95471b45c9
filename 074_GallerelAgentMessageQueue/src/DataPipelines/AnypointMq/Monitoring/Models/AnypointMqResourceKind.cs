namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models
{
    /// <summary>
    /// Anypoint MQ resource kind used for per-resource configuration.
    /// </summary>
    public enum AnypointMqResourceKind
    {
        /// <summary>
        /// Broker-level settings apply to all queues unless a queue-level entry overrides them.
        /// </summary>
        Broker,
        Queue
    }
}
