using System;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// Adds age thresholds as TimeSpan values on top of the count limits from Limit.
    /// </summary>
    public class TimeLimit : Limit
    {
        public TimeSpan WarningTimeSpan { get; set; }

        public TimeSpan ErrorTimeSpan { get; set; }
    }
}
