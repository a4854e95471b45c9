namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models
{
    /// <summary>
    /// ActiveMQ resource kind used for per-resource configuration.
    /// </summary>
    public enum ActiveMqResourceKind
    {
        /// <summary>
        /// Broker-level settings apply to all queues unless a queue-level entry overrides them.
        /// </summary>
        Broker,
        Queue
    }
}
