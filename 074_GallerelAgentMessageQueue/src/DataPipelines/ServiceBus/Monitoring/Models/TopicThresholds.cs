/*
 * Extends the inherited queue thresholds with a topic-level description, warning and error quotas,
 * and an evaluation type.
 */
using Gallerel.Agent.MessageQueue.Settings;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    public class TopicThresholds: QueueThresholds
    {
        public string TopicDescription { get; set; }
        public int TopicErrorQuota { get; set; }
        public EvaluationType TopicEvaluationType { get; set; }
        public int TopicWarningQuota { get; set; }
    }
}
