using Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models
{
    /// <summary>
    /// Holds data from a line in a log file where a regex match kicks in.
    /// </summary>
    public class ValueDateLocationEventDetails
    {
        public DateTime DateTime { get; set; }

        public string Filename { get; set; }
        /// <summary>
        /// LineNumber gives the position within Filename and Line holds the text. This differs from
        /// ValueDateLocation, where Line is the number.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// The whole line in the log file.
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// Extra details
        /// </summary>
        public LogFileEventsDetailsRowViewModel Details { get; set; }
    }
}
