using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data
{
    /// <summary>
    /// Used by Validation processes to handle Threshold configuration values for Topics and Subscriptions.
    /// </summary>
    public class TopicThresholds : QueueThresholds
    {
        /// <summary>
        /// Adds topic-level settings. The inherited values, including SubscriptionId, apply to the
        /// subscription.
        /// </summary>
        public string TopicDescription { get; set; }

        public int TopicErrorQuota { get; set; }

        public EvaluationType TopicEvaluationType { get; set; }

        public int TopicWarningQuota { get; set; }
    }
}
