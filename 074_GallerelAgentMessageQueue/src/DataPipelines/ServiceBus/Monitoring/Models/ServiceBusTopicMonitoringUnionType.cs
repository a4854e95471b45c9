using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Unified projection for evaluating <c>Service Bus Topic</c> resources.
    /// Read-only summary shape — no per-message or
    /// per-receiver flags (Topics do not draw messages).
    /// </summary>
    public class ServiceBusTopicMonitoringUnionType : ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// Namespace of the Topic. This and the other string properties here default to empty
        /// rather than null, so a partly filled projection still formats. Check CollectionError
        /// with string.IsNullOrEmpty, because it stays empty unless enrichment recorded a failure.
        /// Unlike the Subscription projection, there are no message counts or IgnoreDateTimeUtc
        /// here, so dead-letter state reaches the Topic only through
        /// SubscriptionsContainsDeadLetterMessages.
        /// </summary>
        public string ServiceBusNamespace { get; set; } = string.Empty;

        /// <summary>
        /// User-facing Topic name.
        /// </summary>
        public string TopicName { get; set; } = string.Empty;

        /// <summary>
        /// Service Bus Namespace as Application. Can be overridden.
        /// </summary>
        public string ApplicationName { get; set; } = string.Empty;

        /// <summary>
        /// Self-managed Topic description (local convention; not the Azure SDK property).
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Types of alerts that are rolled out.
        /// </summary>
        public ResourceStatusCodeDto SubscriptionsContainsDeadLetterMessages { get; set; }

        /// <summary>
        /// Topics are disabled.
        /// </summary>
        public bool IsDisabled { get; set; } = false;

        /// <summary>
        /// Topic SizeInBytes.
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// Topic MaxSizeInMegabytes.
        /// </summary>
        public long MaxSizeInMegabytes { get; set; }

        /// <summary>
        /// Number of subscriptions.
        /// </summary>
        public int SubscriptionCount { get; set; }

        /// <summary>
        /// Number of active subscriptions.
        /// </summary>
        public int ActiveSubscriptionCount { get; set; }

        /// <summary>
        /// Topic-level Thresholds.
        /// </summary>
        public QuotaTimeLimit TopicThresholds { get; set; } = new QuotaTimeLimit();

        /// <summary>
        /// Exception message if the polling enrichment got a 404 from Azure.
        /// </summary>
        public string CollectionError { get; set; } = string.Empty;

        /// <summary>
        /// <para>If not null, indicates if only subscriptions with <see cref="ServiceBusTopicSubscriptionMonitoringUnionType.IgnoreDateTimeUtc"/> set should be used.</para>
        /// <para>This is used to filter subscriptions when aggregating alerts.</para>
        /// </summary>
        public bool? OnlyIgnoreDateTimeUtcSet { get; set; } = null;
    }
}
