namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// MSMQ Quota, Time and Message Limits.
    /// </summary>
    public class MsmqQuotaTimeLimit : QuotaTimeLimit
    {
        /// <summary>
        /// Gets or sets the journal (dlq).
        /// </summary>
        /// <value>The journal (dlq).</value>
        public QueueThreshold Journal { get; set; }
    }
}
