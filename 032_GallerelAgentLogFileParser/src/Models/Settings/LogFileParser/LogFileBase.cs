using Gallerel.Agent.LogFileParser.Helpers;

namespace Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser
{
    /// <summary>
    /// Log File.
    /// </summary>
    public class LogFileBase
    {
        /// <summary>
        /// Unique Id of the resource (Server generated).
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// name
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Is Resource active.?
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Description for the resource.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Root folder to scan.
        /// </summary>
        public string Folder { get; set; } = string.Empty;

        /// <summary>
        /// Filter for the files to scan.
        /// </summary>
        public string Filter { get; set; } = "*.log";

        /// <summary>
        /// Clear date time.
        /// </summary>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Warning timespan in format 00:0:0.
        /// </summary>
        public string WarningTimeSpan { get; set; } = "00:05:00";

        /// <summary>
        /// Error timespan in format 00:0:0.
        /// </summary>
        public string ErrorTimeSpan { get; set; } = "00:10:00";

        /// <summary>
        /// Include File By Date Time. Created after clear date time setting.
        /// </summary>
        public IncludeFileByTime? IncludeFileByTime { get; set; }

        /// <summary>
        /// Timespan configuration for older files to include or exclude.
        /// </summary>
        public string IncludeFileTimeSpan { get; set; }

        /// <summary>
        /// Include child folders.
        /// </summary>
        public bool IncludeChildFolder { get; set; }
        
        /// <summary>
        /// regex for the child folder.
        /// </summary>
        public string ChildFolderRegexFilter { get; set; }
    }
}
