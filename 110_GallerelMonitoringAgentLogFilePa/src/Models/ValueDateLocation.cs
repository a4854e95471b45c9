/*
 * Records where and when a value was found: its timestamp, file, line number and a lateness flag,
 * plus the inherited file times.
 */
using Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels;
using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public class ValueDateLocation : FileDateTimeProperties
    {
        public DateTimeOffset DateTime { get; set; }
        public string Filename { get; set; }
        public int Line { get; set; }
        public bool IsLate { get; set; }
    }
}
