namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// SQL Server Job settings
    /// </summary>
    public class Job : TimeDuration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Job"/> class.
        /// </summary>
        public Job()
        {
            this.SpecificJobs = new List<SpecificJob>();
            this.UseCustomSqlStatementForConnection = false;
        }

        /// <summary>
        /// Gets a value indicating whether execution of query is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the application identifier for errors generated in this context
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets a value indicating whether execution of query is used for screating endpoint
        /// </summary>
        public bool UseCustomSqlStatementForConnection { get; set; }
        
        /// <summary>
        /// Gets a list of jobs that has different settings
        /// </summary>
        public List<SpecificJob> SpecificJobs { get; set; }

        /// <summary>
        /// Checks the configuration.
        /// </summary>
        /// <param name="errors">The list of validation errors.</param>
        /// <param name="applications">The collection of available applications</param>
        /// <param name="connection">The current connection</param>
        /// <returns>True of OK, otherwise false</returns>
        public override bool IsValid(List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> errors, List<Gallerel.Libraries.Contracts.DataContracts.Application> applications, Connection connection)
        {
            // The base result is not used directly. The final count of the shared list decides the
            // outcome, and the base errors have already been added to it.
            var result = base.IsValid(errors, applications, connection);

            // Check if configured application exists.
            if (!applications.Any(cus => cus.ApplicationId == this.ApplicationId))
            {
                errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "SQLJOBAPP-ERR01", Title = "Mismatch", Message = $"Global SQL Server Job configuration for '{connection.Name}' is configured to use ApplicationId '{this.ApplicationId}' which does not exists in the Applications collection" });
            }

            // A null or empty list skips the per-job checks.
            if (this.SpecificJobs != null && this.SpecificJobs.Count > 0)
            {
                foreach (var specificJob in this.SpecificJobs)
                {
                    if (specificJob != null)
                    {
                        // The return value is ignored because its errors are already in the shared
                        // list. Unlike Backup, the loop keeps going so that every specific job is
                        // checked.
                        specificJob.IsValid(errors, applications, connection);

                        // Check if configured application exists.
                        if (!applications.Any(cus => cus.ApplicationId == specificJob.ApplicationId))
                        {
                            // This uses the same code as the global mismatch; the message names
                            // the job so the two can be told apart.
                            errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Code = "SQLJOBAPP-ERR01", Title = "Mismatch", Message = $"Specific SQL Server Job '{specificJob.JobName}' configuration for '{connection.Name}' is configured to use ApplicationId '{specificJob.ApplicationId}' which does not exists in the Applications collection" });
                        }
                    }
                }
            }

            // False whenever the shared list holds any error, whether it came from this call or
            // from an earlier one.
            return errors.Count == 0;
        }
    }
}
