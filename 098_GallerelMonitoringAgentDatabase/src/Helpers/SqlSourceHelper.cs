/*
 * Turns what a worker read from a SQL Server instance into resources with an OK, Warning, Error or
 * Unknown status, and runs the reads and commands that actions ask for. Each Evaluate method takes
 * a SqlServerState, the instance settings and an Application and returns a ResourcesApplications.
 * NewResource starts every resource as OK with empty log text, and the checks change it only where
 * a rule applies. Command and read methods open a SqlConnection per call; the instance and agent
 * details run several reads in turn on one connection through the two Read helpers. Embedded
 * statements come from GetSqlStatement, and the SSIS methods share parameter and paging helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Microsoft.Data.SqlClient;
using Npgsql;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.Database.Extensions;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using Gallerel.MonitoringAgent.Database.Models.ViewModels;

namespace Gallerel.MonitoringAgent.Database.Helpers
{
    /// <summary>
    /// The SQL Server side of the agent: turns what a worker read from an instance into resources,
    /// and runs the reads and commands the actions ask for (jobs, shrink, instance and agent
    /// details, server log, SSIS catalog history).
    /// </summary>
    public class SqlSourceHelper : StatementEvaluator
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("SQL Source Helper");

        private readonly ExtendedServiceSettings _settings;

        public SqlSourceHelper(ExtendedServiceSettings settings)
        {
            _settings = settings;
        }

        #region Statements and server information

        /// <summary>
        /// A SQL statement embedded in this assembly under Statements/EmbeddedResource.
        /// </summary>
        public static string GetSqlStatement(string sqlStatement)
        {
            // The name is prefixed with the resource namespace; for example
            // "SQLInstanceDetails.sql" is read as
            // Gallerel.MonitoringAgent.Database.Statements.EmbeddedResource.SQLInstanceDetails.sql.
            return EmbeddedResources.GetString($"Gallerel.MonitoringAgent.Database.Statements.EmbeddedResource.{sqlStatement}", Assembly.GetAssembly(typeof(SqlSourceHelper)));
        }

        /// <summary>
        /// Server and database named by the connection string; for SQL Server also the instance
        /// that answers (@@SERVERNAME), or the error that stopped the lookup.
        /// </summary>
        public static DatabaseConnection GetServerInfo(ConnectionBase connection)
        {
            var result = new DatabaseConnection();

            // A null connection or a blank connection string returns an empty result and logs
            // nothing.
            if (string.IsNullOrWhiteSpace(connection?.ConnectionString))
            {
                return result;
            }

            try
            {
                // For PostgreSQL the string is only parsed; no connection is opened, so
                // ProcessingHost stays unset.
                if (connection is PostgreSqlSettings)
                {
                    var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
                    result.Server = builder.Host;
                    result.Database = builder.Database;
                    return result;
                }

                // A malformed connection string throws here and ends in the outer catch, which
                // puts the error text into Server.
                var sqlBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                result.Server = sqlBuilder.DataSource;
                result.Database = sqlBuilder.InitialCatalog;

                // A failed connection is caught separately so the parsed Server and Database are
                // kept and the error text goes into ProcessingHost.
                try
                {
                    using (var conn = new SqlConnection(connection.ConnectionString))
                    using (var cmd = conn.CreateCommand())
                    {
                        conn.Open();
                        cmd.CommandText = "SELECT @@SERVERNAME";
                        result.ProcessingHost = Convert.ToString(cmd.ExecuteScalar());
                    }
                }
                catch (Exception e)
                {
                    result.ProcessingHost = e.Message;
                }
            }
            catch (Exception e)
            {
                _log.Error($"Failed to read the server information of '{connection.Name}'", e);
                result.Server = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Each message of a SQL exception on its own line; the message of any other exception.
        /// </summary>
        public static string GetSqlExceptionLogText(Exception ex)
        {
            if (ex is SqlException sqlEx && sqlEx.Errors.Count > 0)
            {
                // Every error of the exception gets its own line; for example two errors give two
                // lines joined by Environment.NewLine.
                var logText = string.Join(Environment.NewLine, sqlEx.Errors.Cast<SqlError>().Select(e => e.Message));

                if (!string.IsNullOrWhiteSpace(logText))
                {
                    // When all messages are blank this falls through to the exception's own
                    // message.
                    return logText;
                }
            }

            // A null exception gives null.
            return ex?.Message;
        }

        /// <summary>
        /// Whether a connection to the instance opens; the log text says why not.
        /// </summary>
        internal bool CheckAvailability(SqlServerSettings connection, out string logText)
        {
            // Stays empty when the connection opens.
            logText = string.Empty;

            try
            {
                using (var conn = new SqlConnection(connection.ConnectionString))
                {
                    // The connection is only opened and closed; nothing is queried.
                    conn.Open();
                }

                return true;
            }
            catch (SqlException sqlEx)
            {
                // The log text is built from the SQL exception by the inherited
                // GetSQLExceptionResourceStatus.
                GetSQLExceptionResourceStatus(sqlEx, out logText);
                _log.Error($"Failed to connect to the SQL Server of configuration '{connection.Name}'", sqlEx);
            }
            catch (Exception ex)
            {
                logText = $"There was a problem establishing the SQL connection to: '{connection.Name}'. Exception: '{ex.Message}'";
                _log.Error($"Failed to connect to the SQL Server of configuration '{connection.Name}'", ex);
            }

            return false;
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// The instance itself: OK when it answered, Unknown with the reason when not.
        /// </summary>
        public ResourcesApplications EvaluateInstance(SqlServerState state, SqlServerSettings connection, Application application)
        {
            var resource = NewResource(connection.Name, DatabaseCategoryId.SQLSERVER_INSTANCE, application, connection.Description);

            // A configuration error wins over the availability state; with neither, the resource
            // stays OK.
            if (!string.IsNullOrEmpty(connection.Error))
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = connection.Error;
            }
            else if (!state.IsConnectionAvailable)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = state.IsConnectionAvailableLogText;
            }

            return Single(resource);
        }

        /// <summary>
        /// The SQL Server Agent service: an error when it is not running.
        /// </summary>
        public ResourcesApplications EvaluateSqlServerAgent(SqlServerState state, SqlServerSettings connection, Application application)
        {
            if (!connection.Agent.Enabled)
            {
                return new ResourcesApplications();
            }

            // The agent service is found by its name prefix; a null Services list or no match
            // leaves agent null.
            var agent = state.Services?.FirstOrDefault(s => s.Name != null && s.Name.StartsWith("SQL Server Agent ("));
            // The fallback name keeps a named resource even when no agent service was found.
            var resource = NewResource(agent?.Name ?? "SQL Server Agent (UNKNOWN NAME)", DatabaseCategoryId.SQLSERVER_AGENT, application);

            if (!state.IsConnectionAvailable)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "Failed to evaluate SQL Server Agent because there is no connection to the SQL Server";
            }
            else if (state.HasServiceErrors)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "Unknown state, please review the diagnostics file for additional information.";
            }
            else if (agent != null && agent.Status != ServiceStatus.Running)
            {
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = "Stopped; SQL Server Agent is not running";
            }

            return Single(resource);
        }

        /// <summary>
        /// The longest wait of a blocked process, in milliseconds, against the thresholds in seconds.
        /// </summary>
        public ResourcesApplications EvaluateLocks(SqlServerState state, SqlServerSettings connection, Application application)
        {
            if (!connection.Lock.Enabled)
            {
                return new ResourcesApplications();
            }

            var resource = NewResource("SQL Server blocked processes", DatabaseCategoryId.SQLSERVER_BLOCKING, application);

            // A failed blocking read is reported with the same text as a missing connection.
            if (!state.IsConnectionAvailable || state.HasBlockingErrors)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "Failed to evaluate SQL Locks since there is no connection to the SQL Server";
            }
            else if (state.MaxLockWaitTime.HasValue)
            {
                // MaxLockWaitTime is in milliseconds while the thresholds are in seconds, so they
                // are converted first; Error is checked first, so with DurationWarning 10 and
                // DurationError 30 a 15-second wait is a Warning and a 45-second wait only an
                // Error.
                if (state.MaxLockWaitTime.Value >= TimeHelper.SecondsToMilliseconds(connection.Lock.DurationError))
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = $"A block was detected and it has exceeded the allowed Error threshold duration of {connection.Lock.DurationError} seconds";
                }
                else if (state.MaxLockWaitTime.Value >= TimeHelper.SecondsToMilliseconds(connection.Lock.DurationWarning))
                {
                    resource.StatusCode = ResourceStatusCode.Warning;
                    resource.LogText = $"A block was detected and it has exceeded the allowed Warning threshold duration of {connection.Lock.DurationWarning} seconds";
                }
            }

            return Single(resource);
        }

        /// <summary>
        /// The data and log files of each database against its specific thresholds, or the common
        /// ones (MB; 0 turns a check off).
        /// </summary>
        public ResourcesApplications EvaluateSizeCheck(SqlServerState state, SqlServerSettings connection, Application application)
        {
            var result = new ResourcesApplications();

            // Unlike the instance check, a disabled check or a missing connection gives no
            // resources at all.
            if (!connection.SizeCheck.Enabled || !state.IsConnectionAvailable)
            {
                return result;
            }

            // A failed database read gives one summary resource instead of one per database.
            if (state.HasDatabaseErrors)
            {
                var resource = NewResource("Size Check", DatabaseCategoryId.SQLSERVER_SIZECHECKS, application);
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "There was a problem fetching information about databases. Please review the diagnostics file";
                result.Resources.Add(resource);
                return result;
            }

            // Databases with a null or blank name are skipped.
            foreach (var database in state.Databases.Where(d => !string.IsNullOrWhiteSpace(d?.Name)))
            {
                var resource = NewResource(database.Name, DatabaseCategoryId.SQLSERVER_SIZECHECKS, application);
                // A specific check whose DatabaseName matches wins; otherwise the common SizeCheck
                // settings are used as the SizeBase.
                SizeBase sizeCheck = connection.SizeCheck.SpecificSizeChecks?.FirstOrDefault(s => Strings.Compare(s.DatabaseName, database.Name)) ?? (SizeBase)connection.SizeCheck;

                // Pages are 8 KB, so 128 make one MB; the sum is taken as long and the division
                // truncates, for example 256000 pages give 2000 MB and 200 pages give 1 MB.
                long dataSizeMB = database.Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => (long)f.SizeInPages) / 128L;
                // A threshold of 0 turns the check off, and the size must be strictly greater than
                // the threshold.
                if (sizeCheck.ErrorSizeMB > 0 && dataSizeMB > sizeCheck.ErrorSizeMB)
                {
                    resource.RaiseStatusCode(ResourceStatusCode.Error, $"Size Error: The database exceeds the Error threshold of {sizeCheck.ErrorSizeMB} MB");
                }
                else if (sizeCheck.WarningSizeMB > 0 && dataSizeMB > sizeCheck.WarningSizeMB)
                {
                    resource.RaiseStatusCode(ResourceStatusCode.Warning, $"Size Warning: The database exceeds the Warning threshold of {sizeCheck.WarningSizeMB} MB");
                }

                long logSizeMB = database.Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => (long)f.SizeInPages) / 128L;
                // The log file is checked on its own, so one resource can carry both a data and a
                // log message, the second added to the first.
                if (sizeCheck.TransactionLogErrorSizeMB > 0 && logSizeMB > sizeCheck.TransactionLogErrorSizeMB)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = resource.LogText.AppendLineIfNotEmpty($"Size Error: The transaction log exceeds the Error threshold of {sizeCheck.TransactionLogErrorSizeMB} MB");
                }
                else if (sizeCheck.TransactionLogWarningSizeMB > 0 && logSizeMB > sizeCheck.TransactionLogWarningSizeMB)
                {
                    resource.RaiseStatusCode(ResourceStatusCode.Warning);
                    resource.LogText = resource.LogText.AppendLineIfNotEmpty($"Size Warning: The transaction log exceeds the Warning threshold of {sizeCheck.TransactionLogWarningSizeMB} MB");
                }

                result.Resources.Add(resource);
            }

            return result;
        }

        /// <summary>
        /// The last full backup of each database against its specific time spans, or the common
        /// ones; a database never backed up counts from when it was created.
        /// </summary>
        public ResourcesApplications EvaluateBackups(SqlServerState state, SqlServerSettings connection, Application application)
        {
            var result = new ResourcesApplications();

            if (!connection.Backup.Enabled || !state.IsConnectionAvailable)
            {
                return result;
            }

            // One local timestamp serves every database, so all are compared against the same
            // instant.
            var now = DateTime.Now;

            // Each entry of state.Backups gives one resource; unlike the size check, names are not
            // filtered.
            foreach (var backup in state.Backups)
            {
                var resource = NewResource(backup.Name, DatabaseCategoryId.SQLSERVER_BACKUPS, application);
                var specificBackup = connection.Backup.SpecificBackups?.FirstOrDefault(s => Strings.Compare(s.DatabaseName, backup.Name));
                var warningTimeSpan = specificBackup?.WarningTimeSpan ?? connection.Backup.WarningTimeSpan;
                var errorTimeSpan = specificBackup?.ErrorTimeSpan ?? connection.Backup.ErrorTimeSpan;

                // Both time spans must parse, for example "1.00:00:00" is one day; if either fails
                // the resource is Unknown and no dates are checked.
                if (!TimeSpan.TryParse(warningTimeSpan, out var warning) || !TimeSpan.TryParse(errorTimeSpan, out var error))
                {
                    resource.StatusCode = ResourceStatusCode.Unknown;
                    resource.LogText = $"The Warning Time '{warningTimeSpan}' or the Error Time '{errorTimeSpan}' is not in a Time Span format. Outdated backup can not be evaluated";
                }
                else if (backup.LastBackupDateTime.HasValue)
                {
                    var lastBackup = backup.LastBackupDateTime.Value;

                    // Error is checked first; with a warning of one day and an error of two, a
                    // backup taken 36 hours ago is a Warning and one taken three days ago an
                    // Error.
                    if (lastBackup < now.Subtract(error))
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = $"Outdated backup error: The last full database backup was taken at '{lastBackup:yyyy-MM-dd HH:mm:ss}'";
                    }
                    else if (lastBackup < now.Subtract(warning))
                    {
                        resource.StatusCode = ResourceStatusCode.Warning;
                        resource.LogText = $"Outdated backup warning: The last full database backup was taken at '{lastBackup:yyyy-MM-dd HH:mm:ss}'";
                    }
                }
                else if (backup.Created.Add(error) < now)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = $"A backup has never been taken. The database was created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                }
                else if (backup.Created.Add(warning) < now)
                {
                    resource.StatusCode = ResourceStatusCode.Warning;
                    resource.LogText = $"A backup has never been taken. The database was created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                }
                else
                {
                    // A database younger than the warning span stays OK with this note.
                    resource.LogText = $"Waiting for the first backup for the database created at '{backup.Created.ToUniversalTime():u}' (UTC)";
                }

                result.Resources.Add(resource);
            }

            return result;
        }

        /// <summary>
        /// Each SQL Agent job: its enabled state against the expected one, its last outcome (with
        /// the allowed consecutive fails and the last clear), how long ago it last ran and how long
        /// it ran or has been running.
        /// </summary>
        public ResourcesApplications EvaluateJobs(SqlServerState state, SqlServerSettings connection, Application application)
        {
            var result = new ResourcesApplications();

            if (!connection.Job.Enabled || !state.IsConnectionAvailable)
            {
                return result;
            }

            // A failed job read gives one summary resource instead of one per job.
            if (state.HasJobErrors)
            {
                var resource = NewResource("Jobs", DatabaseCategoryId.SQLSERVER_JOBS, application);
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "There was a problem fetching information about jobs. Please review the diagnostics file";
                result.Resources.Add(resource);
                return result;
            }

            foreach (var job in state.Jobs)
            {
                var resource = NewResource(job.Name, DatabaseCategoryId.SQLSERVER_JOBS, application, job.Description);
                // A specific job entry is matched by name; without one, the common Job settings
                // apply.
                var specificJob = connection.Job.SpecificJobs?.FirstOrDefault(s => Strings.Compare(s.JobName, job.Name));

                if (specificJob == null)
                {
                    if (job.Enabled)
                    {
                        // Zero allowed fails means any failed last run of a job without its own
                        // entry is an Error.
                        EvaluateEnabledJob(job, connection.Job, 0, resource);
                    }
                    else
                    {
                        resource.StatusCode = ResourceStatusCode.Warning;
                        // A disabled job without its own entry is always a Warning.
                        resource.LogText = "SQL Job is disabled";
                    }
                }
                else if (job.Enabled)
                {
                    if (!specificJob.ExpectedState)
                    {
                        // Evaluation goes on after this, so failure and time messages are appended
                        // to this one.
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "SQL Job is not in the expected state (Disabled)";
                    }

                    // The specific entry supplies both the time and duration thresholds and the
                    // allowed consecutive fails.
                    EvaluateEnabledJob(job, specificJob, specificJob.NumberOfAllowedFails, resource);

                    // A failure from before the last Clear is not reported again.
                    if (resource.StatusCode == ResourceStatusCode.Error && specificJob.LastClearDateTimeUTC.HasValue && job.LastRunTime.HasValue
                        && job.LastRunTime.Value.ToUniversalTime() < specificJob.LastClearDateTimeUTC.Value)
                    {
                        // Any Error raised above, including the expected-state mismatch, is reset
                        // to OK when the last run, in UTC, predates the last Clear; the earlier
                        // messages stay after the prefix.
                        resource.StatusCode = ResourceStatusCode.OK;
                        resource.LogText = "The previous run failed, but the system suppressed the error state due to an earlier Clear operation. " + resource.LogText;
                    }
                }
                else if (specificJob.ExpectedState)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = "SQL Job is not in the expected state (Enabled)";
                }
                else
                {
                    // A disabled job that is meant to be disabled stays OK with this note.
                    resource.LogText = "SQL Job is in the expected state (Disabled)";
                }

                result.Resources.Add(resource);
            }

            return result;
        }

        private static void EvaluateEnabledJob(JobState job, TimeDuration thresholds, int numberOfAllowedFails, Resource resource)
        {
            if (job.LastRunStatus == JobStatus.Failed)
            {
                // With zero or fewer allowed fails a single failure is an Error; otherwise only a
                // streak longer than the allowance is, for example 3 consecutive fails with 2
                // allowed; a missing ConsecutiveFails raises nothing.
                if (numberOfAllowedFails <= 0)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = resource.LogText.AppendLineIfNotEmpty("SQL Job failed");
                }
                else if (job.ConsecutiveFails != null && job.ConsecutiveFails.ConsecutiveFails > numberOfAllowedFails)
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = resource.LogText.AppendLineIfNotEmpty($"SQL Job failed. The alert is active because the allowed consecutive fails exceed the monitoring threshold of {numberOfAllowedFails} attempts");
                }
            }

            if (job.IsRunning && job.CurrentRunDuration.HasValue)
            {
                // A job that is running now is also checked on how long the current run has taken
                // so far.
                RaiseForDuration(resource, job.CurrentRunDuration.Value, thresholds);
            }

            // Without a last run status neither the time frame nor the last duration is checked.
            if (job.LastRunStatus.HasValue)
            {
                var now = DateTime.Now;
                // A last run still in progress selects the still-running messages in place of the
                // time-frame ones.
                var still = job.LastRunStatus == JobStatus.InProgress;

                // An unparsable error span falls through to the warning check; a null LastRunTime
                // makes both comparisons false, so nothing is raised.
                if (TimeSpan.TryParse(thresholds.ErrorTimeSpan, out var error) && job.LastRunTime < now.Subtract(error))
                {
                    resource.RaiseStatusCode(ResourceStatusCode.Error, still ? Constants.StillRunningJob_ErrorThresholdMessage
                        : $"{Constants.ERROR_SQLJOB_NOT_IN_EXPECTED_TIME_FRAME}, Error threshold time span {error.ToReadableString()}");
                }
                else if (TimeSpan.TryParse(thresholds.WarningTimeSpan, out var warning) && job.LastRunTime < now.Subtract(warning))
                {
                    resource.RaiseStatusCode(ResourceStatusCode.Warning, still ? Constants.StillRunningJob_WarningThresholdMessage
                        : $"{Constants.ERROR_SQLJOB_NOT_IN_EXPECTED_TIME_FRAME}, Warning threshold time span {warning.ToReadableString()}");
                }

                // The last run's duration is checked as well, so a running job can be raised by
                // both its current and its last duration.
                if (job.LastRunDuration.HasValue)
                {
                    RaiseForDuration(resource, job.LastRunDuration.Value, thresholds);
                }
            }
        }

        /// <summary>
        /// A run duration in seconds against the thresholds; a negative threshold is off.
        /// </summary>
        private static void RaiseForDuration(Resource resource, long duration, Duration thresholds)
        {
            // A negative threshold turns its check off, while 0 flags any positive duration; with
            // DurationWarning 600 and DurationError 3600, a 900-second run is a Warning.
            if (thresholds.DurationError >= 0 && duration > thresholds.DurationError)
            {
                resource.RaiseStatusCode(ResourceStatusCode.Error, $"{Constants.ERROR_SQLJOB_NOT_IN_EXPECTED_DURATION}, it has exceeded the Error threshold duration of {thresholds.DurationError} seconds");
            }
            else if (thresholds.DurationWarning >= 0 && duration > thresholds.DurationWarning)
            {
                resource.RaiseStatusCode(ResourceStatusCode.Warning, $"{Constants.ERROR_SQLJOB_NOT_IN_EXPECTED_DURATION}, it has exceeded the Warning threshold duration of {thresholds.DurationWarning} seconds");
            }
        }

        private static Resource NewResource(string name, DatabaseCategoryId category, Application application, string description = null)
        {
            // Every resource starts OK with empty log text, so checks only write when a rule
            // applies and appends begin from nothing.
            return new Resource
            {
                Name = name,
                Description = description,
                CategoryId = (int)category,
                ApplicationId = application.ApplicationId,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };
        }

        private static ResourcesApplications Single(Resource resource)
        {
            var result = new ResourcesApplications();
            result.Resources.Add(resource);
            return result;
        }

        #endregion

        #region SQL Agent jobs and databases

        /// <summary>
        /// Stops the job when it is running; false when it is not (or not known).
        /// </summary>
        internal bool StopSqlJob(string jobName, SqlServerSettings connection)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                // sp_stop_job runs only when an activity row shows a requested run with no stop
                // date, and one round trip returns the bit; an unknown job name gives false.
                cmd.CommandText = @"IF EXISTS (SELECT 1 FROM [msdb].[dbo].[sysjobs] J JOIN [msdb].[dbo].[sysjobactivity] A ON A.[job_id] = J.[job_id]
           WHERE J.[name] = @jobName AND A.[run_requested_date] IS NOT NULL AND A.[stop_execution_date] IS NULL)
BEGIN
    EXEC [msdb].[dbo].[sp_stop_job] @job_name = @jobName
    SELECT CAST(1 AS bit)
END
ELSE
    SELECT CAST(0 AS bit)";
                // The name is sent as a parameter of the 128-character sysname size rather than
                // spliced into the text.
                cmd.Parameters.Add("@jobName", SqlDbType.NVarChar, 128).Value = jobName;

                conn.Open();
                // The bit column comes back as a bool.
                return (bool)cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Enables or disables the job.
        /// </summary>
        internal void UpdateSqlJob(string jobName, bool enabled, SqlServerSettings connection)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "EXEC [msdb].[dbo].[sp_update_job] @job_name = @jobName, @enabled = @enabled";
                cmd.Parameters.Add("@jobName", SqlDbType.NVarChar, 128).Value = jobName;
                // sp_update_job takes 1 for enabled and 0 for disabled; errors reach the caller,
                // unlike in Shrink.
                cmd.Parameters.Add("@enabled", SqlDbType.TinyInt).Value = enabled ? 1 : 0;

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// DBCC SHRINKDATABASE on the database, with no time limit; a failure is only logged, as
        /// nobody waits for it.
        /// </summary>
        internal void Shrink(SqlServerSettings connection, string databaseName)
        {
            try
            {
                using (var conn = new SqlConnection(connection.ConnectionString))
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DBCC SHRINKDATABASE (@databaseName)";
                    // 0 removes the command timeout, so a long shrink is not cut off.
                    cmd.CommandTimeout = 0;
                    cmd.Parameters.Add("@databaseName", SqlDbType.NVarChar, 128).Value = databaseName;

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }

                _log.Info($"DBCC SHRINKDATABASE of '{databaseName}' on '{connection.Name}' finished");
            }
            catch (Exception e)
            {
                _log.Error($"DBCC SHRINKDATABASE of '{databaseName}' on '{connection.Name}' failed", e);
            }
        }

        #endregion

        #region Instance and agent details

        /// <summary>
        /// Properties, version, configuration, folders and security settings of the instance.
        /// </summary>
        internal SqlnstanceViewModel SQLInstanceDetails(SqlServerSettings connection)
        {
            var details = new SqlnstanceViewModel();

            using (var conn = new SqlConnection(connection.ConnectionString))
            {
                // One connection for all the reads; each Read closes its reader before the next
                // starts, as a connection allows only one open reader here.
                conn.Open();

                // With more than one row, the last row's values win.
                Read(conn, GetSqlStatement("SQLInstanceDetails.sql"), r =>
                {
                    details.ServerName = Convert.ToString(r["ServerName"]);
                    details.Product = Convert.ToString(r["Edition"]);
                    details.ServerCollation = Convert.ToString(r["Collation"]);
                    details.ProductLevel = Convert.ToString(r["ProductLevel"]);
                    details.IsClustered = Convert.ToBoolean(r["IsClustered"]);
                    details.IsXTPSupported = Convert.ToBoolean(r["IsXTPSupported"]);
                    details.Configuration.FilestreamShareName = Convert.ToString(r["FilestreamShareName"]);
                });

                // xp_msver returns one name and value row per property; only the six names below
                // are used and the rest are ignored.
                Read(conn, "EXEC [master].[dbo].[xp_msver]", r =>
                {
                    var value = Convert.ToString(r["Character_Value"]);
                    switch (Convert.ToString(r["Name"]))
                    {
                        case "WindowsVersion": details.OperatingSystem = $"Microsoft Windows NT {value}"; break;
                        case "Platform": details.Platform = value; break;
                        case "ProductVersion": details.Version = value; break;
                        case "Language": details.Language = value; break;
                        // Memory and processor count come from the numeric Internal_Value column,
                        // not the text one.
                        case "PhysicalMemory": details.Memory = Convert.ToString(r["Internal_Value"]); break;
                        case "ProcessorCount": details.Processors = Convert.ToInt32(r["Internal_Value"]); break;
                    }
                });

                // Each configuration row goes to SetConfiguration by name; names it does not know
                // are ignored.
                Read(conn, "SELECT [name], [value_in_use] FROM [master].[sys].[configurations]", r => SetConfiguration(details, Convert.ToString(r["name"]), Convert.ToInt32(r["value_in_use"])));

                // xp_instance_regread maps the registry path to this instance's own key; the two
                // values come back as one row.
                Read(conn, @"DECLARE @root NVARCHAR(512), @backup NVARCHAR(512)
EXEC [master].[dbo].[xp_instance_regread] N'HKEY_LOCAL_MACHINE', N'SOFTWARE\Microsoft\MSSQLServer\Setup', N'SQLPath', @root OUTPUT
EXEC [master].[dbo].[xp_instance_regread] N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'BackupDirectory', @backup OUTPUT
SELECT @root AS [DirectoryRoot], @backup AS [BackupFolder]", r =>
                {
                    details.RootDirectory = Convert.ToString(r["DirectoryRoot"]);
                    details.DatabaseSettings.BackupFolder = Convert.ToString(r["BackupFolder"]);
                });

                // Only master's own files are used: the data and log folders are the directories
                // holding the master and mastlog files.
                Read(conn, "SELECT [name], [physical_name] FROM [master].[sys].[database_files]", r =>
                {
                    switch (Convert.ToString(r["name"]))
                    {
                        case "master": details.DatabaseSettings.DataFolder = System.IO.Path.GetDirectoryName(Convert.ToString(r["physical_name"])); break;
                        case "mastlog": details.DatabaseSettings.LogFolder = System.IO.Path.GetDirectoryName(Convert.ToString(r["physical_name"])); break;
                    }
                });

                Read(conn, "EXEC [master].[sys].[xp_loginconfig]", r =>
                {
                    // Lowercased so the comparisons below do not depend on case.
                    var value = Convert.ToString(r["config_value"]).ToLowerInvariant();
                    switch (Convert.ToString(r["name"]))
                    {
                        case "audit level":
                            // Exactly one audit flag is true when the value is none, success,
                            // failure or all; any other value leaves all four false.
                            details.Security.LoginAuditNone = value == "none";
                            details.Security.LoginAuditSuccessfulLoginsOnly = value == "success";
                            details.Security.LoginAuditFailedLoginsOnly = value == "failure";
                            details.Security.LoginAuditBothFailedAndSuccessfulLogins = value == "all";
                            break;
                        case "login mode":
                            // Any login mode without "mixed" counts as Windows authentication
                            // only.
                            details.Security.IsWindowsAuthenticationModeOnly = !value.Contains("mixed");
                            break;
                    }
                });

                Read(conn, "SELECT TOP (1) [credential_identity] FROM [sys].[credentials] WHERE [name] = N'##xp_cmdshell_proxy_account##'", r =>
                {
                    // No row means no proxy credential, and both properties keep their defaults.
                    details.Security.IsProxyEnabled = true;
                    details.Security.ProxyWindowsAccount = Convert.ToString(r["credential_identity"]);
                });
            }

            // Runs after the connection above is closed; a non-null availability group marks HADR
            // as enabled.
            details.IsHADREnabled = new MicrosoftSqlServerManager(connection.ConnectionString).GetAvailabilityGroup() != null;

            return details;
        }

        private static void SetConfiguration(SqlnstanceViewModel details, string name, int value)
        {
            var configuration = details.Configuration;
            // Names must match sys.configurations exactly; most values are stored as read, on/off
            // options become true when not 0.
            switch (name)
            {
                case "max server memory (MB)": configuration.MaxServerMemoryMB = value; break;
                case "min server memory (MB)": configuration.MinServerMemoryMB = value; break;
                case "index create memory (KB)": configuration.IndexCreationKB = value; break;
                case "min memory per query (KB)": configuration.IndexMemoryPerQueryKB = value; break;
                case "cost threshold for parallelism": configuration.CostThresholdForParallelism = value; break;
                case "locks": configuration.Locks = value; break;
                case "max degree of parallelism": configuration.MaxDegreeOfParallelism = value; break;
                case "query wait (s)": configuration.QueryWaits = value; break;
                case "network packet size (B)": configuration.NetworkPacketSizeB = value; break;
                case "remote login timeout (s)": configuration.RemoteLoginTimeoutS = value; break;
                case "nested triggers": configuration.AllowTriggersToFireOthers = value != 0; break;
                case "blocked process threshold (s)": configuration.BlockedProcessThresholdS = value; break;
                case "cursor threshold": configuration.CursorThreshold = value; break;
                case "default full-text language": configuration.DefaultFullTextLanguage = value; break;
                case "default language": configuration.DefaultLanguageId = value; break;
                case "max text repl size (B)": configuration.MaxTextReplSizeB = value; break;
                case "optimize for ad hoc workloads": configuration.OptimizeForAdHocWorkloads = value != 0; break;
                case "scan for startup procs": configuration.ScanForStartupProcs = value != 0; break;
                case "two digit year cutoff": configuration.TwoDigitYearCutoff = value; break;
                case "contained database authentication": configuration.ContainedDatabaseAuthentication = value != 0; break;
                case "filestream access level":
                    // 0 maps to Disabled, 1 to Transact-SQL access and any other value, such as 2,
                    // to full access.
                    configuration.FilestreamAccessLevel = value == 0 ? "Disabled" : value == 1 ? "Transact-SQL access enabled" : "Full access enabled";
                    break;
                case "common criteria compliance enabled": details.Security.CommonCriteriaComplianceEnabled = value != 0; break;
                case "c2 audit mode": details.Security.C2AuditMode = value != 0; break;
                case "cross db ownership chaining": details.Security.CrossDbOwnershipChaining = value != 0; break;
                case "fill factor (%)": details.DatabaseSettings.FillFactor = value; break;
                case "recovery interval (min)": details.DatabaseSettings.RecoveryInterval = value; break;
                case "backup compression default": details.DatabaseSettings.CompressBackup = value != 0; break;
                case "media retention": details.DatabaseSettings.MediaRetention = value; break;
            }
        }

        /// <summary>
        /// Whether the SQL Server Agent runs, and its properties when it does.
        /// </summary>
        internal SqlServerAgenetGeneralDetailsViewModel SQLAgentDetails(SqlServerSettings connection)
        {
            var details = new SqlServerAgenetGeneralDetailsViewModel();

            using (var conn = new SqlConnection(connection.ConnectionString))
            {
                conn.Open();

                Read(conn, DAL.CommandsAndStatements.SQL.ListServicesState, r =>
                {
                    var name = Convert.ToString(r["Name"]);
                    // Only a running agent service sets Name and IsRunning, so a stopped agent
                    // leaves Name unset.
                    if (name.StartsWith("SQL Server Agent (") && Convert.ToInt32(r["Status"]) == (int)ServiceStatus.Running)
                    {
                        details.Name = name;
                        details.IsRunning = true;
                    }
                });

                details.ServiceState = details.IsRunning ? "Running" : "Stopped";

                // The agent properties are read only while the agent runs.
                if (details.IsRunning)
                {
                    Read(conn, "EXEC [msdb].[dbo].[sp_get_sqlagent_properties]", r =>
                    {
                        // Each flag is true only for the value 1.
                        details.AutoRestartSqlServer = Convert.ToInt32(r["sqlserver_restart"]) == 1;
                        details.AutoRestartSqlAgent = Convert.ToInt32(r["monitor_autostart"]) == 1;
                        details.ErrorLogFileName = Convert.ToString(r["errorlog_file"]);
                        // The error logging level is three bits; all three include the trace messages.
                        details.ErrorLogIncludeExecutionTraceMessages = Convert.ToInt32(r["errorlogging_level"]) == 7;
                    });
                }
            }

            return details;
        }

        #endregion

        #region Server log

        /// <summary>
        /// How many lines of the current error log contain the filter.
        /// </summary>
        internal int ServerLogCount(SqlServerSettings connection, string filter = "")
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                // xp_readerrorlog 0, 1 reads the current SQL Server error log; its rows go into a
                // table variable so they can be filtered and counted.
                cmd.CommandText = @"DECLARE @errorlog TABLE ([LogDateTime] DATETIME2(7), [ProcessInfo] NVARCHAR(4000), [Text] NVARCHAR(MAX))
INSERT INTO @errorlog EXEC [master].[dbo].[xp_readerrorlog] 0, 1
SELECT COUNT(1) FROM @errorlog WHERE [Text] LIKE '%' + @contains + '%'";
                // A null filter becomes empty, so the pattern is '%%' and every line with non-null
                // text counts; % and _ in the filter act as wildcards.
                cmd.Parameters.Add("@contains", SqlDbType.NVarChar, 4000).Value = filter ?? string.Empty;

                conn.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// One page of the current error log, newest first, of the lines that contain the filter.
        /// </summary>
        internal List<ServerLogEntry> ServerLog(SqlServerSettings connection, int page = 1, int numberOfItems = 20, string filter = "")
        {
            var result = new List<ServerLogEntry>();

            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                // Same read as ServerLogCount, so the count and the pages agree; the offset skips
                // whole pages, for example page 3 of 20 skips 40 lines and returns the next 20.
                cmd.CommandText = @"DECLARE @errorlog TABLE ([LogDateTime] DATETIME2(7), [ProcessInfo] NVARCHAR(4000), [Text] NVARCHAR(MAX))
INSERT INTO @errorlog EXEC [master].[dbo].[xp_readerrorlog] 0, 1
SELECT [LogDateTime], [ProcessInfo], [Text] FROM @errorlog WHERE [Text] LIKE '%' + @contains + '%'
ORDER BY [LogDateTime] DESC OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY";
                cmd.Parameters.Add("@contains", SqlDbType.NVarChar, 4000).Value = filter ?? string.Empty;
                // Page numbers start at 1; page 0 gives a negative offset, which SQL Server
                // rejects.
                cmd.Parameters.Add("@page", SqlDbType.Int).Value = page;
                cmd.Parameters.Add("@numberOfItems", SqlDbType.Int).Value = numberOfItems;

                conn.Open();
                // A log time that is not a DateTime, such as NULL, becomes DateTime.MinValue.
                Read(cmd, r => result.Add(new ServerLogEntry
                {
                    LogDateTime = r["LogDateTime"] is DateTime dt ? dt : DateTime.MinValue,
                    ProcessInfo = Convert.ToString(r["ProcessInfo"]),
                    Text = Convert.ToString(r["Text"])
                }));
            }

            return result;
        }

        #endregion

        #region SSIS catalog

        /// <summary>
        /// How many executions in the SSIS catalog match the project and filters.
        /// </summary>
        internal long SSISPackageExecutionsCount(string folderName, string projectName, SSISViewExecutionsFilterSettings filters, SqlServerSettings connection)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutionsCount.sql");
                // Folder and project are always set; the optional filters go in as SQL NULL when
                // not given.
                AddExecutionFilters(cmd, folderName, projectName, filters);

                conn.Open();
                // No row gives null, which is counted as 0.
                return Convert.ToInt64(cmd.ExecuteScalar() ?? 0);
            }
        }

        /// <summary>
        /// One page of the executions in the SSIS catalog that match the project and filters.
        /// </summary>
        internal List<SSISHistory> SSISPackageExecutions(string folderName, string projectName, SSISViewExecutionsFilterSettings filters, SqlServerSettings connection, int page = 1, int numberOfItems = 20)
        {
            var result = new List<SSISHistory>();

            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutions.sql");
                AddExecutionFilters(cmd, folderName, projectName, filters);
                AddPage(cmd, page, numberOfItems);

                conn.Open();
                Read(cmd, r =>
                {
                    var executionId = Convert.ToInt64(r["execution_id"]);
                    // Rows with the same execution_id in a row collapse into the first; only
                    // neighbouring duplicates are dropped, so the statement's order decides this.
                    if (result.Count > 0 && result[result.Count - 1].ExecutionId == executionId)
                    {
                        return;
                    }

                    var history = new SSISHistory
                    {
                        ExecutionId = executionId,
                        Status = Convert.ToInt32(r["status"]),
                        FolderName = Convert.ToString(r["folder_name"]),
                        ProjectName = Convert.ToString(r["project_name"]),
                        PackageName = Convert.ToString(r["package_name"]),
                        StartTime = ToDateTimeOffset(r["start_time"]),
                        EndTime = r["end_time"] is DBNull ? DateTimeOffset.MinValue : ToDateTimeOffset(r["end_time"]),
                        Machine = Convert.ToString(r["machine_name"]),
                        ExecutedCount = Convert.ToInt32(r["executed_count"])
                    };
                    // Duration is the gap between the two offsets in milliseconds.
                    history.Duration = (history.EndTime - history.StartTime).TotalMilliseconds;
                    result.Add(history);
                });
            }

            return result;
        }

        internal int SSISPackageExecutionOverviewCount(SqlServerSettings connection, long operationId)
        {
            return CountForOperation(connection, "SSIS_PackageExecutionOverviewCount.sql", operationId);
        }

        /// <summary>
        /// One page of the executables of an execution with their results.
        /// </summary>
        internal List<SSISOverviewViewModel> SSISPackageExecutionOverview(SqlServerSettings connection, long operationId, int page = 1, int numberOfItems = 20)
        {
            var result = new List<SSISOverviewViewModel>();

            ReadForOperation(connection, "SSIS_PackageExecutionOverview.sql", operationId, page, numberOfItems, r =>
            {
                // Rows without an executable are skipped.
                if (r["executable_id"] is DBNull)
                {
                    return;
                }

                result.Add(new SSISOverviewViewModel
                {
                    ExecutionId = Convert.ToInt64(r["execution_id"]),
                    ExecutableId = Convert.ToInt64(r["executable_id"]),
                    PackageName = Convert.ToString(r["package_name"]),
                    ExecutionPath = Convert.ToString(r["execution_path"]),
                    ExecutableName = Convert.ToString(r["executable_name"]),
                    ExecutionDuration = Convert.ToDouble(r["execution_duration"]),
                    ExecutionResult = Convert.ToInt32(r["execution_result"]),
                    StartTime = ToDateTimeOffset(r["start_time"])
                });
            });

            return result;
        }

        internal int SSISPackageEventMessagesCount(SqlServerSettings connection, long operationId)
        {
            return CountForOperation(connection, "SSIS_EventMessagesCount.sql", operationId);
        }

        /// <summary>
        /// One page of the event messages of an execution.
        /// </summary>
        internal List<SSISMessageViewModel> SSISPackageEventMessages(SqlServerSettings connection, long operationId, int page = 1, int numberOfItems = 20)
        {
            var result = new List<SSISMessageViewModel>();

            ReadForOperation(connection, "SSIS_EventMessages.sql", operationId, page, numberOfItems, r => result.Add(new SSISMessageViewModel
            {
                EventMessageId = r["event_message_id"] as long?,
                OperationId = Convert.ToInt64(r["operation_id"]),
                MessageType = Convert.ToInt16(r["message_type"]),
                MessageTime = ToDateTimeOffset(r["message_time"]),
                MessageSourceName = Convert.ToString(r["message_source_name"]),
                Message = Convert.ToString(r["message"]),
                SubcomponentName = Convert.ToString(r["subcomponent_name"]),
                ExecutionPath = Convert.ToString(r["execution_path"]),
                MessageCode = r["message_code"] as int?
            }));

            return result;
        }

        private static void AddExecutionFilters(SqlCommand cmd, string folderName, string projectName, SSISViewExecutionsFilterSettings filters)
        {
            cmd.Parameters.Add("@folder_name", SqlDbType.NVarChar, 128).Value = folderName;
            cmd.Parameters.Add("@project_name", SqlDbType.NVarChar, 128).Value = projectName;
            cmd.Parameters.Add("@package_name", SqlDbType.NVarChar, 260).Value = (object)filters.PackageName ?? DBNull.Value;
            cmd.Parameters.Add("@machine_name", SqlDbType.NVarChar, 128).Value = (object)filters.MachineName ?? DBNull.Value;
            // The status enum is sent as its int value.
            cmd.Parameters.Add("@status", SqlDbType.Int).Value = filters.Status.HasValue ? (object)(int)filters.Status.Value : DBNull.Value;
            cmd.Parameters.Add("@datetime_from", SqlDbType.DateTime2).Value = (object)filters.DateTimeFrom ?? DBNull.Value;
            cmd.Parameters.Add("@datetime_to", SqlDbType.DateTime2).Value = (object)filters.DateTimeTo ?? DBNull.Value;
        }

        private static void AddPage(SqlCommand cmd, int page, int numberOfItems)
        {
            cmd.Parameters.Add("@page", SqlDbType.Int).Value = page;
            cmd.Parameters.Add("@numberOfItems", SqlDbType.Int).Value = numberOfItems;
        }

        private static int CountForOperation(SqlServerSettings connection, string statement, long operationId)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement(statement);
                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt).Value = operationId;

                conn.Open();
                // No row gives null, which is counted as 0.
                return Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
            }
        }

        private static void ReadForOperation(SqlServerSettings connection, string statement, long operationId, int page, int numberOfItems, Action<SqlDataReader> row)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement(statement);
                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt).Value = operationId;
                AddPage(cmd, page, numberOfItems);

                // Paging parameters are added by AddPage, so the statement must use @page and
                // @numberOfItems.
                conn.Open();
                Read(cmd, row);
            }
        }

        private static DateTimeOffset ToDateTimeOffset(object value)
        {
            // A DateTimeOffset is kept; any other value is converted to DateTime and given the
            // local offset unless its Kind is Utc.
            return value is DateTimeOffset offset ? offset : new DateTimeOffset(Convert.ToDateTime(value));
        }

        #endregion

        private static void Read(SqlConnection conn, string sql, Action<SqlDataReader> row)
        {
            // A command per call on the caller's open connection, disposed when the read ends.
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                Read(cmd, row);
            }
        }

        private static void Read(SqlCommand cmd, Action<SqlDataReader> row)
        {
            // The reader is disposed before returning, so the next command can run on the same
            // connection.
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The callback sees the reader on the current row and must read what it needs
                    // before the next row.
                    row(reader);
                }
            }
        }
    }
}
