namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Queue Threshold.
    /// </summary>
    public class QueueThreshold
    {
        /// <summary>
        /// Gets or sets the type of the evaluation.
        /// </summary>
        /// <value>The type of the evaluation.</value>
        public EvaluationType EvaluationType { get; set; }

        /// <summary>
        /// Gets or sets the warning limit.
        /// </summary>
        /// <value>The warning limit.</value>
        public int WarningLimit { get; set; }

        /// <summary>
        /// Gets or sets the error limit.
        /// </summary>
        /// <value>The error limit.</value>
        public int ErrorLimit { get; set; }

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
