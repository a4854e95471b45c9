/*
 * One content check: a regular expression, a flag for whether it is expected to match, and the
 * matched text. Both constructors reset the Validated flag to false.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    public class LogFileContentRegularExpression
    {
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

        public string RegularExpressionMatch { get; set; }
        public bool ShouldMatch { get; set; }
        public bool Validated { get; set; }
        public string MatchText { get; set; }
    }
}
