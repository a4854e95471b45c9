/*
 * Wraps a ServiceBusMessage for a repair view: the constructor copies the message's fields one by
 * one onto the new object and adds a text body supplied by the caller.
 */
using Gallerel.MonitoringAgent.MessageQueue.Models.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.ViewModels
{
    public class RepairMessageViewModel : ServiceBusMessage
    {
        /// <summary>
        /// Any ServiceBusMessage property not assigned here keeps whatever the base constructor
        /// gives it.
        /// </summary>
        public RepairMessageViewModel(ServiceBusMessage message, string messageBodyString)
        {
            LockToken = message.LockToken;
            SequenceNumber = message.SequenceNumber;
            MessageId = message.MessageId;
            Timestamp = message.Timestamp;
            Size = message.Size;
            Label = message.Label;
            Body = message.Body;
            IsDeadLetterMessage = message.IsDeadLetterMessage;
            IsScheduled = message.IsScheduled;
            ScheduledTimeUtc = message.ScheduledTimeUtc;
            ExpiresAtUtc = message.ExpiresAtUtc;
            DeadLetterReason = message.DeadLetterReason;
            DeadLetterErrorDescription = message.DeadLetterErrorDescription;
            ContentType = message.ContentType;
            CorrelationId = message.CorrelationId;
            SessionId = message.SessionId;
            ForcePersistence = message.ForcePersistence;
            PartitionKey = message.PartitionKey;
            MessageStringBody = messageBodyString;
            // A missing property list becomes an empty list, so code reading Properties on the
            // view model does not meet null.
            Properties = message.Properties ?? new List<Base.Models.Data.ServiceBusMessageProperties>();
            ReplyTo = message.ReplyTo;
            ReplyToSessionId = message.ReplyToSessionId;
            ScheduledEnqueueTimeUtc = message.ScheduledEnqueueTimeUtc;
            TimeToLive = message.TimeToLive;
            ViaPartitionKey = message.ViaPartitionKey;
            DeadLetterSource = message.DeadLetterSource;
            To = message.To;
        }

        /// <summary>
        /// Not derived from Body here; whatever string the caller passes is shown as it is.
        /// </summary>
        public string MessageStringBody { get; set; }
    }
}
