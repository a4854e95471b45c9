using System;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// One matched line: the file and line number where it was found, the time parsed from it, and
    /// the event row it belongs to.
    /// </summary>
    public class ValueDateLocationEventDetails : FileDateTimeProperties
    {
        /// <summary>
        /// DateTime value extratced from the message.
        /// </summary>
        public DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// Fullpath filename of the file in focus.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// LineNumber in the Filename.
        /// </summary>
        public int LineNumber { get; set; }

        /// <summary>
        /// Line in the Filename containing the relevant log message.
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// Details about the specific event.
        /// </summary>
        public LogFileEventsDetailsRowViewModel Details { get; set; }
    }
}
