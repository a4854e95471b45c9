namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System.Collections.Generic;

    /// <summary>
    /// SQL Server SSIS settings
    /// </summary>
    public class SSIS
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SSIS"/> class.
        /// </summary>
        public SSIS()
        {
        }

        /// <summary>
        /// Gets a default settings for SQL Server SSIS
        /// </summary>
        public static SSIS Default
        {
            // Each read builds a new instance, so changing the returned default never changes the
            // next one.
            get
            {
                return new SSIS()
                {
                    Enabled = false,
                    WarningTimeSpan = "1.00:10:00",
                    ErrorTimeSpan = "2.00:10:00",

                    // Clear nothing!
                    DurationWarning = -1,
                    DurationError = -1,
                    SSISProjects = new List<SSISProject>()
                };
            }
        }

        /// <summary>
        /// Gets or sets Enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets WarningTimeSpan
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets ErrorTimeSpan
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets Minutes to keep Warnings before cleared regardless if it has been alerted or not.
        /// </summary>
        public int DurationWarning { get; set; }

        /// <summary>
        /// Gets or sets Minutes to keep Errors before cleared regardless if it has been alerted or not.
        /// </summary>
        public int DurationError { get; set; }

        /// <summary>
        /// Gets or sets Clear All Warnings and Errors on or before this date and time
        /// </summary>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Gets or sets the list of SSIS Projects
        /// </summary>
        public List<SSISProject> SSISProjects { get; set; }
    }
}
