using Gallerel.Libraries.Contracts.DataContracts;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// CategoryID 1 is Log Events.
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// The environment where the Agent is running, added automatically during setup.
        /// </summary>
        /// <example>Production,Test,Development</example>
        public string Environment { get; set; }

        /// <summary>
        /// Sets verbose log level in log4net.
        /// </summary>
        /// <example>True or False</example>
        public bool Debug { get; set; }

        /// <summary>
        /// Instructs the schema parser in the UI which version to use.
        /// Version 1.0 are older versions and new settings will fall back to default settings when a new instance is created.
        /// </summary>
        /// <example>"1.0" or "1.1"</example>
        public string Version { get; set; }

        /// <summary>
        /// Culture info to use when parsing DateTime:s. If empty, en-US is used.
        /// </summary>
        /// <example>en-US</example>
        public string CultureInfo { get; set; }

        /// <summary>
        /// The application and its resources that the monitoring agent will send information to.
        /// </summary>
        /// <example>[{Id:123, Categories:[{Id:1, Recources:[{Id:343, Name:'Resource name'}]}]}]</example>
        public List<Application> Applications { get; set; }

        /// <summary>
        /// The log file events monitoring settings
        /// </summary>
        public List<LogFileEvent> LogFileEvents { get; set; }

        /// <summary>
        /// The log file content monitoring settings.
        /// </summary>
        public List<LogFileContent> LogFileContents { get; set; }
    }
}
