/*
 * Turns one SQL Server instance per Connection into monitoring Resources and serves the detail
 * pages and job actions behind them. Each Source method reads msdb, sys views or the SSIS catalog
 * through Read, which opens a fresh connection per call and hands every row to a callback. The
 * callback passes plain values to a static Evaluate method, which picks the matching specific
 * configuration entry or the connection's common settings. It then escalates the status through
 * Raise, which also appends a log line. Read failures of the Source checks are caught and logged
 * by Try or TryList, so a broken check adds no resources. Detail reads and job actions let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.SQL.Extensions;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;
using Gallerel.MonitoringAgent.SQL.Models.ViewModels;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    /// <summary>
    /// The run_status codes of msdb's sysjobhistory (0 to 4); Overrun, which msdb does not write,
    /// follows them.
    /// </summary>
    public enum RunStatusEnum
    {
        /// <summary>
        /// The numeric values are compared directly with the integer run_status and
        /// last_run_outcome columns and cast back for display, so they must not be renumbered.
        /// </summary>
        Failed = 0,
        Succeeded = 1,
        Retry = 2,
        Canceled = 3,
        InProgress = 4,
        Overrun = 5
    }

    /// <summary>
    /// Reads and drives one SQL Server instance (msdb, the SSIS catalog, the error log) for the
    /// resources of the Source and for the actions.
    /// </summary>
    public class SqlSourceHelper
    {
        /// <summary>
        /// Static so that the static evaluators and Try can log; every instance shares this one
        /// logger.
        /// </summary>
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("SQL Source Helper");

        private readonly IServiceSettings _settings;

        public SqlSourceHelper(ref IServiceSettings settings)
        {
            // Only the reference held at construction is stored; a later assignment to the
            // caller's variable passed by ref does not reach this field.
            _settings = settings;
        }

        #region Source

        /// <summary>
        /// One resource per enabled statement of the connection.
        /// </summary>
        public void SQLStatements(Source result, Connection connection)
        {
            // Statements run one after another, each on its own connection. ExecuteStatement
            // catches failures during execution, so one bad statement does not stop the ones after
            // it; a disabled statement produces no resource at all.
            foreach (var statement in connection.SqlStatements.Where(s => s.Enabled))
            {
                result.Resources.Add(ExecuteStatement(connection.ConnectionString, statement, SqlCategoryId.STATEMENTS));
            }
        }

        /// <summary>
        /// Runs the statement: its first value is the log text, a positive return value (stored
        /// procedures) an error and a negative one a warning; an error the statement raises is an
        /// error (a warning with state 1), and a connection that does not open leaves it unknown.
        /// </summary>
        internal static Resource ExecuteStatement(string connectionString, SqlStatement statement, SqlCategoryId category)
        {
            // The resource starts as OK with empty log text; only the return value or a caught
            // exception changes the status below.
            var resource = NewResource(statement.DisplayName, category, statement.ApplicationId, statement.Description);

            // An empty or whitespace-only command is not sent to the server, so no connection is
            // attempted and the result is Unknown.
            if (string.IsNullOrWhiteSpace(statement.ExecuteCommand))
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = "Empty Statement, no evaluation performed";
                return resource;
            }

            // Set only after Open succeeds, so the catch block can tell a connection failure
            // (Unknown) from a failure of the statement itself.
            var opened = false;
            try
            {
                using (var conn = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand(statement.ExecuteCommand, conn) { CommandType = statement.CommandType })
                {
                    // The return-value parameter must be added before execution; it is filled once
                    // ExecuteScalar has finished reading.
                    var returnValue = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                    returnValue.Direction = ParameterDirection.ReturnValue;

                    conn.Open();
                    opened = true;
                    // ExecuteScalar gives the first column of the first row. No rows yields null
                    // and a NULL column yields DBNull; both format to an empty string, so the log
                    // text is empty rather than an error.
                    resource.LogText = string.Format("{0}", cmd.ExecuteScalar());

                    // A missing or non-int return value counts as 0 and leaves the status OK. For
                    // example, a procedure ending in RETURN 3 gives Error, RETURN -1 gives
                    // Warning, and RETURN 0 stays OK.
                    var value = returnValue.Value as int? ?? 0;
                    if (value > 0)
                        resource.StatusCode = ResourceStatusCode.Error;
                    else if (value < 0)
                        resource.StatusCode = ResourceStatusCode.Warning;
                }
            }
            catch (Exception ex)
            {
                // An exception before Open, or one that is not a SqlException, gives Unknown. A
                // SqlException with State 1 gives Warning and any other state gives Error. For
                // example, RAISERROR('x', 16, 1) is a Warning, while the same message with state 2
                // is an Error.
                resource.StatusCode = !opened || !(ex is SqlException sqlEx) ? ResourceStatusCode.Unknown
                    : sqlEx.State == 1 ? ResourceStatusCode.Warning : ResourceStatusCode.Error;
                // The exception message replaces any text already read, since the scalar result is
                // lost once execution fails.
                resource.LogText = ex.Message;
                _log.Error($"Failed to evaluate SQL Statement '{statement.DisplayName}'", ex);
            }

            return resource;
        }

        /// <summary>
        /// Each SQL Agent job of the instance, rated by EvaluateJob.
        /// </summary>
        public void Jobs(Source result, Connection connection)
        {
            // step_id 0 rows hold the job outcome, and OUTER APPLY keeps jobs with no history,
            // giving NULL status and time. consecutive_fails counts failed outcomes newer than the
            // latest non-failed outcome, or all failures when none succeeded. For example,
            // outcomes success (instance 10), fail (11), fail (12) give a count of 2.
            const string statement = @"SELECT j.[name], j.[description], CAST(j.[enabled] AS bit) AS [enabled], h.[run_status],
  [msdb].[dbo].[agent_datetime](h.[run_date], h.[run_time]) AS [last_run],
  (SELECT COUNT(*) FROM [msdb].[dbo].[sysjobhistory] f WHERE f.[job_id] = j.[job_id] AND f.[step_id] = 0 AND f.[run_status] = 0
     AND f.[instance_id] > ISNULL((SELECT MAX(s.[instance_id]) FROM [msdb].[dbo].[sysjobhistory] s
                                   WHERE s.[job_id] = j.[job_id] AND s.[step_id] = 0 AND s.[run_status] <> 0), 0)) AS [consecutive_fails]
FROM [msdb].[dbo].[sysjobs] j
OUTER APPLY (SELECT TOP (1) y.[run_status], y.[run_date], y.[run_time] FROM [msdb].[dbo].[sysjobhistory] y
             WHERE y.[job_id] = j.[job_id] AND y.[step_id] = 0 ORDER BY y.[instance_id] DESC) h";

            // One timestamp is taken for the whole batch, so every job is measured against the
            // same moment.
            var now = DateTime.Now;
            // Try wraps the whole read. Resources added before a mid-read failure stay in the
            // result, and a NULL status or run time arrives as null through the as casts.
            Try(connection, "jobs", () => Read(connection, statement, null, r => result.Resources.Add(EvaluateJob(connection,
                Convert.ToString(r["name"]), Convert.ToString(r["description"]), Convert.ToBoolean(r["enabled"]),
                r["run_status"] as int?, r["last_run"] as DateTime?, Convert.ToInt32(r["consecutive_fails"]), now))));
        }

        /// <summary>
        /// A job with a specific entry is an error when its enabled state is not the expected one;
        /// any other disabled job a warning. An enabled job is an error when its last run failed
        /// more times in a row than the specific entry allows (none by default), and a warning or an
        /// error when it has not run within the time spans (the specific or the common ones).
        /// </summary>
        public static Resource EvaluateJob(Connection connection, string name, string description, bool enabled, int? lastRunStatus, DateTime? lastRun, int consecutiveFails, DateTime now)
        {
            // Matching is by exact, case-sensitive name; if entries repeat a name, the first wins.
            // A null SpecificJobs list means every job uses the common settings.
            var specificJob = connection.Job.SpecificJobs?.FirstOrDefault(s => s.JobName == name);
            // A configured job is reported under the specific category with its configured
            // application and description. Other jobs use msdb's own job description.
            var resource = specificJob == null
                ? NewResource(name, SqlCategoryId.JOBS, connection.Job.ApplicationId, description)
                : NewResource(name, SqlCategoryId.SPECIFICJOBS, specificJob.ApplicationId, specificJob.Description);
            // The cast lets one variable hold either the specific entry's time spans or those of
            // connection.Job for the age checks below.
            TimeDuration thresholds = (TimeDuration)specificJob ?? connection.Job;

            // A wrong enabled state overrides everything else: no failure count or age check is
            // made for such a job.
            if (specificJob != null && enabled != specificJob.ExpectedState)
            {
                Raise(resource, ResourceStatusCode.Error, $"SQL Job is not in the expected state ({(specificJob.ExpectedState ? "Enabled" : "Disabled")})");
            }
            else if (!enabled)
            {
                // This branch covers disabled jobs that passed the state check. A configured job
                // here expects Disabled, so it is passed OK with the note instead of a Warning.
                Raise(resource, specificJob == null ? ResourceStatusCode.Warning : ResourceStatusCode.OK, "SQL Job is disabled");
            }
            else if (lastRunStatus.HasValue && lastRun.HasValue)
            {
                // For example, with NumberOfAllowedFails 2, a job whose last run failed for the
                // third time in a row is an Error and the second failure is not. Without a
                // specific entry, a single failed last run is already an Error.
                if (lastRunStatus == (int)RunStatusEnum.Failed && consecutiveFails > (specificJob?.NumberOfAllowedFails ?? 0))
                {
                    Raise(resource, ResourceStatusCode.Error, $"SQL Job failed {consecutiveFails} time(s) in a row");
                }

                // lastRun comes from the run_date/run_time of the last outcome row, so age is
                // measured from when that run started. The failure line and an age line can both
                // appear.
                var notRunSince = $"SQL Job has not run since {lastRun:yyyy-MM-dd HH:mm:ss}";
                // The error span is checked first and the warning span only when it is not
                // exceeded. An unparsable or null span skips that check. For example,
                // ErrorTimeSpan 1.00:00:00 and a last run 30 hours ago give Error.
                if (TimeSpan.TryParse(thresholds.ErrorTimeSpan, out var error) && lastRun < now.Subtract(error))
                    Raise(resource, ResourceStatusCode.Error, $"{notRunSince}, Error threshold time span {error}");
                else if (TimeSpan.TryParse(thresholds.WarningTimeSpan, out var warning) && lastRun < now.Subtract(warning))
                    Raise(resource, ResourceStatusCode.Warning, $"{notRunSince}, Warning threshold time span {warning}");
            }

            return resource;
        }

        /// <summary>
        /// Each database of the instance but tempdb, rated by EvaluateBackup.
        /// </summary>
        public void Backups(Source result, Connection connection)
        {
            // TryList yields an empty list when the read fails, so a failure adds no backup
            // resources but is logged.
            var now = DateTime.Now;
            foreach (var backup in TryList(connection, "backups", () => ReadBackups(connection, null)))
            {
                result.Resources.Add(EvaluateBackup(connection, backup.Name, backup.Created, backup.LastBackup, now));
            }
        }

        /// <summary>
        /// The last full backup of the database against its specific time spans, or the common
        /// ones; a database never backed up counts from when it was created.
        /// </summary>
        public static Resource EvaluateBackup(Connection connection, string name, DateTime created, DateTime? lastBackup, DateTime now)
        {
            // Matched by exact database name against the first specific entry; a null list means
            // the common settings apply.
            var specificBackup = connection.Backup.SpecificBackups?.FirstOrDefault(s => s.DatabaseName == name);
            var resource = specificBackup == null
                ? NewResource(name, SqlCategoryId.BACKUPS, connection.Backup.ApplicationId, connection.Backup.Description)
                : NewResource(name, SqlCategoryId.SPECIFICBACKUPS, specificBackup.ApplicationId, specificBackup.Description);
            // Fallback is per field. A specific entry that leaves one span null takes that span
            // from the common settings and keeps its own for the other.
            var warningTimeSpan = specificBackup?.WarningTimeSpan ?? connection.Backup.WarningTimeSpan;
            var errorTimeSpan = specificBackup?.ErrorTimeSpan ?? connection.Backup.ErrorTimeSpan;

            // Both spans must parse; otherwise the result is Unknown and no age check is made,
            // because error would not be assigned.
            if (!TimeSpan.TryParse(warningTimeSpan, out var warning) || !TimeSpan.TryParse(errorTimeSpan, out var error))
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = $"The Warning Time '{warningTimeSpan}' or the Error Time '{errorTimeSpan}' is not in a Time Span format";
                return resource;
            }

            // For example, a database never backed up and created 3 days ago, with warning 1 day
            // and error 7 days, is rated Warning from its creation time.
            var since = lastBackup ?? created;
            resource.LogText = lastBackup.HasValue
                ? $"The last full database backup was taken at '{since:yyyy-MM-dd HH:mm:ss}'"
                : $"A backup has never been taken. The database was created at '{since:yyyy-MM-dd HH:mm:ss}'";

            // Error is tested first so that a backup older than both spans reports only Error.
            if (since < now.Subtract(error))
                resource.StatusCode = ResourceStatusCode.Error;
            else if (since < now.Subtract(warning))
                resource.StatusCode = ResourceStatusCode.Warning;

            return resource;
        }

        /// <summary>
        /// Each database of the instance, rated by EvaluateSize.
        /// </summary>
        public void SizeChecks(Source result, Connection connection)
        {
            // GetDatabaseSize returns one row per database and file type. Grouping sums the ROWS
            // and LOG rows separately; FILESTREAM and other types are left out, and a database
            // with no LOG rows gets 0.
            foreach (var database in TryList(connection, "database sizes", () => GetDatabaseSize(null, connection)).GroupBy(s => s.DatabaseName))
            {
                result.Resources.Add(EvaluateSize(connection, database.Key,
                    database.Where(s => s.FileType == "ROWS").Sum(s => s.Size), database.Where(s => s.FileType == "LOG").Sum(s => s.Size)));
            }
        }

        /// <summary>
        /// The data and log files of the database against its specific thresholds, or the common
        /// ones (MB; 0 turns a check off).
        /// </summary>
        public static Resource EvaluateSize(Connection connection, string databaseName, long dataSizeMB, long logSizeMB)
        {
            var specificSizeCheck = connection.SizeCheck.SpecificSizeChecks?.FirstOrDefault(s => s.DatabaseName == databaseName);
            var resource = specificSizeCheck == null
                ? NewResource(databaseName, SqlCategoryId.SIZECHECKS, connection.SizeCheck.ApplicationId, null)
                : NewResource(databaseName, SqlCategoryId.SPECIFICSIZECHECKS, specificSizeCheck.ApplicationId, specificSizeCheck.Description);
            // The cast chooses one threshold source for both checks: the specific entry when
            // present, otherwise connection.SizeCheck.
            ISizeBase limits = (ISizeBase)specificSizeCheck ?? connection.SizeCheck;

            // Both checks always run, so a database over its data limit and its log limit gets two
            // lines, with the higher status kept by Raise.
            CheckSize(resource, "database", dataSizeMB, limits.WarningSizeMB, limits.ErrorSizeMB);
            CheckSize(resource, "transaction log", logSizeMB, limits.TransactionLogWarningSizeMB, limits.TransactionLogErrorSizeMB);
            // Log text is still empty only when no threshold was crossed; the sizes are then shown
            // instead.
            if (string.IsNullOrEmpty(resource.LogText))
            {
                resource.LogText = $"Data {dataSizeMB} MB, log {logSizeMB} MB";
            }

            return resource;
        }

        private static void CheckSize(Resource resource, string what, long sizeMB, long warningSizeMB, long errorSizeMB)
        {
            // A threshold of 0 or less disables that check, and the comparison is strict. For
            // example, with error 1000 and warning 500, 700 MB is a Warning and 1000 MB is still
            // only a Warning.
            if (errorSizeMB > 0 && sizeMB > errorSizeMB)
                Raise(resource, ResourceStatusCode.Error, $"Size Error: The {what} ({sizeMB} MB) exceeds the Error threshold of {errorSizeMB} MB");
            else if (warningSizeMB > 0 && sizeMB > warningSizeMB)
                Raise(resource, ResourceStatusCode.Warning, $"Size Warning: The {what} ({sizeMB} MB) exceeds the Warning threshold of {warningSizeMB} MB");
        }

        /// <summary>
        /// Each project of the SSIS catalog, rated by EvaluateSSISProject.
        /// </summary>
        public void SSIS(Source result, Connection connection)
        {
            // The failure group takes the latest start_time and the success group the latest
            // end_time of its status codes. The LEFT JOIN keeps projects without executions,
            // giving NULL for both.
            const string statement = @"SELECT f.[name] AS [folder_name], p.[name] AS [project_name],
  MAX(CASE WHEN e.[status] IN (4, 6) THEN e.[start_time] END) AS [last_failure],
  MAX(CASE WHEN e.[status] IN (7, 9) THEN e.[end_time] END) AS [last_success]
FROM [SSISDB].[catalog].[projects] p JOIN [SSISDB].[catalog].[folders] f ON f.[folder_id] = p.[folder_id]
LEFT JOIN [SSISDB].[catalog].[executions] e ON e.[folder_name] = f.[name] AND e.[project_name] = p.[name]
GROUP BY f.[name], p.[name]";

            // DateTimeOffset is used because the catalog times are read as DateTimeOffset and
            // compared against this value.
            var now = DateTimeOffset.Now;
            Try(connection, "SSIS projects", () => Read(connection, statement, null, r =>
            {
                // A null resource means the project is configured and switched off, so it is
                // dropped rather than added.
                var resource = EvaluateSSISProject(connection, Convert.ToString(r["folder_name"]), Convert.ToString(r["project_name"]),
                    r["last_failure"] as DateTimeOffset?, r["last_success"] as DateTimeOffset?, now);
                if (resource != null)
                {
                    result.Resources.Add(resource);
                }
            }));
        }

        /// <summary>
        /// A project of the SSIS catalog (none when it is configured and switched off): an error
        /// when an execution failed after the last clear, and the time since its last success
        /// against the time spans of the project, or of the connection for a project not
        /// configured.
        /// </summary>
        public static Resource EvaluateSSISProject(Connection connection, string folderName, string projectName, DateTimeOffset? lastFailure, DateTimeOffset? lastSuccess, DateTimeOffset now)
        {
            // A project matches only when both folder and project names are equal; the first
            // matching entry wins.
            var project = connection.SSIS.SSISProjects?.FirstOrDefault(p => p.FolderName == folderName && p.ProjectName == projectName);
            if (project != null && !project.Enabled)
            {
                // The null return is the signal for SSIS to skip the project; no resource is
                // reported for it.
                return null;
            }

            // An unconfigured project takes the connection's own ApplicationId, not a setting of
            // connection.SSIS, and has no description.
            var resource = NewResource($"{folderName}/{projectName}", SqlCategoryId.SSISPROJECT, project?.ApplicationId ?? connection.ApplicationId, project?.Description);
            // The project's clear time, falling back to the connection's. When neither parses,
            // MinValue is used, so any recorded failure counts.
            var cleared = DateTimeOffset.TryParse(project?.ClearDateTime ?? connection.SSIS.ClearDateTime, out var clear) ? clear : DateTimeOffset.MinValue;

            // The lifted comparison is false when there is no failure, so a project that never
            // failed passes this check.
            if (lastFailure > cleared)
            {
                Raise(resource, ResourceStatusCode.Error, $"An execution failed at {lastFailure:yyyy-MM-dd HH:mm:ss zzz}");
            }

            // A project with no successful execution skips the age check and is rated only by its
            // failures.
            if (lastSuccess.HasValue)
            {
                var notSince = $"No successful execution since {lastSuccess:yyyy-MM-dd HH:mm:ss zzz}";
                // Each span falls back separately from the project to the connection. The error
                // span is tested first, so a success older than both spans gives only the Error
                // line.
                if (TimeSpan.TryParse(project?.ErrorTimeSpan ?? connection.SSIS.ErrorTimeSpan, out var error) && lastSuccess < now.Subtract(error))
                    Raise(resource, ResourceStatusCode.Error, $"{notSince}, Error threshold time span {error}");
                else if (TimeSpan.TryParse(project?.WarningTimeSpan ?? connection.SSIS.WarningTimeSpan, out var warning) && lastSuccess < now.Subtract(warning))
                    Raise(resource, ResourceStatusCode.Warning, $"{notSince}, Warning threshold time span {warning}");
            }

            return resource;
        }

        /// <summary>
        /// The instance itself: OK when a connection opens, Unknown with the reason when not.
        /// </summary>
        public void Instance(Source result, Connection connection)
        {
            // The resource starts OK; a successful Open leaves it OK and only fills the log text.
            var resource = NewResource(connection.Name, SqlCategoryId.SQL_INSTANCE, connection.ApplicationId, connection.Description);

            try
            {
                using (var conn = new SqlConnection(connection.ConnectionString))
                {
                    conn.Open();
                    // DataSource and ServerVersion are read while the connection is still open;
                    // ServerVersion needs an open connection.
                    resource.LogText = $"Connected to '{conn.DataSource}', version {conn.ServerVersion}";
                }
            }
            catch (Exception ex)
            {
                resource.StatusCode = ResourceStatusCode.Unknown;
                resource.LogText = $"There was a problem establishing the SQL connection to: '{connection.Name}'. Exception: '{ex.Message}'";
                _log.Error($"Failed to connect to the SQL Server of configuration '{connection.Name}'", ex);
            }

            // Added in both cases, so the instance resource is the one that reports a connection
            // that cannot be opened.
            result.Resources.Add(resource);
        }

        /// <summary>
        /// Every resource starts as OK with empty log text; Raise and EvaluateSize rely on that
        /// empty text to know nothing was reported yet.
        /// </summary>
        private static Resource NewResource(string name, SqlCategoryId category, int applicationId, string description)
        {
            return new Resource
            {
                Name = name,
                Description = description,
                CategoryId = (int)category,
                ApplicationId = applicationId,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };
        }

        /// <summary>
        /// Status goes through the resource's RaiseStatusCode. The text is appended on a new line,
        /// so several findings for one resource are all kept.
        /// </summary>
        private static void Raise(Resource resource, ResourceStatusCode statusCode, string logText)
        {
            resource.RaiseStatusCode(statusCode);
            resource.LogText = string.IsNullOrEmpty(resource.LogText) ? logText : resource.LogText + Environment.NewLine + logText;
        }

        #endregion

        #region Databases

        /// <summary>
        /// The size in MB of the files of each type (ROWS, LOG, FILESTREAM) of the database, or of
        /// every database when the name is null.
        /// </summary>
        public List<DatabaseSize> GetDatabaseSize(string databaseName, Connection connection)
        {
            // sys.master_files counts size in 8 KB pages. The sum is cast to bigint before
            // multiplying to avoid int overflow, then turned into MB by integer division, which
            // truncates. For example, 1000 pages give 8000 KB, which is 7 MB.
            const string statement = @"SELECT d.[name], f.[type_desc], CAST(SUM(CAST(f.[size] AS bigint)) * 8 / 1024 AS bigint) AS [size_mb],
  d.[state_desc], d.[recovery_model_desc], d.[collation_name], d.[user_access_desc]
FROM [sys].[databases] d JOIN [sys].[master_files] f ON f.[database_id] = d.[database_id]
WHERE @databaseName IS NULL OR d.[name] = @databaseName
GROUP BY d.[name], f.[type_desc], d.[state_desc], d.[recovery_model_desc], d.[collation_name], d.[user_access_desc]";

            var result = new List<DatabaseSize>();
            // A null name is sent as NULL, which makes the WHERE clause return every database.
            Read(connection, statement, cmd => cmd.Parameters.Add("@databaseName", SqlDbType.NVarChar, 128).Value = (object)databaseName ?? DBNull.Value, r => result.Add(new DatabaseSize
            {
                DatabaseName = Convert.ToString(r["name"]),
                FileType = Convert.ToString(r["type_desc"]),
                Size = Convert.ToInt64(r["size_mb"]),
                StateDesc = Convert.ToString(r["state_desc"]),
                RecoveryModelDesc = Convert.ToString(r["recovery_model_desc"]),
                CollationName = Convert.ToString(r["collation_name"]),
                UserAccessDesc = Convert.ToString(r["user_access_desc"])
            }));

            return result;
        }

        /// <summary>
        /// When the last full backup of the database finished; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime BackUp(string databaseName, Connection connection)
        {
            // With a name there is at most one row. An unknown database, tempdb, or one never
            // backed up all give DateTime.MinValue.
            return ReadBackups(connection, databaseName).Select(b => b.LastBackup).FirstOrDefault() ?? DateTime.MinValue;
        }

        private static List<(string Name, DateTime Created, DateTime? LastBackup)> ReadBackups(Connection connection, string databaseName)
        {
            // Only type 'D' (full database) backups count, matched to the database by name. The
            // LEFT JOIN keeps databases never backed up with a NULL last_backup, and tempdb is
            // always excluded.
            const string statement = @"SELECT d.[name], d.[create_date], MAX(b.[backup_finish_date]) AS [last_backup]
FROM [sys].[databases] d LEFT JOIN [msdb].[dbo].[backupset] b ON b.[database_name] = d.[name] AND b.[type] = 'D'
WHERE d.[name] <> N'tempdb' AND (@databaseName IS NULL OR d.[name] = @databaseName)
GROUP BY d.[name], d.[create_date]";

            var result = new List<(string, DateTime, DateTime?)>();
            // NULL last_backup becomes null through the as cast, which EvaluateBackup reads as
            // never backed up.
            Read(connection, statement, cmd => cmd.Parameters.Add("@databaseName", SqlDbType.NVarChar, 128).Value = (object)databaseName ?? DBNull.Value,
                r => result.Add((Convert.ToString(r["name"]), Convert.ToDateTime(r["create_date"]), r["last_backup"] as DateTime?)));

            return result;
        }

        #endregion

        #region SQL Agent jobs

        public void RunSqlJob(string jobName, Connection connection)
        {
            // Not wrapped in Try, so a failed start reaches the caller as an exception.
            Execute(connection, "EXEC [msdb].[dbo].[sp_start_job] @job_name = @jobName", cmd => AddJobName(cmd, jobName));
        }

        public void RunJobAtStep(string jobName, string stepName, Connection connection)
        {
            // Both names are sent as parameters, so neither is spliced into the statement text.
            Execute(connection, "EXEC [msdb].[dbo].[sp_start_job] @job_name = @jobName, @step_name = @stepName", cmd =>
            {
                AddJobName(cmd, jobName);
                cmd.Parameters.Add("@stepName", SqlDbType.NVarChar, 128).Value = stepName;
            });
        }

        public void StopSqlJob(string jobName, Connection connection)
        {
            Execute(connection, "EXEC [msdb].[dbo].[sp_stop_job] @job_name = @jobName", cmd => AddJobName(cmd, jobName));
        }

        public void UpdateSqlJob(string jobName, bool enabled, Connection connection)
        {
            Execute(connection, "EXEC [msdb].[dbo].[sp_update_job] @job_name = @jobName, @enabled = @enabled", cmd =>
            {
                AddJobName(cmd, jobName);
                // sp_update_job takes @enabled as tinyint, so the bool is sent as 1 or 0.
                cmd.Parameters.Add("@enabled", SqlDbType.TinyInt).Value = enabled ? 1 : 0;
            });
        }

        public string JobDescription(Connection connection, string jobName)
        {
            string description = null;
            // If the statement returns several rows, the last one wins. No rows leaves null, and a
            // NULL column becomes an empty string.
            Read(connection, SqlStatements.Get(SqlStatements.JobHistoryDescription), cmd => AddJobName(cmd, jobName), r => description = Convert.ToString(r["description"]));
            return description;
        }

        /// <summary>
        /// The steps of the job with the outcome and time (in the culture) of their last run.
        /// </summary>
        public List<Step> GetJobSteps(string jobName, Connection connection, string cultureInfo)
        {
            // last_run_date is 0 for a step that never ran, so the CASE yields NULL instead of
            // passing 0 to agent_datetime. Steps come back in step order.
            const string statement = @"SELECT s.[step_id], s.[step_name], s.[last_run_outcome],
  CASE WHEN s.[last_run_date] > 0 THEN [msdb].[dbo].[agent_datetime](s.[last_run_date], s.[last_run_time]) END AS [last_run]
FROM [msdb].[dbo].[sysjobsteps] s JOIN [msdb].[dbo].[sysjobs] j ON j.[job_id] = s.[job_id]
WHERE j.[name] = @jobName ORDER BY s.[step_id]";

            var steps = new List<Step>();
            Read(connection, statement, cmd => AddJobName(cmd, jobName), r =>
            {
                // The outcome is compared with the RunStatusEnum numbers. Any value above
                // Canceled, including InProgress, is shown as unknown.
                var outcome = Convert.ToInt32(r["last_run_outcome"]);
                // A NULL from the CASE above becomes null here, so both date fields are left as
                // empty strings.
                var lastRun = r["last_run"] as DateTime?;
                steps.Add(new Step
                {
                    StepNumber = Convert.ToInt32(r["step_id"]),
                    Name = Convert.ToString(r["step_name"]),
                    OutcomeFailed = outcome == (int)RunStatusEnum.Failed,
                    OutcomeSucceeded = outcome == (int)RunStatusEnum.Succeeded,
                    OutcomeRetry = outcome == (int)RunStatusEnum.Retry,
                    OutcomeCanceled = outcome == (int)RunStatusEnum.Canceled,
                    OutcomeUnknow = outcome > (int)RunStatusEnum.Canceled,
                    Lastrun = lastRun?.ToFormattedDateTime(cultureInfo ?? CultureInfo.CurrentCulture.Name) ?? string.Empty,
                    RunDateUtc = lastRun?.ToUniversalTime().ToString("o") ?? string.Empty
                });
            });

            return steps;
        }

        public int JobHistoryCount(string jobName, Connection connection)
        {
            var count = 0;
            // The count is taken from the first column of the last row returned; no rows leaves 0.
            Read(connection, SqlStatements.Get(SqlStatements.JobHistoryCount), cmd => AddJobName(cmd, jobName), r => count = Convert.ToInt32(r[0]));
            return count;
        }

        /// <summary>
        /// One page of the history rows (each run outcome and each step) of the job, newest first.
        /// </summary>
        public List<JobHistory> JobHistory(string jobName, Connection connection, int page, int numberOfItems)
        {
            var result = new List<JobHistory>();
            Read(connection, SqlStatements.Get(SqlStatements.JobHistoryPaging), cmd =>
            {
                AddJobName(cmd, jobName);
                AddPage(cmd, page, numberOfItems);
            }, r =>
            {
                // ExecutionStatus is the enum name of this value. A value the enum does not define
                // prints as the number itself.
                var runStatus = Convert.ToInt32(r["run_status"]);
                // For example, 13542 gives 13542/10000 = 1 hour, 135 % 100 = 35 minutes and 42
                // seconds. Hours above 23 still fit in the TimeSpan.
                var duration = Convert.ToInt32(r["run_duration"]);
                result.Add(new JobHistory
                {
                    InstanceId = Convert.ToInt32(r["instance_id"]),
                    JobId = (Guid)r["job_id"],
                    JobName = Convert.ToString(r["job_name"]),
                    StepId = Convert.ToInt32(r["step_id"]),
                    StepName = Convert.ToString(r["step_name"]),
                    SQLMessageId = Convert.ToInt32(r["sql_message_id"]),
                    SQLSeverity = Convert.ToInt32(r["sql_severity"]),
                    Message = Convert.ToString(r["message"]),
                    RunStatus = runStatus,
                    ExecutionStatus = ((RunStatusEnum)runStatus).ToString(),
                    RunDate = Convert.ToDateTime(r["run_date"]),
                    // run_duration is written as the digits HHMMSS.
                    RunDuration = new TimeSpan(duration / 10000, duration / 100 % 100, duration % 100),
                    RetriesAttempted = Convert.ToInt32(r["retries_attempted"]),
                    Server = Convert.ToString(r["server"])
                });
            });

            return result;
        }

        private static void AddJobName(SqlCommand cmd, string jobName)
        {
            // A null jobName leaves the parameter without a value, and SQL Server then rejects the
            // statement for the missing parameter.
            cmd.Parameters.Add("@jobName", SqlDbType.NVarChar, 128).Value = jobName;
        }

        #endregion

        #region Instance details and server log

        /// <summary>
        /// Properties, version, configuration, folders and security settings of the instance.
        /// </summary>
        public SqlnstanceViewModel SQLInstanceDetails(Connection connection)
        {
            // Exceptions propagate here, unlike in the Source checks. One connection is opened and
            // reused for every read below.
            var details = new SqlnstanceViewModel();

            using (var conn = new SqlConnection(connection.ConnectionString))
            {
                conn.Open();

                // Each Read on the shared connection disposes its reader before the next command
                // runs, because a connection can have only one open reader at a time. If several
                // rows come back, the last one wins.
                Read(conn, SqlStatements.Get(SqlStatements.SQLInstanceDetails), r =>
                {
                    details.ServerName = Convert.ToString(r["ServerName"]);
                    details.Product = Convert.ToString(r["Edition"]);
                    details.ServerCollation = Convert.ToString(r["Collation"]);
                    details.ProductLevel = Convert.ToString(r["ProductLevel"]);
                    details.IsClustered = Convert.ToBoolean(r["IsClustered"]);
                    details.IsHADREnabled = Convert.ToBoolean(r["IsHadrEnabled"]);
                    details.IsXTPSupported = Convert.ToBoolean(r["IsXTPSupported"]);
                    details.Configuration.FilestreamShareName = Convert.ToString(r["FilestreamShareName"]);
                });

                // xp_msver returns one row per property. Memory and processor count use the
                // numeric Internal_Value, the others the text value; unlisted names are ignored.
                Read(conn, "EXEC [master].[dbo].[xp_msver]", r =>
                {
                    var value = Convert.ToString(r["Character_Value"]);
                    switch (Convert.ToString(r["Name"]))
                    {
                        case "WindowsVersion": details.OperatingSystem = value; break;
                        case "Platform": details.Platform = value; break;
                        case "ProductVersion": details.Version = value; break;
                        case "Language": details.Language = value; break;
                        case "PhysicalMemory": details.Memory = Convert.ToString(r["Internal_Value"]); break;
                        case "ProcessorCount": details.Processors = Convert.ToInt32(r["Internal_Value"]); break;
                    }
                });

                // Each configuration row is mapped by its exact name in SetConfiguration; values
                // it does not know are ignored.
                Read(conn, "SELECT [name], [value_in_use] FROM [master].[sys].[configurations]", r => SetConfiguration(details, Convert.ToString(r["name"]), Convert.ToInt32(r["value_in_use"])));

                // Both registry reads run in one batch that returns a single row. A value that is
                // not found comes back NULL and becomes an empty string.
                Read(conn, @"DECLARE @root NVARCHAR(512), @backup NVARCHAR(512)
EXEC [master].[dbo].[xp_instance_regread] N'HKEY_LOCAL_MACHINE', N'SOFTWARE\Microsoft\MSSQLServer\Setup', N'SQLPath', @root OUTPUT
EXEC [master].[dbo].[xp_instance_regread] N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'BackupDirectory', @backup OUTPUT
SELECT @root AS [DirectoryRoot], @backup AS [BackupFolder]", r =>
                {
                    details.RootDirectory = Convert.ToString(r["DirectoryRoot"]);
                    details.DatabaseSettings.BackupFolder = Convert.ToString(r["BackupFolder"]);
                });

                // Only the master database's data and log files are read; their folders are
                // reported as the instance's data and log folders.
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
                    // The value is lowered so the comparisons below are case-insensitive.
                    var value = Convert.ToString(r["config_value"]).ToLowerInvariant();
                    switch (Convert.ToString(r["name"]))
                    {
                        case "audit level":
                            // Exactly one audit flag is true for the four known values; any other
                            // value leaves all four false.
                            details.Security.LoginAuditNone = value == "none";
                            details.Security.LoginAuditSuccessfulLoginsOnly = value == "success";
                            details.Security.LoginAuditFailedLoginsOnly = value == "failure";
                            details.Security.LoginAuditBothFailedAndSuccessfulLogins = value == "all";
                            break;
                        case "login mode":
                            // Any login mode text without "mixed" counts as Windows-only
                            // authentication.
                            details.Security.IsWindowsAuthenticationModeOnly = !value.Contains("mixed");
                            break;
                    }
                });

                // A row exists only when the xp_cmdshell proxy credential is defined. Without it
                // this method leaves both proxy fields unset.
                Read(conn, "SELECT TOP (1) [credential_identity] FROM [sys].[credentials] WHERE [name] = N'##xp_cmdshell_proxy_account##'", r =>
                {
                    details.Security.IsProxyEnabled = true;
                    details.Security.ProxyWindowsAccount = Convert.ToString(r["credential_identity"]);
                });
            }

            return details;
        }

        private static void SetConfiguration(SqlnstanceViewModel details, string name, int value)
        {
            // Names must equal the sys.configurations names exactly. Flags are true for any
            // non-zero value, and unknown names fall through without effect.
            var configuration = details.Configuration;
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
                    // 0 and 1 have their own text; every other value is reported as full access.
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
        /// xp_readerrorlog with 0 and 1 reads the current SQL Server error log into a table
        /// variable so that it can be filtered and paged. The trailing newline lets a SELECT be
        /// appended directly.
        /// </summary>
        private const string ErrorLog = @"DECLARE @errorlog TABLE ([LogDateTime] DATETIME2(7), [ProcessInfo] NVARCHAR(4000), [Text] NVARCHAR(MAX))
INSERT INTO @errorlog EXEC [master].[dbo].[xp_readerrorlog] 0, 1
";

        /// <summary>
        /// How many lines of the current error log contain the filter.
        /// </summary>
        public int ServerLogCount(Connection connection, string filter)
        {
            var count = 0;
            // The filter is a LIKE pattern, so % and _ in it act as wildcards. An empty filter
            // matches every line with non-NULL text.
            Read(connection, ErrorLog + "SELECT COUNT(1) FROM @errorlog WHERE [Text] LIKE '%' + @contains + '%'", cmd => AddFilter(cmd, filter), r => count = Convert.ToInt32(r[0]));
            return count;
        }

        /// <summary>
        /// One page of the current error log, newest first, of the lines that contain the filter.
        /// </summary>
        public List<ServerLogEntry> ServerLog(Connection connection, int page, int numberOfItems, string filter)
        {
            var result = new List<ServerLogEntry>();
            // page is 1-based. For example, page 3 with 20 items skips 40 lines and returns the
            // next 20. Page 0 gives a negative offset and a numberOfItems of 0 is refused; SQL
            // Server rejects both.
            Read(connection, ErrorLog + @"SELECT [LogDateTime], [ProcessInfo], [Text] FROM @errorlog WHERE [Text] LIKE '%' + @contains + '%'
ORDER BY [LogDateTime] DESC OFFSET (@page - 1) * @numberOfItems ROWS FETCH NEXT @numberOfItems ROWS ONLY", cmd =>
            {
                AddFilter(cmd, filter);
                AddPage(cmd, page, numberOfItems);
            }, r => result.Add(new ServerLogEntry
            {
                LogDateTime = Convert.ToDateTime(r["LogDateTime"]),
                ProcessInfo = Convert.ToString(r["ProcessInfo"]),
                Text = Convert.ToString(r["Text"])
            }));

            return result;
        }

        private static void AddFilter(SqlCommand cmd, string filter)
        {
            // A null filter becomes an empty string, which makes the pattern '%%' and matches
            // every line.
            cmd.Parameters.Add("@contains", SqlDbType.NVarChar, 4000).Value = filter ?? string.Empty;
        }

        #endregion

        #region SSIS catalog

        /// <summary>
        /// How many executions of the project (of the package, when one is named) the catalog holds.
        /// </summary>
        public long SSISPackageExecutionsCount(string folderName, string projectName, string packageName, Connection connection)
        {
            long count = 0;
            // The count is read as long from the first column of the last row; no rows leaves 0.
            Read(connection, SqlStatements.Get("SSIS_PackageExecutionsCount.sql"), cmd => AddExecutionFilters(cmd, folderName, projectName, packageName), r => count = Convert.ToInt64(r[0]));
            return count;
        }

        /// <summary>
        /// One page of the executions of the project (of the package, when one is named), newest
        /// first.
        /// </summary>
        public List<SSISHistory> SSISPackageExecutions(string folderName, string projectName, string packageName, Connection connection, int page, int numberOfItems)
        {
            var result = new List<SSISHistory>();
            Read(connection, SqlStatements.Get("SSIS_PackageExecutions.sql"), cmd =>
            {
                AddExecutionFilters(cmd, folderName, projectName, packageName);
                AddPage(cmd, page, numberOfItems);
            }, r =>
            {
                // A NULL end_time becomes DateTimeOffset.MinValue, which the next line reads as an
                // execution with no end.
                var history = new SSISHistory
                {
                    ExecutionId = Convert.ToInt64(r["execution_id"]),
                    Status = Convert.ToInt32(r["status"]),
                    FolderName = Convert.ToString(r["folder_name"]),
                    ProjectName = Convert.ToString(r["project_name"]),
                    PackageName = Convert.ToString(r["package_name"]),
                    StartTime = ToDateTimeOffset(r["start_time"]),
                    EndTime = r["end_time"] is DBNull ? DateTimeOffset.MinValue : ToDateTimeOffset(r["end_time"]),
                    Machine = Convert.ToString(r["machine_name"]),
                    ExecutedCount = Convert.ToInt32(r["executed_count"])
                };
                // For example, a start at 10:00:00 and an end at 10:00:05.5 give 5500 ms. An
                // execution without an end time gets 0.
                history.Duration = history.EndTime == DateTimeOffset.MinValue ? 0 : (history.EndTime - history.StartTime).TotalMilliseconds;
                result.Add(history);
            });

            return result;
        }

        public int SSISPackageExecutionOverviewCount(Connection connection, long operationId)
        {
            return CountForOperation(connection, "SSIS_PackageExecutionOverviewCount.sql", operationId);
        }

        /// <summary>
        /// One page of the executables of an execution with their results.
        /// </summary>
        public List<SSISOverviewViewModel> SSISPackageExecutionOverview(Connection connection, long operationId, int page, int numberOfItems)
        {
            var result = new List<SSISOverviewViewModel>();
            // Each row maps to one executable result; the paging parameters come from
            // ReadForOperation.
            ReadForOperation(connection, "SSIS_PackageExecutionOverview.sql", operationId, page, numberOfItems, r => result.Add(new SSISOverviewViewModel
            {
                ExecutionId = Convert.ToInt64(r["execution_id"]),
                ExecutableId = Convert.ToInt64(r["executable_id"]),
                PackageName = Convert.ToString(r["package_name"]),
                ExecutionPath = Convert.ToString(r["execution_path"]),
                ExecutableName = Convert.ToString(r["executable_name"]),
                ExecutionDuration = Convert.ToDouble(r["execution_duration"]),
                ExecutionResult = Convert.ToInt32(r["execution_result"]),
                StartTime = ToDateTimeOffset(r["start_time"])
            }));

            return result;
        }

        public int SSISPackageEventMessagesCount(Connection connection, long operationId)
        {
            return CountForOperation(connection, "SSIS_EventMessagesCount.sql", operationId);
        }

        /// <summary>
        /// One page of the event messages of an execution.
        /// </summary>
        public List<SSISMessageViewModel> SSISPackageEventMessages(Connection connection, long operationId, int page, int numberOfItems)
        {
            var result = new List<SSISMessageViewModel>();
            // event_message_id and message_code stay null when the column is NULL; the other
            // columns are converted directly.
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

        private static void AddExecutionFilters(SqlCommand cmd, string folderName, string projectName, string packageName)
        {
            // The folder name is sent as given, while a null project or package is sent as NULL so
            // the statement can treat it as no filter on that field.
            cmd.Parameters.Add("@folder_name", SqlDbType.NVarChar, 128).Value = folderName;
            cmd.Parameters.Add("@project_name", SqlDbType.NVarChar, 128).Value = (object)projectName ?? DBNull.Value;
            cmd.Parameters.Add("@package_name", SqlDbType.NVarChar, 260).Value = (object)packageName ?? DBNull.Value;
            // These filters are always sent as NULL, so callers cannot narrow the executions by
            // machine, status or time range through this method.
            cmd.Parameters.Add("@machine_name", SqlDbType.NVarChar, 128).Value = DBNull.Value;
            cmd.Parameters.Add("@status", SqlDbType.Int).Value = DBNull.Value;
            cmd.Parameters.Add("@datetime_from", SqlDbType.DateTime2).Value = DBNull.Value;
            cmd.Parameters.Add("@datetime_to", SqlDbType.DateTime2).Value = DBNull.Value;
        }

        private static int CountForOperation(Connection connection, string statement, long operationId)
        {
            var count = 0;
            // Shared by the two count methods: the statement takes only @operation_id, and the
            // last row's first column is the result.
            Read(connection, SqlStatements.Get(statement), cmd => cmd.Parameters.Add("@operation_id", SqlDbType.BigInt).Value = operationId, r => count = Convert.ToInt32(r[0]));
            return count;
        }

        private static void ReadForOperation(Connection connection, string statement, long operationId, int page, int numberOfItems, Action<SqlDataReader> row)
        {
            // Adds the same parameters as CountForOperation plus the page, so a page and its count
            // use the same operation filter.
            Read(connection, SqlStatements.Get(statement), cmd =>
            {
                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt).Value = operationId;
                AddPage(cmd, page, numberOfItems);
            }, row);
        }

        private static DateTimeOffset ToDateTimeOffset(object value)
        {
            // Values already of type DateTimeOffset pass through. A DateTime is given the local
            // offset, and a DBNull fails the conversion, so callers handle NULL first, as for
            // end_time.
            return value is DateTimeOffset offset ? offset : new DateTimeOffset(Convert.ToDateTime(value));
        }

        #endregion

        private static void AddPage(SqlCommand cmd, int page, int numberOfItems)
        {
            // The page statements compute the offset from these values, so page is 1-based as in
            // ServerLog.
            cmd.Parameters.Add("@page", SqlDbType.Int).Value = page;
            cmd.Parameters.Add("@numberOfItems", SqlDbType.Int).Value = numberOfItems;
        }

        /// <summary>
        /// For the Source: a failure is logged and leaves the check without resources (the instance
        /// resource tells that the connection is down).
        /// </summary>
        private static void Try(Connection connection, string what, Action read)
        {
            try
            {
                // Any exception is caught and logged, and the caller continues. Results added by
                // the callback before the failure stay in place.
                read();
            }
            catch (Exception ex)
            {
                _log.Error($"Failed to read the {what} of the SQL Server of configuration '{connection.Name}'", ex);
            }
        }

        private static List<T> TryList<T>(Connection connection, string what, Func<List<T>> read)
        {
            // The list starts empty and is replaced only when read completes, so a failure returns
            // an empty list and never null.
            var result = new List<T>();
            Try(connection, what, () => result = read());
            return result;
        }

        private static void Execute(Connection connection, string statement, Action<SqlCommand> parameters)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = new SqlCommand(statement, conn))
            {
                // Parameters are added before the connection opens. Exceptions are not caught, so
                // the job actions report failures to their callers.
                parameters(cmd);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private static void Read(Connection connection, string statement, Action<SqlCommand> parameters, Action<SqlDataReader> row)
        {
            using (var conn = new SqlConnection(connection.ConnectionString))
            using (var cmd = new SqlCommand(statement, conn))
            {
                // parameters may be null for a statement without parameters. The connection is
                // opened per call and disposed when the using block ends.
                parameters?.Invoke(cmd);
                conn.Open();
                Read(cmd, row);
            }
        }

        private static void Read(SqlConnection conn, string statement, Action<SqlDataReader> row)
        {
            // Uses the caller's already open connection and does not close it; only the command is
            // disposed here.
            using (var cmd = new SqlCommand(statement, conn))
            {
                Read(cmd, row);
            }
        }

        private static void Read(SqlCommand cmd, Action<SqlDataReader> row)
        {
            // The reader is read to the end and disposed before returning. An exception from the
            // row callback stops the loop and propagates after the reader is disposed.
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    row(reader);
                }
            }
        }
    }
}
