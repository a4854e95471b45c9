namespace Gallerel.MonitoringAgent.LogFileEvents.Models.Settings
{
    /// <summary>
    /// Settings for one paired-event check, where StartMatch begins the pair and EndMatch ends it.
    /// WarningTimeSpan and ErrorTimeSpan are strings counting seconds, so 1200 means 20 minutes.
    /// IncludeFileTimeSpan instead uses TimeSpan text such as "1.00:00:00". IncludeFileByTime is
    /// nullable. Core.RefreshToLatestVersion sets both file fields only on settings upgraded from
    /// "1.0", and other settings keep whatever was saved, including null.
    /// </summary>
    public class LogFileEvent
    {
        /// <summary>
        /// ApplicationId.
        /// </summary>
        /// <example>4</example>
        public int ApplicationId { get; set; }

        /// <summary>
        /// The name of this instance.
        /// </summary>
        /// <example>TIBCO Log File Monitor</example>
        public string Name { get; set; }

        /// <summary>
        /// The folder where log files are located.
        /// </summary>
        /// <example>c:\temp</example>
        public string Folder { get; set; }

        /// <summary>
        /// "Show warnings in orange color if [number] seconds has passed since last refresh"
        /// </summary>
        /// <example>1200 (= 1200 sekunder = 20 min).</example>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// "Show errors in green color if [Number] seconds has passed since last refresh"
        /// </summary>
        /// <example>1200 (= 1200 sekunder = 20 min).</example>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// "Show lines in action" - Instructs Gallerel to show or hide lines found in log files when parsing log files.
        /// </summary>
        /// <example>true or false.</example>
        public bool ShowLinesInAction { get; set; }

        /// <summary>
        /// "With filename filter" in the Gallerel Installer.
        /// </summary>
        /// <example>*.log.</example>
        public string Filter { get; set; }

        /// <summary>
        /// "Define a description for matched path" in the Gallerel Installer.
        /// </summary>
        /// <example>Showin version 6.6 of example.dll..</example>
        public string Description { get; set; }

        /// <summary>
        /// Begins with
        /// </summary>
        public RegexMatch StartMatch { get; set; }

        /// <summary>
        /// Ends with
        /// </summary>
        public RegexMatch EndMatch { get; set; }

        /// <summary>
        /// If set, Gallerel will ignore matches with a DateTime value less than this value.
        /// </summary>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Option to use "last modified" or "created time" when refreshing resource status
        /// </summary>
        public IncludeFileByTime? IncludeFileByTime { get; set; }

        /// <summary>
        /// If last modified is not within the time span, don't add this file to the search
        /// </summary>
        public string IncludeFileTimeSpan { get; set; }

    }


}
