/*
 * Holds a timestamp together with the file and line it came from.
 */
using System;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models
{
    public class ValueDateLocation
    {
        public DateTime DateTime { get; set; }

        public string Filename { get; set; }
        public int Line { get; set; }
    }
}
