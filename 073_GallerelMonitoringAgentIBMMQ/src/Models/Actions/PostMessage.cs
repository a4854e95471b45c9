using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Actions
{
    /// <summary>
    /// Send Message Model contract
    /// </summary>
    public class PostMessage
    {
        /// <summary>
        /// Queue Name
        /// </summary>
        [JsonProperty("queueName")]
        public string QueueName { get; set; }

        /// <summary>
        /// Server
        /// </summary>
        [JsonProperty("server")]
        public string Server { get; set; }

        /// <summary>
        /// Label
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Is Transactional
        /// </summary>
        [JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        /// <summary>
        /// Prefered Payload Formatter to be used when processing the MQ Message.
        /// JSON Property Name: formatterName
        /// </summary>
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        /// <summary>
        /// Encoding 
        /// </summary>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// Force Persistance
        /// </summary>
        [JsonProperty("forcePersistence")]
        public bool ForcePersistence { get; set; }

        /// <summary>
        /// The placeholder for the service to update with the resulting message ID (the message_id from MQMessage Contract)
        /// </summary>
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// The correlation ID placeholder for the service to update with the resulting correlation ID
        /// </summary>
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// The content type placeholder for the service to update with the resulting content type
        /// </summary>
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// The partition key placeholder for the service to update with the resulting partition key (the partition_key from MQMessage Contract)
        /// </summary>
        [JsonProperty("partitionKey")]
        public string PartitionKey { get; set; }

        /// <summary>
        /// The session ID placeholder for the service to update with the resulting session ID
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }
    }
}
