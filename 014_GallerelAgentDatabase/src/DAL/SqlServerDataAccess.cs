/*
 * Runs SQL Server monitoring and SQL Server Agent statements through Dapper and maps the rows onto
 * plain result types. Every public method opens its own connection through GetSqlConnection, runs
 * a statement from CommandsAndStatements.SQL as text, materializes the rows, and disposes the
 * connection inside a using block. Besides the logger and the base-class connection string, no
 * state is shared between calls. Lists are turned into List<T> before the connection closes, so
 * nothing reads from a disposed connection. One method goes beyond a single mapped query:
 * QuerySqlDatabaseState folds joined database and file rows into one object per database.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Agent.Database.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Agent.Database.DAL;

public class SqlServerDataAccess : BaseConnectionDataAccess
{
    /// <summary>
    /// Set only by the logger constructor; an instance built with a connection string leaves it
    /// null.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<SqlServerDataAccess> _logger;

    public SqlServerDataAccess(string connectionString) : base(connectionString)
    {

    }
    /// <summary>
    /// Passes an empty connection string to the base. Calls that rely on the instance string, such
    /// as the internal GetDatabaseState overload, then reach the parameterless GetSqlConnection
    /// fallback.
    /// </summary>
    public SqlServerDataAccess(Microsoft.Extensions.Logging.ILogger<SqlServerDataAccess> logger) : base(string.Empty)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// The query runs buffered and is copied with ToList inside the using block, so every row is
    /// read before the connection is disposed.
    /// </summary>
    private List<T> QueryBasicList<T>(string connectionString, string sql)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString))
        {
            return SqlMapper.Query<T>(sqlConnection, sql, (object)null, (IDbTransaction)null, true, new int?(), new CommandType?(CommandType.Text)).ToList<T>();
        }
    }

    /// <summary>
    /// A null or empty argument defers to the parameterless overload; otherwise a new connection is
    /// opened here. The caller owns it and must dispose it. Open throws if the server cannot be
    /// reached.
    /// </summary>
    private SqlConnection GetSqlConnection(string connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
            return this.GetSqlConnection();
        SqlConnection sqlConnection = new SqlConnection(connectionString);
        sqlConnection.Open();
        return sqlConnection;
    }

    public List<BackupState> ListBackups(string connectionString)
    {
        return this.QueryBasicList<BackupState>(connectionString, CommandsAndStatements.SQL.ListBackupsState);
    }

    /// <summary>
    /// When no row matches, an empty BackupState is returned instead of null, so callers never get
    /// null from this method.
    /// </summary>
    public BackupState GetBackupLastTaken(
      string connectionString,
      string databaseName,
      int? commandTimeout = null)
    {
        DynamicParameters dynamicParameters = new DynamicParameters();
        dynamicParameters.Add("@databaseName", (object)databaseName, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString))
        {
            BackupState backupState = SqlMapper.Query<BackupState>((IDbConnection)sqlConnection, CommandsAndStatements.SQL.GetBackupLastTaken, (object)dynamicParameters, (IDbTransaction)null, true, commandTimeout, new CommandType?(CommandType.Text)).FirstOrDefault<BackupState>();
            if (backupState == null)
                return new BackupState();
            // TimeZone counts 15-minute units and a null value counts as 0. Example: TimeZone 4
            // gives 60 minutes, so 10:00 becomes 09:00, since the offset is subtracted.
            short timeZone = backupState.TimeZone.GetValueOrDefault();
            int num = 15;
            int timeZoneMinutes = timeZone * num;
            if (backupState.LastBackupDateTime.HasValue)
                backupState.LastBackupDateTime = new System.DateTime?(backupState.LastBackupDateTime.Value.AddMinutes((double)(timeZoneMinutes * -1)));
            return backupState;
        }
    }

    public List<ServiceState> ListServices(string connectionString)
    {
        return this.QueryBasicList<ServiceState>(connectionString, CommandsAndStatements.SQL.ListServicesState);
    }

    public List<SPIDLock> ListBlockedProcesses(string connectionString)
    {
        return this.QueryBasicList<SPIDLock>(connectionString, CommandsAndStatements.SQL.ListBlockings);
    }

    /// <summary>
    /// Gets the maximum wait time of lock (in seconds) of all waiting/blocked sessions.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <returns></returns>
    public int? GetMaxLockWaitTime(string connectionString)
    {
        // FirstOrDefault on int? yields null when the query returns no row, as well as when the
        // row's value is null.
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString))
        {
            return SqlMapper.Query<int?>((IDbConnection)sqlConnection, CommandsAndStatements.SQL.GetMaxLockWaitTime, (object)null, (IDbTransaction)null, true, new int?(), new CommandType?(CommandType.Text)).FirstOrDefault<int?>();
        }
    }

    /// <summary>
    /// Terminates a process.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="spid">The session ID (spid).</param>
    public void TerminateServiceProcess(string connectionString, int spid)
    {
        // Bounds the value to 1..32767. Because spid is an int, the text later interpolated into
        // KILL can only be a decimal number in that range.
        if (spid <= 0 || spid > 32767)
        {
            throw new ArgumentOutOfRangeException(nameof(spid), "SPID must be between 1 and 32767");
        }

        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString))
        {
            // First check if the session exists and is alive
            var sessionExists = SqlMapper.QuerySingleOrDefault<int?>(
                sqlConnection,
                "SELECT session_id FROM sys.dm_exec_sessions WHERE session_id = @spid",
                new { spid }
            );

            // QuerySingleOrDefault gives null when no session row exists, so a missing session is
            // reported here as InvalidOperationException before KILL is ever sent.
            if (!sessionExists.HasValue)
            {
                throw new InvalidOperationException($"Session with SPID {spid} does not exist");
            }

            // Runs on the same open connection right after the existence check; the session can
            // still end in between.
            SqlMapper.Execute(
                sqlConnection,
                $"KILL {spid}", // KILL doesn't support parameters in SQL Server
                commandType: CommandType.Text
            );
        }
    }

    public List<SqlDatabaseState> ListDatabases(string connectionString)
    {
        return QuerySqlDatabaseState(connectionString, CommandsAndStatements.SQL.ListDatabasesState);
    }

    /// <summary>
    /// SingleOrDefault returns null when no database row comes back and throws if the grouped
    /// result holds more than one database.
    /// </summary>
    public SqlDatabaseState GetDatabaseState(string connectionString, string databaseName, int? commandTimeout = null)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@databaseName", databaseName);

        return QuerySqlDatabaseState(connectionString, CommandsAndStatements.SQL.GetDatabaseState, parameters, commandTimeout)
            .SingleOrDefault();
    }

    /// <summary>
    /// Uses the instance's own connection string; with the logger constructor that string is empty,
    /// so the connection comes from the parameterless fallback.
    /// </summary>
    internal SqlDatabaseState GetDatabaseState(string databaseName, int? commandTimeout = null)
    {
        return GetDatabaseState(this.connectionString, databaseName, commandTimeout);
    }

    /// <summary>
    /// Multi-maps each joined row into a database part and a file part, split at the FileId column.
    /// Consecutive rows with the same DatabaseId are merged into one object. The SQL must return
    /// each database's rows next to each other, or a database appears twice. Example: rows
    /// (db1,fileA), (db1,fileB), (db2,no file) give two entries: db1 with two files, and db2 with
    /// its Files left as mapped.
    /// </summary>
    private List<SqlDatabaseState> QuerySqlDatabaseState(
    string connectionString,
    string query,
    DynamicParameters? parameters = null,
    int? commandTimeout = null)
    {
        var result = new List<SqlDatabaseState>();
        SqlDatabaseState currentDatabase = null;

        using (SqlConnection sqlConnection = GetSqlConnection(connectionString))
        {
            // The mapper's return value is discarded; results build up in the closure through
            // currentDatabase and result. That only happens while ToList forces enumeration.
            sqlConnection.Query<SqlDatabaseState, DatabaseFileSize, SqlDatabaseState>(
                query,
                (db, file) =>
                {
                    if (currentDatabase == null || currentDatabase.DatabaseId != db.DatabaseId)
                    {
                        currentDatabase = db;
                        result.Add(currentDatabase);
                    }

                    if (file != null)
                    {
                        // Files is created only when a first file row arrives for that database.
                        currentDatabase.Files ??= [];
                        currentDatabase.Files.Add(file);
                    }
                    return db;
                },
                parameters,
                splitOn: "FileId", // Must match your SQL column name
                commandTimeout: commandTimeout,
                commandType: CommandType.Text
            ).ToList(); // Need to execute the query

            return result;
        }
    }

    /// <summary>
    /// Returns all jobs reported by the ListJobs statement, copied into a list before the
    /// connection closes.
    /// </summary>
    public List<JobState> GetJobs(string connectionString)
    {
        using (SqlConnection sqlConnection = GetSqlConnection(connectionString)) // Open SQL Connection
        {
            return SqlMapper.Query<JobState>(sqlConnection, CommandsAndStatements.SQL.ListJobs, (object?)null, (IDbTransaction?)null, true, (int?)null, new CommandType?(CommandType.Text)).ToList<JobState>(); // Return a List of Jobs from the SQL Server agent
        }
    }

    public List<FailedJobDetails> GetFailedRunDetails(string connectionString)
    {
        using (SqlConnection sqlConnection = GetSqlConnection(connectionString)) // Open SQL Connection
        {
            return SqlMapper.Query<FailedJobDetails>(
                sqlConnection,
                CommandsAndStatements.SQL.ListFailedJobDetails,
                (object?)null, (IDbTransaction?)null, true, (int?)null,
                new CommandType?(CommandType.Text)).ToList<FailedJobDetails>(); // Return a List of failed job runs from the SQL Server agent
        }
    }

    /// <summary>
    /// A null or empty list returns an empty result without opening a connection. This check also
    /// keeps the seedless Aggregate below from throwing on an empty sequence.
    /// </summary>
    public List<JobConsecutiveFails> GetNumberOfConsecutiveFails(string connectionString, List<JobState> failedJobsToGetHistoryFor)
    {
        if (failedJobsToGetHistoryFor == null || failedJobsToGetHistoryFor.Count == 0)
        {
            return new List<JobConsecutiveFails>();
        }

        // Empty job IDs are not allowed
        foreach (var fj in failedJobsToGetHistoryFor)
        {
            if (fj.JobId == Guid.Empty)
            {
                throw new ArgumentException("Invalid JobId: empty GUID not allowed", nameof(failedJobsToGetHistoryFor));
            }
        }

        // Builds a row-value list for the {0} placeholder. Example: two jobs give "('id1'),
        // ('id2')", each id in hyphenated D format. That format holds only hex digits and hyphens,
        // so no quote can enter the text.
        string parameters = failedJobsToGetHistoryFor.Select(fj => $"('{fj.JobId:D}')").Aggregate((a, b) => a + ", " + b);

        using (SqlConnection sqlConnection = GetSqlConnection(connectionString)) // Open SQL Connection
        {
            return SqlMapper.Query<JobConsecutiveFails>(
                sqlConnection,
                string.Format(CommandsAndStatements.SQL.NumberOfConsecutiveFails, parameters),
                (object?)null, (IDbTransaction?)null, true, (int?)null,
                new CommandType?(CommandType.Text)).ToList<JobConsecutiveFails>(); // Return the number of consecutive fails per job from the SQL Server agent
        }
    }

    /// <summary>
    /// FirstOrDefault&lt;Guid&gt; returns Guid.Empty when no job has that name, so callers must
    /// check for it instead of null.
    /// </summary>
    public Guid GetJobId(string connectionString, string jobName)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobName", (object)jobName, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<Guid>(sqlConnection, CommandsAndStatements.SQL.GetJobId, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).FirstOrDefault<Guid>(); // Return Job ID from SQL Server agent
        }
    }

    /// <summary>
    /// Returns null when no job matches the name.
    /// </summary>
    public JobDetails GetJobDetails(string connectionString, string jobName)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobName", (object)jobName, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<JobDetails>(sqlConnection, CommandsAndStatements.SQL.GetJobDetails, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).FirstOrDefault<JobDetails>(); // Return Job details from SQL Server agent
        }
    }

    /// <summary>
    /// Returns an empty list when the job has no schedules; date parsing on each JobScheduleDb
    /// waits until its properties are read.
    /// </summary>
    public List<JobScheduleDb> GetJobSchedules(string connectionString, Guid jobId)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<JobScheduleDb>(sqlConnection, CommandsAndStatements.SQL.GetJobSchedules, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).ToList<JobScheduleDb>(); // Return Job schedule details from SQL Server agent
        }
    }

    public List<JobStepDb> GetJobSteps(string connectionString, Guid jobId)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<JobStepDb>(sqlConnection, CommandsAndStatements.SQL.GetJobSteps, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).ToList<JobStepDb>(); // Return Job step details from SQL Server agent
        }
    }

    /// <summary>
    /// First throws InvalidOperationException if the statement returns no row, unlike the
    /// FirstOrDefault lookups above.
    /// </summary>
    public int JobHistoryCount(string connectionString, Guid jobId)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<int>(sqlConnection, CommandsAndStatements.SQL.JobHistoryCount, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).First<int>(); // Return Job history count from SQL Server agent
        }
    }

    /// <summary>
    /// page and numberOfItems go to the statement unchanged; no range check happens here.
    /// </summary>
    public List<JobHistory> JobHistory(string connectionString, Guid jobId, int page, int numberOfItems)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());
            dynamicParameters.Add("@page", (object)page, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());
            dynamicParameters.Add("@numberOfItems", (object)numberOfItems, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            return SqlMapper.Query<JobHistory>(sqlConnection, CommandsAndStatements.SQL.JobHistory, (object)dynamicParameters, (IDbTransaction?)null, true, new int?(), new CommandType?(CommandType.Text)).ToList<JobHistory>(); // Return Job history from SQL Server agent
        }
    }

    /// <summary>
    /// Takes the job id as a string, not a Guid; the affected-row count from Execute is ignored.
    /// </summary>
    public void StartJobAtStep(string connectionString, string jobId, string jobStep)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());
            dynamicParameters.Add("@stepName", (object)jobStep, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            SqlMapper.Execute((IDbConnection)sqlConnection, CommandsAndStatements.SQL.StartJobAtStep, (object)dynamicParameters, (IDbTransaction)null, new int?(), new CommandType?(CommandType.Text)); // Start job at a specified step
        }
    }

    /// <summary>
    /// Same pattern as StartJobAtStep, but with no step name parameter.
    /// </summary>
    public void StartJob(string connectionString, string jobId)
    {
        using (SqlConnection sqlConnection = this.GetSqlConnection(connectionString)) // Open SQL Connection
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("@jobId", (object)jobId, new DbType?(), new ParameterDirection?(), new int?(), new byte?(), new byte?());

            SqlMapper.Execute((IDbConnection)sqlConnection, CommandsAndStatements.SQL.StartJob, (object)dynamicParameters, (IDbTransaction)null, new int?(), new CommandType?(CommandType.Text));  // Start job
        }
    }
}
