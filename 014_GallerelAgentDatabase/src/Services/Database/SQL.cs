/*
 * Supplies SQL text for the monitoring and job-control queries, either as inline strings or as
 * embedded resource files. Resource-backed properties go through GetSqlStatement, which caches
 * each file's text in a LazyCache service keyed by file name for five minutes, so repeated reads
 * within that window skip the resource lookup. Inline properties return their text directly.
 */
using System.Reflection;
using LazyCache;
using Gallerel.Agent.Database.Utilities;

namespace Gallerel.Agent.Database.Services.Database;

internal static class SQL
{
    private static readonly IAppCache _cache = new CachingService();

    private static string GetSqlStatement(string sqlStatement)
    {
        return _cache.GetOrAdd(sqlStatement, () => ReadEmbeddedResource(sqlStatement), TimeSpan.FromMinutes(5));
    }

    private static string ReadEmbeddedResource(string sqlStatement)
    {
        const string NAMESPACE = "Gallerel.Agent.Database.Statements";
        // Example: Jobs_List.sql is looked up in this assembly as
        // Gallerel.Agent.Database.Statements.Jobs_List.sql.
        var sql = EmbeddedResources.GetString($"{NAMESPACE}.{sqlStatement}", Assembly.GetExecutingAssembly());
        return sql;
    }

    public static string ListBackupsState => GetSqlStatement("SQL_Backups.sql");

    /// <summary>
    /// Yields NULL when no request is blocked by another session, because MAX over no rows is NULL.
    /// </summary>
    public static string GetMaxLockWaitTime => "SELECT MAX([wait_time]) AS [WaitTime] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

    public static string ListJobs => GetSqlStatement("Jobs_List.sql");

    public static string NumberOfConsecutiveFails => GetSqlStatement("Job_NumberOfConsecutiveFails.sql");

    public static string ListFailedJobDetails => GetSqlStatement("FaildRunDetailsByJobName.sql");

    public static string GetBackupLastTaken => GetSqlStatement("SQL_BackupLastTaken.sql");

    // Job stuff
    public static string GetJobId => "SELECT [job_id] FROM msdb.dbo.sysjobs WHERE [name] = @jobName";

    public static string GetJobDetails => GetSqlStatement("Job_Details_Get.sql");

    public static string GetJobSchedules => "EXEC [msdb].[dbo].[sp_help_jobschedule] @job_id = @jobId";

    public static string GetJobSteps => GetSqlStatement("Job_Steps.sql");

    public static string StartJobAtStep => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId, @step_name=@stepName";

    public static string StartJob => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId";

    public static string JobHistoryCount => GetSqlStatement("Job_HistoryCount.sql");

    public static string JobHistory => GetSqlStatement("Job_History.sql");

    // Service stuff
    public static string ListServicesState => "SELECT [servicename] AS [Name], [status] AS [Status] FROM [sys].[dm_server_services]";

    // Blocking stuff
    public static string ListBlockings => "SELECT [session_id] AS [SPID], [blocking_session_id] AS [BlockedBy], [start_time] AS [StartTime], [status] AS [Status], [command] AS [Command], [database_id] AS [DatabaseId], DB_NAME([database_id]) AS [DatabaseName], [wait_time] AS [WaitTime], [wait_type] AS [WaitType], [last_wait_type] AS [LastWaitType] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

    // Database stuff
    public static string ListDatabasesState => GetSqlStatement("Databases_List.sql");

    public static string GetDatabaseState => GetSqlStatement("Database_Get.sql");

    // Service stuff
    public static string TerminateServiceProcess => "KILL {0}";
}
