using System;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerSpecificJob.
    /// </summary>
    public class SqlServerSpecificJob : TimeDuration
    {
        /// <summary>
        /// Gets or sets the number of allowed fails.
        /// </summary>
        /// <value>The number of allowed fails.</value>
        public int NumberOfAllowedFails { get; set; }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the expected state.
        /// </summary>
        /// <value><c>true</c> if the job is expected to be enabled; otherwise, <c>false</c>.</value>
        public bool ExpectedState { get; set; }

        /// <summary>
        /// Gets or sets the last clear date time in UTC.
        /// </summary>
        /// <value>The last clear date time in UTC.</value>
        public DateTime? LastClearDateTimeUTC { get; set; }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerSpecificJob DefaultSettings()
        {
            // TimeSpan.ToString writes "00:01:00" for the error threshold and "00:00:30" for the
            // warning, the same text form as the day-based defaults elsewhere. Durations start at
            // -1, unlike the 0 in the SqlServerJob defaults.
            var job = new SqlServerSpecificJob
            {
                Description = string.Empty,
                ErrorTimeSpan = TimeSpan.FromMinutes(1).ToString(),
                WarningTimeSpan = TimeSpan.FromSeconds(30).ToString(),
                DurationError = -1,
                DurationWarning = -1,
                ExpectedState = true,
                JobName = string.Empty,
                NumberOfAllowedFails = 0
            };

            return job;
        }
    }
}
