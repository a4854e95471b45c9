/*
 * Copies a ServiceBusMessage field by field into a new instance that also carries the body as
 * text. The constructor takes the message's metadata and raw Body, stores the caller's string next
 * to them, and starts with an empty property list.
 */
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    using Gallerel.MonitoringAgent.MessageQueue.Models.Data;

    /// <summary>
    /// Holds a message body as a string property.
    /// </summary>
    public class RepairMessageViewModel : ServiceBusMessage
    {
        /// <summary>
        /// The message must not be null, since each of its members is read; a null
        /// messageBodyString is stored as is.
        /// </summary>
        public RepairMessageViewModel(ServiceBusMessage message, string messageBodyString)
        {
            this.LockToken = message.LockToken;
            this.SequenceNumber = message.SequenceNumber;
            this.MessageId = message.MessageId;
            this.Timestamp = message.Timestamp;
            this.Size = message.Size;
            this.Label = message.Label;
            this.Body = message.Body;
            this.IsDeadLetterMessage = message.IsDeadLetterMessage;
            this.IsScheduled = message.IsScheduled;
            this.ScheduledTimeUtc = message.ScheduledTimeUtc;
            this.ExpiresAtUtc = message.ExpiresAtUtc;
            this.DeadLetterReason = message.DeadLetterReason;
            this.DeadLetterErrorDescription = message.DeadLetterErrorDescription;
            this.ContentType = message.ContentType;
            this.CorrelationId = message.CorrelationId;
            this.SessionId = message.SessionId;
            this.ForcePersistence = message.ForcePersistence;
            this.PartitionKey = message.PartitionKey;

            // Nothing checks that this text matches Body, so the two can differ.
            this.MessageStringBody = messageBodyString;

            // The source message's Properties are not carried over, so any properties must be
            // added again by the caller.
            this.Properties = new List<ServiceBusMessageProperties>();
        }

        public string MessageStringBody { get; set; }
    }
}
