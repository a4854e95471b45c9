namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Represents the Duration.
    /// </summary>
    public class Duration
    {
        /// <summary>
        /// A warning or error value equal to this constant switches that threshold off.
        /// </summary>
        public const int DURATION_DISABLED = -1;

        /// <summary>
        /// Gets or sets the duration warning in seconds or -1 to disable.
        /// </summary>
        /// <value>The duration warning.</value>
        public int DurationWarning { get; set; }


        /// <summary>
        /// Gets or sets the duration error in seconds or -1 to disable.
        /// </summary>
        /// <value>The duration error.</value>
        public int DurationError { get; set; }
    }
}
