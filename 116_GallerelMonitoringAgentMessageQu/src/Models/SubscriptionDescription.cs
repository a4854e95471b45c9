namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class SubscriptionDescription.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.EntityDescription" />
    public class SubscriptionDescription : EntityDescription
    {
        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        /// <value>The size in bytes.</value>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// Gets the accessed at.
        /// </summary>
        /// <value>The accessed at.</value>
        public DateTimeOffset AccessedAt { get; internal set; }

        /// <summary>
        /// Gets the active message count.
        /// </summary>
        /// <value>The active message count.</value>
        public long ActiveMessageCount { get; internal set; }

        /// <summary>
        /// Gets the automatic delete on idle.
        /// </summary>
        /// <value>The automatic delete on idle.</value>
        public TimeSpan AutoDeleteOnIdle { get; internal set; }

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
        /// Gets the dead letter message count.
        /// </summary>
        /// <value>The dead letter message count.</value>
        public long DeadLetterMessageCount { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [dead lettering on message expiration].
        /// </summary>
        /// <value><c>true</c> if [dead lettering on message expiration]; otherwise, <c>false</c>.</value>
        public bool DeadLetteringOnMessageExpiration { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [enable batched operations].
        /// </summary>
        /// <value><c>true</c> if [enable batched operations]; otherwise, <c>false</c>.</value>
        public bool EnableBatchedOperations { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [enable dead lettering on filter evaluation exceptions].
        /// </summary>
        /// <value><c>true</c> if [enable dead lettering on filter evaluation exceptions]; otherwise, <c>false</c>.</value>
        public bool EnableDeadLetteringOnFilterEvaluationExceptions { get; internal set; }

        /// <summary>
        /// Gets the forward dead lettered messages to.
        /// </summary>
        /// <value>The forward dead lettered messages to.</value>
        public string ForwardDeadLetteredMessagesTo { get; internal set; }


        /// <summary>
        /// Gets the forward to.
        /// </summary>
        /// <value>The forward to.</value>
        public string ForwardTo { get; internal set; }


        /// <summary>
        /// Gets the lock duration.
        /// </summary>
        /// <value>The lock duration.</value>
        public TimeSpan LockDuration { get; internal set; }

        /// <summary>
        /// Gets the maximum delivery count.
        /// </summary>
        /// <value>The maximum delivery count.</value>
        public int MaxDeliveryCount { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [requires session].
        /// </summary>
        /// <value><c>true</c> if [requires session]; otherwise, <c>false</c>.</value>
        public bool RequiresSession { get; internal set; }

        /// <summary>
        /// Gets the rules.
        /// </summary>
        /// <value>The rules.</value>
        public List<RuleDescription> Rules { get; internal set; }

        /// <summary>
        /// Gets the transfer dead letter message count.
        /// </summary>
        /// <value>The transfer dead letter message count.</value>
        public long TransferDeadLetterMessageCount { get; internal set; }

        /// <summary>
        /// Gets the transfer message count.
        /// </summary>
        /// <value>The transfer message count.</value>
        public long TransferMessageCount { get; internal set; }

        /// <summary>
        /// Gets the updated at.
        /// </summary>
        /// <value>The updated at.</value>
        public DateTimeOffset UpdatedAt { get; internal set; }

        /// <summary>
        /// Gets or sets the maximum size in megabytes.
        /// </summary>
        /// <value>The maximum size in megabytes.</value>
        public long MaxSizeInMegabytes { get; internal set; }

        /// <summary>
        /// Gets the total message count.
        /// </summary>
        /// <value>The total message count.</value>
        public long TotalMessageCount { get; internal set; }

        /// <summary>
        /// Gets the duplicate detection history time window.
        /// </summary>
        /// <value>The duplicate detection history time window.</value>
        public TimeSpan DuplicateDetectionHistoryTimeWindow { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [requires duplicate detection].
        /// </summary>
        /// <value><c>true</c> if [requires duplicate detection]; otherwise, <c>false</c>.</value>
        public bool RequiresDuplicateDetection { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [enable partitioning].
        /// </summary>
        /// <value><c>true</c> if [enable partitioning]; otherwise, <c>false</c>.</value>
        public bool EnablePartitioning { get; internal set; }
    }
}
