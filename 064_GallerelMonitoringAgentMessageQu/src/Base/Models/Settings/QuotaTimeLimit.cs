namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Quota, Time and Message Limits.
    /// </summary>
    public class QuotaTimeLimit : TimeLimit
    {
        /// <summary>
        /// Gets or sets the EvaluationType.
        /// </summary>
        /// <value> the EvaluationType.</value>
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
