using System;

namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// Log File.
    /// </summary>
    public class LogFile : LogFileBase
    {
        /// <summary>
        /// Unlike LogFileEvent, this rule has one pattern, Match, instead of a start and end pair.
        /// </summary>
        public bool IsDateMatch { get; set; }

        /// <summary>
        /// Unique Id for the configuration item.
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Regex data.
        /// </summary>
        public RegexMatch Match { get; set; } = new();
    }
}
