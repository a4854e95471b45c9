namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// Contains info about valid and invalid regular expressions in log files.
    /// </summary>
    /// <remarks>
    /// Has settings incoming from GUI and state info.
    /// </remarks>
    public class LogFileContentRegularExpression
    {
        /// <summary>
        /// Both constructors leave Validated false, so a new expression counts as not yet checked
        /// against a file.
        /// </summary>
        public LogFileContentRegularExpression()
        {
            this.Validated = false;
        }


        public LogFileContentRegularExpression(string regex, bool shouldMatch)
        {
            this.RegularExpressionMatch = regex;
            this.ShouldMatch = shouldMatch;
            this.Validated = false;
        }

        /// <example>"Test Error - [\d]{8}"</example>
        public string RegularExpressionMatch { get; set; }

        /// <example>true or false.</example>
        public bool ShouldMatch { get; set; }

        /// <summary>
        /// Set to true if validation of file found in folder that should match regex has been done.
        /// </summary>
        public bool Validated { get; set; }

        /// <summary>
        /// Filename of file containing the match.
        /// </summary>
        public string MatchText { get; set; }
    }
}
