/*
 * Holds the JSON form of a message to post to a Service Bus entity, with its body, routing,
 * session, scheduling, time-to-live and custom property fields, each bound to a camelCase key
 * through Newtonsoft attributes. The class only carries values and has no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Azure.Messaging.ServiceBus;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data
{
    public class PostMessage
    {
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("deadLetterSource")]
        public string DeadLetterSource { get; set; }

        [JsonProperty("deleteOnResubmit")]
        public bool DeleteOnResubmit { get; set; }

        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        [JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        /// <summary>
        /// Subject is read from and written to the JSON key "label", not "subject".
        /// </summary>
        [JsonProperty("label")]
        public string Subject { get; set; }

        /// <summary>
        /// Newtonsoft writes a byte array as a base64 string and reads it back from one.
        /// </summary>
        [JsonProperty("message")]
        public byte[] Message { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        [JsonProperty("namespaceName")]
        public string NamespaceName { get; set; }

        [JsonProperty("properties")]
        public List<QueueMessageProperty> Properties { get; set; }
        /// <summary>
        /// The blank line below does not detach this attribute, so PartitionKey is still bound to
        /// "partitionKey".
        /// </summary>
        [JsonProperty("partitionKey")]

        public string PartitionKey { get; set; }

        [JsonProperty("replyTo")]
        public string ReplyTo { get; set; }

        [JsonProperty("replyToSessionId")]
        public string ReplyToSessionId { get; set; }

        /// <summary>
        /// This is not nullable, so a payload without this key leaves DateTime.MinValue here.
        /// </summary>
        [JsonProperty("scheduledEnqueueTimeUtc")]
        public DateTime ScheduledEnqueueTimeUtc { get; set; }

        /// <summary>
        /// Nullable, so an absent key stays null instead of becoming zero.
        /// </summary>
        [JsonProperty("sequenceNumber")]
        public long? SequenceNumber { get; set; }

        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("targetEntityName")]
        public string TargetEntityName { get; set; }

        /// <summary>
        /// An absent key leaves TimeSpan.Zero.
        /// </summary>
        [JsonProperty("timeToLive")]
        public TimeSpan TimeToLive { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("viaPartitionKey")]
        public string ViaPartitionKey { get; set; }
    }
}
