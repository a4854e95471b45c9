using Dapper;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static Gallerel.MonitoringAgent.Database.DAL.CommandsAndStatements;

namespace Gallerel.MonitoringAgent.Database.DAL
{
    /// <summary>
    /// SQL Server specific data access with connectionstring.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.Database.DAL.BaseConnectionDataAccess" />
    /// <remarks>Dapper is used.</remarks>
    public class SQLServerDataAccess : BaseConnectionDataAccess
    {
        public SQLServerDataAccess(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Checks database last backup times
        /// </summary>
        public List<BackupState> ListBackups()
        {
            return QueryBasicList<BackupState>(SQL.ListBackupsState);
        }

        /// <summary>
        /// Gets a basic list of Services retrieved from a database
        /// </summary>
        /// <returns></returns>
        public List<ServiceState> ListServices()
        {
            return QueryBasicList<ServiceState>(SQL.ListServicesState);
        }

        /// <summary>
        /// Gets a basic list of blocked processes retrieved from a database
        /// </summary>
        /// <returns></returns>
        internal List<MonitoringAgent.Database.Models.ViewModels.SPIDLock> ListBlockedProcesses()
        {
            return QueryBasicList<MonitoringAgent.Database.Models.ViewModels.SPIDLock>(SQL.ListBlockings);
        }

        /// <summary>
        /// Gets a basic list of databases retrieved from a database
        /// </summary>
        /// <returns></returns>
        internal List<SqlDatabaseState> ListDatabases()
        {
            var result = QuerySqlDatabaseState(SQL.ListDatabasesState);

            return result;
        }

        /// <summary>
        /// Gets the backup last taken.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <returns></returns>
        internal BackupState GetBackupLastTaken(string databaseName, int? commandTimeout = null)
        {
            BackupState result;

            DynamicParameters paramDb = new DynamicParameters();
            paramDb.Add("@databaseName", databaseName);

            using (var conn = this.GetSqlConnection())
            {
                result = conn.Query<BackupState>(SQL.GetBackupLastTaken, paramDb, commandTimeout: commandTimeout, commandType: CommandType.Text).FirstOrDefault();
            }

            // When no row is found, callers get an empty BackupState instead of null.
            if (result == null)
                return new BackupState();

            // Adjust DateTime according to TimeZone
            var timeZone = result.TimeZone == null
                ? 0
                : (short)result.TimeZone;

            if (result.LastBackupDateTime != null)
            {
                result.LastBackupDateTime = 
                    result.LastBackupDateTime.Value.AddMinutes((-1) * (15 * timeZone));
            }

            return result;
        }

        /// <summary>
        /// Gets the database state.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <returns></returns>
        internal SqlDatabaseState GetDatabaseState(string databaseName, int? commandTimeout = null)
        {
            DynamicParameters paramDb = new DynamicParameters();
            paramDb.Add("@databaseName", databaseName);

            // SingleOrDefault throws if the query yields more than one grouped database. It
            // returns null when none is found.
            var result = QuerySqlDatabaseState(SQL.GetDatabaseState, paramDb, commandTimeout).SingleOrDefault();

            return result;
        }

        /// <summary>
        /// Queries the SQL database state.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="commandTimeout">The command timeout.</param>
        /// <returns></returns>
        private List<SqlDatabaseState> QuerySqlDatabaseState(string query, DynamicParameters parameters = null, int? commandTimeout = null)
        {
            var currentDatabase = (SqlDatabaseState)null;
            var result = new List<SqlDatabaseState>();

            using (var conn = GetSqlConnection())
            {
                // Columns from FileId onward map to DatabaseFileSize. The lambda's return value is
                // discarded, because the grouped list is built through the closure instead.
                var results = conn.Query<SqlDatabaseState, DatabaseFileSize, SqlDatabaseState>(query, (db, f) =>
                {
                    // Rows must arrive grouped by DatabaseId. A new entry starts whenever the id
                    // changes from the previous row, so ids that are not adjacent would add the
                    // same database twice.
                    if (currentDatabase == null || currentDatabase.DatabaseId != db.DatabaseId)
                    {
                            currentDatabase = db;
                            result.Add(currentDatabase);
                    }

                    // A database with no files gives a null file part. It then keeps Files as null
                    // rather than an empty list.
                    if (f != null)
                    {
                        if (currentDatabase.Files == null)
                            currentDatabase.Files = new List<DatabaseFileSize>();

                            currentDatabase.Files.Add(f);
                    }

                    return db;
                }
                       , param: parameters
                       , splitOn: "FileId"
                       , commandTimeout: commandTimeout
                       , commandType: CommandType.Text).ToList();

            }

            return result;
        }

        /// <summary>
        /// Gets the maximum lock wait time.
        /// </summary>
        /// <returns></returns>
        public int? GetMaxLockWaitTime()
        {
            int? result;

            using (var conn = GetSqlConnection())
            {
                // Null comes back both when there is no row and when the single value is NULL.
                result = conn.Query<int?>(SQL.GetMaxLockWaitTime, commandType: CommandType.Text).FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Terminate Service SPID.
        /// </summary>
        /// <param name="spid">The SPID (SessionPID) id for the Service you want to terminate.</param>
        public void TerminateServiceProcess(int spid)
        {
            using var conn = GetSqlConnection();
            // The spid is formatted into the statement text because it is not passed as a
            // parameter.
            conn.Execute(string.Format(SQL.TerminateServiceProcess, spid), commandType: CommandType.Text);
        }

        #region "Generic methods"

        /// <summary>
        /// Lists the basic list.
        /// </summary>
        /// <typeparam name="T">Type of Model</typeparam>
        /// <param name="sql">SQL query to execute</param>
        /// <returns></returns>
        private List<T> QueryBasicList<T>(string sql)
        {
            using var conn = GetSqlConnection();
            // Buffered, so all rows are read before the connection is disposed.
            var result = conn.Query<T>(sql, commandType: CommandType.Text, buffered: true).ToList();

            return result;
        }
        #endregion

        #region "SQL Agent specific methods"
        /// <summary>
        /// Gets the jobs.
        /// </summary>
        /// <returns></returns>
        public List<JobState> GetJobs()
        {
            using (var conn = GetSqlConnection())
            {
                var result = conn.Query<JobState>(SQL.ListJobs, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the failed run details.
        /// </summary>
        /// <returns></returns>
        internal List<FailedJobDetails> GetFailedRunDetails()
        {
            using (var conn = GetSqlConnection())
            {
                var result = conn.Query<FailedJobDetails>(SQL.ListFailedJobDetails, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the number of consecutive fails.
        /// </summary>
        /// <param name="failedJobsToGetHistoryFor">The failed jobs to get history for.</param>
        /// <returns></returns>
        internal List<JobConsecutiveFails> GetNumberOfConsecutiveFails(List<JobState> failedJobsToGetHistoryFor)
        {
            // Each id becomes a quoted, parenthesised item joined by commas, e.g. ('id1'),
            // ('id2'). Aggregate has no seed, so an empty list throws InvalidOperationException;
            // callers must pass at least one job.
            var jobIdsInList = failedJobsToGetHistoryFor
                .Select(fj => $"('{fj.JobId}')").Aggregate((a, b) => a + ", " + b);

            using (var conn = GetSqlConnection())
            {
                // The joined id list is inserted into the statement text, so it goes in as text
                // rather than as a parameter.
                var result = conn.Query<JobConsecutiveFails>(string.Format(SQL.NumberOfConsecutiveFails, jobIdsInList), commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the name of the job.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <returns></returns>
        internal Guid GetJobId(string jobName)
        {
            using (var conn = GetSqlConnection())
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@jobName", jobName);

                // When no job matches, this yields Guid.Empty rather than null.
                var result = conn.Query<Guid>(SQL.GetJobId, param, commandType: CommandType.Text).FirstOrDefault();

                return result;
            }
        }

        /// <summary>
        /// Gets the job details.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <returns></returns>
        internal JobDetails GetJobDetails(string jobName)
        {
            using (var conn = GetSqlConnection())
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@jobName", jobName);

                // Returns null when no job has that name.
                var result = conn.Query<JobDetails>(SQL.GetJobDetails, param, commandType: CommandType.Text).FirstOrDefault();

                return result;
            }
        }

        /// <summary>
        /// Gets the job schedules.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns></returns>
        internal List<JobScheduleDb> GetJobSchedules(Guid jobId)
        {
            using (var conn = GetSqlConnection())
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@jobId", jobId);

                var result = conn.Query<JobScheduleDb>(SQL.GetJobSchedules, param, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Gets the job steps.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns></returns>
        internal List<JobStepDb> GetJobSteps(Guid jobId)
        {
            using (var conn = GetSqlConnection())
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@jobId", jobId);

                var result = conn.Query<JobStepDb>(SQL.GetJobSteps, param, commandType: CommandType.Text).ToList();

                return result;
            }
        }

        /// <summary>
        /// Starts the job at step.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="jobStep">The job step.</param>
        internal void StartJobAtStep(string jobId, string jobStep)
        {
            using var conn = GetSqlConnection();
            DynamicParameters param = new DynamicParameters();
            param.Add("@jobId", jobId);
            param.Add("@stepName", jobStep);

            conn.Execute(SQL.StartJobAtStep, param, commandType: CommandType.Text);
        }

        /// <summary>
        /// Starts the job.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        internal void StartJob(string jobId)
        {
            using var conn = GetSqlConnection();
            DynamicParameters param = new DynamicParameters();
            param.Add("@jobId", jobId);

            conn.Execute(SQL.StartJob, param, commandType: CommandType.Text);
        }

        /// <summary>
        /// Counts the job history.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <returns>The total number of job history rows.</returns>
        internal int JobHistoryCount(Guid jobId)
        {
            using var conn = GetSqlConnection();
            DynamicParameters param = new DynamicParameters();
            param.Add("@jobId", jobId);

            // First throws if the count query returns no row.
            var result = conn.Query<int>(SQL.JobHistoryCount, param, buffered: true, commandType: CommandType.Text).First();

            return result;
        }

        /// <summary>
        /// Gets the job history.
        /// </summary>
        /// <param name="jobId">The job identifier.</param>
        /// <param name="page">The page.</param>
        /// <param name="numberOfItems">Number of rows returned per request.</param>
        /// <returns></returns>
        internal List<Models.JobHistory> JobHistory(Guid jobId, int page, int numberOfItems)
        {
            using var conn = GetSqlConnection();
            DynamicParameters param = new DynamicParameters();
            param.Add("@jobId", jobId);
            // Paging is done by the statement. Page and numberOfItems go in unchanged, with no
            // range check here.
            param.Add("@page", page);
            param.Add("@numberOfItems", numberOfItems);

            var result = conn.Query<Models.JobHistory>(SQL.JobHistory, param, buffered: true, commandType: CommandType.Text).ToList();

            return result;
        }

        #endregion

    }
}
