namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Backup Job Information
    /// </summary>
    public class Step
    {
        /// <summary>
        /// Gets or sets Job name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Step number
        /// </summary>
        public int StepNumber { get; set; }

        /// <summary>
        /// Gets or sets OutcomeFailed.
        /// </summary>
        public bool OutcomeFailed { get; set; }

        /// <summary>
        /// Gets or sets OutcomeSucceeded.
        /// </summary>
        public bool OutcomeSucceeded { get; set; }

        /// <summary>
        /// Gets or sets OutcomeRetry.
        /// </summary>
        public bool OutcomeRetry { get; set; }

        /// <summary>
        /// Gets or sets OutcomeCanceled.
        /// </summary>
        public bool OutcomeCanceled { get; set; }

        /// <summary>
        /// Gets or sets OutcomeUnknow.
        /// </summary>
        public bool OutcomeUnknow { get; set; }

        /// <summary>
        /// Gets or sets Lastrun
        /// </summary>
        public string Lastrun { get; set; }

        /// <summary>
        /// Gets or sets Last job execution in UTC date time.
        /// </summary>
        public string RunDateUtc { get; set; }
    }
}
