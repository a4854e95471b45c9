/*
 * Wraps a QueueMessage as a view model by copying its fields onto an instance of the derived type,
 * so the repair view can use its computed members such as MessageBodyString and Size.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels
{
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
    using System.Collections.Generic;


    /// <summary>
    /// Generic Queue MessageViewModel.
    /// </summary>
    public class RepairMessageViewModel : QueueMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RepairMessageViewModel"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public RepairMessageViewModel(QueueMessage message)
        {
            // Only the array reference is assigned, so both objects decode the same bytes;
            // Properties, SessionId and ForcePersistence are not copied, leaving Properties as the
            // empty list the base constructor creates.
            this.Body = message.Body;
            this.ContentType = message.ContentType;
            this.CorrelationId = message.CorrelationId;
            this.DeadLetterErrorDescription = message.DeadLetterErrorDescription;
            this.DeadLetterReason = message.DeadLetterReason;
            this.IsDeadLetterMessage = message.IsDeadLetterMessage;
            this.IsScheduled = message.IsScheduled;
            this.LockToken = message.LockToken;
            this.MessageId = message.MessageId;
            this.Persistent = message.Persistent;
            this.Priority = message.Priority;
            this.ReplyTo = message.ReplyTo;
            this.ScheduledTimeUtc = message.ScheduledTimeUtc;
            this.SequenceNumber = message.SequenceNumber;
            this.Subject = message.Subject;
            this.Timestamp = message.Timestamp;
            this.Type = message.Type;            
        }
    }
}
