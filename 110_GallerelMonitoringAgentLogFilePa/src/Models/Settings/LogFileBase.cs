using System;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// Settings shared by single match and start/end event entries.
    /// </summary>
    public class LogFileBase : IPath, IValidation
    {
        /// <summary>
        /// Correlation ID 
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Is script enabled in Gallerel. Turn off log file error count
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// LogFile Name in Gallerel
        /// </summary>
        public string Name { get; set; }
        public string Folder { get; set; }
        /// <summary>
        /// HH:mm:ss
        /// </summary>
        public string WarningTimeSpan { get; set; }
        /// <summary>
        /// HH:mm:ss
        /// </summary>
        public string ErrorTimeSpan { get; set; }
        public string Filter { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only look at files having Modified Date after or at ClearDateTime. If empty, look at all files
        /// </summary>
        public string ClearDateTime { get; set; }
        /// <summary>
        /// Nullable, so an entry can leave the time rule unset.
        /// </summary>
        public IncludeFileByTime? IncludeFileByTime { get; set; }
        /// <summary>
        /// Length of the window used by the time span options in TimeOptions.
        /// </summary>
        public string IncludeFileTimeSpan { get; set; }

        /// <summary>
        /// True if sub folder searchpattern in each filter is added.
        /// </summary>
        public bool IncludeChildFolder { get; set; }
        /// <summary>
        /// Regexfilter to include/exclude child folders in search for files matching regex filename filter.
        /// </summary>
        public string ChildFolderRegexFilter { get; set; }
    }
}
