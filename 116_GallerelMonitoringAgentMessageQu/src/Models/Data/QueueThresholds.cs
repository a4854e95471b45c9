/*
 * Stores per-entity warning and error settings (limits, quotas, time spans and an evaluation
 * type), together with a subscription id and a flag for deleting messages on resubmit.
 */
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data
{
    /// <summary>
    /// Used by Validation processes to handle Threshold configuration values.
    /// </summary>
    public class QueueThresholds
    {
        public bool DeleteMessageOnResubmit { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Kept as raw text rather than a TimeSpan, so nothing here checks its format; the same
        /// holds for WarningTimeSpan.
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        public int ErrorLimit { get; set; }

        public int ErrorQuota { get; set; }

        public EvaluationType EvaluationType { get; set; }

        public string SubscriptionId { get; set; }

        public int WarningLimit { get; set; }

        public string WarningTimeSpan { get; set; }

        public int WarningQuota { get; set; }
    }
}
