using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// Settings for the LogFileContent WCF Adapter.
    /// </summary>
    public class LogFileContent
    {
        /// <summary>
        /// ApplicationId.
        /// </summary>
        /// <example>158</example>
        public int ApplicationId { get; set; }

        /// <summary>
        /// The name of this instance.
        /// </summary>
        /// <example>TIBCO Log File Monitor</example>
        public string Name { get; set; }

        /// <summary>
        /// The name of the log files to monitor.
        /// </summary>
        /// <example>.log</example>
        public string File { get; set; }

        /// <summary>
        /// Will omit file if they are older than today minus this number of days.
        /// </summary>
        /// <example>14</example>
        public int? NotOlderThanNumberOfDays { get; set; }

        /// <summary>
        /// The folder where log files are located.
        /// </summary>
        /// <example>c:\temp</example>
        public string Folder { get; set; }

        /// <summary>
        /// The list of regular expressions that should or should not match.
        /// </summary>
        public List<LogFileContentRegularExpression> RegularExpressions { get; set; }
    }
}
