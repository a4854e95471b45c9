/*
 * Pairs a weekday with a time of day kept as unparsed text.
 */
using System;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class DayTime
    {
        public DayOfWeek DayOfWeek { get; set; }

        public string Time { get; set; }
    }
}
