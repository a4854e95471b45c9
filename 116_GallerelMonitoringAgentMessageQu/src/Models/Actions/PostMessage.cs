using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Actions
{
    /// <summary>
    /// POCO POST Messsage class for publishing to Service Bus.
    /// </summary>
    public class PostMessage
    {
        /// <summary>
        /// Name of queue/topic or subscription.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Name of server.
        /// </summary>
        [JsonProperty("server")]
        public string Server { get; set; }

        /// <summary>
        /// Label of the message.
        /// </summary>
        [JsonProperty("label")]
        public string Label { get; set; }

        /// <summary>
        /// Message to post on Service Bus.
        /// </summary>        
        [JsonProperty("message")]
        public byte[] Message { get; set; }

        /// <summary>
        /// Transaction state.
        /// </summary>        
        [JsonProperty("isTransactional")]
        public bool IsTransactional { get; set; }

        /// <summary>
        /// FormatterName of the message.
        /// Use keyword IsBinary if Byte[] or other byte[] based object.
        /// </summary>        
        [JsonProperty("formatterName")]
        public string FormatterName { get; set; }

        /// <summary>
        /// What encoding does the raw body content have?
        /// </summary>
        [JsonProperty("encoding")]
        public string Encoding { get; set; }

        /// <summary>
        /// Should the queue force persistency of message?
        /// </summary>
        [JsonProperty("forcePersistence")]
        public bool ForcePersistence { get; set; }

        /// <summary>
        /// A user-defined value that the Service Bus can set in an outgoing message.
        /// </summary>
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// The CorrelationId object allows an application or user to specify a 
        /// context for a BrokeredMessage. It uses a properties collection to store
        /// an application-defined property in a BrokeredMessage
        /// </summary>
        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the application specific content type descriptor.
        /// </summary>
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the application specific partition key descriptor. 
        /// This property enables the application to ensure that a series of related messages can be consistently assigned to a partition.
        /// </summary>
        [JsonProperty("partitionKey")]
        public string PartitionKey { get; set; }

        /// <summary>
        /// Session indentifier.
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the path (relative or absolute URI) of the entity to which to send the reply. 
        /// </summary>
        [JsonProperty("replyTo")]
        public string ReplyTo { get; set; }

        /// <summary>
        /// Gets or sets the session ID of the session in which the BrokeredMessage object is to be interpreted.
        /// </summary>
        [JsonProperty("replyToSessionId")]
        public string ReplyToSessionId { get; set; }

        /// <summary>
        /// Gets or sets the time at which the BrokeredMessage object is to be made visible for consumption.
        /// </summary>
        [JsonProperty("scheduledEnqueueTimeUtc")]
        public DateTime ScheduledEnqueueTimeUtc { get; set; }

        /// <summary>
        /// Gets or sets the time that a BrokeredMessage object is alive, after which the Service Bus can automatically remove it.
        /// </summary>
        [JsonProperty("timeToLive")]
        public TimeSpan TimeToLive { get; set; }

        /// <summary>
        /// Gets or sets the application specific via key descriptor. 
        /// This property is part of the sender-side sharding functionality and is not transmitted with the message data. 
        /// When a message is sent, this property is determined internally.
        /// </summary>
        [JsonProperty("viaPartitionKey")]
        public string ViaPartitionKey { get; set; }

        /// <summary>
        /// Gets or sets the address of the remote system to which the brokered message is being sent.
        /// </summary>
        [JsonProperty("to")]
        public string To { get; set; }

        /// <summary>
        /// Gets the service-assigned sequence number corresponding to this message.
        /// </summary>     
        [JsonProperty("sequenceNumber")]
        public long? SequenceNumber { get; set; }

        /// <summary>
        /// Set custom message properties to message if any.
        /// </summary>     
        public List<ServiceBusMessageProperties> Properties { get; set; }

        /// <summary>
        /// Remove from DL
        /// </summary>
        [JsonProperty("removeMsgFromDL")]
        public bool RemoveMsgFromDL { get; set; }
        
        /// <summary>
        /// DL source of message to handle the resubmit from.
        /// </summary>
        [JsonProperty("deadLetterSource")]
        public string DeadLetterSource { get; set; }
    }
}
