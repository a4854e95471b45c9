namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Generic Queue Message.
    /// </summary>
    public class QueueMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueueMessage"/> class.
        /// </summary>
        public QueueMessage()
        {
            // Properties starts as an empty list, so callers can add entries without creating it
            // first.
            this.Properties = new List<QueueMessageProperty>();
        }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        public byte[] Body { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the correlation identifier.
        /// </summary>
        /// <value>The correlation identifier.</value>
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the dead letter error description.
        /// </summary>
        /// <value>The dead letter error description.</value>
        public string DeadLetterErrorDescription { get; set; }

        /// <summary>
        /// Gets or sets the dead letter reason.
        /// </summary>
        /// <value>The dead letter reason.</value>
        public string DeadLetterReason { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [force persistence].
        /// </summary>
        /// <value><c>true</c> if [force persistence]; otherwise, <c>false</c>.</value>
        public bool ForcePersistence { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is dead letter message].
        /// </summary>
        /// <value><c>true</c> if [is dead letter message]; otherwise, <c>false</c>.</value>
        public bool IsDeadLetterMessage { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is scheduled.
        /// </summary>
        /// <value><c>true</c> if this instance is scheduled; otherwise, <c>false</c>.</value>
        public bool IsScheduled { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the lock identifier.
        /// </summary>
        /// <value>The lock identifier.</value>
        public string LockToken { get; set; }

        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>The message identifier.</value>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the scheduled time UTC.
        /// </summary>
        /// <value>The scheduled time UTC.</value>
        public DateTimeOffset ScheduledTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the message sequence number.
        /// </summary>
        /// <value>The message sequence number.</value>
        public long SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the session identifier.
        /// </summary>
        /// <value>The session identifier.</value>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public double Size
        {
            get
            {
                // Counts the UTF-16 characters of the decoded body, not its bytes. For example,
                // "é" is 2 bytes in UTF-8 but gives a Size of 1. The body is decoded again on
                // every read.
                return this.MessageBodyString.Length;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="QueueMessage"/> is persistent.
        /// </summary>
        /// <value><c>true</c> if persistent; otherwise, <c>false</c>.</value>
        public bool Persistent { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public List<QueueMessageProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>The name of the queue.</value>
        public string ReplyTo { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets the message body string.
        /// </summary>
        /// <value>The message body string.</value>
        public string MessageBodyString
        {
            get
            {
                // A null body reads as an empty string, which gives a Size of 0.
                if (this.Body == null)
                {
                    return string.Empty;
                }

                // Always decoded as UTF-8 whatever ContentType says. Invalid byte sequences become
                // replacement characters.
                return Encoding.UTF8.GetString(this.Body);
            }
        }
    }
}
