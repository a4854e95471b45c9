namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Time and Message Limits for Topic per Subscription.
    /// </summary>
    public class TopicTimeLimit : TimeLimit
    {
        /// <summary>
        /// Gets or sets the type of the evaluation.
        /// </summary>
        /// <value>The type of the evaluation.</value>
        public EvaluationType EvaluationType { get; set; }

        /// <summary>
        /// Gets or sets the warning quota.
        /// </summary>
        /// <value>The warning quota.</value>
        public int WarningQuota { get; set; }

        /// <summary>
        /// Gets or sets the error quota.
        /// </summary>
        /// <value>The error quota.</value>
        public int ErrorQuota { get; set; }
    }
}
