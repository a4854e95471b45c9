using System;

namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// Configuration of rule to match start & End Regex - Event.
    /// </summary>
    public class LogFileEvent : LogFileBase
    {
        /// <summary>
        /// Unique Id for the configuration item.
        /// </summary>
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// Regex data for the start of the event.
        /// </summary>
        public RegexMatch StartMatch { get; set; } = new();

        /// <summary>
        /// End of the event. The time between start and end match is compared with WarningTimeSpan
        /// and ErrorTimeSpan.
        /// </summary>
        public RegexMatch EndMatch { get; set; } = new();
    }
}
