/*
 * Connects to an Azure SQL database and gathers its monitoring state. CollectStateAsync first
 * checks that a connection opens and stops there if it does not. It then runs every enabled
 * monitoring statement in turn and, when size checks are on, takes the database name from the
 * connection string and queries storage use. Each step opens and disposes its own connection, and
 * most steps catch their failures and hand them back as data (an exception, null or message text)
 * instead of throwing. EvaluateDatabaseSize and GetSQLExceptionResourceStatus then turn the
 * collected size or a SqlException into a status code plus readable text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Libraries.Agent.Dtos.Monitoring; // ResourceStatusCodeDto
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Database.Services
{
    /// <summary>
    /// Azure SQL Database Helper Service to connect to database and execute statements, read database size, etc. using Dapper.
    /// </summary>
    public class AzureSqlDatabaseHelperService
    {
        private readonly ILogger<AzureSqlDatabaseHelperService> _logger;

        public AzureSqlDatabaseHelperService(ILogger<AzureSqlDatabaseHelperService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Open new connection, makes sure connection is opened.
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private async Task<SqlConnection> GetSqlConnectionAsync(string connectionString)
        {
            // The caller owns the returned open connection and disposes it through await using. A
            // failure is logged here and then rethrown, so each caller's own catch decides how the
            // failure is reported.
            try
            {
                var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                return connection;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to open SQL connection");
                throw;
            }
        }

        /// <summary>
        /// Checks if the Azure SQL Database connection is available.
        /// </summary>
        /// <param name="connection">Connection settings with connection string.</param>
        /// <returns>Tuple indicating success and any exception that occurred.</returns>
        public async Task<(bool IsAvailable, Exception Exception)> CheckAvailabilityAsync(AzureSqlDatabaseSettings connection)
        {
            try
            {
                this._logger.LogDebug("AzureSqlDatabaseHelperService: Checking availability for connection '{ConnectionName}'", connection.Name);

                // This uses its own short-lived connection that exists only to prove a login
                // works. Later steps open fresh connections, so a success here does not keep a
                // session alive for them.
                await using var sqlConnection = new SqlConnection(connection.ConnectionString);
                await sqlConnection.OpenAsync();
                sqlConnection.Close();

                this._logger.LogInformation("AzureSqlDatabaseHelperService: Successfully connected to Azure SQL Database '{ConnectionName}'", connection.Name);
                return (true, null);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to connect to Azure SQL Database for connection '{ConnectionName}'", connection.Name);
                // The exception is returned instead of thrown, so CollectStateAsync can store it
                // in the state and build its log text from the message.
                return (false, ex);
            }
        }

        /// <summary>
        /// Get information about the Azure SQL Database server and database.
        /// </summary>
        /// <param name="connection">Connection settings with connection string.</param>
        /// <returns>Server and database information.</returns>
        public AzureSqlServerInfo GetServerInfo(AzureSqlDatabaseSettings connection)
        {
            // This blocks on the async version. GetAwaiter().GetResult() rethrows the original
            // exception rather than wrapping it, although the async method already catches its own
            // failures.
            return GetServerInfoAsync(connection).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Get information about the Azure SQL Database server and database.
        /// </summary>
        /// <param name="connection">Connection settings with connection string.</param>
        /// <returns>Server and database information.</returns>
        public async Task<AzureSqlServerInfo> GetServerInfoAsync(AzureSqlDatabaseSettings connection)
        {
            var databaseConnection = new AzureSqlServerInfo();

            try
            {
                // With a blank connection string, nothing is parsed and no query runs, so all
                // three fields come back as empty strings.
                if (!string.IsNullOrWhiteSpace(connection.ConnectionString))
                {
                    // If the string cannot be parsed, the builder throws, and the outer catch puts
                    // the message into Server. Server and Database come from the text alone,
                    // before any connection is tried.
                    var builder = new SqlConnectionStringBuilder(connection.ConnectionString);
                    databaseConnection.Server = builder.DataSource;
                    databaseConnection.Database = builder.InitialCatalog;

                    // For Azure SQL Database, the server name is the processing host
                    try
                    {
                        this._logger.LogDebug("AzureSqlDatabaseHelperService: Getting server info for connection '{ConnectionName}'", connection.Name);

                        await using var conn = await GetSqlConnectionAsync(connection.ConnectionString);
                        await using var cmd = conn.CreateCommand();
                        cmd.CommandText = "SELECT @@ServerName";
                        cmd.CommandType = CommandType.Text;

                        await using var reader = await cmd.ExecuteReaderAsync();
                        // If several rows came back, each would overwrite the last, so the final
                        // row wins. With no rows, ProcessingHost stays empty.
                        while (await reader.ReadAsync())
                        {
                            databaseConnection.ProcessingHost = reader.GetString(0);
                        }

                        this._logger.LogDebug("AzureSqlDatabaseHelperService: Retrieved server info for connection '{ConnectionName}': Server={Server}, Database={Database}, Host={Host}", 
                            connection.Name, databaseConnection.Server, databaseConnection.Database, databaseConnection.ProcessingHost);
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogWarning(ex, "AzureSqlDatabaseHelperService: Failed to get processing host for connection '{ConnectionName}'", connection.Name);
                        databaseConnection.ProcessingHost = ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to get server info for connection '{ConnectionName}'", connection.Name);
                databaseConnection.Server = ex.Message;
            }

            return databaseConnection;
        }

        /// <summary>
        /// Get the size of the Database in MB.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <returns>Database size information.</returns>
        public AzureDatabaseSize GetDatabaseSize(string databaseName, string connectionString)
        {
            // This is a blocking wrapper around the async version and gives the same result,
            // including null on failure.
            return GetDatabaseSizeAsync(databaseName, connectionString).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Get the size of the Database in MB.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="connectionString">Connection string.</param>
        /// <returns>Database size information.</returns>
        public async Task<AzureDatabaseSize> GetDatabaseSizeAsync(string databaseName, string connectionString)
        {
            try
            {
                this._logger.LogDebug("AzureSqlDatabaseHelperService: Getting database size for database '{DatabaseName}'", databaseName);

                await using var sqlConnection = await GetSqlConnectionAsync(connectionString);

                // Dapper fills @DatabaseName from the anonymous object and maps columns to
                // AzureDatabaseSize by name. FirstOrDefault gives null when the query returns no
                // rows.
                var dbSize = (await sqlConnection.QueryAsync<AzureDatabaseSize>(
                    AzureSQL.GetDatabaseSize,
                    new { DatabaseName = databaseName },
                    commandType: CommandType.Text)).FirstOrDefault();

                if (dbSize != null)
                {
                    this._logger.LogInformation("AzureSqlDatabaseHelperService: Retrieved database size for '{DatabaseName}': UsedSpace={UsedSpace}MB, AllocatedSpace={AllocatedSpace}MB, MaxSize={MaxSize}MB", 
                        databaseName, dbSize.UsedSpace, dbSize.AllocatedSpace, dbSize.MaximumStorageSize);
                }

                return dbSize;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to get database size for database '{DatabaseName}'", databaseName);
                // Every failure, including a connection that will not open, becomes null.
                // EvaluateDatabaseSize treats a null size as Unknown, and CollectStateAsync never
                // sees the exception.
                return null;
            }
        }

        /// <summary>
        /// Evaluate if the Database Size - AzureDatabaseSize exceed the threshold levels for error or warning.
        /// </summary>
        /// <param name="settings">Connection settings.</param>
        /// <param name="size">Database size information.</param>
        /// <param name="isConnectionAvailable">Is connection available.</param>
        /// <param name="logText">Log text output.</param>
        /// <returns>Resource status code.</returns>
        public ResourceStatusCodeDto EvaluateDatabaseSize(AzureSqlDatabaseSettings settings, AzureDatabaseSize size, bool isConnectionAvailable, out string logText)
        {
            logText = string.Empty;

            // The size is not evaluated when the connection failed or no size was read, and the
            // status is then Unknown rather than Ok.
            if (!isConnectionAvailable || size == null)
            {
                logText = isConnectionAvailable
                    ? "Could not evaluate size because the database size could not be read."
                    : "Could not evaluate size because connection to Azure SQL Database failed.";
                return ResourceStatusCodeDto.Unknown;
            }

            double currentSize;

            if (settings.SizeCheck.SizeEvaluationType == Models.SizeEvaluationType.Percent)
            {
                // For example, 0.25 from GetPercent becomes 25 here, which is compared directly
                // against thresholds written as percents, such as 80 or 90.
                currentSize = size.GetPercent() * 100.0;
            }
            else // Megabyte
            {
                currentSize = size.UsedSpace; // Megabytes.
            }

            // The error level is tested before the warning level, so a size above both reports
            // Error. A threshold of zero or less switches that level off. The comparison is
            // strict: with a WarningSize of 20 and a current size of exactly 20, the result is Ok,
            // while 25 gives Warning.
            if (settings.SizeCheck.ErrorSize > 0 && currentSize > settings.SizeCheck.ErrorSize)
            {
                logText = GetLogText(settings, "Error", settings.SizeCheck.ErrorSize);
                return ResourceStatusCodeDto.Error;
            }
            else if (settings.SizeCheck.WarningSize > 0 && currentSize > settings.SizeCheck.WarningSize)
            {
                logText = GetLogText(settings, "Warning", settings.SizeCheck.WarningSize);
                return ResourceStatusCodeDto.Warning;
            }

            return ResourceStatusCodeDto.Ok;
        }

        /// <summary>
        /// The text quotes the threshold that was crossed, not the measured size. With a Warning at
        /// 20 in percent mode, the text reads "Size Warning, the database is above the threshold of
        /// 20%".
        /// </summary>
        private static string GetLogText(AzureSqlDatabaseSettings settings, string type, double maxSize)
        {
            string size;
            if (settings.SizeCheck.SizeEvaluationType == Models.SizeEvaluationType.Percent)
            {
                size = $"{maxSize}%";
            }
            else
            {
                size = $"{maxSize} MB";
            }

            return $"Size {type}, the database is above the threshold of {size}";
        }

        /// <summary>
        /// Execute the statements and return its result.
        /// </summary>
        /// <param name="connection">Connection settings.</param>
        /// <returns>List of statement results.</returns>
        public async Task<List<AzureSqlStatementResult>> ExecuteSqlStatementsAsync(AzureSqlDatabaseSettings connection)
        {
            var result = new List<AzureSqlStatementResult>();
            // Materialising the list once gives the count used in both log lines. Each element
            // pairs the parent statement, which may carry its own connection string, with the
            // monitoring statement to run.
            var enabledStatements = connection.GetEnabledMonitoringStatements().ToList();

            this._logger.LogDebug("AzureSqlDatabaseHelperService: Executing {Count} SQL statements for connection '{ConnectionName}'", 
                enabledStatements.Count, connection.Name);

            // Statements run one after another, and the results keep the same order. One failing
            // statement does not stop the rest, because ExecuteSqlStatementAsync catches its own
            // errors.
            foreach (var (sqlStatement, setting) in enabledStatements)
            {
                var execResult = await ExecuteSqlStatementAsync(sqlStatement, setting, connection.ConnectionString);
                result.Add(execResult);
            }

            this._logger.LogInformation("AzureSqlDatabaseHelperService: Completed executing {Count} SQL statements for connection '{ConnectionName}'", 
                enabledStatements.Count, connection.Name);

            return result;
        }

        /// <summary>
        /// Execute SQL Statement and return its result.
        /// </summary>
        /// <param name="parentSqlStatement">Each database can have a parent statement holding name and connection string.</param>
        /// <param name="sqlStatement">The statement to execute.</param>
        /// <param name="connectionString">Fallback connection string if parent doesn't have one.</param>
        /// <returns>Statement execution result.</returns>
        public async Task<AzureSqlStatementResult> ExecuteSqlStatementAsync(SqlStatement parentSqlStatement, SqlMonitoringStatement sqlStatement, string connectionString)
        {
            try
            {
                // A blank command produces a result with an empty Result, a ReturnValue of 0 and
                // no exception, and no connection is opened.
                if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
                {
                    this._logger.LogDebug("AzureSqlDatabaseHelperService: Skipping empty SQL statement '{DisplayName}'", sqlStatement.DisplayName);
                    return new AzureSqlStatementResult { Statement = sqlStatement };
                }

                // A connection string on the parent statement takes precedence. The connection's
                // own string is used only when the parent's is blank.
                var queryConnectionString = !string.IsNullOrWhiteSpace(parentSqlStatement.ConnectionString)
                    ? parentSqlStatement.ConnectionString
                    : connectionString;

                this._logger.LogDebug("AzureSqlDatabaseHelperService: Executing SQL statement '{DisplayName}'", sqlStatement.DisplayName);

                await using var sqlConnection = await GetSqlConnectionAsync(queryConnectionString);
                await using var cmd = sqlConnection.CreateCommand();

                cmd.CommandText = sqlStatement.ExecuteCommand;
                cmd.CommandType = sqlStatement.CommandType;

                // A ReturnValue-direction parameter collects the value that the command returns.
                // Its Value is filled in once the command has finished, which is why it is read
                // after ExecuteScalarAsync.
                var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                returnParameter.Direction = ParameterDirection.ReturnValue;

                // ExecuteScalarAsync gives the first column of the first row. A null result
                // becomes an empty string through the interpolation below.
                var value = await cmd.ExecuteScalarAsync();
                // Unboxing works only if the value is an int. Anything else throws, and the catch
                // below then records the exception instead of a result.
                var dbreturnvalue = (int)returnParameter.Value;

                this._logger.LogInformation("AzureSqlDatabaseHelperService: Successfully executed SQL statement '{DisplayName}', ReturnValue={ReturnValue}", 
                    sqlStatement.DisplayName, dbreturnvalue);

                return new AzureSqlStatementResult
                {
                    Result = $"{value}",
                    ReturnValue = dbreturnvalue,
                    Statement = sqlStatement
                };
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to execute SQL statement '{DisplayName}'", sqlStatement.DisplayName);

                return new AzureSqlStatementResult
                {
                    Exception = ex,
                    Statement = sqlStatement
                };
            }
        }

        /// <summary>
        /// Collect complete state from Azure SQL Database connection.
        /// </summary>
        /// <param name="connection">Connection settings.</param>
        /// <returns>Complete Azure SQL Database state.</returns>
        public async Task<AzureSqlDatabaseState> CollectStateAsync(AzureSqlDatabaseSettings connection)
        {
            this._logger.LogInformation("AzureSqlDatabaseHelperService: Starting state collection for connection '{ConnectionName}'", connection.Name);

            var state = new AzureSqlDatabaseState();

            // Check availability
            var (isAvailable, exception) = await CheckAvailabilityAsync(connection);
            state.IsConnectionAvailable = isAvailable;
            state.ConnectionException = exception;

            if (exception != null)
            {
                state.IsConnectionAvailableLogText = $"There is an issue establishing a connection with the Azure database. The exception states: '{exception.Message}'";
            }

            // On an early return, SqlStatements stays an empty list and DatabaseSize stays null.
            // The size evaluation later reports that case as Unknown.
            if (!state.IsConnectionAvailable)
            {
                this._logger.LogWarning("AzureSqlDatabaseHelperService: Connection unavailable for '{ConnectionName}', skipping state collection", connection.Name);
                return state;
            }

            // Execute SQL statements
            state.SqlStatements = await ExecuteSqlStatementsAsync(connection);

            // Check database size if enabled
            if (connection.SizeCheck.Enabled)
            {
                try
                {
                    // The database name comes from the connection string's initial catalog and is
                    // passed as @DatabaseName to the size query.
                    var serverInfo = await GetServerInfoAsync(connection);
                    state.DatabaseSize = await GetDatabaseSizeAsync(serverInfo.Database, connection.ConnectionString);
                    if (state.DatabaseSize == null)
                    {
                        state.DatabaseSizeErrorText = "Failed to evaluate Azure SQL Database Size. See more in the diagnostics";
                    }
                }
                catch (Exception ex)
                {
                    var errorText = "Failed to evaluate Azure SQL Database Size";
                    this._logger.LogError(ex, "AzureSqlDatabaseHelperService: {ErrorText} for connection '{ConnectionName}'", errorText, connection.Name);
                    state.DatabaseSizeErrorText = errorText + ". See more in the diagnostics";
                }
            }

            this._logger.LogInformation("AzureSqlDatabaseHelperService: Completed state collection for connection '{ConnectionName}'", connection.Name);
            return state;
        }

        /// <summary>
        /// Identifies the SQL Server Exception that was thrown in the GetSQLExceptionResourceStatus method.
        /// </summary>
        /// <param name="sqlEx">SQL Server Exception thrown by SQL provider.</param>
        /// <param name="logText">Output log text as defined by the input and caller method.</param>
        /// <returns>Resource status code based on the exception.</returns>
        public static ResourceStatusCodeDto GetSQLExceptionResourceStatus(SqlException sqlEx, out string logText)
        {
            // The starting status depends on the exception's State: 1 gives Error, and any other
            // value gives Warning. The error numbers below can lower it to Unknown.
            var minumumStatusCode = sqlEx.State == 1 ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.Warning;

            logText = string.Empty;

            // Messages from several errors are joined with line breaks. For example, errors 18456
            // and 4060 give both messages on separate lines and an Unknown status.
            foreach (SqlError error in sqlEx.Errors)
            {
                if (!string.IsNullOrEmpty(logText))
                {
                    logText += Environment.NewLine;
                }

                switch (error.Number)
                {
                    // This case and case 53 assign logText instead of appending to it, so any text
                    // built from earlier errors in the loop is replaced.
                    case 229: // This error is treated as fatal, like a lost connection.
                              ////  INSERT, UPDATE, and DELETE permissions are granted by default to the members of the sysadmin fixed server role, the db_owner and db_datawriter fixed database roles.
                              //// An attempt to bypass it might throw an exception.
                              //// Can be added to DBDataWriter etc.
                        minumumStatusCode = ResourceStatusCodeDto.Unknown;
                        logText = $"Cannot evaluate the resource as access is denied.";
                        break;

                    case 53: // Could not open a connection to SQL Server Named Pipe Provider, [DATE] [TIME] Login failed for user 'NT AUTHORITY\[USER]'. Reason: Could not open a connection to SQL Server
                        minumumStatusCode = ResourceStatusCodeDto.Unknown;
                        logText = $"The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + error.Message;
                        break;

                    case -1: //-1 error will be thrown if invalid credentials are provided
                    case 8115: //A conversion error raised an SQLException (sqlMatches). By setting the minimum severity to 1, this error will no longer be thrown.
                    case 18456: //##, Login failed for user ##. The default failure code from SqlConnection is 18456.
                    case 2812: //:Could not find stored procedure
                    case 4060: //Cannot open database ##
                        minumumStatusCode = ResourceStatusCodeDto.Unknown;
                        logText += error.Message;
                        break;

                    // Unlisted error numbers leave the status unchanged and only add their
                    // message.
                    default: // Create log Text
                        logText += error.Message;
                        break;
                }
            }

            // The exception's own message is a fallback used only when no error produced any text
            // and the status is not Unknown.
            if (minumumStatusCode != ResourceStatusCodeDto.Unknown && string.IsNullOrEmpty(logText))
                logText = sqlEx.Message;

            return minumumStatusCode;
        }
    }

    /// <summary>
    /// Azure SQL Server information.
    /// </summary>
    public class AzureSqlServerInfo
    {
        public string Server { get; set; } = string.Empty;
        public string Database { get; set; } = string.Empty;
        public string ProcessingHost { get; set; } = string.Empty;
    }
}
