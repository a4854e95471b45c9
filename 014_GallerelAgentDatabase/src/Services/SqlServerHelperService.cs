/*
 * Collects monitoring and administrative data from SQL Server instances. This covers SSIS catalog
 * executions and their messages, instance properties and configuration, SQL Agent jobs and
 * settings, the error log, lock waits and whether a connection can be reached. Most methods open
 * their own SqlConnection from the passed settings and run one command, with SQL text either
 * written inline or loaded by name through GetSqlStatement. They map reader rows into view models,
 * close the connection, and usually log and rethrow on failure. SQLInstanceDetails chains several
 * Get methods that fill one shared SqlInstanceViewModel, so the order of those calls matters.
 * Server info lookups share a static 60-second cache across every instance of the service.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Database.DAL;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Sql;
using LazyCache;
using Npgsql;
using System.Data;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// Provides helper methods for retrieving information from SQL Server databases and related services.
/// </summary>
public class SqlServerHelperService
{
    #region Private Fields

    /// <summary>
    /// Logger used for the debug, information, warning and error entries that most methods write
    /// before they return or rethrow.
    /// </summary>
    private readonly ILogger<SqlServerHelperService> _logger;
    /// <summary>
    /// Injected data access used by ListDatabases, ListBackups, ListServices, GetJobs,
    /// GetMaxLockWaitTime and SQLAgentDetails. ExecuteSqlStatementAsync and GetSSISStateAsync build
    /// their own data access objects instead.
    /// </summary>
    private readonly SqlServerDataAccess _sqlServerDataAccess;

    /// <summary>
    /// Static, so every instance of this service in the process reads and fills the same cache.
    /// Only GetServerInfo uses it, keyed by a hash of the connection string.
    /// </summary>
    private static readonly LazyCache.IAppCache _serverInfoCache = new LazyCache.CachingService();

    /// <summary>
    /// Lifetime in seconds of each GetServerInfo cache entry. After 60 seconds, the next call for
    /// the same connection string runs GetServerInfoInternal again.
    /// </summary>
    private const int DefaultCacheTimeSeconds = 60;

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerHelperService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="sqlServerDataAccess">The SQL Server data access instance.</param>
    public SqlServerHelperService(ILogger<SqlServerHelperService> logger, SqlServerDataAccess sqlServerDataAccess)
    {
        _logger = logger;
        _sqlServerDataAccess = sqlServerDataAccess;
    }

    #endregion

    #region Private Helper Methods

    /// <summary>
    /// Gets an open SQL connection.
    /// </summary>
    /// <param name="connectionString">Connection string.</param>
    /// <returns>An open <see cref="SqlConnection"/>.</returns>
    private static SqlConnection GetSqlConnection(string connectionString)
    {
        // The connection is opened before it is returned, so callers receive a live connection and
        // own its disposal through their using block. If Open fails, the exception reaches the
        // caller and no connection is handed out.
        var conn = new SqlConnection(connectionString);
        conn.Open();

        return conn;
    }

    #endregion

    #region SSIS Methods

    /// <summary>
    /// Tries the parse SSIS names.
    /// </summary>
    /// <param name="applicationName">Name of the application.</param>
    /// <param name="configruationName">Name of the configruation.</param>
    /// <param name="folderName">Name of the folder.</param>
    /// <param name="projectName">Name of the project.</param>
    /// <returns></returns>
    public bool TryParseSSISNames(string applicationName, out string configruationName, out string folderName, out string projectName)
    {
        // Parse'r applicationName = $"{xml/config-header/configSection/ProjectGroup/UpdateConfigurationSet/@ConfigurationSetName}/{dbFile.FolderName}/{dbFile.Name}";

        var match = Regex.Match(applicationName, @"^(.*)\/(.*)\/(.*)$");
        // The first group is greedy, so only the last two slashes split the name. For example,
        // "A/B/C/D" yields configuration "A/B", folder "C" and project "D". A name with fewer than
        // two slashes fails the match. Empty segments are allowed, so "//" succeeds with three
        // empty strings.
        if (match.Success)
        {
            configruationName  = match.Groups[1].Value;
            folderName          = match.Groups[2].Value;
            projectName         = match.Groups[3].Value;

            return true;
        }

        // On failure all three out values are null. Callers must test the boolean result before
        // using the strings.
        configruationName = null;
        folderName = null;
        projectName = null;

        return false;
    }

    /// <summary>
    /// SSIS Package Event Messages.
    /// </summary>
    /// <param name="connection">SQL Server connection settings.</param>
    /// <param name="operationId">Operation ID for the SSIS package execution.</param>
    /// <param name="page">Page number for pagination (default: 1).</param>
    /// <param name="numberOfItems">Number of items per page (default: 20).</param>
    /// <returns>List of SSIS event messages.</returns>
    public List<SSISMessageViewModel> SSISPackageEventMessages(SqlServerSettings connection, long operationId, int page = 1, int numberOfItems = 20)
    {
        // Rows are appended in the order the loaded query returns them. An empty list means the
        // requested page held no messages for that operation.
        var messages = new List<SSISMessageViewModel>();

        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // The statement text is loaded by file-style name. Paging happens inside that
                // query through @page and @numberOfItems, so page 1 with the default 20 items asks
                // it for its first twenty rows.
                cmd.CommandText = GetSqlStatement("SSIS_EventMessages.sql");
                cmd.CommandType = CommandType.Text;

                // Each parameter is added with an explicit SQL type and then given its value. The
                // name must match the placeholder used in the loaded statement.
                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt);
                cmd.Parameters["@operation_id"].Value = operationId;

                cmd.Parameters.Add("@page", SqlDbType.Int);
                cmd.Parameters["@page"].Value = page;

                cmd.Parameters.Add("@numberOfItems", SqlDbType.Int);
                cmd.Parameters["@numberOfItems"].Value = numberOfItems;

                // The connection opens only after the command and its parameters are built. The
                // try/finally that follows starts right after the open, so the close in finally
                // covers every failure from execution onward.
                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The "as long?" and "as int?" conversions turn DBNull into null. The
                            // direct casts to short and long throw if those columns are NULL or of
                            // another type. ToString on a DBNull value gives an empty string.
                            // GetDateTimeOffset needs message_time to be a datetimeoffset column.
                            var item = new SSISMessageViewModel
                            {
                                EventMessageId = reader["event_message_id"] as long?,
                                MessageType = (short)reader["message_type"],
                                OperationId = (long)reader["operation_id"],
                                MessageTime = reader.GetDateTimeOffset(reader.GetOrdinal("message_time")),
                                MessageSourceName = reader["message_source_name"].ToString(),
                                Message = reader["message"].ToString(),
                                SubcomponentName = reader["subcomponent_name"].ToString(),
                                ExecutionPath = reader["execution_path"].ToString(),
                                MessageCode = reader["message_code"] as int?
                            };

                            // Add the package execution message to the list.
                            messages.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged with the operation id and connection name and then
                    // rethrown unchanged. Callers therefore still receive the original exception
                    // and stack.
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SSIS event messages for operation {OperationId} on connection '{ConnectionName}'", operationId, connection.Name);

                    throw;
                }
                finally
                {
                    // Closing in finally returns the connection to the pool even when the reader
                    // throws. The surrounding using block then disposes it.
                    conn.Close();
                }
            }
        }

        return messages;
    }

    /// <summary>
    /// Gets the count of SSIS package event messages for a specific operation.
    /// </summary>
    /// <param name="connection">SQL Server connection settings</param>
    /// <param name="operationId">Operation ID for the SSIS package execution</param>
    /// <returns>Total number of event messages for this operation</returns>
    public int SSISPackageEventMessagesCount(SqlServerSettings connection, long operationId)
    {
        // The initial zero is replaced by the scalar result. It stays zero only if the execution
        // throws, and in that case the exception is rethrown anyway.
        var count = 0;

        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_EventMessagesCount.sql");
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt);
                cmd.Parameters["@operation_id"].Value = operationId;

                conn.Open();
                try
                {
                    // ExecuteScalar returns the first column of the first row. The direct cast to
                    // int means a bigint, NULL or missing result throws, and that error lands in
                    // the catch below.
                    count = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SSIS event messages count for operation {OperationId} on connection '{ConnectionName}'", operationId, connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Get all @folder_name.
    /// </summary>
    /// <param name="folderName"></param>
    /// <param name="projectName"></param>
    /// <param name="filters"></param>
    /// <param name="connection"></param>
    /// <param name="page">Page number for pagination</param>
    /// <param name="numberOfItems">Number of items per page</param>
    /// <returns></returns>
    public List<SSISHistory> SSISPackageExecutions(string folderName, string projectName, SSISViewExecutionsFilterSettings filters, SqlServerSettings connection, int page = 1, int numberOfItems = 20)
    {
        // Holds one SSISHistory per execution id. The list stays empty when no execution matches
        // the folder, project and filters.
        var ssisPackageHistories = new List<SSISHistory>();
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutions.sql");
                cmd.CommandType = CommandType.Text;

                // Folder and project are passed as given. Each optional filter below is sent as
                // DBNull when its value is null, so the query receives NULL for filters that are
                // not set.
                cmd.Parameters.Add("@folder_name", SqlDbType.VarChar);
                cmd.Parameters["@folder_name"].Value = folderName;

                cmd.Parameters.Add("@project_name", SqlDbType.VarChar);
                cmd.Parameters["@project_name"].Value = projectName;

                cmd.Parameters.Add("@package_name", SqlDbType.VarChar);
                // Casting to object lets the null-coalescing operator pick DBNull.Value when
                // PackageName is null. The same pattern is used for the machine name and both
                // dates.
                cmd.Parameters["@package_name"].Value = (object)filters.PackageName ?? DBNull.Value;

                cmd.Parameters.Add("@machine_name", SqlDbType.VarChar);
                cmd.Parameters["@machine_name"].Value = (object)filters.MachineName ?? DBNull.Value;

                cmd.Parameters.Add("@status", SqlDbType.Int);
                // Status is converted to int only when it has a value. Both branches of the
                // conditional are boxed to object, which lets an int and DBNull share one
                // expression.
                cmd.Parameters["@status"].Value = filters.Status.HasValue ? (int)filters.Status : DBNull.Value;

                cmd.Parameters.Add("@datetime_from", SqlDbType.DateTimeOffset);
                cmd.Parameters["@datetime_from"].Value = (object)filters.DateTimeFrom ?? DBNull.Value;

                cmd.Parameters.Add("@datetime_to", SqlDbType.DateTimeOffset);
                cmd.Parameters["@datetime_to"].Value = (object)filters.DateTimeTo ?? DBNull.Value;

                // Pagination parameters
                cmd.Parameters.Add("@page", SqlDbType.Int);
                // Page numbers start at 1 by the default value. Page and size are only forwarded,
                // and the query does the slicing.
                cmd.Parameters["@page"].Value = page;

                cmd.Parameters.Add("@numberOfItems", SqlDbType.Int);
                cmd.Parameters["@numberOfItems"].Value = numberOfItems;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Tracks the entry built from the previous row, so that consecutive rows
                        // with the same execution id fold into one result.
                        SSISHistory ssisPackageHistory = null;

                        while (reader.Read())
                        {
                            // A direct cast, so a NULL execution_id throws and ends the whole
                            // read.
                            long executionId = (long)reader["execution_id"];

                            // Start the new object
                            if (ssisPackageHistory == null || ssisPackageHistory?.ExecutionId != executionId)
                            {
                                // A new entry starts only when the execution id differs from the
                                // previous row's id. Later rows with the same id are skipped.
                                // Grouping therefore depends on the query returning rows of one
                                // execution next to each other: ids A, A, B, A produce three
                                // entries, with A listed twice. The casts from GetDateTime to
                                // DateTimeOffset apply the local time zone offset, because the
                                // reader returns an unspecified DateTime kind.
                                ssisPackageHistory = new SSISHistory
                                {
                                    ExecutionId = executionId,
                                    Status = (int)reader["status"],
                                    FolderName = (string)reader["folder_name"],
                                    ProjectName = (string)reader["project_name"],
                                    PackageName = (string)reader["package_name"],
                                    StartTime = (DateTimeOffset)reader.GetDateTime(reader.GetOrdinal("start_time")),
                                    EndTime = !reader.IsDBNull(reader.GetOrdinal("end_time")) ?
                                                     (DateTimeOffset)reader.GetDateTime(reader.GetOrdinal("end_time")) : DateTimeOffset.MinValue,
                                    Machine = (string)reader["machine_name"],
                                    ExecutedCount = (int)reader["executed_count"]
                                };

                                // Duration is EndTime minus StartTime in milliseconds. A start at
                                // 10:00:00 and an end at 10:00:05 give 5000. When end_time is
                                // NULL, EndTime is DateTimeOffset.MinValue, so that entry's
                                // duration comes out as a large negative number.
                                ssisPackageHistory.Duration = (ssisPackageHistory.EndTime - ssisPackageHistory.StartTime).TotalMilliseconds;

                                // Add the package history to the list.
                                ssisPackageHistories.Add(ssisPackageHistory);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catch does not log. Instead it wraps any failure in an
                    // InvalidOperationException naming the query file and keeps the original
                    // exception as the inner exception.
                    throw new InvalidOperationException("Error while executing : 'SSIS_PackageExecutions.sql' ", ex);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return ssisPackageHistories;
    }

    /// <summary>
    /// Gets the count of SSIS package execution overview for a specific execution ID.
    /// </summary>
    /// <param name="connection">SQL Server connection settings</param>
    /// <param name="operationId">Execution ID for the SSIS package execution</param>
    /// <returns>Total number of executables for this execution</returns>
    public int SSISPackageExecutionOverviewCount(SqlServerSettings connection, long operationId)
    {
        // Reported as zero only when the query itself returns zero. Execution errors are logged
        // and rethrown below.
        var count = 0;

        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutionOverviewCount.sql");
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt);
                cmd.Parameters["@operation_id"].Value = operationId;

                conn.Open();
                try
                {
                    // The scalar must be an int. A NULL or bigint result makes the cast throw into
                    // the catch.
                    count = (int)cmd.ExecuteScalar();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SSIS execution overview count for operation {OperationId} on connection '{ConnectionName}'", operationId, connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Gets the execution overview of a specific SSIS package execution, showing each executable with its event messages.
    /// </summary>
    /// <param name="connection">SQL Server connection settings</param>
    /// <param name="operationId">Execution id for the SSIS package execution</param>
    /// <param name="page">Page number for pagination (default: 1)</param>
    /// <param name="numberOfItems">Number of items per page (default: 20)</param>
    /// <returns>Execution overview rows with executable details and related messages</returns>
    public List<SSISOverviewViewModel> SSISPackageExecutionOverview(SqlServerSettings connection, long operationId, int page = 1, int numberOfItems = 20)
    {
        // Rows without an executable id are dropped below. A page can therefore hold fewer than
        // numberOfItems entries even when later pages still have data.
        var overviewItems = new List<SSISOverviewViewModel>();

        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutionOverview.sql");
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@operation_id", SqlDbType.BigInt);
                cmd.Parameters["@operation_id"].Value = operationId;

                cmd.Parameters.Add("@page", SqlDbType.Int);
                cmd.Parameters["@page"].Value = page;

                cmd.Parameters.Add("@numberOfItems", SqlDbType.Int);
                cmd.Parameters["@numberOfItems"].Value = numberOfItems;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long executionId = (long)reader["execution_id"];
                            // The "as long?" conversion yields null for DBNull, and the check
                            // below relies on that null to skip the row.
                            long? executableId = reader["executable_id"] as long?;

                            // Skip rows without an executable id.
                            if (!executableId.HasValue)
                            {
                                continue;
                            }

                            // The remaining columns use direct casts, so a NULL in any of them
                            // throws. execution_duration must be an int, execution_result a
                            // smallint, and start_time a datetimeoffset.
                            var overviewItem = new SSISOverviewViewModel
                            {
                                ExecutionId = executionId,
                                ExecutableId = executableId.Value,
                                PackageName = (string)reader["package_name"],
                                ExecutionPath = (string)reader["execution_path"],
                                ExecutableName = (string)reader["executable_name"],
                                ExecutionDuration = (int)reader["execution_duration"],
                                ExecutionResult = (short)reader["execution_result"],
                                StartTime = reader.GetDateTimeOffset(reader.GetOrdinal("start_time"))
                            };

                            overviewItems.Add(overviewItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SSIS execution overview for operation {OperationId} on connection '{ConnectionName}'", operationId, connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return overviewItems;
    }

    /// <summary>
    /// Gets the count of SSIS package executions filtered by folder, project, package name, and date range.
    /// </summary>
    /// <param name="folderName">SSIS folder name to filter</param>
    /// <param name="projectName">SSIS project name to filter</param>
    /// <param name="filters">Filter settings containing package name, datetime range, and status</param>
    /// <param name="connection">SQL Server connection settings</param>
    /// <returns>Total count of matching executions</returns>
    public long SSISPackageExecutionsCount(string folderName, string projectName, SSISViewExecutionsFilterSettings filters, SqlServerSettings connection)
    {
        // Stays zero if the query returns no row.
        long count = 0;
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = GetSqlStatement("SSIS_PackageExecutionsCount.sql");
                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@folder_name", SqlDbType.VarChar);
                cmd.Parameters["@folder_name"].Value = folderName;

                cmd.Parameters.Add("@project_name", SqlDbType.VarChar);
                cmd.Parameters["@project_name"].Value = projectName;

                cmd.Parameters.Add("@package_name", SqlDbType.VarChar);
                cmd.Parameters["@package_name"].Value = (object)filters.PackageName ?? DBNull.Value;

                cmd.Parameters.Add("@machine_name", SqlDbType.VarChar);
                cmd.Parameters["@machine_name"].Value = (object)filters.MachineName ?? DBNull.Value;

                cmd.Parameters.Add("@status", SqlDbType.Int);
                cmd.Parameters["@status"].Value = filters.Status.HasValue ? (int)filters.Status : DBNull.Value;

                cmd.Parameters.Add("@datetime_from", SqlDbType.DateTime2);
                cmd.Parameters["@datetime_from"].Value = (object)filters.DateTimeFrom ?? DBNull.Value;

                cmd.Parameters.Add("@datetime_to", SqlDbType.DateTime2);
                cmd.Parameters["@datetime_to"].Value = (object)filters.DateTimeTo ?? DBNull.Value;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Each row overwrites the count, so with several rows the first column of
                        // the last row wins. GetInt32 requires an int column, and the value is
                        // widened to the long return type.
                        while (reader.Read())
                        {
                            count = reader.GetInt32(0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SSIS package executions count for folder '{FolderName}' project '{ProjectName}' on connection '{ConnectionName}'", folderName, projectName, connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return count;
    }

    #endregion

    #region SQL Server Instance Methods

    /// <summary>
    /// SQLs the instance details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns></returns>
    public SqlInstanceViewModel SQLInstanceDetails(SqlServerSettings connection)
    {
        // Starts as null. GetSQLServerProperties creates the object, and every later call writes
        // fields into that same instance.
        SqlInstanceViewModel details = null;

        // Must run first, because the following methods write into details without creating it. If
        // the properties query returns no row, details stays null and the next call throws a
        // NullReferenceException.
        details = GetSQLServerProperties(connection, details);

        // Eight of these calls open their own connection and run one query each. The Always On
        // check goes through MicrosoftSqlServerManager instead. An exception from any step stops
        // the chain and reaches the caller with the object only partly filled.
        GetSQLServerVersionDetails(connection, details);

        GetSQLServerConfigurationDetails(connection, details);
        GetSQLServerDirectoryRoot(connection, details);
        GetSQLServerBackupConfigurationDetails(connection, details);
        GetSQLServerDataFoldersDetails(connection, details);
        GetSQLServerAuditConfigurationDetails(connection, details);
        GetSQLServerProxyDetails(connection, details);
        GetSQLServerAlwaysOnDetails(connection, details);

        return details;
    }


    /// <summary>
    /// Gets the SQL server properties.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    /// <returns></returns>
    public SqlInstanceViewModel GetSQLServerProperties(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // Instance-level properties come from the statement loaded by name. That statement
                // must return the column names read below.
                cmd.CommandText = GetSqlStatement("SQLInstanceDetails.sql");

                cmd.CommandType = CommandType.Text;
                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row replaces details with a new object and discards the
                            // instance passed in. With several rows only the last survives; with
                            // none, the passed-in value is returned as it was.
                            details = new SqlInstanceViewModel
                            {
                                ServerName = reader.GetString("ServerName"),
                                Product = reader.GetString("Edition"),
                                ServerCollation = reader.GetString("Collation"),
                                IsClustered = Convert.ToBoolean(reader["IsClustered"]),
                                IsXTPSupported = Convert.ToBoolean(reader["IsXTPSupported"]),
                                ProductLevel = reader.GetString("ProductLevel")
                            };

                            // FilestreamShareName is written into the nested Configuration object
                            // after construction rather than in the initializer. GetString throws
                            // if the column is NULL.
                            details.Configuration.FilestreamShareName = reader.GetString("FilestreamShareName");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server properties for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        return details;
    }



    /// <summary>
    /// Gets the SQL statement.
    /// </summary>
    /// <param name="sqlStatement">The SQL statement.</param>
    /// <returns></returns>
    public string GetSqlStatement(string sqlStatement)
    {
        // Passes a file-style name such as "SSIS_EventMessages.sql" through to
        // SQL.GetSqlStatement. Every .sql statement this class loads goes through this method.
        return SQL.GetSqlStatement(sqlStatement);
    }

    /// <summary>
    /// Gets the SQL server version details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    /// <returns></returns>
    public void GetSQLServerVersionDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // A batch whose first statement is a procedure name runs that procedure without
                // EXEC, so CommandType.Text works here. xp_msver returns one row per property,
                // with Name, Internal_Value and Character_Value columns.
                cmd.CommandText = "xp_msver";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only the six names below are read, and any other row is ignored. The
                            // switch compares names case-sensitively, so a differently cased name
                            // would also be skipped.
                            switch ((string)reader["Name"])
                            {
                                case "WindowsVersion":
                                    // The Windows version string from Character_Value is prefixed
                                    // with fixed text to form the operating system description.
                                    details.OperatingSystem = $"Microsoft Windows NT {(string)reader["Character_Value"]}";
                                    break;
                                case "Platform":
                                    details.Platform = reader.GetString("Character_Value");
                                    break;
                                case "ProductVersion":
                                    details.Version = reader.GetString("Character_Value");
                                    break;
                                case "Language":
                                    details.Language = reader.GetString("Character_Value");
                                    break;
                                case "PhysicalMemory":
                                    // Memory keeps the raw Internal_Value formatted as text, with
                                    // no unit conversion applied.
                                    details.Memory = $"{reader["Internal_Value"]}";
                                    break;
                                case "ProcessorCount":
                                    // The cast requires Internal_Value to arrive as an int; any
                                    // other type throws into the catch.
                                    details.Processors = (int)reader["Internal_Value"];
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server version details for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Gets the sql server always on details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerAlwaysOnDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        // Availability group lookup is delegated to the manager built from the same connection
        // string.
        var mssMngr = new MicrosoftSqlServerManager(connection.ConnectionString);

        var avg = mssMngr.GetAvailabilityGroup();
        // HADR is reported as enabled whenever any availability group object comes back, and as
        // disabled when the result is null.
        details.IsHADREnabled = (avg != null);
    }

    /// <summary>
    /// Gets the SQL server proxy details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerProxyDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
				// The script counts the proxy credential to derive IsEnabled, and substitutes an
				// empty string when no identity exists. Because of that substitution the WHERE
				// clause holds and a single row comes back. With no credential the result is
				// IsEnabled 0 and WindowsAccount empty. Any count of 1 or more casts to bit 1.
				cmd.CommandText = @"		 

declare @SysAdminOnly int
set @SysAdminOnly = (select count(*) from sys.credentials c where c.name = N'##xp_cmdshell_proxy_account##')
			 
declare @account_name nvarchar(4000)
set @account_name = (select top 1 credential_identity from sys.credentials c where c.name = N'##xp_cmdshell_proxy_account##')
if (@account_name is null)
begin
  set @account_name=N''
end
			
SELECT
CAST(@SysAdminOnly AS bit) AS [IsEnabled],
@account_name AS [WindowsAccount]
WHERE
(@account_name is not null)";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Convert.ToBoolean turns the bit into true or false. With the single
                            // row the script returns, both Security fields are assigned once.
                            details.Security.IsProxyEnabled = Convert.ToBoolean(reader["IsEnabled"]);
                            details.Security.ProxyWindowsAccount = reader.GetString("WindowsAccount");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server proxy details for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Gets the SQL server audit configuration details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerAuditConfigurationDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // xp_loginconfig returns name and config_value pairs. Only the "audit level" and
                // "login mode" rows are used.
                cmd.CommandText = "EXEC [master].[sys].[xp_loginconfig]";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            switch ((string)reader["name"])
                            {
                                case "audit level":
                                    // The value is lowercased before matching, so "Failure" and
                                    // "failure" both set the failed-logins flag. Each case sets
                                    // one flag to true and leaves the others unchanged. An
                                    // unrecognised value sets none of them.
                                    switch (reader.GetString("config_value").ToLower())
                                    {
                                        case "none":
                                            details.Security.LoginAuditNone = true;
                                            break;
                                        case "success":
                                            details.Security.LoginAuditSuccessfulLoginsOnly = true;
                                            break;
                                        case "failure":
                                            details.Security.LoginAuditFailedLoginsOnly = true;
                                            break;
                                        case "all":
                                            details.Security.LoginAuditBothFailedAndSuccessfulLogins = true;
                                            break;
                                    }
                                    break;
                                case "login mode":
                                    // Any login mode containing "mixed" counts as mixed mode. For
                                    // example, "Mixed" yields false and "Windows NT
                                    // Authentication" yields true.
                                    details.Security.IsWindowsAuthenticationModeOnly = !reader.GetString("config_value").ToLower().Contains("mixed");
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server audit configuration for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Gets the SQL server data folders details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerDataFoldersDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // The files of the master database are listed by logical name. The two names
                // matched below supply the data folder and the log folder.
                cmd.CommandText = "SELECT [Name], [physical_name] as [Folder] from [master].[sys].[database_files]";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The match on the logical name is exact and case-sensitive; files
                            // with other names are ignored.
                            switch ((string)reader["Name"])
                            {
                                case "master":
                                    // GetDirectoryName drops the file name from the physical path,
                                    // so "D:\Data\master.mdf" becomes "D:\Data".
                                    details.DatabaseSettings.DataFolder = System.IO.Path.GetDirectoryName(reader.GetString("Folder"));
                                    break;
                                case "mastlog":
                                    details.DatabaseSettings.LogFolder = System.IO.Path.GetDirectoryName(reader.GetString("Folder"));
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server data folders for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Gets the SQL server backup configuration details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerBackupConfigurationDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // The backup directory is read from the instance's registry key through
                // xp_instance_regread into an output variable. That variable is then selected as a
                // one-column row named BackupFolder.
                cmd.CommandText = @"DECLARE @backupFolder NVARCHAR(100)   
EXEC [master]..xp_instance_regread @rootkey = 'HKEY_LOCAL_MACHINE', @key = 'Software\Microsoft\MSSQLServer\MSSQLServer',  @value_name = 'BackupDirectory', @BackupDirectory = @backupFolder OUTPUT ;   
SELECT @backupFolder AS [BackupFolder]";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                // This method has no catch block, so a failure here propagates to
                // SQLInstanceDetails without being logged by this class.
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString throws when the registry value is missing and the column comes
                        // back NULL.
                        details.DatabaseSettings.BackupFolder = reader.GetString("BackupFolder");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Gets the SQL server directory root.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerDirectoryRoot(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // Follows the same pattern as the backup folder: SQLPath under the Setup key is
                // read into @SmoRoot and returned as DirectoryRoot.
                cmd.CommandText = @"DECLARE @SmoRoot NVARCHAR(512)
        EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'SOFTWARE\Microsoft\MSSQLServer\Setup', N'SQLPath', @SmoRoot OUTPUT
        SELECT @SmoRoot as [DirectoryRoot]";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetString throws if the registry read produced NULL, and that error
                            // is logged and rethrown below.
                            details.RootDirectory = reader.GetString("DirectoryRoot");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server directory root for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    /// <summary>
    /// Gets the SQL server configuration details.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="details">The details.</param>
    public void GetSQLServerConfigurationDetails(SqlServerSettings connection, SqlInstanceViewModel details)
    {
        using (var conn = new SqlConnection(connection.ConnectionString))
        {
            using (SqlCommand cmd = conn.CreateCommand())
            {
                // sys.configurations holds one row per server option. The code reads value_in_use,
                // the value currently in effect, rather than the configured value column.
                cmd.CommandText = "SELECT * FROM [master].[sys].[configurations] ORDER BY Name";

                cmd.CommandType = CommandType.Text;

                conn.Open();
                try
                {
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Option names must match exactly, including case and the unit in
                            // brackets. Options not listed are skipped.
                            switch ((string)reader["Name"])
                            {
                                case "max server memory (MB)":
                                    // value_in_use is a sql_variant. The direct int cast works
                                    // only while the stored value is an int, and otherwise throws
                                    // into the catch.
                                    details.Configuration.MaxServerMemoryMB = (int)reader["value_in_use"];
                                    break;
                                case "min server memory (MB)":
                                    details.Configuration.MinServerMemoryMB = (int)reader["value_in_use"];
                                    break;
                                case "index create memory (KB)":
                                    details.Configuration.IndexCreationKB = (int)reader["value_in_use"];
                                    break;
                                case "min memory per query (KB)":
                                    details.Configuration.IndexMemoryPerQueryKB = (int)reader["value_in_use"];
                                    break;
                                case "cost threshold for parallelism":
                                    details.Configuration.CostThresholdForParallelism = (int)reader["value_in_use"];
                                    break;
                                case "locks":
                                    details.Configuration.Locks = (int)reader["value_in_use"];
                                    break;
                                case "max degree of parallelism":
                                    details.Configuration.MaxDegreeOfParallelism = (int)reader["value_in_use"];
                                    break;
                                case "query wait (s)":
                                    details.Configuration.QueryWaits = (int)reader["value_in_use"];
                                    break;
                                case "network packet size (B)":
                                    details.Configuration.NetworkPacketSizeB = (int)reader["value_in_use"];
                                    break;
                                case "remote login timeout (s)":
                                    details.Configuration.RemoteLoginTimeoutS = (int)reader["value_in_use"];
                                    break;
                                case "nested triggers":
                                    // Convert.ToBoolean maps 0 to false and any other number to
                                    // true.
                                    details.Configuration.AllowTriggersToFireOthers = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "blocked process threshold (s)":
                                    details.Configuration.BlockedProcessThresholdS = (int)reader["value_in_use"];
                                    break;
                                case "cursor threshold":
                                    details.Configuration.CursorThreshold = (int)reader["value_in_use"];
                                    break;
                                case "default full-text language":
                                    details.Configuration.DefaultFullTextLanguage = (int)reader["value_in_use"];
                                    break;
                                case "default language":
                                    details.Configuration.DefaultLanguageId = (int)reader["value_in_use"];
                                    break;
                                case "max text repl size (B)":
                                    details.Configuration.MaxTextReplSizeB = (int)reader["value_in_use"];
                                    break;
                                case "optimize for ad hoc workloads":
                                    details.Configuration.OptimizeForAdHocWorkloads = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "scan for startup procs":
                                    details.Configuration.ScanForStartupProcs = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "two digit year cutoff":
                                    details.Configuration.TwoDigitYearCutoff = (int)reader["value_in_use"];
                                    break;
                                case "filestream access level":
                                    // The three access levels are turned into readable text. Any
                                    // other value leaves FilestreamAccessLevel as it was.
                                    switch ((int)reader["value_in_use"])
                                    {
                                        case 0:
                                            details.Configuration.FilestreamAccessLevel = "Disabled";
                                            break;
                                        case 1:
                                            details.Configuration.FilestreamAccessLevel = "Transact-SQL access enabled";
                                            break;
                                        case 2:
                                            details.Configuration.FilestreamAccessLevel = "Full access enabled";
                                            break;
                                    }
                                    break;
                                case "contained database authentication":
                                    details.Configuration.ContainedDatabaseAuthentication = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "common criteria compliance enabled":
                                    // Security-related options are written into details.Security
                                    // rather than Configuration.
                                    details.Security.CommonCriteriaComplianceEnabled = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "c2 audit mode":
                                    details.Security.C2AuditMode = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "cross db ownership chaining":
                                    details.Security.CrossDbOwnershipChaining = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "fill factor (%)":
                                    // The options from here to the end of the switch are written
                                    // into details.DatabaseSettings.
                                    details.DatabaseSettings.FillFactor = (int)reader["value_in_use"];
                                    break;
                                case "recovery interval (min)":
                                    details.DatabaseSettings.RecoveryInterval = (int)reader["value_in_use"];
                                    break;
                                case "backup compression default":
                                    details.DatabaseSettings.CompressBackup = Convert.ToBoolean(reader["value_in_use"]);
                                    break;
                                case "media retention":
                                    details.DatabaseSettings.MediaRetention = (int)reader["value_in_use"];
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Server configuration details for connection '{ConnectionName}'", connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Checks and determines the Availability of the resource.
    /// </summary>
    /// <returns></returns>
    public virtual async Task<(bool IsAvailable, string LogText)> CheckAvailabilityAsync(SqlServerSettings connection)
    {
        // Only reachability is tested. The result pairs a flag with text that explains a failure.
        _logger.LogDebug("SqlServerHelperService: Checking availability for connection '{ConnectionName}'", connection.Name);

        // Prefix used only for exceptions that are not SqlException; SQL errors get their text
        // from GetSQLExceptionResourceStatus instead.
        var msg = $"There was a problem establishing the SQL connection to: '{connection.Name}'";
        var isAvailable = false;
        string logText = string.Empty;

        try
        {
            // Only opening the connection is tested, and no query runs. The await using statement
            // disposes the connection when the try block ends.
            await using var conn = new SqlConnection(connection.ConnectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            isAvailable = true;
            _logger.LogInformation("SqlServerHelperService: Connection '{ConnectionName}' is available", connection.Name);
        }
        catch (SqlException sqlEx)
        {
            // The status code this call returns is discarded. Only its composed log text is kept
            // and handed back to the caller.
            GetSQLExceptionResourceStatus(sqlEx, out logText);
            isAvailable = false;
            _logger.LogError(sqlEx, "SqlServerHelperService: Failed to connect to '{ConnectionName}'. SQL Error: {ErrorMessage}", connection.Name, logText);
        }
        catch (Exception ex)
        {
            isAvailable = false;
            _logger.LogError(ex, "SqlServerHelperService: Failed to connect to '{ConnectionName}'. Error: {ErrorMessage}", connection.Name, ex.Message);
            // For example, a timeout on connection "Prod" produces "There was a problem
            // establishing the SQL connection to: 'Prod'. Exception: '<message>'".
            logText = msg + ". Exception: '" + ex.Message + "'";
        }

        // On success LogText stays empty. No exception escapes this method.
        return (IsAvailable: isAvailable, LogText : logText);
    }

    /// <summary>
    /// Gets the server information for the connection.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns>
    /// The server, database and processing host of the connection.
    /// </returns>
    public DatabaseConnection GetServerInfo(ConnectionBase connection)
    {
        // A null connection or a blank connection string returns an empty DatabaseConnection
        // without touching the cache or the server.
        if (string.IsNullOrWhiteSpace(connection?.ConnectionString))
        {
            return new DatabaseConnection();
        }

        // Cache key combines connection string hash to ensure uniqueness across different connections
        var cacheKey = $"ServerInfo_{connection.ConnectionString.GetHashCode()}";

        // Get or create cached server info with 60 second TTL
        var result = _serverInfoCache.GetOrAdd(cacheKey, () =>
        {
            // The factory runs only when no live entry exists for the key. Its result is then
            // reused for 60 seconds, so a changed host name or a recovered error can show up to
            // that long after the fact. Equal connection strings share one entry, because the key
            // comes from the string's hash code.
            return GetServerInfoInternal(connection);
        }, TimeSpan.FromSeconds(DefaultCacheTimeSeconds));

        return result;
    }

    /// <summary>
    /// Reads server and database from the connection string. For SQL Server it also asks the server
    /// for its own name. Errors are written into the result fields as text rather than thrown.
    /// </summary>
    private DatabaseConnection GetServerInfoInternal(ConnectionBase connection)
    {
        var result = new DatabaseConnection();

        try
        {
            if (!string.IsNullOrWhiteSpace(connection.ConnectionString))
            {
                // The provider is detected by the runtime class name. Only a type named exactly
                // PostgreSqlSettings takes the Npgsql path, and every other type is parsed as a
                // SQL Server connection string.
                if (connection.GetType().Name == "PostgreSqlSettings")
                {
                    var builder = new NpgsqlConnectionStringBuilder(connection.ConnectionString);
                    // Host and Database may be null in the Npgsql builder, so they are turned into
                    // empty strings. ProcessingHost is not set on this path.
                    result.Server = builder.Host ?? string.Empty;
                    result.Database = builder.Database ?? string.Empty;
                }
                else
                {
                    // A malformed SQL Server connection string throws here, and the outer catch
                    // records its message in Server.
                    var builder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    result.Server = builder.DataSource;
                    result.Database = builder.InitialCatalog;

                    // Try to get the actual SQL Server instance name
                    try
                    {
                        // Failures from this point on, such as an unreachable server, are caught
                        // by the inner catch. Server and Database keep the values parsed from the
                        // string.
                        using (var conn = GetSqlConnection(connection.ConnectionString))
                        {
                            using (SqlCommand cmd = conn.CreateCommand())
                            {
                                // @@ServerName is the name the instance reports for itself. It can
                                // differ from the Data Source used to connect.
                                cmd.CommandText = "SELECT @@ServerName";
                                cmd.CommandType = CommandType.Text;

                                using (SqlDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        result.ProcessingHost = reader.GetString(0);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "SqlServerHelperService: Failed to get processing host for connection");
                        // The exception message takes the place of the host name, so the failure
                        // is visible in the cached result for the cache lifetime.
                        result.ProcessingHost = ex.Message;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerHelperService: Failed to get server info");
            // The message is stored in Server; Database and ProcessingHost keep whatever was
            // already set.
            result.Server = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Returnerar alla databaser på SQL Server instansen.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <returns></returns>
    public virtual List<SqlDatabaseState> ListDatabases(string connectionString)
    {
        // Forwards the connection string to the injected data access object unchanged.
        return _sqlServerDataAccess.ListDatabases(connectionString);
    }

    /// <summary>
    /// Hämtar en lista på alla utförda databasbackuper på SQL Server instansen.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <returns></returns>
    public virtual List<BackupState> ListBackups(string connectionString)
    {
        return _sqlServerDataAccess.ListBackups(connectionString);
    }

    /// <summary>
    /// Executes the SQL statement.
    /// </summary>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="sqlStatement">The SQL statement.</param>
    /// <returns>
    /// SqlStatementResult.
    /// </returns>
    public async Task<SqlStatementResult> ExecuteSqlStatementAsync(string connectionString, SqlStatement sqlStatement, SqlMonitoringStatement monitoringStatement)
    {
        // A new SqlServerDataAccess is built from the connection string on every call rather than
        // using the injected instance.
        var sqlServerDataAccess = new SqlServerDataAccess(connectionString);
        var result = await sqlServerDataAccess.ExecuteSqlStatementAsync(sqlStatement, monitoringStatement);
        return result;
    }

    /// <summary>
    /// Lists the services on the SQL Server host.
    /// </summary>
    /// <returns></returns>
    public List<ServiceState> ListServices(string connectionString)
    {
        // Forwards to the injected data access. SQLAgentDetails also calls the same data access
        // method to decide whether the agent service is running.
        return _sqlServerDataAccess.ListServices(connectionString);
    }

    /// <summary>
    /// Gets the SQL Agent Job names.
    /// </summary>
    /// <returns></returns>
    public virtual (List<JobState> Jobs, bool HasErrorDuringProccessing) GetJobs(SqlServerSettings connection)
    {
        _logger.LogDebug("SqlServerHelperService: Getting SQL Agent jobs for connection '{ConnectionName}'", connection.Name);

        // Set to true when anything inside the try fails. The jobs list then holds whatever was
        // retrieved before the failure, which is empty if GetJobs itself threw.
        var hasErrorDuringProccessing = false;
        var jobs = new List<JobState>();

        try
        {
            jobs = _sqlServerDataAccess.GetJobs(connection.ConnectionString);
            _logger.LogDebug("SqlServerHelperService: Retrieved {JobCount} jobs for connection '{ConnectionName}'", jobs.Count, connection.Name);

            // Only configured jobs with a positive NumberOfAllowedFails need consecutive-failure
            // counts. Jobs whose setting is 0 are left out.
            var specificJobsWithFailThresholds = connection.Job.SpecificJobs
                .Where(js => js.NumberOfAllowedFails > 0)
                .ToList();

            if (specificJobsWithFailThresholds.Count > 0)
            {
                // Job names are compared ignoring case, so a setting "NightlyLoad" matches a job
                // named "nightlyload".
                var allowedFailJobNames = new HashSet<string>(specificJobsWithFailThresholds.Select(js => js.JobName), StringComparer.OrdinalIgnoreCase);

                // Only jobs whose last run failed are checked. If five jobs have thresholds but
                // only two last failed, only those two are sent to the consecutive-failure query.
                var failedJobsWithThresholds = jobs
                    .Where(j => j.LastRunStatus == JobStatus.Failed && allowedFailJobNames.Contains(j.Name))
                    .ToList();

                if (failedJobsWithThresholds.Count > 0)
                {
                    _logger.LogDebug("SqlServerHelperService: Checking consecutive fails for {FailedJobCount} failed jobs in connection '{ConnectionName}'", failedJobsWithThresholds.Count, connection.Name);

                    // A single call covers all selected jobs, instead of one query per job.
                    var numberOfConsecutiveFails = _sqlServerDataAccess.GetNumberOfConsecutiveFails(connection.ConnectionString, failedJobsWithThresholds);

                    foreach (var job in failedJobsWithThresholds)
                    {
                        // Each job takes the entry with its JobId. A job missing from the result
                        // gets FirstOrDefault's default value.
                        job.ConsecutiveFails = numberOfConsecutiveFails.FirstOrDefault(f => f.JobId == job.JobId);
                    }
                }
            }

            _logger.LogInformation("SqlServerHelperService: Successfully retrieved jobs for connection '{ConnectionName}'", connection.Name);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerHelperService: Error getting jobs for connection '{ConnectionName}'", connection.Name);
            hasErrorDuringProccessing = true;
        }

        // Errors are reported through the flag rather than thrown, so callers must check
        // HasErrorDuringProccessing before trusting the list.
        return (jobs, hasErrorDuringProccessing);
    }

    /// <summary>
    /// Gets the maximum lock wait time.
    /// </summary>
    /// <returns></returns>
    public int? GetMaxLockWaitTime(string connectionString)
    {
        // Forwards to the injected data access. The value it returns is the wait time that
        // EvaluateMaxLockWaitTime compares against thresholds in milliseconds.
        return _sqlServerDataAccess.GetMaxLockWaitTime(connectionString);
    }

    /// <summary>
    /// Evaluate max lock wait time.
    /// </summary>
    /// <param name="sqlLocks">The SQL locks.</param>
    /// <param name="maxLockWaitTime">Maximum lock wait time.</param>
    /// <param name="logText">Log text.</param>
    /// <returns></returns>
    public ResourceStatusCodeDto EvaluateMaxLockWaitTime(SqlServerLock sqlLocks, int maxLockWaitTime, out string logText)
    {
        // Defaults to OK with empty text, which is the result when the wait is below both
        // thresholds.
        logText = string.Empty;
        ResourceStatusCodeDto result = ResourceStatusCodeDto.PROCESS_OK;

        // The error threshold is checked first, so a wait past both thresholds reports only the
        // error. Thresholds are configured in seconds, converted to milliseconds and compared
        // inclusively. With a warning threshold of 10 and an error threshold of 30 converted to
        // 10000 and 30000, waits of 9999, 10000 and 30000 give OK, warning and error.
        if (maxLockWaitTime >= AgentHelper.SecondsToMilliseconds(sqlLocks.DurationError))
        {
            logText = $"A block was detected and it has exceeded the allowed Error threshold duration of {sqlLocks.DurationError} seconds";
            result = ResourceStatusCodeDto.PROCESS_ERROR;
        }
        else if (maxLockWaitTime >= AgentHelper.SecondsToMilliseconds(sqlLocks.DurationWarning))
        {
            logText = $"A block was detected and it has exceeded the allowed Warning threshold duration of {sqlLocks.DurationWarning} seconds";
            result = ResourceStatusCodeDto.PROCESS_WARNING;
        }

        return result;
    }

    /// <summary>
    /// Gets the SSIS state with folders and failed executions.
    /// </summary>
    /// <param name="connection">SQL Server connection settings.</param>
    /// <returns>SSIS state containing connection status and optional folder/execution data.</returns>
    public virtual async Task<SSISState> GetSSISStateAsync(SqlServerSettings connection)
    {
        (var isConnectionAvailable, var connectionException) = await CheckSSISAvailabilityAsync(connection).ConfigureAwait(false);

        // The connection result is copied in before any SSIS data is read, so a failed check still
        // returns a populated state.
        var response = new SSISState
        {
            IsConnectionAvailable = isConnectionAvailable,
            ConnectionException = connectionException
        };

        // Folders and failed executions are loaded only when the check succeeded. Otherwise they
        // keep their defaults, and ConnectionException carries the cause.
        if (response.IsConnectionAvailable)
        {
            // A new SSIS data access object is created for each call from the connection string.
            var ssisDbDataAccess = new Gallerel.Agent.Database.DAL.SSISDBDataAccess(connection.ConnectionString);
            response.Folders = ssisDbDataAccess.GetAllPaths();
            response.FailedExecutions = ssisDbDataAccess.GetFailedExecutions();
        }

        return response;
    }

    /// <summary>
    /// Checks SSIS availability.
    /// </summary>
    public async Task<(bool IsConnectionAvailable, Exception ConnectionException)> CheckSSISAvailabilityAsync(SqlServerSettings connection)
    {
        _logger.LogDebug("SqlServerHelperService: Checking SSIS availability for connection '{ConnectionName}'", connection.Name);

        try
        {
            await using var conn = new SqlConnection(connection.ConnectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            // The command text comes from SSIS_SQL.CheckAvailability. Success means both opening
            // the connection and running that query worked.
            await using var cmd = conn.CreateCommand();
            cmd.CommandText = SSIS_SQL.CheckAvailability;
            cmd.CommandType = CommandType.Text;

            // The reader is drained with an empty loop, so errors raised while rows are produced
            // surface inside this try block.
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
            while (await reader.ReadAsync().ConfigureAwait(false))
            {
            }

            _logger.LogInformation("SqlServerHelperService: SSIS is available for connection '{ConnectionName}'", connection.Name);
            return (IsConnectionAvailable: true, ConnectionException: null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerHelperService: SSIS availability check failed for connection '{ConnectionName}'", connection.Name);
            // Any exception is returned to the caller instead of thrown, so this method only fails
            // through its result.
            return (IsConnectionAvailable: false, ConnectionException: ex);
        }
    }

    /// <summary>
    /// Executes the SQL statements.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <returns></returns>
    public async Task<List<SqlStatementResult>> ExecuteSqlStatementsAsync(SqlServerSettings connection)
    {
        // Each enabled entry pairs a statement with its monitoring settings. The list is
        // materialized once, so the logged count matches the loop.
        var enabledStatements = connection.GetEnabledMonitoringStatements().ToList();

        _logger.LogDebug("SqlServerHelperService: Executing {StatementCount} SQL statements for connection '{ConnectionName}'", enabledStatements.Count, connection.Name);

        List<SqlStatementResult> result = new();
        // Statements run one after another, and results keep the order of the enabled statements.
        // An exception from one statement stops the loop and propagates to the caller.
        foreach (var (sqlStatement, monitoringStatement) in enabledStatements)
        {
            var statementResult = await this.ExecuteSqlStatementAsync(connection.ConnectionString, sqlStatement, monitoringStatement).ConfigureAwait(false);
            result.Add(statementResult);
        }

        _logger.LogInformation("SqlServerHelperService: Completed execution of {StatementCount} SQL statements for connection '{ConnectionName}'", result.Count, connection.Name);
        return result;
    }

    /// <summary>
    /// Gets the SQL Server Agent details.
    /// </summary>
    /// <param name="connection">SQL Server connection settings</param>
    /// <returns>
    /// The general details of the SQL Server Agent.
    /// </returns>
    public SqlServerAgentGeneralDetailsViewModel SQLAgentDetails(SqlServerSettings connection)
    {
        _logger.LogDebug("SqlServerHelperService: Getting SQL Agent details for connection '{ConnectionName}'", connection.Name);

        var serverVersion = new SqlServerAgentGeneralDetailsViewModel();

        var result = _sqlServerDataAccess.ListServices(connection.ConnectionString);
        // The agent counts as running only when a service whose name starts with "SQL Server Agent
        // (" has status Running. The prefix match is case-sensitive.
        serverVersion.IsRunning = result.Any(s => s.Name.StartsWith("SQL Server Agent (") && s.Status == ServiceStatus.Running);

        if (serverVersion.IsRunning)
        {
            _logger.LogDebug("SqlServerHelperService: SQL Agent is running for connection '{ConnectionName}'", connection.Name);

            // The agent properties are queried only when the service check found it running, so a
            // stopped agent costs no database call.
            using (var conn = GetSqlConnection(connection.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    var sql = "EXEC msdb.dbo.sp_get_sqlagent_properties";

                    cmd.CommandText = sql;
                    cmd.CommandType = System.Data.CommandType.Text;

                    try
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // ServiceState
                                const string serviceStateRunning = "Running";
                                // The state and settings are rewritten for each row returned by
                                // sp_get_sqlagent_properties, so the last row's values are kept.
                                serverVersion.ServiceState = serviceStateRunning;
                                // The integer flags are turned into booleans by the helpers below.
                                serverVersion.AutoRestartSqlServer = GetAutoRestart(reader.GetInt32(reader.GetOrdinal("sqlserver_restart")));
                                serverVersion.AutoRestartSqlAgent = GetAutoRestart(reader.GetInt32(reader.GetOrdinal("monitor_autostart")));
                                serverVersion.ErrorLogFileName = reader.GetString(reader.GetOrdinal("errorlog_file"));
                                serverVersion.ErrorLogIncludeExecutionTraceMessages = GetErrorLoggingLevel(reader.GetInt32(reader.GetOrdinal("errorlogging_level")));
                            }

                            _logger.LogInformation("SqlServerHelperService: Retrieved SQL Agent details for connection '{ConnectionName}'", connection.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "SqlServerHelperService: Error getting SQL Agent details for connection '{ConnectionName}'", connection.Name);
                        throw;
                    }
                }
            }
        }
        else
        {
            _logger.LogWarning("SqlServerHelperService: SQL Agent is not running for connection '{ConnectionName}'", connection.Name);
            // Only the state is set; the other detail fields keep their defaults.
            serverVersion.ServiceState = "Stopped";
        }

        return serverVersion;
    }

    private static bool GetErrorLoggingLevel(int errorLoggingLevel)
    {
        // Error logging level is a 3-bit value
        // https://msdn.microsoft.com/en-us/library/ms174022(v=sql.120).aspx4
        int bit = 7;
        // Only the value 7, with all three bits set, yields true. Values such as 3 or 5 give
        // false.
        return errorLoggingLevel == bit;
    }

    private static bool GetAutoRestart(int response)
    {
        // A value of 1 gives true, and any other value, including 0 or 2, gives false.
        bool result = (response == 1);
        return result;
    }

    /// <summary>
    /// Gets the Number of rows for the serverlog.
    /// </summary>
    /// <param name="connection">The connection.</param>
    /// <param name="filter">Filter.</param>
    /// <returns></returns>
    public int ServerLogCount(SqlServerSettings connection, string filter = "")
    {
        _logger.LogDebug("SqlServerHelperService: Getting server log count for connection '{ConnectionName}' with filter '{Filter}'", connection.Name, filter ?? "none");

        // Only the filter is passed as a parameter. The batch loads the error log into a table
        // variable and counts the rows whose text contains it. An empty filter makes the pattern
        // '%%', which matches every row with non-NULL Text.
        string sql =
      $@"DECLARE @errorlog TABLE (LogDateTime DATETIME2(7), ProcessInfo NVARCHAR(4000), Text NVARCHAR(max))
INSERT INTO @errorlog exec xp_readerrorlog 0, 1

;WITH xpr AS
(
	SELECT 
		LogDateTime,
		ProcessInfo,
		[Text], 
		ROW_NUMBER() OVER (ORDER BY LogDateTime DESC) AS RowNum 
	FROM @errorlog el 
	WHERE 
		[Text] LIKE '%' + @contains + '%'
)
SELECT COUNT(1) AS [ROWCOUNT]
 FROM xpr";

        try
        {
            using (var conn = GetSqlConnection(connection.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = sql;

                    var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                    returnParameter.Direction = ParameterDirection.ReturnValue;

                    cmd.Parameters.Add("@contains", SqlDbType.VarChar, 4000);
                    // A null filter is sent as an empty string, so "no filter" counts all log
                    // lines.
                    cmd.Parameters["@contains"].Value = filter ?? string.Empty;

                    int result = 0;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // COUNT returns a single int row. The value is parsed from its string
                            // form, and the DBNull check keeps result at 0 if nothing usable comes
                            // back.
                            var rowCount = reader["ROWCOUNT"];
                            if (rowCount != null && rowCount != DBNull.Value)
                                result = int.Parse(rowCount.ToString() ?? "0");
                        }

                        _logger.LogDebug("SqlServerHelperService: Found {LogCount} server log entries for connection '{ConnectionName}'", result, connection.Name);

                        // Returning inside the using blocks disposes the reader, the command and
                        // the connection, in that order.
                        return result;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerHelperService: Error getting server log count for connection '{ConnectionName}'", connection.Name);
            throw;
        }
    }

    /// <summary>
    /// Gets the SQL Server ErrorLog.
    /// </summary>
    /// <param name="connection">SQL Server connection</param>
    /// <param name="page">Page</param>
    /// <param name="numberOfItems">Number of items</param>
    /// <param name="filter">Filter</param>
    /// <returns></returns>
    public List<ServerLogEntry> ServerLog(SqlServerSettings connection, int page = 1, int numberOfItems = 20, string filter = "")
    {
        _logger.LogDebug("SqlServerHelperService: Getting server log for connection '{ConnectionName}' (page: {Page}, items: {ItemCount}, filter: '{Filter}')", connection.Name, page, numberOfItems, filter ?? "none");

        // Page and numberOfItems are integers formatted into the SQL text, while the filter stays
        // a parameter. Rows are numbered by LogDateTime descending, so page 1 holds the newest
        // entries.
        string sql =
      $@"declare @pageNum int = {page};
declare @pageSize int = {numberOfItems};
declare @fromDate datetime2(7)
declare @toDate datetime2(7)

DECLARE @errorlog TABLE (LogDateTime datetime2(7), ProcessInfo NVARCHAR(4000), Text NVARCHAR(max))
INSERT INTO @errorlog exec xp_readerrorlog

;WITH xpr AS
(
	SELECT 
		LogDateTime,
		ProcessInfo,
		[Text], 
		ROW_NUMBER() OVER (ORDER BY LogDateTime DESC) AS RowNum 
	FROM @errorlog el 
	WHERE 
		[Text] LIKE '%' + @contains + '%'
)
SELECT *
 FROM xpr
 WHERE RowNum BETWEEN (@pageNum - 1) * @pageSize + 1
 AND @pageNum * @pageSize";

        // The BETWEEN bounds select (page-1)*size+1 to page*size. Page 3 with 20 items selects
        // RowNum 41 to 60. Page 0 gives -19 to 0, which matches no row.
        try
        {
            using (var conn = GetSqlConnection(connection.ConnectionString))
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.CommandText = sql;

                    var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", System.Data.SqlDbType.Int);
                    returnParameter.Direction = System.Data.ParameterDirection.ReturnValue;

                    cmd.Parameters.Add("@contains", SqlDbType.VarChar, 4000);
                    cmd.Parameters["@contains"].Value = filter ?? string.Empty;

                    var result = new List<ServerLogEntry>();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new ServerLogEntry
                            {
                                LogDateTime = reader["LogDateTime"] is DateTime dt ? dt : DateTime.MinValue,
                                ProcessInfo = reader["ProcessInfo"]?.ToString() ?? string.Empty,
                                Text = reader["Text"]?.ToString() ?? string.Empty
                            };
                            result.Add(row);
                        }

                        _logger.LogDebug("SqlServerHelperService: Retrieved {EntryCount} server log entries for connection '{ConnectionName}'", result.Count, connection.Name);

                        return result;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SqlServerHelperService: Error getting server log for connection '{ConnectionName}'", connection.Name);
            throw;
        }
    }

    /// <summary>
    /// Gets the SQL Server Exception Message.
    /// </summary>
    /// <param name="sqlEx">The ex.</param>
    /// <param name="logText">The log text.</param>
    /// <returns></returns>
    public ResourceStatusCodeDto GetSQLExceptionResourceStatus(SqlException sqlEx, out string logText)
    {
        // An exception with State 1 starts as an error, and any other state starts as a warning.
        // The error numbers listed below override this with UNKNOWN.
        var result = (sqlEx.State == 1) ? ResourceStatusCodeDto.PROCESS_ERROR : ResourceStatusCodeDto.PROCESS_WARNING;
        logText = string.Empty;

        foreach (SqlError sqlError in sqlEx.Errors)
        {
            // Messages from several errors are joined with newlines in the order the errors
            // appear.
            if (!string.IsNullOrEmpty(logText))
                logText = logText + Environment.NewLine;

            switch (sqlError.Number)
            {
                case -1: //Connection closed
                case 2812: // 2812: Could not find stored procedure 'wf_GetResourcesHeartbeat'.
                case 4060: // 4060: Cannot open database ‹DatabaseName›. 
                case 8115: // 8115: Arithmetic overflow error converting expression to data type nvarchar.
                case 18456: // 18456: Login failed for user 
                    // Once UNKNOWN is set, later errors that fall to the default branch do not
                    // reset it. They only append their messages.
                    result = ResourceStatusCodeDto.UNKNOWN;
                    logText = logText + sqlError.Message;
                    break;

                case 229: // 229: The EXECUTE permission was denied on the object 'wf_GetResourcesHeartbeat', database 'MsgLib', schema 'dbo'.
                    result = ResourceStatusCodeDto.UNKNOWN;
                    // This replaces all text gathered so far with the fixed access-denied
                    // sentence.
                    logText = $"Cannot evaluate the resource as access is denied.";
                    break;


                case 53: // 53: A network-related or instance-specific error occurred while establishing a connection to SQL Server. The server was not found or was not accessible. ....
                    result = ResourceStatusCodeDto.UNKNOWN;
                    // This also replaces earlier text. For errors 53 then 2, the result is UNKNOWN
                    // with this explanation plus the 53 message, a newline, and then the error 2
                    // message.
                    logText = $"The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + sqlError.Message;
                    break;

                default:
                    logText = logText + sqlError.Message;
                    break;
            }
        }

        // Only results that are not UNKNOWN fall back to the exception's own message, and only
        // when no error text was gathered.
        if (result != ResourceStatusCodeDto.UNKNOWN)
        {
            if (string.IsNullOrEmpty(logText))
            {
                logText = sqlEx.Message;
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the sql Exception log text.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <returns></returns>
    public string GetSqlExceptionLogText(Exception ex)
    {
        // Joins the messages of all SqlError entries with newlines. Any other exception, or a
        // SqlException with no errors, returns ex.Message.
        if (ex is SqlException sqlEx && sqlEx.Errors.Count > 0)
        {
            string logText = string.Empty;
            foreach (SqlError sqlError in sqlEx.Errors)
            {
                if (!string.IsNullOrEmpty(logText))
                    logText += Environment.NewLine;

                logText += sqlError.Message;

            }

            if (!string.IsNullOrWhiteSpace(logText))
                return logText;
        }

        return ex.Message;
    }

    /// <summary>
    /// Stop en SQL Job som körs (WaitingForWorkerThread)
    /// </summary>
    /// <param name="jobName">Namnet på det SQL Server Agent-jobb som ska stoppas.</param>
    /// <param name="connection">SQL Server connection settings.</param>
    /// <returns></returns>
    public bool StopSqlJob(string jobName, SqlServerSettings connection)
    {
        _logger.LogDebug("SqlServerHelperService: Attempting to stop SQL Job '{JobName}' on connection '{ConnectionName}'", jobName, connection.Name);

        using (var conn = GetSqlConnection(connection.ConnectionString))
        {
            using (var cmd = conn.CreateCommand())
            {
                // The job is stopped only if sysjobactivity shows a run that was requested and not
                // yet stopped. The batch then returns bit 1 after sp_stop_job, and bit 0 for a job
                // that is not running or not found.
                cmd.CommandText = @"
IF EXISTS(SELECT 1 
          FROM [msdb].[dbo].[sysjobs] J WITH (NOLOCK)
          JOIN [msdb].[dbo].[sysjobactivity] A 
              ON A.[job_id]=J.[job_id]
          WHERE J.[name]=@jobName 
          AND A.[run_requested_date] IS NOT NULL 
          AND A.[stop_execution_date] IS NULL
        )
    BEGIN
	   EXEC [msdb].[dbo].[sp_stop_job] @job_name=@jobName
	   SELECT CAST (1 AS bit)
	END
ELSE
    SELECT CAST (0 AS bit)";

                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@jobName", SqlDbType.VarChar);
                // The job name is bound as a parameter and used both in the existence check and in
                // the sp_stop_job call.
                cmd.Parameters["@jobName"].Value = jobName;

                try
                {
                    // The scalar is a bit, which comes back as a boxed bool and unboxes directly.
                    var result = (bool)cmd.ExecuteScalar();

                    if (result)
                    {
                        _logger.LogInformation("SqlServerHelperService: Successfully stopped SQL Job '{JobName}' on connection '{ConnectionName}'", jobName, connection.Name);
                    }
                    else
                    {
                        _logger.LogWarning("SqlServerHelperService: SQL Job '{JobName}' was not running or does not exist on connection '{ConnectionName}'", jobName, connection.Name);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error stopping SQL Job '{JobName}' on connection '{ConnectionName}'", jobName, connection.Name);

                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Update a SQL Job som kan vara körande (WaitingForWorkerThread)
    /// </summary>
    /// <param name="jobName">Namnet på det SQL Server Agent-jobb som ska uppdateras.</param>
    /// <param name="enabled">Ange om jobbet ska vara aktiverat eller inaktiverat.</param>
    public void UpdateSqlJob(string jobName, bool enabled, SqlServerSettings connection)
    {
        _logger.LogDebug("SqlServerHelperService: Updating SQL Job '{JobName}' to enabled={Enabled} on connection '{ConnectionName}'", jobName, enabled, connection.Name);

        using (var conn = GetSqlConnection(connection.ConnectionString))
        {
            using (var cmd = conn.CreateCommand())
            {
                // The connection setting decides where the command text comes from. Either way,
                // the same @jobName and @enabled parameters are bound below.
                if (connection.Job.UseCustomSqlStatementForConnection)
                {
                    var customSql = string.Empty;
                    try
                    {
                        // A failure to load the statement is logged and rethrown before anything
                        // runs against the server.
                        customSql = GetSqlStatement("JobHistoryCount.sql");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "SqlServerHelperService: Error loading custom SQL statement for job update on connection '{ConnectionName}'", connection.Name);
                        throw;
                    }

                    cmd.CommandText = customSql;
                }
                else
                {
                    cmd.CommandText = @"EXEC [msdb].[dbo].[sp_update_job] @job_name=@jobName, @enabled=@enabled";
                }

                cmd.CommandType = CommandType.Text;

                cmd.Parameters.Add("@jobName", SqlDbType.VarChar);
                cmd.Parameters["@jobName"].Value = jobName;

                cmd.Parameters.Add("@enabled", SqlDbType.Bit);
                // The enabled flag is sent as bit 1 or 0.
                cmd.Parameters["@enabled"].Value = enabled ? 1 : 0;

                try
                {
                    // The row count is not checked. Success is logged whenever no exception is
                    // raised.
                    cmd.ExecuteNonQuery();
                    _logger.LogInformation("SqlServerHelperService: Successfully updated SQL Job '{JobName}' to enabled={Enabled} on connection '{ConnectionName}'", jobName, enabled, connection.Name);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "SqlServerHelperService: Error updating SQL Job '{JobName}' to enabled={Enabled} on connection '{ConnectionName}'", jobName, enabled, connection.Name);

                    throw;
                }
                finally
                {
                    conn.Close();
                }
            }
        }
    }
}
