namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// Rules for finding a line and reading its date and values.
    /// </summary>
    public class RegexMatch
    {
        public string LineContains { get; set; }
        /// <summary>
        /// Regexp that must have match on a single line in file.
        /// </summary>
        public string MatchDate { get; set; }
        /// <summary>
        /// Used when saving parsed date.
        /// </summary>
        public string MatchDateGroups { get; set; }
        public string MatchValue { get; set; }
        /// <summary>
        /// Names which groups of MatchValue are kept as values.
        /// </summary>
        public string MatchValueGroups { get; set; }
        /// <summary>
        /// A line matching this marks the event as an error.
        /// </summary>
        public string ErrorIfOnLine { get; set; }
        /// <summary>
        /// See https://docs.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings
        /// </summary>
        public string DateTimeFormat { get; set; }
        /// <summary>
        /// When true, a parsed date is read in the agent's time zone.
        /// </summary>
        public bool UseAgentTimeZone { get; set; }
    }
}
