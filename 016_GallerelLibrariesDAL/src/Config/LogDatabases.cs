#pragma warning disable CA2249 // Consider using 'string.Contains' instead of 'string.IndexOf'

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;
using Gallerel.Libraries.Model.Config;

using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Database Layer Class for LogDatabase.
/// </summary>
public class LogDatabases : DataAccess
{
    private const string SQLPROCGETDATABASESIZE = "SELECT total_size_mb = CAST(SUM(size) / 128 AS INT) FROM [{0}].[master].[sys].[master_files] WITH(NOWAIT) WHERE DB_NAME(database_id) = @databaseName OR @databaseName IS NULL GROUP BY database_id";

    /// <summary>
    /// Initializes a new instance of the <see cref="LogDatabases"/> class. 
    /// </summary>
    /// <param name="connectionString">ConnectionString for Database.</param>
    /// <param name="currentUser">Current user.</param>
    public LogDatabases(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Select All LogDatabases.
    /// </summary>
    /// <returns>A generic list of LogDatabase.</returns>
    public List<LogDatabase> SelectAll()
    {
        // Null parameters call the procedure with its defaults, which means no paging.
        return Query(null, @"cnfg_LogDatabases_SelectAll").ToList();
    }

    /// <summary>
    /// Select all LogDatabases.
    /// </summary>
    /// <param name="numberOfItems">Number of items to return, used for paging.</param>
    /// <param name="page">Page number, used for paging.</param>
    /// <param name="filter">Applies a Filter on the query.</param>
    /// <param name="orderBy">Sort the result</param>
    /// <returns>A list of LogDatabase</returns>
    public List<LogDatabase> SelectAll(int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@numberOfItems", numberOfItems);
        dynamicParameters.Add("@page", page);

        // An empty filter or a whitespace-only orderBy is left out, so the procedure uses its own
        // default instead of receiving an empty value.
        if (!string.IsNullOrEmpty(filter))
        {
            dynamicParameters.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            dynamicParameters.Add("@orderBy", orderBy);
        }

        return Query(dynamicParameters, @"cnfg_LogDatabases_SelectAll").ToList();
    }

    /// <summary>
    /// Select LogDatabases by Id.
    /// </summary>
    /// <param name="logDatabaseId">Logging Database</param>
    /// <returns>LogDatabase</returns>
    public LogDatabase SelectById(int logDatabaseId)
    {
        DynamicParameters parameters = new();
        parameters.Add("@logDatabaseId", logDatabaseId);
        // Returns null when no row matches the id.
        return Query(parameters, "cnfg_LogDatabases_SelectById").FirstOrDefault();
    }

    /// <summary>
    /// Verify that the Linked Server still is online.
    /// </summary>
    /// <param name="linkedServerName">The Linked Server name to verify</param>
    public void VerifyLinkedServer(string linkedServerName)
    {
        using DbConnection db = CreateConnection();

        DynamicParameters dynamicParameters = new();
        dynamicParameters.Add("@linkedServerName", linkedServerName);

        using TransactionScope ts = new(TransactionScopeOption.Required);

        _ = db.Execute(@"Log_LinkedServer_Verify", dynamicParameters, commandType: CommandType.StoredProcedure);

        ts.Complete();
    }

    /// <summary>
    /// Count method.
    /// Count all logDatabases.
    /// </summary>
    /// <param name="filter">Apply filter to SQL.</param>
    /// <returns>The number of LogDatabases for the filter.</returns>
    public int CountAll(string filter = "")
    {
        DynamicParameters dynamicParameters = new();

        if (!string.IsNullOrEmpty(filter))
        {
            dynamicParameters.Add("@filter", filter);
        }

        return Count(dynamicParameters, @"cnfg_LogDatabases_CountAll");
    }

    /// <summary>
    /// Delete a LogDatabase
    /// </summary>
    /// <param name="logDatabaseId"></param>
    /// <param name="correlationId">Correlation Id.</param>
    public virtual void Delete(int logDatabaseId, Guid correlationId)
    {
        using DbConnection db = CreateConnection();

        DynamicParameters dynamicParameters = new();
        dynamicParameters.Add("@logDatabaseId", logDatabaseId);
        // The current user and correlation id are passed through for auditing by the procedure.
        dynamicParameters.Add("@domainUser", currentUser);
        dynamicParameters.Add("@correlationId", correlationId);

        using TransactionScope ts = new(TransactionScopeOption.Required);

        _ = db.Execute("cnfg_LogDatabases_Delete",
                                            dynamicParameters,
                                            commandType: CommandType.StoredProcedure);

        ts.Complete();
    }

    /// <summary>
    /// Set the Database Recovery mode to FULL.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="correlationId">Correlation Id.</param>
    public virtual void SetRecoveryFull(LogDatabase logDatabase, Guid correlationId)
    {
        SetRecoveryMode(logDatabase, "FULL", correlationId);
    }

    /// <summary>
    /// Set the Database Recovery mode to SIMPLE.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="correlationId">Correlation Id.</param>
    public virtual void SetRecoverySimple(LogDatabase logDatabase, Guid correlationId)
    {
        SetRecoveryMode(logDatabase, "SIMPLE", correlationId);
    }

    /// <summary>
    /// The mode string is passed as given, and the two public wrappers only ever pass "FULL" or
    /// "SIMPLE".
    /// </summary>
    private void SetRecoveryMode(LogDatabase logDatabase, string mode, Guid correlationId)
    {
        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        dynamicParameters.Add("@recoveryMode", mode);
        dynamicParameters.Add("@correlationId", correlationId);
        dynamicParameters.Add("@domainUser", currentUser);

        using DbConnection db = CreateConnection();

        using TransactionScope scope = new(TransactionScopeOption.Required);

        // The recovery mode change gets a fixed 120 second timeout rather than the shared default.
        db.Execute("cnfg_LogDatabases_RecoveryMode",
                    dynamicParameters,
                    commandTimeout: 120,
                    commandType: CommandType.StoredProcedure);

        scope.Complete();
    }

    /// <summary>
    /// Backup a LogDatabase
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="backupDirectory">Directory to save the Backup</param>
    /// <param name="backupFilename">File name of backup</param>
    /// <param name="correlationId">Correlation Id.</param>
    /// <returns>Filepath</returns>
    public string Backup(LogDatabase logDatabase, string backupDirectory, string backupFilename, Guid correlationId)
    {
        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        dynamicParameters.Add("@backupDirectory", backupDirectory);
        dynamicParameters.Add("@backupFilename", backupFilename);
        dynamicParameters.Add("@correlationId", correlationId);
        dynamicParameters.Add("@domainUser", currentUser);

        using DbConnection db = CreateConnection();

        using TransactionScope scope = new(TransactionScopeOption.Required);

        // When doing backup before archive, the backup will take a long time. 
        IEnumerable<string> result = db.Query<string>("cnfg_LogDatabases_Backup", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure);
        // Complete is called before the result is read. The result is already buffered, so reading
        // it afterwards is not affected.
        scope.Complete();

        return result.First();
    }

    /// <summary>
    /// Backup Restore a LogDatabase
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="backupDirectory">Directory to save the Backup</param>
    /// <param name="backupFilename">File name of backup</param>
    /// <param name="correlationId">Correlation Id.</param>
    public void BackupRestore(LogDatabase logDatabase, string backupDirectory, string backupFilename, Guid correlationId)
    {
        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        dynamicParameters.Add("@backupDirectory", backupDirectory);
        dynamicParameters.Add("@backupFilename", backupFilename);
        dynamicParameters.Add("@correlationId", correlationId);
        dynamicParameters.Add("@domainUser", currentUser);

        using DbConnection db = CreateConnection();

        using TransactionScope scope = new(TransactionScopeOption.Required);

        // When doing backup before archive, the backup will take a long time. 
        db.Execute("cnfg_LogDatabases_BackupRestore", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure);
        scope.Complete();
    }

    /// <summary>
    /// Get Report values for a LogDatabase.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>LogDatabaseReport</returns>
    public LogDatabaseReport GetLogDatabaseReport(LogDatabase logDatabase)
    {
        // The five parts are queried one after another, each on its own connection. An exception
        // in any part, such as the server report's Single(), fails the whole report.
        var report = new LogDatabaseReport
        {
            Server = GetLogDatabaseReportServer(logDatabase),
            Information = GetLogDatabaseReportInformation(logDatabase),
            Backups = GetLogDatabaseReportBackups(logDatabase),
            Indexes = GetLogDatabaseReportIndexes(logDatabase),
            EventCount = GetLogDatabaseReportEventCount(logDatabase),
        };

        return report;
    }

    /// <summary>
    /// Get report on LogDatabase Indexes
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public List<LogDatabaseReportIndex> GetLogDatabaseReportIndexes(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        using DbConnection db = CreateConnection();

        var result = db.Query<LogDatabaseReportIndex>("cnfg_LogDatabases_Report_Indexes", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure);

        return result.ToList();
    }

    /// <summary>
    /// Get report on LogDatabase Backup
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public List<LogDatabaseReportBackup> GetLogDatabaseReportBackups(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        using DbConnection db = CreateConnection();

        var result = db.Query<LogDatabaseReportBackup>("cnfg_LogDatabases_Report_Backup", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure);

        return result.ToList();
    }

    /// <summary>
    /// Get Log Database Report event count.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public List<LogDatabaseReportEventCount> GetLogDatabaseReportEventCount(LogDatabase logDatabase)
    {
        var dynamicParameters = DefaultParameters(logDatabase);

        LogDatabaseReportEventCount currentEventCount;

        List<LogDatabaseReportEventCount> result = [];

        using (var db = CreateConnection())
        {
            currentEventCount = null;

            // Each row is split at "MessageTypeId": the columns before it fill the event count and
            // the rest fill its MessageType. The list is built inside the map callback, so the
            // value Dapper returns is discarded.
            _ = db.Query<LogDatabaseReportEventCount, MessageType, LogDatabaseReportEventCount>("cnfg_LogDatabases_Report_EventCount",
                (ec, mt) =>
                {
                    currentEventCount = ec;

                    currentEventCount.MessageType = mt;

                    result.Add(currentEventCount);

                    return currentEventCount;
                }, dynamicParameters, splitOn: "MessageTypeId",
                        commandTimeout: 10 * 60,
                        commandType: CommandType.StoredProcedure);
        }

        return result;
    }

    /// <summary>
    /// get report on LogDatabase information
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public LogDatabaseReportInformation GetLogDatabaseReportInformation(LogDatabase logDatabase)
    {
        LogDatabaseReportInformation currentInformation = null;

        DynamicParameters dynamicParameters = DefaultParameters(logDatabase);

        using DbConnection db = CreateConnection();

        // Both lookups use FirstOrDefault, so a missing row leaves the matching report fields at
        // their defaults rather than throwing.
        LogDatabaseReportInformation size = db.Query<LogDatabaseReportInformation>("cnfg_LogDatabases_Report_Size", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure).FirstOrDefault();

        // The time procedure is keyed by id and not by server and database name, so it needs its
        // own parameter set.
        DynamicParameters dynamicParametersByLocation = new DynamicParameters();
        dynamicParametersByLocation.Add("@logDatabaseId", logDatabase.LogDatabaseId);

        LogDatabaseReportInformation time = db.Query<LogDatabaseReportInformation>("cnfg_LogDatabases_Report_Time", dynamicParametersByLocation,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure).FirstOrDefault();

        // The multi-map query returns one row per database file, with the columns from "Name"
        // onward bound to the file. The first row becomes the report object and takes the size and
        // time values. Each row, the first included, then adds its file to that same object.
        _ = db.Query<LogDatabaseReportInformation, LogDatabaseReportFile, LogDatabaseReportInformation>("cnfg_LogDatabases_Report_Information",
                (i, f) =>
                {
                    if (currentInformation == null)
                    {
                        currentInformation = i;

                        if (size != null)
                        {
                            currentInformation.Size = size.Size;
                            currentInformation.SpaceUsed = size.SpaceUsed;
                            currentInformation.SizeToSplitDatabaseOn = size.SizeToSplitDatabaseOn;
                        }

                        if (time != null)
                        {
                            currentInformation.StartDate = time.StartDate;
                            currentInformation.EndDate = time.EndDate;
                            currentInformation.Days = time.Days;
                            currentInformation.DaysToSplitDatabaseOn = time.DaysToSplitDatabaseOn;
                        }

                        currentInformation.Files = [];
                    }

                    currentInformation.Files.Add(f);
                    return currentInformation;
                }, dynamicParameters, splitOn: "Name",
                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                        commandType: CommandType.StoredProcedure);

        // Stays null when the information procedure returns no rows, even if the size or time
        // queries returned values.
        return currentInformation;
    }

    /// <summary>
    /// Get report on Log Database server.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public LogDatabaseReportServer GetLogDatabaseReportServer(LogDatabase logDatabase)
    {
        // The server report is keyed by server only, so the database name is not passed.
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@logServerName", logDatabase.Server);

        using DbConnection db = CreateConnection();

        var result = db.Query<LogDatabaseReportServer>("cnfg_LogDatabases_Report_Server", dynamicParameters,
                                                        commandTimeout: DataAccess.DefaultCommandTimeoutSeconds,
                                                        commandType: CommandType.StoredProcedure);

        // Single() requires the procedure to return exactly one row for the server and throws
        // otherwise.
        return result.Single();
    }

    private static DynamicParameters DefaultParameters(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@logServerName", logDatabase.Server);
        dynamicParameters.Add("@logDatabaseName", logDatabase.Database);

        return dynamicParameters;
    }

    /// <summary>
    /// Get Properties for Log Database.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public virtual List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase)
    {
        const string procedure = @"cnfg_Admin_Report";

        // These are raw SqlParameter objects typed as VarChar, because the adapter path below
        // builds a SqlCommand directly rather than going through Dapper.
        List<global::Microsoft.Data.SqlClient.SqlParameter> sqlParameter = [];

        global::Microsoft.Data.SqlClient.SqlParameter parameter1 =
            new("@server", System.Data.SqlDbType.VarChar) { Value = logDatabase.Server };
        global::Microsoft.Data.SqlClient.SqlParameter parameter2 =
            new("@database", System.Data.SqlDbType.VarChar) { Value = logDatabase.Database };

        sqlParameter.Add(parameter1);
        sqlParameter.Add(parameter2);

        DataSet ds = new();

        using (DbConnection db = CreateConnection())
        {
            using global::Microsoft.Data.SqlClient.SqlDataAdapter dataAdapter =
                new((global::Microsoft.Data.SqlClient.SqlCommand)GetSqlCommand(AsSqlConnection(db), procedure, sqlParameter));
            try
            {
                // Fill loads every result set of the procedure as a separate table.
                dataAdapter.Fill(ds);
            }
            catch (Exception exception)
            {
                List<KeyValuePair<string, string>> info = [];

                info.Add(new KeyValuePair<string, string>("Failed to retrieve properties for Log Database.", exception.ToString()));

                return info;
            }
        }

        // When the fill returned nothing, the result is an empty list, not null.
        if (global::Gallerel.Libraries.Common.Data.DataSet.HasData(ds))
        {
            return ExtractLogDatabaseInformationFromReportDatabase(ds);
        }

        return [];
    }

    /// <summary>
    /// The result flattens every table, row and column into column-name/value pairs in order.
    /// Column names repeat across rows, so the same key can appear more than once. A DBNull value
    /// becomes an empty string through interpolation.
    /// </summary>
    private List<KeyValuePair<string, string>> ExtractLogDatabaseInformationFromReportDatabase(DataSet ds)
    {
        List<KeyValuePair<string, string>> result = [];

        foreach (DataTable dt in ds.Tables)
        {
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    result.Add(new KeyValuePair<string, string>(column.ColumnName, $"{row[column]}"));
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Insert LogDatabase.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="correlationId">Correlation Id.</param>
    /// <returns> LogDatabase</returns>
    public LogDatabase Insert(LogDatabase logDatabase, Guid correlationId)
    {
        DynamicParameters dynamicParameters = CreateDefaultInsertUpdateParameters(logDatabase, correlationId);

        dynamicParameters.Add("@startDate", logDatabase.StartDate);

        // @endDate is sent only when it is not before StartDate. A default EndDate of
        // DateTime.MinValue therefore omits the parameter.
        if (logDatabase.EndDate >= logDatabase.StartDate)
        {
            dynamicParameters.Add("@endDate", logDatabase.EndDate);
        }

        LogDatabase inserted = null;

        using TransactionScope ts = new(TransactionScopeOption.Required);

        // FirstOrDefault returns null when the procedure returns no row.
        inserted = Query(dynamicParameters, @"cnfg_LogDatabases_Insert").FirstOrDefault();

        ts.Complete();

        return inserted;
    }

    /// <summary>
    /// Update LogDatabase.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="correlationId">Correlation Id.</param>
    /// <returns>LogDatabase</returns>
    public LogDatabase Update(LogDatabase logDatabase, Guid correlationId)
    {
        DynamicParameters dynamicParameters = CreateDefaultInsertUpdateParameters(logDatabase, correlationId);

        dynamicParameters.Add("@logDatabaseId", logDatabase.LogDatabaseId);

        using TransactionScope ts = new(TransactionScopeOption.Required);

        // The parameter is overwritten with the row returned by the procedure, so the caller gets
        // the stored values, or null if no row came back.
        logDatabase = Query(dynamicParameters, @"cnfg_LogDatabases_Update").FirstOrDefault();

        ts.Complete();

        return logDatabase;
    }

    private DynamicParameters CreateDefaultInsertUpdateParameters(LogDatabase logDatabase, Guid correlationId)
    {
        DynamicParameters dynamicParameters = new();

        // A null IsCloudServer is sent as false, so the procedure always receives a value.
        if (logDatabase.IsCloudServer.HasValue)
        {
            dynamicParameters.Add("@isCloudServer", logDatabase.IsCloudServer.Value);
        }
        else
        {
            dynamicParameters.Add("@isCloudServer", false);
        }

        dynamicParameters.Add("@host", logDatabase.Host);
        // The full server name comes from GetFullServerName, not from Server, while Host is sent
        // separately.
        dynamicParameters.Add("@serverName", logDatabase.GetFullServerName());
        dynamicParameters.Add("@isRemoteServer", logDatabase.IsRemoteServer);
        dynamicParameters.Add("@isReadOnly", logDatabase.IsReadOnly);
        dynamicParameters.Add("@databaseName", logDatabase.Database);
        dynamicParameters.Add("@description", logDatabase.Description);
        dynamicParameters.Add("@domainUser", currentUser);
        dynamicParameters.Add("@correlationId", correlationId);
        dynamicParameters.Add("@connectionString", logDatabase.ConnectionString);

        return dynamicParameters;
    }

    /// <summary>
    /// Check if database is available for LogDatabase.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>True if available, false if not.</returns>
    public virtual bool CheckAvailability(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@serverName", logDatabase.Server);
        dynamicParameters.Add("@databaseName", logDatabase.Database);

        // Any failure, including a connection failure, is written to Trace and reported as false
        // instead of being thrown.
        try
        {
            using var db = CreateConnection();

            _ = db.Query<string>("cnfg_LogDatabases_CheckAvailability", dynamicParameters, commandType: CommandType.StoredProcedure);

            return true;
        }
        catch (Exception e)
        {
            Trace.WriteLine(e.ToString());
            return false;
        }
    }

    /// <summary>
    /// Check if LogDatabase is created on SQL Server.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>True if it exists, False if it does not exist.</returns>
    public bool CheckAvailabilityOnCreate(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@serverName", logDatabase.Server);
        dynamicParameters.Add("@databaseName", logDatabase.Database);

        // Unlike CheckAvailability, this rethrows, so the caller sees the reason the database is
        // not reachable. A normal return always means true.
        try
        {
            using var db = CreateConnection();

            _ = db.Query<string>("cnfg_LogDatabases_CheckAvailability", dynamicParameters, commandType: CommandType.StoredProcedure);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Get Archive Time from selected LogDatabase. Sets the Start and EndDate
    /// values in the LogDatabase.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>LogDatabase</returns>
    public LogDatabase SelectArchiveTime(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@serverName", logDatabase.Server);
        dynamicParameters.Add("@databaseName", logDatabase.Database);

        // FirstOrDefault can yield null here, and the next line then throws a
        // NullReferenceException when the procedure returns no row.
        LogDatabase result = Query(dynamicParameters, @"cnfg_LogDatabases_ArchiveTime").FirstOrDefault();

        // The stored dates come back as DateTimeKind.Unspecified and are marked as UTC without any
        // conversion. MinValue is left alone because it marks a missing date.
        if (result.StartDate != DateTime.MinValue)
        {
            result.StartDate = DateTime.SpecifyKind(result.StartDate, DateTimeKind.Utc);
        }

        if (result.EndDate != DateTime.MinValue)
        {
            result.EndDate = DateTime.SpecifyKind(result.EndDate, DateTimeKind.Utc);
        }

        return result;
    }

    /// <summary>
    /// Shrink LogDatabase
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public void Shrink(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@logServerName", logDatabase.Server);
        dynamicParameters.Add("@logDatabaseName", logDatabase.Database);

        // This procedure takes longer than the default time used in the DataAccess layer.
        ExecuteWithLongTimeout(dynamicParameters, @"cnfg_LogDatabases_Shrink");
    }

    /// <summary>
    /// Reorganize Indexes for LogDatabase
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>Number of Pages Defragmentated</returns>
    public int IndexesReorganize(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@logServerName", logDatabase.Server);
        dynamicParameters.Add("@logDatabaseName", logDatabase.Database);

        // This procedure takes longer than the default time used in the DataAccess layer.
        return CountWithLongTimeout(dynamicParameters, @"cnfg_LogDatabases_IndexesReorganize");
    }

    /// <summary>
    /// Get Size of LogDatabase in Megabyte(MB).
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    public int SizeInMegabyte(LogDatabase logDatabase)
    {
        using DbConnection db = CreateConnection();

        DynamicParameters dynamicParameters = new();
        dynamicParameters.Add("@databaseName", logDatabase.Database);

        // Any closing bracket in the server name is doubled so the name stays inside the [..]
        // quoting of the four-part name. For example, a name of a]b becomes a]]b.
        string serverName = logDatabase.Server?.Replace("]", "]]");

        // NOTE: Do NOT refactor to standard stored procedure, this is due to the fact that LINKED SERVER not are supported!
        return db.Query<int>(string.Format(SQLPROCGETDATABASESIZE, serverName), dynamicParameters,
                                commandTimeout: 0,
                                commandType: CommandType.Text).Single();
    }

    /// <summary>
    /// Check consistency for LogDatabase
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <returns>Returns True if LogDatabase is CONSISTENT</returns>
    public bool CheckConsistency(LogDatabase logDatabase)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@serverName", logDatabase.Server);
        dynamicParameters.Add("@databaseName", logDatabase.Database);

        using DbConnection db = CreateConnection();
        // Any problem reported by the procedure surfaces as an exception. A normal return always
        // means true.
        db.Query<string>("cnfg_LogDatabases_CheckConsistency", dynamicParameters, commandType: CommandType.StoredProcedure);
        return true;
    }

    /// <summary>
    /// Execute Query.
    /// </summary>
    /// <param name="dynamicParameters">DynamicParameters</param>
    /// <param name="procedureName">Name of Stored Procedure to execute.</param>
    /// <returns>List of LogDatabase.</returns>
    protected IEnumerable<LogDatabase> Query(DynamicParameters dynamicParameters, String procedureName)
    {
        using DbConnection db = CreateConnection();
        // Dapper buffers the rows by default, so the enumerable is already filled before the
        // connection is disposed.
        return db.Query<LogDatabase>(procedureName, dynamicParameters, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Grant Services Access to Log Database.
    /// </summary>
    /// <param name="logDatabase">Logging Database</param>
    /// <param name="serviceUser">Name of User</param>
    /// <param name="role">Role to use.</param>
    /// <param name="correlationId">Correlation Id.</param>
    public void GrantServicesAccess(LogDatabase logDatabase, string serviceUser, string role, Guid correlationId)
    {
        DynamicParameters dynamicParameters = new();

        dynamicParameters.Add("@serverName", logDatabase.Server);
        dynamicParameters.Add("@databaseName", logDatabase.Database);
        dynamicParameters.Add("@databaseUser", serviceUser);
        dynamicParameters.Add("@role", role);
        dynamicParameters.Add("@correlationId", correlationId);
        dynamicParameters.Add("@domainUser", currentUser);

        using DbConnection db = CreateConnection();
        // This runs outside a TransactionScope, unlike the other write operations.
        _ = db.Execute("cnfg_LogDatabases_GrantAccess", dynamicParameters, commandType: CommandType.StoredProcedure);
    }

    /// <summary>
    /// Select the Active LogDatabase.
    /// </summary>
    /// <returns>LogDatabase which Active is True</returns>
    public LogDatabase SelectActive()
    {
        // Returns null when no database is active.
        return Query(null, @"cnfg_LogDatabases_SelectActive").FirstOrDefault();
    }

    /// <summary>
    /// Select all none Active LogDatabases.
    /// </summary>
    /// <param name="includeReadOnly">Control if filter shall include databases with IsReadOnly True</param>
    /// <returns>List of LogDatabases.</returns>
    public List<LogDatabase> SelectAllNoneActive(bool includeReadOnly)
    {
        DynamicParameters dynamicParameters = new();
        dynamicParameters.Add("@includeReadOnly", includeReadOnly);

        return Query(dynamicParameters, @"cnfg_LogDatabases_SelectAllNoneActive").ToList();
    }
}
