namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    /// <summary>
    /// Class SpecificQueue.
    /// Implements the <see cref="SpecificEntity" />
    /// </summary>
    /// <seealso cref="SpecificEntity" />
    public class SpecificQueue : SpecificEntity
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string QueueName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [delete message on resubmit].
        /// </summary>
        /// <value><c>true</c> if [delete message on resubmit]; otherwise, <c>false</c>.</value>
        public bool DeleteMessageOnResubmit { get; set; }
    }
}
