using System;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Class for DayTime settings element
    /// </summary>
    public class DayTime
    {
        /// <summary>
        /// Walid day of week
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }

        /// <summary>
        /// Time value, format like hh:mm,
        /// </summary>
        public string Time { get; set; }
    }
}
