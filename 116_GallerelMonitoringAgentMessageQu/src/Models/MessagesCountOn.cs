// ReSharper disable once CheckNamespace

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    /// <summary>
    /// Struct MessagesCountOn
    /// </summary>
    public struct MessagesCountOn
    {
        /// <summary>
        /// Gets or sets the count of active messages.
        /// </summary>
        /// <value>The count active.</value>
        public long CountActive { get; set; }

        /// <summary>
        /// Gets or sets the count of messages in the DLQ.
        /// </summary>
        /// <value>The count dead letter.</value>
        public long CountDeadLetter { get; set; }

        /// <summary>
        /// Gets or sets the count of scheduled messages.
        /// </summary>
        /// <value>The count scheduled.</value>
        public long CountScheduled { get; set; }
    }
}
