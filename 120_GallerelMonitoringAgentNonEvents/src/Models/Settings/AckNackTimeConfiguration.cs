/*
 * Holds dates to skip plus a longest wait and a time span, both kept as text.
 */
using System.Collections.Generic;
namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class AckNackTimeConfiguration
    {
        public List<IgnoreDate> IgnoreDates { get; set; }

        public string LongestWaitTimeSpan { get; set; }

        /// <summary>
        /// Format hh:mm:ss
        /// </summary>
        public string TimeSpan { get; set; }
    }
}
