namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// LineContains, MatchDate and DateTimeFormat start empty, while MatchDateGroups, MatchValue,
    /// MatchValueGroups and ErrorIfOnLine start null, so code reading them must handle both.
    /// DateTimeFormat must match exactly the text MatchDate extracts, since ParseExact accepts no
    /// other layout.
    /// </summary>
    public class RegexMatch
    {
        /// <summary>
        ///     Contains field to verify (Contains) in Log File Row.
        /// </summary>
        public string LineContains { get; set; } = string.Empty;

        /// <summary>
        ///     Regular Expression to extract date.
        ///     Dont use groups. Create Expression using Lookbehind and Lookahead assertions.
        ///     Example: (?&lt;=&lt;Date&gt;).*(?=&lt;/Date&gt;)
        /// </summary>
        public string MatchDate { get; set; } = string.Empty;

        /// <summary>
        ///     DateTimeFormat to parse into DateTime.ParseExact
        /// </summary>
        public string DateTimeFormat { get; set; } = string.Empty;

        /// <summary>
        ///     Regular Expression to extract date inside parenteces.
        ///     Leave empty to bypass using regex group.
        ///     MatchDateGroups = @"(\d+-\d+-\d+ \d+:\d+\.\d+)"
        /// </summary>
        public string MatchDateGroups { get; set; }

        /// <summary>
        ///     Writes data to ValueDateLocation. Used before for showing metrics in a Dashboard.
        /// </summary>
        public string MatchValue { get; set; }
        /// <summary>
        ///     Writes data to ValueDateLocation. Used before for showing metrics in a Dashboard.
        /// </summary>
        public string MatchValueGroups { get; set; }

        /// <summary>
        ///     If this R.E is on the line then Agent will collect the line.
        /// </summary>
        public string ErrorIfOnLine { get; set; }

        /// <summary>
        /// Use Agent process Timezone.
        /// </summary>
        public bool UseAgentTimeZone { get; set; }
    }
}
