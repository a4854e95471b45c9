/*
 * Supplies SQL text to the data access classes that derive from it. Some statements are string
 * literals; the rest are .sql files embedded in this assembly and looked up by file name. The
 * embedded files go through a static LazyCache cache shared by every instance and keyed by file
 * name, with a five-minute expiry, so repeated reads of a property usually come from memory. The
 * nested SQL, SSIS and AzureDatabase classes only group the texts, and each property is evaluated
 * again on every access.
 */
using LazyCache;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using System;
using System.Reflection;

namespace Gallerel.MonitoringAgent.Database.DAL
{
    /// <summary>
    /// Command and Statements read from SQL files embedded in C# code
    /// </summary>
    public abstract class CommandsAndStatements : DataAccessConnect
    {
        /// <summary>
        /// This field is static, so the cache is shared by every data access instance and lives as
        /// long as the process.
        /// </summary>
        static IAppCache _cache = new CachingService();

        public CommandsAndStatements(string connectionString) : base(connectionString)
        {
        }

        private static string GetSqlStatement(string sqlStatement)
        {
            // The cache key is the bare file name and the resource name adds the namespace prefix.
            // For example, "Jobs_List.sql" is read from
            // "Gallerel.MonitoringAgent.Database.Statements.EmbeddedResource.Jobs_List.sql".
            return _cache.GetOrAdd(sqlStatement, () =>
            {
                return ReadEmbeddedResource($"Gallerel.MonitoringAgent.Database.Statements.EmbeddedResource.{sqlStatement}");
            }, TimeSpan.FromMinutes(5));
        }

        private static string ReadEmbeddedResource(string sqlStatement)
        {
            // The resource is read from the assembly that defines CommandsAndStatements, so the
            // .sql files must be embedded in that assembly under the prefixed name.
            var sql = EmbeddedResources.GetString(sqlStatement, Assembly.GetAssembly(typeof(CommandsAndStatements)));

            return sql;
        }

        internal static class SQL
        {
            public static string ListBackupsState => GetSqlStatement("SQL_Backups.sql");

            /// <summary>
            /// Get the wait time for the blocking (being blocked).
            /// </summary>
            public static string GetMaxLockWaitTime => "SELECT MAX([wait_time]) AS [WaitTime] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

            /// <summary>
            /// All Jobs with details.
            /// </summary>
            public static string ListJobs => GetSqlStatement("Jobs_List.sql");

            /// <summary>
            /// Returns the number of consequtive fails... Used to guess if a filter should be reacting.
            /// </summary>
            public static string NumberOfConsecutiveFails => GetSqlStatement("Job_NumberOfConsecutiveFails.sql");

            /// <summary>
            /// Returns Failed Job Execition Details.
            /// </summary>
            public static string ListFailedJobDetails => GetSqlStatement("FailedRunDetailsByJobName.sql");

            /// <summary>
            /// Get the details about when the last backup was taken.
            /// </summary>
            public static string GetBackupLastTaken => GetSqlStatement("SQL_BackupLastTaken.sql");

            public static string GetJobId => "SELECT [job_id] FROM msdb.dbo.sysjobs WHERE [name] = @jobName";

            public static string GetJobDetails => GetSqlStatement("Job_Details_Get.sql");

            public static string GetJobSchedules => "EXEC [msdb].[dbo].[sp_help_jobschedule] @job_id = @jobId";

            public static string GetJobSteps => GetSqlStatement("Job_Steps.sql");

            public static string StartJobAtStep => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId, @step_name=@stepName";

            public static string StartJob => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId";

            public static string JobHistoryCount => GetSqlStatement("Job_HistoryCount.sql");

            public static string JobHistory => GetSqlStatement("Job_History.sql");

            internal static string ListServicesState => "SELECT [servicename] AS [Name], [status] AS [Status] FROM [sys].[dm_server_services]";

            /// <summary>
            /// Get all blocking processes.
            /// </summary>
            internal static string ListBlockings => "SELECT [session_id] AS [SPID], [blocking_session_id] AS [BlockedBy], [start_time] AS [StartTime], [status] AS [Status], [command] AS [Command], [database_id] AS [DatabaseId], DB_NAME([database_id]) AS [DatabaseName], [wait_time] AS [WaitTime], [wait_type] AS [WaitType], [last_wait_type] AS [LastWaitType] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";

            internal static string ListDatabasesState => GetSqlStatement("Databases_List.sql");

            internal static string GetDatabaseState => GetSqlStatement("Database_Get.sql");

            /// <summary>
            /// Unlike the other texts, this one holds a composite format placeholder, so it must go
            /// through string.Format with the value to kill before it is executed.
            /// </summary>
            internal static string TerminateServiceProcess => "KILL {0}";
        }

        internal static class SSIS
        {
            public static string ListFailedExecutions => GetSqlStatement("SSIS_GetFailedExecutions.sql");

            public static string ListFolders => GetSqlStatement("SSIS_GetFolders.sql");
        }

        internal static class AzureDatabase
        {
            /// <summary>
            /// The size and FILEPROPERTY SpaceUsed values are in 8 KB pages, so dividing by 128.0
            /// gives megabytes: 1280 pages is 10 MB, and CEILING rounds partial megabytes up.
            /// MaxSizeInBytes divided by 1048576 also gives megabytes. Only the ROWS data files are
            /// summed. The Name subquery must yield a single row, or the query fails. {0} is filled
            /// by AzureDatabaseDataAccess with the quote-escaped database name.
            /// </summary>
            public static string GetDatabaseSize => 
                "SELECT \r\n(SELECT [name] AS [DatabaseName] FROM [sys].[databases] WHERE [name] <> 'master') AS [Name],\r\nCAST(CEILING(SUM(CAST(FILEPROPERTY([name], 'SpaceUsed') AS INT) / 128.0)) AS INT) AS [UsedSpace],\r\nCAST(CEILING(SUM([size] / 128.0)) AS INT) AS [AllocatedSpace],\r\nCAST(CEILING((SELECT CONVERT(BIGINT, DATABASEPROPERTYEX('{0}', 'MaxSizeInBytes')) / 1048576)) AS BIGINT) AS [MaximumStorageSize]\r\nFROM [sys].[database_files]\r\nGROUP BY [type_desc]\r\nHAVING [type_desc] = 'ROWS'";            
        }        
    }
}
