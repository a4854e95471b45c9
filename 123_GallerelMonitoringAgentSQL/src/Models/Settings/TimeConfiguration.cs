/*
 * Groups a time span text, warning and error thresholds, ignored dates and intervals for one
 * time-based check.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    public class TimeConfiguration
    {
        public string TimeSpan { get; set; }
        public MinMax Warning { get; set; }
        public MinMax Error { get; set; }
        public List<IgnoreDate> IgnoreDates { get; set; }
        public List<PartialInterval> Intervals { get; set; }
        public TimeConfiguration()
        {
            // Only Intervals is created; IgnoreDates, Warning and Error stay null until assigned.
            Intervals = new List<PartialInterval>();
        }
    }
}
