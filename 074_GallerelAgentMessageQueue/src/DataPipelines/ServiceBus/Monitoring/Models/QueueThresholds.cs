using System;
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Represents thresholds for a topic or for subription
    /// </summary>
    public class QueueThresholds
    {
        /// <summary>
        /// Delete MessageOn Resubmit
        /// </summary>
        public bool DeleteMessageOnResubmit { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The ErrorTimeSpan
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the ignore date
        /// </summary>
        public DateTime? IgnoreDateTimeUtc { get; set; }

        /// <summary>
        /// If we only should use the ignore, on the index/applied TimeLimit Value
        /// </summary>
        public bool? OnlyIgnoreDateTimeUtcSet { get; set; }

        /// <summary>
        /// Error Limit
        /// </summary>
        public int ErrorLimit { get; set; }

        /// <summary>
        /// ErrorQuota.
        /// </summary>
        public int ErrorQuota { get; set; }

        /// <summary>
        /// ErrorAndWarningEvaluationType.
        /// </summary>
        public EvaluationType EvaluationType { get; set; }

        /// <summary>
        /// subscription id the thresholds should be applied to
        /// </summary>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// DeliveryCountEvaluationType.
        /// </summary>
        public EvaluationType DeliveryCountEvaluationType { get; set; }

        /// <summary>
        /// Delivery Count Warning.
        /// </summary>
        public int WarningDeliveryCount { get; set; }

        /// <summary>
        /// Delivery Count Error.
        /// </summary>
        public int ErrorDeliveryCount { get; set; }

        /// <summary>
        /// Warning limit.
        /// </summary>
        public int WarningLimit { get; set; }

        /// <summary>
        /// The WarningTimeSpan.
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Warning Quota.
        /// </summary>
        public int WarningQuota { get; set; }

        /// <summary>
        /// Gets or sets the AutoForwardLevel.
        /// </summary>
        public AutoForwardEvaluation AutoForwardLevel { get; set; } = AutoForwardEvaluation.Warning;

    }
}
