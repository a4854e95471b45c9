namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    /// <summary>
    /// Message Limits.
    /// </summary>
    public class Limit
    {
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
    }
}
