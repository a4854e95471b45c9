using System;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// The day time.
    /// </summary>
    public class DayTime
    {
        /// <summary>
        /// Gets or sets the day of week.
        /// </summary>
        /// <value>The day of week.</value>
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public string Time { get; set; }
    }
}
