using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Unified projection for evaluating <c>Service Bus Topic Subscription</c> resources.
    /// Name parts (<see cref="ServiceBusMonitoringUnionType.Part1"/> /
    /// <see cref="ServiceBusMonitoringUnionType.Part2"/>) carry the Topic and
    /// Subscription names respectively.
    /// </summary>
    public class ServiceBusTopicSubscriptionMonitoringUnionType : ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// <para>ServiceBus Namespace.</para>
        /// </summary>
        public string ServiceBusNamespace { get; set; } = string.Empty;

        /// <summary>
        /// User-facing Topic name (also present in <see cref="ServiceBusMonitoringUnionType.Part1"/>).
        /// </summary>
        public string TopicName { get; set; } = string.Empty;

        /// <summary>
        /// User-facing Subscription name (also present in <see cref="ServiceBusMonitoringUnionType.Part2"/>).
        /// </summary>
        public string SubscriptionName { get; set; } = string.Empty;

        /// <summary>
        /// Set to Service Bus Namespace. Can be overridden.
        /// </summary>
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Self-managed Subscription description (local convention; not the Azure SDK property).
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Current Subscription <see cref="EntityStatus"/>.
        /// </summary>
        public EntityStatus EntityStatus { get; set; }

        /// <summary>
        /// Number of active messages on the Subscription (live snapshot from
        /// <see cref="Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient.GetSubscriptionRuntimePropertiesAsync"/>).
        /// </summary>
        public long ActiveMessageCount { get; set; }

        /// <summary>
        /// Dead letter message count on Subscription.
        /// </summary>
        public long DeadLetterMessageCount { get; set; }

        /// <summary>
        /// Dead letter message count on Subscription since ignore datetime was used.
        /// </summary>
        public long DeadLetterMessageCountSinceIngore { get; set; }

        /// <summary>
        /// Subscription size in bytes.
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// Subscription message quota in MB.
        /// </summary>
        public long MaxSizeInMegabytes { get; set; }

        /// <summary>
        /// Enqueued time of the oldest message on the Subscription, when active (not DeadLetter).
        /// </summary>
        public DateTimeOffset? OldestMessageEnqueuedTimeUtc { get; set; }

        /// <summary>
        /// Delivery count of the oldest message on the Subscription, when active (not DeadLetter).
        /// </summary>
        public int? OldestMessageDeliveryCount { get; set; }

        /// <summary>
        /// Maximum delivery count before a message is dead-lettered.
        /// </summary>
        public int MaxDeliveryCount { get; set; }

        /// <summary>
        /// <para>True when one or more dead-lettered messages on the Subscription are NEWER
        /// than <see cref="IgnoreDateTimeUtc"/>. Used to escalate from Warning (ignored)
        /// to Error (new failures since acknowledgment).</para>
        /// </summary>
        public bool NewDeadLetteredMessagesExist { get; set; }

        /// <summary>
        /// <para>Resource-scoped watermark.
        /// Dead-lettered messages whose <c>EnqueuedTime</c> is &lt;= this datetime no longer
        /// trigger an Error alert (the operator has acknowledged them), but the dead letter
        /// count is still reported with warning status.</para>
        /// </summary>
        public DateTimeOffset? IgnoreDateTimeUtc { get; set; } = null;

        /// <summary>
        /// <para>If not null, indicates if only subscriptions with <see cref="IgnoreDateTimeUtc"/> set should be used.</para>
        /// <para>This is used to filter subscriptions when aggregating alerts.</para>
        /// </summary>
        public bool? OnlyIgnoreDateTimeUtcSet { get; set; } = null;

        /// <summary>
        /// <para>If set, the name of the target Entity (queue or topic) that active messages are automatically forwarded to.</para>
        /// <para>Given no value has been set, this is NOT an auto-forwarding Subscription.</para>
        /// <para>Values: queue-name or topicName/Subscriptions/subscriptionName.</para>
        /// </summary>
        public string ForwardTo { get; set; } = string.Empty;

        /// <summary>
        /// <para>True when the target of <see cref="ForwardTo"/> exists.</para>
        /// </summary>
        public bool ForwardToTargetExists { get; set; } = true;

        /// <summary>
        /// <para>If set, the name of the target Entity (queue or topic) that dead-lettered messages are automatically forwarded to.</para>
        /// <para>Given no value has been set, this is NOT an auto-forwarding dead letter Subscription.</para>
        /// <para>Values: queue-name or topicName/Subscriptions/subscriptionName.</para>
        /// </summary>
        public string ForwardDeadLetteredMessagesTo { get; set; } = string.Empty;

        /// <summary>
        /// <para>True when the target of <see cref="ForwardDeadLetteredMessagesTo"/> exists.</para>
        /// </summary>
        public bool ForwardDeadLetterTargetExists { get; set; } = true;

        /// <summary>
        /// Subscription Thresholds.
        /// </summary>
        public QuotaTimeLimit TimeLimit { get; set; } = new();

        /// <summary>
        /// Exception message if the polling enrichment got a 404 from Azure for this Subscription.
        /// </summary>
        public string CollectionError { get; set; } = string.Empty;
    }
}
