using Microsoft.Extensions.Primitives;


namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// In-house mirror of the Azure SDK's <c>SubscriptionProperties</c>
    /// for a Service Bus Topic Subscription.
    /// </summary>
    public class SubscriptionDescription : EntityDescription
    {
        /// <summary>
        /// Gets the time at which the Subscription was last accessed.
        /// </summary>
        public DateTimeOffset AccessedAt { get; set; }

        /// <summary>
        /// Gets the number of active messages in the Subscription.
        /// </summary>
        public long ActiveMessageCount { get; set; }

        /// <summary>
        /// <para>Idle interval after which the Subscription is automatically deleted.</para>
        /// <para>The minimum duration is 5 minutes.</para>
        /// </summary>
        public TimeSpan AutoDeleteOnIdle { get; set; }

        /// <summary>
        /// Gets the instant at which this Subscription was created.
        /// </summary>
        public DateTimeOffset CreatedAt { get; set; }

        /// <summary>
        /// <para>Gets the default message time to live value.</para>
        /// <para>This is the duration after which the message expires, starting from when the message is sent to Service Bus.</para>
        /// <para>This is the default value used when the TimeToLive property is not set on a message itself.</para>
        /// </summary>
        public TimeSpan DefaultMessageTimeToLive { get; set; }

        /// <summary>
        /// Gets the count of messages which could not be delivered to any receiver(s).
        /// The messages are sent to the dead-letter queue for this Subscription.
        /// </summary>
        public long DeadLetterMessageCount { get; set; }

        /// <summary>
        /// Gets a value that indicates whether this Subscription has dead letter support when it expires.
        /// </summary>
        public bool DeadLetteringOnMessageExpiration { get; set; }

        /// <summary>
        /// Gets a value that indicates whether server-side batched operations are enabled.
        /// </summary>
        public bool EnableBatchedOperations { get; set; }

        /// <summary>
        /// Gets a value that indicates whether Service Bus should dead-letter messages
        /// on filter evaluation exceptions.
        /// </summary>
        public bool EnableDeadLetteringOnFilterEvaluationExceptions { get; set; }

        /// <summary>
        /// <para>If set, the name of the target Entity (queue or topic) that dead-lettered messages are automatically forwarded to.</para>
        /// <para>Given no value has been set, this is NOT an auto-forwarding dead-lettered Subscription.</para>
        /// <para>Values: queue-name or topicName/Subscriptions/subscriptionName.</para>
        /// </summary>
        public string? ForwardDeadLetteredMessagesTo { get; set; }

        /// <summary>
        /// <para>If set, the name of the target Entity (queue or topic) that active messages are automatically forwarded to.</para>
        /// <para>Given no value has been set, this is NOT an auto-forwarding Subscription.</para>
        /// <para>Values: queue-name or topicName/Subscriptions/subscriptionName.</para>
        /// </summary>
        public string? ForwardTo { get; set; }

        /// <summary>
        /// The lock duration for messages as they are transferred to the consumer.
        /// The lock is renewed automatically by the client library until the next
        /// attempt to settle the message is made, or for
        /// <see cref="Azure.Messaging.ServiceBus.ServiceBusProcessor.MaxAutoLockRenewalDuration"/>.
        /// </summary>
        public TimeSpan LockDuration { get; set; }

        /// <summary>
        /// <para>Gets the maximum delivery count of messages.</para>
        /// <para>A message is automatically deadlettered after this number of deliveries.</para>
        /// <para>The minimum value is 1.</para>
        /// </summary>
        public int MaxDeliveryCount { get; set; }

        /// <summary>
        /// Gets a value that indicates whether this <see cref="SubscriptionDescription"/>
        /// has sessions enabled.
        /// </summary>
        public bool RequiresSession { get; set; }

        /// <summary>
        /// Gets the collection of default rules for this Subscription.
        /// </summary>
        public List<RuleDescription> Rules { get; set; }

        /// <summary>
        /// <para>Gets the size, in bytes, of the Subscription.</para>
        /// <para>This value isn't populated by <see cref="Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient.CreateSubscriptionAsync"/>.</para>
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// Gets the number of messages transferred to another queue, topic,
        /// or subscription because they could not be dead-letter delivered
        /// to this subscription.
        /// </summary>
        public long TransferDeadLetterMessageCount { get; set; }

        /// <summary>
        /// Gets the number of messages transferred to another queue, topic, or subscription.
        /// </summary>
        public long TransferMessageCount { get; set; }

        /// <summary>
        /// Gets the last time a message was updated in the Subscription.
        /// </summary>
        public DateTimeOffset UpdatedAt { get; set; }

        /// <summary>
        /// <para>Gets the maximum Subscription size in megabytes. The maximum size is equally shared between all Subscriptions for this topic.</para>
        /// <para>The minimum value is 1.</para>
        /// <para>The maximum value is defined by the associated topic.</para>
        /// </summary>
        public long MaxSizeInMegabytes { get; set; }

        /// <summary>
        /// <para>Gets the number of messages in the Subscription, including active messages, dead-lettered
        /// messages, scheduled messages and deferred messages.</para>
        /// </summary>
        public long TotalMessageCount { get; set; }

        /// <summary>
        /// <para>Gets or sets the duration of the duplicate detection history.</para>
        /// <para>The minimum and maximum values allowed for the interval are 20 seconds and
        /// 7 days, respectively.</para>
        /// </summary>
        public TimeSpan DuplicateDetectionHistoryTimeWindow { get; set; }

        /// <summary>
        /// Gets or sets whether this Subscription requires duplicate detection.
        /// </summary>
        public bool RequiresDuplicateDetection { get; set; }

        /// <summary>
        /// Gets whether or not the Subscription is to be partitioned.
        /// </summary>
        public bool EnablePartitioning { get; set; }

        /// <summary>
        /// Gets the count of dead letter messages since ignore datetime was set.
        /// </summary>
        public long DeadLetterMessageCountSinceIgnore { get; set; }
    }
}
