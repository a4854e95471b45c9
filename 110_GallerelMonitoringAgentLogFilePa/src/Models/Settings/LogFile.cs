namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// A log file entry checked with a single regex match.
    /// </summary>
    public class LogFile : LogFileBase
    {
        public RegexMatch Match { get; set; }

        /// <summary>
        /// True if match for SearchDate on file(s)
        /// </summary>
        public bool IsDateMatch { get; set; }
    }
}
