/*
 * Describes a message to post to a Service Bus entity, bound from camel-cased JSON through
 * Newtonsoft attributes. It carries the body text, the broker metadata fields, custom properties
 * and the names of the target namespace and entity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gallerel.Agent.MessageQueue.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Post Message on the Service Bus queue
    /// </summary>
    public class PostMessage
    {
        [Newtonsoft.Json.JsonProperty("contentType")]
        public string ContentType { get; set; }

        [Newtonsoft.Json.JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [Newtonsoft.Json.JsonProperty("deadLetterSource")]
        public string DeadLetterSource { get; set; }

        [Newtonsoft.Json.JsonProperty("deleteOnResubmit")]
        public bool DeleteOnResubmit { get; set; }

        [Newtonsoft.Json.JsonProperty("encoding")]
        public string Encoding { get; set; }

        [Newtonsoft.Json.JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        [Newtonsoft.Json.JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        /// <summary>
        /// The JSON key is "label" but the property is Subject, so renaming either side stops the
        /// subject from binding.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("label")]
        public string Subject { get; set; }

        [Newtonsoft.Json.JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a payload without this key gives an empty body rather
        /// than null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("namespaceName")]
        public string NamespaceName { get; set; }

        [Newtonsoft.Json.JsonProperty("partitionKey")]
        public string PartitionKey { get; set; }

        /// <summary>
        /// Starts as an empty list, so a payload that omits the key still gives a collection that
        /// can be enumerated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("properties")]
        public List<QueueMessageProperty> Properties { get; set; } = new List<QueueMessageProperty>();

        [Newtonsoft.Json.JsonProperty("replyTo")]
        public string ReplyTo { get; set; }

        [Newtonsoft.Json.JsonProperty("replyToSessionId")]
        public string ReplyToSessionId { get; set; }

        /// <summary>
        /// Not nullable, so an absent key leaves DateTime's default value, which cannot be told
        /// apart from a real minimum date.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("scheduledEnqueueTimeUtc")]
        public DateTime ScheduledEnqueueTimeUtc { get; set; }

        /// <summary>
        /// Nullable, so an absent key stays null and is distinct from sequence number zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sequenceNumber")]
        public long? SequenceNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [Newtonsoft.Json.JsonProperty("targetEntityName")]
        public string TargetEntityName { get; set; }

        /// <summary>
        /// Newtonsoft reads a TimeSpan from its standard string form, e.g. "1.02:03:04" is one day,
        /// two hours, three minutes and four seconds; an absent key leaves TimeSpan.Zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("timeToLive")]
        public TimeSpan TimeToLive { get; set; }

        [Newtonsoft.Json.JsonProperty("to")]
        public string To { get; set; }

        [Newtonsoft.Json.JsonProperty("viaPartitionKey")]
        public string ViaPartitionKey { get; set; }
    }
}
