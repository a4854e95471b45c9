/*
 * Builds a repair view from an existing Service Bus message. The constructor copies the source
 * message's fields onto this instance one assignment at a time, so the view starts with the same
 * body, identifiers, dead-letter details, scheduling times and routing values. DeleteOnResubmit is
 * the only value this class adds, and the constructor never sets it, so it starts false until a
 * caller sets it.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class RepairMessageViewModel.
    /// Implements the <see cref="Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data.ServiceBusMessage" />
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data.ServiceBusMessage" />
    public class RepairMessageViewModel : ServiceBusMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepairMessageViewModel"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public RepairMessageViewModel(ServiceBusMessage message)
        {
            // A null message throws a NullReferenceException here, since nothing checks it first.
            this.Body = message.Body;
            this.ContentType = message.ContentType;
            this.CorrelationId = message.CorrelationId;
            this.DeadLetterErrorDescription = message.DeadLetterErrorDescription;
            this.DeadLetterReason = message.DeadLetterReason;
            this.IsDeadLetterMessage = message.IsDeadLetterMessage;
            this.IsScheduled = message.IsScheduled;
            this.Subject = message.Subject;
            this.LockToken = message.LockToken;
            this.MessageId = message.MessageId;
            this.Priority = message.Priority;
            this.ScheduledTimeUtc = message.ScheduledTimeUtc;
            this.SequenceNumber = message.SequenceNumber;
            this.Timestamp = message.Timestamp;
            this.Persistent = message.Persistent;
            this.ReplyTo = message.ReplyTo;
            this.Type = message.Type;
            this.ExpiresAtUtc = message.ExpiresAtUtc;
            this.SessionId = message.SessionId;
            this.PartitionKey = message.PartitionKey;
            // A null Properties list becomes an empty one, so later code can enumerate or add
            // properties without a null check. Every other field is taken as it is, nulls
            // included.
            this.Properties = message.Properties ?? new List<Base.Models.Data.QueueMessageProperty>();
            this.ReplyToSessionId = message.ReplyToSessionId;
            this.ScheduledEnqueueTimeUtc = message.ScheduledEnqueueTimeUtc;
            this.TimeToLive = message.TimeToLive;
            this.ViaPartitionKey = message.ViaPartitionKey;
            this.DeadLetterSource = message.DeadLetterSource;
            this.To = message.To;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [delete on resubmit].
        /// </summary>
        /// <value><c>true</c> if [delete on resubmit]; otherwise, <c>false</c>.</value>
        public bool DeleteOnResubmit { get; set; }
    }
}
