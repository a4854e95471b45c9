using System;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Service Bus Monitoring Union Type object used when sending monitoring data to Gallerel
    /// </summary>
    /// <seealso cref="Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMonitoringUnionType" />
    public class ServiceBusQueueMonitoringUnionType : ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// ServiceBusNamespace
        /// </summary>
        public string ServiceBusNamespace { get; set; } = string.Empty;

        /// <summary>
        /// QueueName
        /// </summary>
        public string QueueName { get; set; } = string.Empty;

        /// <summary>
        /// IsDisabled
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// ActiveMessageCount
        /// </summary>
        public long ActiveMessageCount { get; set; }

        /// <summary>
        /// DeadLetterMessageCount
        /// </summary>
        public long DeadLetterMessageCount { get; set; }

        /// <summary>
        /// SizeInBytes
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// MaxSizeInMegabytes
        /// </summary>
        public long MaxSizeInMegabytes { get; set; }

        /// <summary>
        /// ApplicationName
        /// </summary>
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// CollectionError
        /// </summary>
        public string CollectionError { get; set; } = string.Empty;


        /// <summary>
        /// Entity that messages are forwarded to
        /// </summary>
        public string ForwardTo { get; set; } = string.Empty;

        /// <summary>
        /// Flag to indicate the forward to target has been deleted
        /// </summary>
        public bool ForwardToTargetExists { get; set; } = true;

        /// <summary>
        /// Same as FortwardTo targeting the Deadletter subqueue instead
        /// </summary>
        public string ForwardDeadLetteredMessagesTo { get; set; } = string.Empty; // Same as ForwardTo

        /// <summary>
        /// Flag to indicate the forward to target has been deleted
        /// </summary>
        public bool ForwardDeadLetterTargetExists { get; set; } = true;

        /// <summary>
        /// Quota Time Limit
        /// </summary>
        public QuotaTimeLimit TimeLimit { get; set; } = new QuotaTimeLimit();

        /// <summary>
        /// Timestamp for oldest message.
        /// </summary>
        public DateTimeOffset? OldestMessageEnqueuedTimeUtc { get; set; }

        /// <summary>
        /// Oldest dead-lettered message delivery count
        /// </summary>
        public int? OldestMessageDeliveryCount { get; set; }

        /// <summary>
        /// Max times a message can be retried before it is delete or dead lettered.
        /// </summary>
        public int MaxDeliveryCount { get; set; }

        /// <summary>
        /// Boolean indication we have new dead lettered messages.
        /// </summary>
        public bool NewDeadLetteredMessagesExist { get; set; } = false;

        /// <summary>
        /// Gets or sets the ignore date
        /// </summary>
        public DateTimeOffset? IgnoreDateTimeUtc { get; set; }

        /// <summary>
        /// If we only should use the ignore, on the index/applied TimeLimit Value
        /// </summary>
        public bool? OnlyIgnoreDateTimeUtcSet { get; set; }
    }
}
