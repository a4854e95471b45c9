/*
 * Defines the settings classes a Connection is built from, together with their validation.
 * Connection groups the agent, job, backup, SSIS and size-check sections, and Backup and Job each
 * pair global values with a list of per-database or per-job entries. Each IsValid here appends
 * Error entries to a list the caller passes in and hands that same list to nested checks. Each one
 * returns true only while the whole list is empty, so a caller must start with an empty list for
 * the result to describe just this configuration.
 */
using VALRITO.Models.Generic.Api.Collection_Json;
using IM.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Per-project SSIS settings; the constructor fills TimeConfiguration, so it is null only if a
    /// caller assigns null.
    /// </summary>
    public class SSISProject
    {
        public SSISProject()
        {
            TimeConfiguration = new TimeConfiguration();
        }
        public int ApplicationId { get; set; }
        public bool Enabled { get; set; }
        public string ProjectName { get; set; }

        public string FolderName { get; set; }

        public string Description { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public string ClearDateTime { get; set; }

        public TimeConfiguration TimeConfiguration { get; set; }

        /// <summary>
        /// Adds one error for each time span that TimeSpan.TryParse rejects, including null or
        /// empty text; "1.00:10:00", for example, parses as one day and ten minutes. The result
        /// reflects every error in the list, including ones added before this call.
        /// </summary>
        public bool IsValid(List<Error> errors)
        {
            TimeSpan ts;

            if (!TimeSpan.TryParse(WarningTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "SSISWarnTS01", Title = "Invalid SSIS Project Warning Timespan", Message = $"Invalid Warning Time Span: {WarningTimeSpan}" });
            }

            if (!TimeSpan.TryParse(ErrorTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "SSISERRTS01", Title = "Invalid SSIS Project Error Timespan", Message = $"Invalid Error Time Span: {ErrorTimeSpan}" });
            }

            return errors.Count == 0;
        }
    }

    public class SSIS
    {
        public bool Enabled { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public string ClearDateTime { get; set; }

        /// <summary>
        /// SSIS has no constructor, so this list is null unless it is assigned or the instance
        /// comes from Default.
        /// </summary>
        public List<SSISProject> SSISProjects { get; set; }

        /// <summary>
        /// Builds a new instance on each read, so callers can change it without affecting others;
        /// WarningTimeSpan parses as 1 day 10 minutes, ErrorTimeSpan as 2 days 10 minutes, and both
        /// durations are -1.
        /// </summary>
        public static SSIS Default
        {
            get
            {
                return new SSIS { Enabled = false, WarningTimeSpan = "1.00:10:00", ErrorTimeSpan = "2.00:10:00", DurationWarning = -1, DurationError = -1, SSISProjects = new List<SSISProject>() };
            }
        }
    }

    /// <summary>
    /// Beyond ConnectionBase, an Azure SQL connection carries only its size-check settings.
    /// </summary>
    public class AzureSqlDatabase : ConnectionBase
    {

        public AzureSqlSizeCheck SizeCheck { get; set; }
    }

    public class Backup
    {
        /// <summary>
        /// Starts SpecificBackups empty, so IsValid has a list to walk unless a caller sets it to
        /// null.
        /// </summary>
        public Backup()
        {
            SpecificBackups = new List<SpecificBackup>();
        }

        public bool Enabled { get; set; }

        public int ApplicationId { get; set; }
        
        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public string Description { get; set; }

        public List<SpecificBackup> SpecificBackups { get; set; }

        /// <summary>
        /// Checks both time spans and that ApplicationId matches an entry in applications, then
        /// validates each non-null specific backup; connection is read only for its Name in
        /// messages.
        /// </summary>
        public bool IsValid(List<Error> errors, List<Application> applications, Connection connection)
        {
            TimeSpan ts;

            if (!TimeSpan.TryParse(WarningTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "BKUPTSWARN01", Title = "Invalid configuration", Message = "Invalid backup Warning Time Span: " + WarningTimeSpan });
            }

            if (!TimeSpan.TryParse(ErrorTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "BKUPTSERR01", Title = "Invalid configuration", Message = "Invalid backup Error Time Span: " + ErrorTimeSpan });
            }

            if (!applications.Any(cus => cus.ApplicationId == ApplicationId))
            {
                errors.Add(new Error { Code = "BKUPAPP-ERR01", Title = "Mismatch", Message = $"Global backup configuration for '{connection.Name}' is configured to use ApplicationId '{ApplicationId}' which does not exists in the Applications collection" });
            }

            // Stops at the first specific backup whose check returns false and leaves later
            // entries unchecked. That check counts the whole shared list, so an error already
            // added above makes the first non-null entry return false.
            if(this.SpecificBackups != null)
            {
                foreach (var specificBackup in SpecificBackups)
                {
                    if(specificBackup != null)
                    {
                        if(!specificBackup.IsValid(errors, applications, connection))
                        {
                            return false;
                        }
                    }
                }
            }

            return errors.Count == 0;
        }
    }

    /// <summary>
    /// Groups the settings sections of one connection; nothing here creates them, so each is null
    /// until assigned.
    /// </summary>
    public class Connection : ConnectionBase
    {
        public SqlServerAgent SqlServerAgent { get; set; }

        public Job Job { get; set; }

        public Backup Backup { get; set; }

        public SSIS SSIS { get; set; }

        public SizeCheck SizeCheck { get; set; }
    }

    public class Job : TimeDuration
    {
        /// <summary>
        /// Starts SpecificJobs empty; the explicit false for UseCustomSqlStatementForConnection is
        /// the same as the bool default.
        /// </summary>
        public Job()
        {
            SpecificJobs = new List<SpecificJob>();
            UseCustomSqlStatementForConnection = false;
        }

        public bool Enabled { get; set; }

        public int ApplicationId { get; set; }

        public bool UseCustomSqlStatementForConnection { get; set; }

        public List<SpecificJob> SpecificJobs { get; set; }

        /// <summary>
        /// Runs the TimeDuration checks first, then the global ApplicationId lookup, then each
        /// non-null specific job. The return value is recomputed from the error count, so only the
        /// errors these steps add decide it, not the values they return.
        /// </summary>
        public override bool IsValid(List<Error> errors, List<Application> applications, Connection connection)
        {
            var result = base.IsValid(errors, applications, connection);

            if (!applications.Any(cus => cus.ApplicationId == ApplicationId))
            {
                errors.Add(new Error { Code = "SQLJOBAPP-ERR01", Title = "Mismatch", Message = $"Global SQL Server Job configuration for '{connection.Name}' is configured to use ApplicationId '{ApplicationId}' which does not exists in the Applications collection" });
            }

            if (this.SpecificJobs != null && this.SpecificJobs.Count > 0)
            {
                foreach (var specificJob in SpecificJobs)
                {
                    if (specificJob != null)
                    {
                        // SpecificJob does not override IsValid, so each entry gets the inherited
                        // TimeDuration check; unlike Backup, the loop goes on past entries that
                        // fail.
                        result = specificJob.IsValid(errors, applications, connection);
                        // A missing ApplicationId here reuses the global code SQLJOBAPP-ERR01, so
                        // only the message text separates the two cases.
                        if (!applications.Any(cus => cus.ApplicationId == specificJob.ApplicationId))
                        {
                            errors.Add(new Error { Code = "SQLJOBAPP-ERR01", Title = "Mismatch", Message = $"Specific SQL Server Job '{specificJob.JobName}' configuration for '{connection.Name}' is configured to use ApplicationId '{specificJob.ApplicationId}' which does not exists in the Applications collection" });
                        }
                    }
                }
            }

            var result2 = errors.Count == 0;

            return result2;
        }
    }

    public class SizeCheck : SizeBase
    {
        /// <summary>
        /// Starts SpecificSizeChecks empty; the remaining settings come from SizeBase.
        /// </summary>
        public SizeCheck()
        {
            SpecificSizeChecks = new List<SpecificSizeCheck>();
        }
        public bool Enabled { get; set; }

        public List<SpecificSizeCheck> SpecificSizeChecks { get; set; }
    }

    public class SpecificBackup
    {
        public int ApplicationId { get; set; }

        public string DatabaseName { get; set; }

        public string WarningTimeSpan { get; set; }

        public string ErrorTimeSpan { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Runs the same three checks as Backup for one database under its own error codes; it
        /// returns false if the shared list holds any error, even one added before this call.
        /// </summary>
        public bool IsValid(List<Error> errors, List<Application> applications, Connection connection)
        {
            TimeSpan ts;

            if (!TimeSpan.TryParse(WarningTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "SBKUPTSWARN01", Title = "Invalid configuration", Message = "Invalid backup Warning Time Span: " + WarningTimeSpan });
            }

            if (!TimeSpan.TryParse(ErrorTimeSpan, out ts))
            {
                errors.Add(new Error { Code = "SBKUPTSERR01", Title = "Invalid configuration", Message = "Invalid backup Error Time Span: " + ErrorTimeSpan });
            }


            if (!applications.Any(cus => cus.ApplicationId == ApplicationId))
            {
                errors.Add(new Error { Code = "SBKUPAPP-ERR01", Title = "Mismatch", Message = $"Specific database backup '{this.DatabaseName}'  configuration for '{connection.Name}' is configured to use ApplicationId '{ApplicationId}' which does not exists in the Applications collection" });
            }

            return errors.Count == 0;
        }
    }

    public class SpecificJob : TimeDuration
    {
        /// <summary>
        /// IsNew starts true for each instance built here, and no code in this file clears it.
        /// </summary>
        public SpecificJob()
        {
            this.IsNew = true;
            this.NumberOfAllowedFails = 0;
        }

        public bool IsNew { get; set; }
        public int ApplicationId { get; set; }

        public int NumberOfAllowedFails { get; set; }

        public string JobName { get; set; }

        public string SQLDescription { get; set; }

        public string Description { get; set; }

        public bool ExpectedState { get; set; }
    }

    public class SpecificSizeCheck : SizeBase
    {
        public SpecificSizeCheck()
        {
            IsNew = true;
        }
        public string DatabaseName { get; set; }

        public string Description { get; set; }

        public bool IsNew { get; set; }
    }
}
