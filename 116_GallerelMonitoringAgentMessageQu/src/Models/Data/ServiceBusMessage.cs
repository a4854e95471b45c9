/*
 * Flattens a received Service Bus message into a QueueMessage subtype. The constructor copies
 * broker fields and the body, turns application properties into a key-sorted list and, for
 * dead-lettered messages, pulls the reason and description out of those same properties.
 */
using Azure.Messaging.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data
{
    public class ServiceBusMessage : QueueMessage
    {
        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public ServiceBusMessage()
        {
                
        }

        public ServiceBusMessage(ServiceBusReceivedMessage message, bool isDeadLetter)
        {
            this.SequenceNumber = message.SequenceNumber;
            this.IsDeadLetterMessage = isDeadLetter;
            // True only for the Scheduled state; Active or Deferred messages give false.
            this.IsScheduled = message.State == ServiceBusMessageState.Scheduled;
            this.ScheduledTimeUtc = message.ScheduledEnqueueTime;
            this.MessageId = message.MessageId;
            this.Subject = message.Subject;
            // Copies the body bytes into a new array held by this object.
            this.Body = message.Body.ToArray();
            this.Timestamp = message.EnqueuedTime;
            this.ContentType = message.ContentType;
            this.ExpiresAtUtc = message.ExpiresAt;
            this.CorrelationId = message.CorrelationId;
            this.SessionId = message.SessionId;
            this.PartitionKey = message.PartitionKey;
            this.DeadLetterSource = message.DeadLetterSource;
            // The default string comparer sorts keys, so "b", "a" come out as "a", "b".
            this.Properties = MapMessageCustomPropertiesToList(message.ApplicationProperties)?.OrderBy(i => i.Key).ToList();
            this.ReplyTo = message.ReplyTo;
            this.ReplyToSessionId = message.ReplyToSessionId;
            this.ScheduledEnqueueTimeUtc = message.ScheduledEnqueueTime;
            this.TimeToLive = message.TimeToLive;
            // Filled from PartitionKey, so after this constructor the two fields always hold the
            // same value.
            this.ViaPartitionKey = message.PartitionKey;
            this.To = message.To;
            this.DeliveryCount = message.DeliveryCount;

            // Both fields start as empty strings, so a dead-lettered message missing either key
            // yields "" rather than null.
            if (isDeadLetter)
            {
                this.DeadLetterReason = string.Empty;
                this.DeadLetterErrorDescription = string.Empty;
                if (message.ApplicationProperties != null)
                {
                    // The interpolation turns a non-string value into its ToString text and a null
                    // value into "".
                    if (message.ApplicationProperties.ContainsKey("DeadLetterReason")) { this.DeadLetterReason = $"{message.ApplicationProperties["DeadLetterReason"]}"; }
                    if (message.ApplicationProperties.ContainsKey("DeadLetterErrorDescription")) { this.DeadLetterErrorDescription = $"{message.ApplicationProperties["DeadLetterErrorDescription"]}"; }
                }
            }
        }

        public DateTimeOffset ExpiresAtUtc { get; set; }
        public string PartitionKey { get; set; }
        public string DeadLetterSource { get; set; }
        public string ReplyToSessionId { get; set; }
        public DateTimeOffset ScheduledEnqueueTimeUtc { get; set; }
        public TimeSpan TimeToLive { get; set; }
        public string ViaPartitionKey { get; set; }
        public string To { get; set; }
        public int DeliveryCount { get; set; }

        /// <summary>
        /// Returns an empty list for null input and otherwise one entry per dictionary pair, in the
        /// dictionary's enumeration order.
        /// </summary>
        static List<QueueMessageProperty> MapMessageCustomPropertiesToList(IReadOnlyDictionary<string, object> properties)
        {
            var userProperties = new List<QueueMessageProperty>();

            if (properties != null)
            {
                foreach (var property in properties)
                {
                    userProperties.Add(new QueueMessageProperty
                    {
                        Key = property.Key,
                        Value = property.Value
                    });
                }
            }

            return userProperties;
        }
    }
}
