using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerJob.
    /// </summary>
    public class SqlServerJob : TimeDuration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerJob"/> class.
        /// </summary>
        public SqlServerJob()
        {
            // Starts with an empty list so IsValid and the comparers can iterate it on a new
            // instance.
            this.SpecificJobs = new List<SqlServerSpecificJob>();
            this.UseCustomSqlStatementForConnection = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SqlServerJob"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Determines whether [use custom SQL statement for connection].
        /// When [false] a default SQL statement (based on each enabled connection parent) is used to determine the version of SQL Server to properly return data.
        /// When [true] SQL statement added to this connection (SqlServer) is used to execute the statements.
        /// </summary>
        /// <value><c>true</c> if [use custom SQL statement for connection]; otherwise, <c>false</c>.</value>
        public bool UseCustomSqlStatementForConnection { get; set; }

        /// <summary>
        /// Gets or sets the specific jobs.
        /// </summary>
        /// <value>The specific jobs enabled in this connection.</value>
        public List<SqlServerSpecificJob> SpecificJobs { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>s the valid.</summary>
        /// <param name="errors">The list with invalid data errors., used to validate input data related to this class.</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public override bool IsValid(List<Error> errors)
        {
            // Disabled jobs skip all validation, so nothing is added to errors for them.
            if (this.Enabled == false)
            {
                return true;
            }

            // The base return value is ignored. Its failures count only through the entries it
            // adds to errors.
            base.IsValid(errors);

            if (this.SpecificJobs != null && this.SpecificJobs.Count > 0)
            {
                foreach (var job in this.SpecificJobs)
                {
                    // Null entries in SpecificJobs are skipped rather than reported.
                    if (job != null)
                    {
                        job.IsValid(errors);
                    }
                }
            }

            // True only when the shared list is empty, and that includes errors added before this
            // call.
            return true && (errors.Count == 0);
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerJob DefaultSettings()
        {
            // Warning at 1 day 10 minutes ("1.00:10:00" in d.hh:mm:ss form), error at 2 days 10
            // minutes. Both durations start at 0.
            var sjob = new SqlServerJob
            {
                Enabled = true,
                DurationWarning = 0,
                DurationError = 0,
                WarningTimeSpan = "1.00:10:00",
                ErrorTimeSpan = "2.00:10:00",
                UseCustomSqlStatementForConnection = false,
                SpecificJobs = new List<SqlServerSpecificJob>()
            };

            return sjob;
        }
    }
}
