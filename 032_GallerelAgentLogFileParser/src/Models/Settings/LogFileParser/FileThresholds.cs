namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// Thresholds for one rule; these default to empty strings, not to 00:05:00 and 00:10:00 as in
    /// LogFileBase.
    /// </summary>
    public class FileThresholds
    {
        /// <summary>
        ///     Clear date time.
        /// </summary>
        public string ClearDateTime { get; set; }

        /// <summary>
        ///     Description for the rule.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        ///     Warning timespan in format 00:0:0.
        /// </summary>
        public string WarningTimeSpan { get; set; } = string.Empty;

        /// <summary>
        ///     Error timespan in format 00:0:0.
        /// </summary>
        public string ErrorTimeSpan { get; set; } = string.Empty;

    }
}
