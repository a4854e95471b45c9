/*
 * Supplies SQL text to the data-access classes, either as inline strings or as .sql files embedded
 * in this assembly. Embedded files load through GetSqlStatement, which keeps each text in a static
 * cache for five minutes. Until that entry expires, later reads of the same property cost only a
 * cache lookup. The class also stores the connection string used by the parameterless
 * GetSqlConnection that derived classes call.
 */
using System.Reflection;
using LazyCache;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Sql.DAL.Base;

namespace Gallerel.Agent.Database.DAL;

public abstract class CommandsAndStatements : DataAccessConnect
{
    /// <summary>
    /// Static, so one cache keyed by file name serves every instance.
    /// </summary>
    private static readonly IAppCache _cache = new CachingService();

    /// <summary>
    /// Holds whatever the constructor received, including an empty string, so GetSqlConnection can
    /// open a connection without the caller passing one.
    /// </summary>
    protected readonly string connectionString;

    protected CommandsAndStatements(string connectionString) : base(connectionString)
    {
        this.connectionString = connectionString;
    }

    /// <summary>
    /// Returns an open connection the caller must dispose; with an empty connection string the Open
    /// call throws.
    /// </summary>
    protected SqlConnection GetSqlConnection()
    {
        var result = new SqlConnection(connectionString);
        result.Open();

        return result;
    }

    /// <summary>
    /// GetOrAdd calls ReadEmbeddedResource only on a miss; five minutes after an entry is added it
    /// expires, and the next read loads the resource again.
    /// </summary>
    private static string GetSqlStatement(string sqlStatement)
    {
        return _cache.GetOrAdd(sqlStatement, () => { return ReadEmbeddedResource(sqlStatement); },
            TimeSpan.FromMinutes(5));
    }

    private static string ReadEmbeddedResource(string sqlStatement)
    {
        // The resource name is the namespace, then the Statements folder, then the file name, for
        // example "Gallerel.Agent.Database.Statements.Jobs_List.sql". Renaming the file or folder
        // breaks the lookup.
        return EmbeddedResources.GetString("Gallerel.Agent.Database.Statements." + sqlStatement, Assembly.GetAssembly(typeof(CommandsAndStatements)));
    }

    public static class SQL
    {
        public static string ListBackupsState => GetSqlStatement("SQL_Backups.sql");

        public static string GetMaxLockWaitTime =>
            "SELECT MAX([wait_time]) AS [WaitTime] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

        public static string ListJobs => GetSqlStatement("Jobs_List.sql");

        public static string NumberOfConsecutiveFails => GetSqlStatement("Job_NumberOfConsecutiveFails.sql");
        public static string ListFailedJobDetails => GetSqlStatement("FaildRunDetailsByJobName.sql");

        public static string GetBackupLastTaken => GetSqlStatement("SQL_BackupLastTaken.sql");
        public static string GetJobId => "SELECT [job_id] FROM msdb.dbo.sysjobs WHERE [name] = @jobName";
        public static string GetJobDetails => GetSqlStatement("Job_Details_Get.sql");
        public static string GetJobSchedules => "EXEC [msdb].[dbo].[sp_help_jobschedule] @job_id = @jobId";
        public static string GetJobSteps => GetSqlStatement("Job_Steps.sql");
        public static string StartJobAtStep => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId, @step_name=@stepName";
        public static string StartJob => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId";
        public static string JobHistoryCount => GetSqlStatement("Job_HistoryCount.sql");
        public static string JobHistory => GetSqlStatement("Job_History.sql");

        public static string ListServicesState =>
            "SELECT [servicename] AS [Name], [status] AS [Status] FROM [sys].[dm_server_services]";

        public static string ListBlockings =>
            "SELECT [session_id] AS [SPID], [blocking_session_id] AS [BlockedBy], [start_time] AS [StartTime], [status] AS [Status], [command] AS [Command], [database_id] AS [DatabaseId], DB_NAME([database_id]) AS [DatabaseName], [wait_time] AS [WaitTime], [wait_type] AS [WaitType], [last_wait_type] AS [LastWaitType] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

        public static string ListDatabasesState => GetSqlStatement("Databases_List.sql");

        public static string GetDatabaseState => GetSqlStatement("Database_Get.sql");
        /// <summary>
        /// Composite format template with no parameter placeholder; the session id has to be put
        /// into {0} with string.Format before execution.
        /// </summary>
        public static string TerminateServiceProcess => "KILL {0}";
    }

    public static class SSIS
    {
        public static string ListFailedExecutions => GetSqlStatement("SSIS_GetFailedExecutions.sql");

        public static string GetAllPaths => GetSqlStatement("SSIS_GetAllPaths.sql");

        public static string CheckAvailability => GetSqlStatement("SSIS_CheckAvailability.sql");
    }

    public static class AzureDatabase
    {
        [Obsolete("Use GetDatabaseSizeSecure instead to prevent SQL injection")]
        public static string GetDatabaseSize =>
            "SELECT \r\n(SELECT [name] AS [DatabaseName] FROM [sys].[databases] WHERE [name] <> 'master') AS [Name],\r\nCAST(CEILING(SUM(CAST(FILEPROPERTY([name], 'SpaceUsed') AS INT) / 128.0)) AS INT) AS [UsedSpace],\r\nCAST(CEILING(SUM([size] / 128.0)) AS INT) AS [AllocatedSpace],\r\nCAST(CEILING((SELECT CONVERT(BIGINT, DATABASEPROPERTYEX('{0}', 'MaxSizeInBytes')) / 1048576)) AS BIGINT) AS [MaximumStorageSize]\r\nFROM [sys].[database_files]\r\nGROUP BY [type_desc]\r\nHAVING [type_desc] = 'ROWS'";

        public static string GetDatabaseSizeSecure =>
            "SELECT \r\n(SELECT [name] AS [DatabaseName] FROM [sys].[databases] WHERE [name] = @databaseName) AS [Name],\r\nCAST(CEILING(SUM(CAST(FILEPROPERTY([name], 'SpaceUsed') AS INT) / 128.0)) AS INT) AS [UsedSpace],\r\nCAST(CEILING(SUM([size] / 128.0)) AS INT) AS [AllocatedSpace],\r\nCAST(CEILING((SELECT CONVERT(BIGINT, DATABASEPROPERTYEX(@databaseName, 'MaxSizeInBytes')) / 1048576)) AS BIGINT) AS [MaximumStorageSize]\r\nFROM [sys].[database_files]\r\nGROUP BY [type_desc]\r\nHAVING [type_desc] = 'ROWS'";
    }
}
