using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// An entry that checks a single named file for lines that should or should not match.
    /// </summary>
    public class LogFileContent
    {
        /// <summary>
        /// Correlation ID 
        /// </summary>
        public int ApplicationId { get; set; }
        /// <summary>
        /// Resource name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Name of file to inspect, without path
        /// </summary>
        public string File { get; set; }
        /// <summary>
        /// Only look at files if created/modifed is within 0 to Nr of days
        /// </summary>
        public int? NotOlderThanNumberOfDays { get; set; }
        /// <summary>
        /// Path to file to inspect
        /// </summary>
        public string Folder { get; set; }
        /// <summary>
        /// List of regular expressions
        /// </summary>
        public List<LogFileContentRegularExpression> RegularExpressions { get; set; }
    }
}
