using System;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
    /// <summary>
    /// When a licensed user without a recent login counts as inactive, and how long login audits
    /// are kept.
    /// </summary>
    public class InactiveUserOptions
    {
        public bool Enabled { get; set; }
        public TimeSpan WarningTimeSpan { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
        public TimeSpan HistoryTimeSpan { get; set; }

        public static InactiveUserOptions GetDefaults()
        {
            return new InactiveUserOptions
            {
                Enabled = true,
                WarningTimeSpan = new TimeSpan(14, 0, 0, 0),
                ErrorTimeSpan = new TimeSpan(30, 0, 0, 0),
                HistoryTimeSpan = new TimeSpan(14, 0, 0, 0)
            };
        }
    }
}
