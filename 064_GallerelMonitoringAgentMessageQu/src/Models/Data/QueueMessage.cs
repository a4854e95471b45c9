using System;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    /// <summary>
    /// Class Queue Message.
    /// Implements the <see cref="System.Object" />
    /// </summary>
    /// <seealso cref="System.Object" />
    public class QueueMessage
    {
        /// <summary>
        /// Gets or sets the lock token.
        /// </summary>
        /// <value>The lock token.</value>
        public Guid LockToken { get; set; }

        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>The sequence number.</value>
        public long SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>The message identifier.</value>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the timestamp UTC.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public double Size { get; set; }
        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }
        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        public byte[] Body { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dead letter message.
        /// </summary>
        /// <value><c>true</c> if this instance is dead letter message; otherwise, <c>false</c>.</value>
        public bool IsDeadLetterMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scheduled.
        /// </summary>
        /// <value><c>true</c> if this instance is scheduled; otherwise, <c>false</c>.</value>
        public bool IsScheduled { get; set; }

        /// <summary>
        /// Gets or sets the scheduled time UTC.
        /// </summary>
        /// <value>The scheduled time UTC.</value>
        public DateTime ScheduledTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the dead letter reason.
        /// </summary>
        /// <value>The dead letter reason.</value>
        public string DeadLetterReason { get; set; }

        /// <summary>
        /// Gets or sets the dead letter error description.
        /// </summary>
        /// <value>The dead letter error description.</value>
        public string DeadLetterErrorDescription { get; set; }
        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        /// <value>The content type.</value>
        public string ContentType { get; set; }
    }
}
