/*
 * Like a value location, but keeps the line's text next to its number and carries an event detail
 * row, plus the inherited file creation and modified times.
 */
using Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public class ValueDateLocationEventDetails : FileDateTimeProperties
    {
        public DateTimeOffset DateTime { get; set; }
        public string Filename { get; set; }
        public int LineNumber { get; set; }
        public string Line { get; set; }
        public LogFileEventsDetailsRowViewModel Details { get; set; }
    }
}
