/*
 * Groups the warning and error ranges, ignored dates, partial intervals and a time span kept as
 * text.
 */
using System.Collections.Generic;
namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class NonEventTimeConfiguration
    {
        public MinMax Error { get; set; }

        public List<IgnoreDate> IgnoreDates { get; set; }

        public List<PartialInterval> Intervals { get; set; }

        public string TimeSpan { get; set; }

        public MinMax Warning { get; set; }
    }
}
