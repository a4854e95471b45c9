using Microsoft.Extensions.Primitives;


namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// In-house mirror of the Azure SDK's <c>TopicProperties</c> for a
    /// Service Bus Topic.
    /// </summary>
    public class TopicDescription : EntityDescription
    {
        /// <summary>
        /// Gets the time the Topic was last accessed.
        /// </summary>
        public DateTimeOffset AccessedAt { get; internal set; }

        /// <summary>
        /// Gets the instant at which the Topic was created.
        /// </summary>
        public DateTimeOffset CreatedAt { get; internal set; }

        /// <summary>
        /// <para>Gets the default message time to live value.</para>
        /// <para>This is the duration after which the message expires, starting from when the message is sent to Service Bus.</para>
        /// <para>This comes into effect when a message is sent to the topic and has no TimeToLive value specified, or if the TTL value specified is greater than this setting.</para>
        /// </summary>
        public TimeSpan DefaultMessageTimeToLive { get; internal set; }

        /// <summary>
        /// <para>Gets the duration of the duplicate detection history.</para>
        /// </summary>
        public TimeSpan DuplicateDetectionHistoryTimeWindow { get; internal set; }

        /// <summary>
        /// <para>Gets a value that indicates whether server-side batched operations are enabled.</para>
        /// </summary>
        public bool EnableBatchedOperations { get; internal set; }

        /// <summary>
        /// Gets whether or not the Topic is to be partitioned.
        /// </summary>
        public bool EnablePartitioning { get; internal set; }

        /// <summary>
        /// <para>Gets the maximum size of the Topic in megabytes, which is the size of the memory allocated for the Topic.</para>
        /// <para>This value isn't populated by <see cref="Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient.CreateTopicAsync"/>.</para>
        /// </summary>
        public long MaxSizeInMegabytes { get; internal set; }

        /// <summary>
        /// <para>Gets a value indicating whether duplicate detection is enabled.</para>
        /// <para>When set to true duplicate detection is performed.</para>
        /// <para>This value isn't populated by <see cref="Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient.CreateTopicAsync"/>.</para>
        /// </summary>
        public bool RequiresDuplicateDetection { get; internal set; }

        /// <summary>
        /// <para>Gets the number of scheduled messages in the Topic. Scheduled messages are messages that have been sent to the Service Bus broker and will only become available to consumers at a set offset time.</para>
        /// </summary>
        public long ScheduledMessageCount { get; internal set; }

        /// <summary>
        /// Gets the size of the Topic in bytes.
        /// </summary>
        public long SizeInBytes { get; internal set; }

        /// <summary>
        /// Gets the number of subscriptions in the Topic.
        /// </summary>
        public int SubscriptionCount { get; internal set; }

        /// <summary>
        /// Gets whether the Topic supports ordering. Applies only to non-partitioned topics.
        /// </summary>
        public bool SupportOrdering { get; internal set; }

        /// <summary>
        /// Gets the last time a message was added, updated, or removed from the Topic.
        /// </summary>
        public DateTimeOffset UpdatedAt { get; internal set; }
    }
}
