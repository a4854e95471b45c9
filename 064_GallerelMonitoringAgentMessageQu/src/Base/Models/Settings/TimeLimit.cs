namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings
{
    using System;

    /// <summary>
    /// Time and Message Limits.
    /// </summary>
    public class TimeLimit : Limit
    {
        /// <summary>
        /// Gets or sets the warning time span.
        /// </summary>
        /// <value>The warning time span.</value>
        public TimeSpan WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the error time span.
        /// </summary>
        /// <value>The error time span.</value>
        public TimeSpan ErrorTimeSpan { get; set; }
    }
}
