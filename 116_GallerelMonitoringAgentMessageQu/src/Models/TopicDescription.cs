namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    using System;
    
    /// <summary>
    /// Class TopicDescription.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.EntityDescription" />
    public class TopicDescription : EntityDescription
    {
        /// <summary>
        /// Gets the accessed at.
        /// </summary>
        /// <value>The accessed at.</value>
        public DateTimeOffset AccessedAt { get; internal set; }

        /// <summary>
        /// Gets the created at.
        /// </summary>
        /// <value>The created at.</value>
        public DateTimeOffset CreatedAt { get; internal set; }

        /// <summary>
        /// Gets the default message time to live.
        /// </summary>
        /// <value>The default message time to live.</value>
        public TimeSpan DefaultMessageTimeToLive { get; internal set; }

        /// <summary>
        /// Gets the duplicate detection history time window.
        /// </summary>
        /// <value>The duplicate detection history time window.</value>
        public TimeSpan DuplicateDetectionHistoryTimeWindow { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [enable batched operations].
        /// </summary>
        /// <value><c>true</c> if [enable batched operations]; otherwise, <c>false</c>.</value>
        public bool EnableBatchedOperations { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [enable partitioning].
        /// </summary>
        /// <value><c>true</c> if [enable partitioning]; otherwise, <c>false</c>.</value>
        public bool EnablePartitioning { get; internal set; }

        /// <summary>
        /// Gets or sets the maximum size in megabytes.
        /// </summary>
        /// <value>The maximum size in megabytes.</value>
        public long MaxSizeInMegabytes { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [requires duplicate detection].
        /// </summary>
        /// <value><c>true</c> if [requires duplicate detection]; otherwise, <c>false</c>.</value>
        public bool RequiresDuplicateDetection { get; internal set; }

        /// <summary>
        /// Gets the scheduled message count.
        /// </summary>
        /// <value>The scheduled message count.</value>
        public long ScheduledMessageCount { get; internal set; }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        /// <value>The size in bytes.</value>
        public long SizeInBytes { get; internal set; }

        /// <summary>
        /// Gets the subscription count.
        /// </summary>
        /// <value>The subscription count.</value>
        public int SubscriptionCount { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [support ordering].
        /// </summary>
        /// <value><c>true</c> if [support ordering]; otherwise, <c>false</c>.</value>
        public bool SupportOrdering { get; internal set; }

        /// <summary>
        /// Gets the updated at.
        /// </summary>
        /// <value>The updated at.</value>
        public DateTimeOffset UpdatedAt { get; internal set; }
    }
}
