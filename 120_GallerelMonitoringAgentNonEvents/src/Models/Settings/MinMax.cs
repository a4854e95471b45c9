/*
 * Holds an integer Min and Max with a log text; nothing checks that Min is at most Max.
 */
using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class MinMax
    {
        public string LogText { get; set; }

        public int Max { get; set; }

        public int Min { get; set; }
    }
}
