namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Returns active and deadletter messages on service bus queues and topic subscriptions.
    /// </summary>
    public struct MessagesCountOn
    {
        /// <summary>
        /// Active messages
        /// </summary>
        public long CountActive { get; set; }

        /// <summary>
        /// Dead letter messages
        /// </summary>
        public long CountDeadLetter { get; set; }

        /// <summary>
        /// Scheduled messages
        /// </summary>
        public long CountScheduled { get; set; }
    }
}
