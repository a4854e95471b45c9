/*
 * Log file setting whose events are bounded by a start match and an end match.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    public class LogFileEvent : LogFileBase
    {
        public RegexMatch StartMatch { get; set; }
        public RegexMatch EndMatch { get; set; }
    }
}
