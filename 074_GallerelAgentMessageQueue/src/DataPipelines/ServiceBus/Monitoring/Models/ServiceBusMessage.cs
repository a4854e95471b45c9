using System;
using System.Collections.Generic;
using System.Linq;
using Azure.Messaging.ServiceBus;
using Gallerel.Agent.MessageQueue.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Message properties from a service bus queue or topic
    /// </summary>
    public class ServiceBusMessage : QueueMessage
    {
        /// <summary>
        /// Leaves all fields at their defaults; no message is read.
        /// </summary>
        public ServiceBusMessage()
        {
        }

        /// <summary>
        /// isDeadLetter comes from the caller, not from the message. IsScheduled comes from the
        /// message state.
        /// </summary>
        public ServiceBusMessage(ServiceBusReceivedMessage message, bool isDeadLetter)
        {
            SequenceNumber = message.SequenceNumber;
            IsDeadLetterMessage = isDeadLetter;
            IsScheduled = message.State == ServiceBusMessageState.Scheduled;
            // The scheduled time is stored here and again in ScheduledEnqueueTimeUtc below, with
            // the same value.
            ScheduledTimeUtc = message.ScheduledEnqueueTime;
            MessageId = message.MessageId;
            
            // Application properties are sorted by key, so the list order does not depend on
            // dictionary order. No properties yields an empty list.
            this.Properties = (MapMessageCustomPropertiesToList(message.ApplicationProperties)?.OrderBy(i => i.Key).ToList()) ?? [];
            
            Subject = message.Subject;
            Body = message.Body.ToArray();
            Timestamp = message.EnqueuedTime;
            ContentType = message.ContentType;
            ExpiresAtUtc = message.ExpiresAt;
            CorrelationId = message.CorrelationId;
            SessionId = message.SessionId;
            PartitionKey = message.PartitionKey;
            DeadLetterSource = message.DeadLetterSource;

            ReplyTo = message.ReplyTo;
            ReplyToSessionId = message.ReplyToSessionId;
            ScheduledEnqueueTimeUtc = message.ScheduledEnqueueTime;
            TimeToLive = message.TimeToLive;
            ViaPartitionKey = message.PartitionKey;
            To = message.To;
            DeliveryCount = message.DeliveryCount;
            // Dead-letter fields are filled only for dead-letter messages. They start as empty
            // strings, so a missing key leaves "" rather than null.
            if (isDeadLetter)
            {
                this.DeadLetterReason = string.Empty;
                this.DeadLetterErrorDescription = string.Empty;

                if (message.ApplicationProperties != null)
                {
                    if (message.ApplicationProperties.ContainsKey("DeadLetterReason"))
                    {
                        // Interpolation turns a null property value into an empty string instead
                        // of throwing.
                        this.DeadLetterReason = $"{message.ApplicationProperties["DeadLetterReason"]}";
                    }

                    if (message.ApplicationProperties.ContainsKey("DeadLetterErrorDescription"))
                    {
                        this.DeadLetterErrorDescription = $"{message.ApplicationProperties["DeadLetterErrorDescription"]}";
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Expires At date and time UTC.
        /// </summary>
        /// <value>The Expires At UTC</value>
        public DateTimeOffset ExpiresAtUtc { get; set; }

        /// <summary>
        /// Gets or sets the partionkey needed for re-submit if we have fixed or message re-submit.
        /// </summary>
        /// <value>The message body data BECAUSE IF YOU READ THE MESSAGE WITHOUT 
        /// REMOVING IT FROM THE QUEUE YOU MUST INCLUDE THIS KEY WHEN YOU 
        /// ARE WRITING IT BACK OUT OTHERWISE THE MESSAGE ORDER WITHIN THE QUEUE WILL BE CHANGED.</value>
        public string PartitionKey { get; set; }

        /// <summary>
        /// Gets or sets the deadletter source information and is only filled in if the message is deadlettered.
        /// </summary>
        /// <value>The message body data</value>
        public string DeadLetterSource { get; set; }

        /// <summary>
        /// Gets or sets the message identifier for the receiver of the original message.
        /// </summary>
        /// <value>The message body data</value>
        public string ReplyToSessionId { get; set; }

        /// <summary>
        /// Gets or sets the Service Bus scheduled time in UTC.
        /// </summary>
        /// <value>The message SB scheduled time</value>
        public DateTimeOffset ScheduledEnqueueTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the time to live.
        /// </summary>
        /// <value>The time to live.</value>
        public TimeSpan TimeToLive { get; set; }

        /// <summary>
        /// Gets or sets the value partition key of sender if it is sent via a transfer queue (unused)".
        /// Default: Keep same partitionKey as before.
        /// </summary>
        public string ViaPartitionKey { get; set; }

        /// <summary>
        /// Gets or sets the "To" value of the message (unused)".
        /// Default: If it's set it would automatically clone it to the destination message...
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Gets or sets the DeliveryCount value of the message.
        /// </summary>
        public int DeliveryCount { get; set; }

        /// <summary>
        /// Map the message properties of a message to a list of properties 
        /// </summary>
        /// <param name="properties">Message properties in dictionary format</param>
        /// <returns>List of message properties converted from dictionary</returns>
        private static List<QueueMessageProperty> MapMessageCustomPropertiesToList(IReadOnlyDictionary<string, object> properties)
        {
            // Never returns null: a null dictionary gives an empty list. Values are stored as
            // given, without conversion to text.
            var queueMessageProperties = new List<QueueMessageProperty>();

            if (properties != null)
            {
                foreach (var entry in properties)
                {
                    queueMessageProperties.Add(new QueueMessageProperty
                    {
                        Key = entry.Key,
                        Value = entry.Value
                    });
                }
            }

            return queueMessageProperties;
        }
    }
}
