/*
 * Checks whether an Azure SQL database can be reached, reads its server and database names,
 * measures its size and runs configured SQL statements. It also turns those results and SQL errors
 * into resource status codes. CollectStateAsync sets the order: availability first, then the
 * enabled statements, then server info and size when the size check is on, all stored in one
 * AzureSqlDatabaseState. Most helpers catch their own exceptions and report failure through
 * tuples, null results or message text in fields, so one failing step does not abort the rest.
 * EvaluateDatabaseSize and GetSQLExceptionResourceStatus map the collected data and SqlException
 * details to Healthy, Degraded, Unhealthy or AgentExecuteError, together with a log message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.PostgreSqlDatabase;
using Gallerel.Agent.Database.Settings.Database.SqlDatabase;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.Services;

public class AzureSqlDatabaseHelperService
{
    private readonly ILogger<AzureSqlDatabaseHelperService> _logger;

    public AzureSqlDatabaseHelperService(
        ILogger<AzureSqlDatabaseHelperService> logger)
    {
        this._logger = logger;
    }

    /// <summary>
    /// Opens a new connection and hands it to the caller, who owns it and must dispose it. On
    /// failure it logs and rethrows, so the callers' own catch blocks also see and log the error.
    /// </summary>
    private async Task<SqlConnection> GetSqlConnectionAsync(string connectionString)
    {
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
    /// Reports reachability as a tuple instead of throwing: (true, null) when a connection opens
    /// and (false, exception) on any failure. It opens its own connection rather than using
    /// GetSqlConnectionAsync, so a failure is logged once here.
    /// </summary>
    public async Task<(bool isAvailable, Exception ex)> CheckAvailabilityAsync(
        AzureSqlDatabaseSettings connection)
    {
        try
        {
            _logger.LogDebug("AzureSqlDatabaseHelperService: Checking availability for connection '{ConnectionName}'", connection.Name);

            var sqlConnection = new SqlConnection(connection.ConnectionString);
            await using (sqlConnection)
            {
                await sqlConnection.OpenAsync();
                sqlConnection.Close();

                _logger.LogInformation("AzureSqlDatabaseHelperService: Successfully connected to Azure SQL Database '{ConnectionName}'", connection.Name);

                return (true, null);
            }
        }
        catch (Exception ex) // Log exception.
        {
            _logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to connect to Azure SQL Database for connection '{ConnectionName}'", connection.Name);

            return (false, ex);
        }
    }

    /// <summary>
    /// Synchronous wrapper that blocks the calling thread until GetServerInfoAsync completes.
    /// </summary>
    public AzureSqlServerInfo GetServerInfo(
        AzureSqlDatabaseSettings connection)
    {
        return GetServerInfoAsync(connection).GetAwaiter().GetResult();
    }

    public async Task<AzureSqlServerInfo> GetServerInfoAsync(
        AzureSqlDatabaseSettings connection)
    {
        var databaseConnection = new AzureSqlServerInfo();

        try
        {
            if (!string.IsNullOrWhiteSpace(connection.ConnectionString))
            {
                // These values come from the connection string alone, so they stay filled even
                // when the query below fails.
                var connectionStringBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
                databaseConnection.Server = connectionStringBuilder.DataSource;
                databaseConnection.Database = connectionStringBuilder.InitialCatalog;

                try
                {
                    _logger.LogDebug("AzureSqlDatabaseHelperService: Getting server info for connection '{ConnectionName}'", connection.Name);

                    var conn = await GetSqlConnectionAsync(connection.ConnectionString);
                    await using (conn)
                    {
                        var cmd = conn.CreateCommand();
                        await using (cmd)
                        {
                            cmd.CommandText = "SELECT @@ServerName";
                            cmd.CommandType = CommandType.Text;

                            var reader = await cmd.ExecuteReaderAsync();
                            await using (reader)
                            {
                                // The query returns one row. Looping keeps the last value read,
                                // and ProcessingHost stays empty if no row comes back.
                                while (await reader.ReadAsync())
                                {
                                    databaseConnection.ProcessingHost = reader.GetString(0);
                                }

                                _logger.LogDebug("AzureSqlDatabaseHelperService: Retrieved server info for connection '{ConnectionName}': Server={Server}, Database={Database}, Host={Host}",
                                    connection.Name, databaseConnection.Server, databaseConnection.Database, databaseConnection.ProcessingHost);
                            }
                        }
                    }
                }
                catch (Exception ex) // Log and use connection string parsing
                {
                    _logger.LogWarning(ex, "AzureSqlDatabaseHelperService: Failed to get processing host for connection '{ConnectionName}'", connection.Name);
                    // The message takes the place of the host name, so the caller still sees why
                    // it is missing.
                    databaseConnection.ProcessingHost = ex.Message;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to get server info for connection '{ConnectionName}'", connection.Name);
            databaseConnection.Server = ex.Message;
        }

        return databaseConnection;
    }

    /// <summary>
    /// Synchronous wrapper that blocks the calling thread until GetDatabaseSizeAsync completes.
    /// </summary>
    public AzureDatabaseSize GetDatabaseSize(
       string databaseName, string connectionString)
    {
        return GetDatabaseSizeAsync(databaseName, connectionString).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Substitutes the database name into the AzureSQL.GetDatabaseSize text with String.Format,
    /// maps the rows with Dapper and returns the first one. It returns null both when no row comes
    /// back and when anything fails, and EvaluateDatabaseSize treats null as AgentExecuteError.
    /// </summary>
    public async Task<AzureDatabaseSize> GetDatabaseSizeAsync(
        string databaseName, string connectionString)
    {
        try
        {
            _logger.LogDebug("AzureSqlDatabaseHelperService: Getting database size for database '{DatabaseName}'", databaseName);

            var sqlConnection = await GetSqlConnectionAsync(connectionString);
            await using (sqlConnection)
            {
                var results = await sqlConnection.QueryAsync<AzureDatabaseSize>(
                    String.Format(AzureSQL.GetDatabaseSize, databaseName),
                    commandType: CommandType.Text);

                var result = results.FirstOrDefault();

                if (result != null)
                {
                    _logger.LogInformation("AzureSqlDatabaseHelperService: Retrieved database size for '{DatabaseName}': UsedSpace={UsedSpace}MB, AllocatedSpace={AllocatedSpace}MB, MaxSize={MaxSize}MB",
                        databaseName, result.UsedSpace, result.AllocatedSpace, result.MaximumStorageSize);
                }

                return result;
            }
        }
        catch (Exception ex) // Log exception.
        {
            _logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to get database size for database '{DatabaseName}'", databaseName);
            return null;
        }
    }

    /// <summary>
    /// Compares the measured size with the configured thresholds, checking Error before Warning so
    /// the stricter status wins. A threshold of zero or less disables that level, and a value equal
    /// to a threshold does not trip it. Example in Percent mode with ErrorSize 90 and WarningSize
    /// 80: a measured 85 is not above 90 but is above 80, so the result is Degraded with a Warning
    /// text.
    /// </summary>
    public ResourceStatusCodeDto EvaluateDatabaseSize(AzureSqlDatabaseSettings settings, AzureDatabaseSize size, bool isConnectionAvailable, out string logText)
    {
        logText = string.Empty;

        // Missing data is reported as an agent failure rather than as a healthy database.
        if (!isConnectionAvailable || size == null)
        {
            logText = "Could not evaluate size because connection to Azure SQL Database failed.";
            return ResourceStatusCodeDto.AgentExecuteError;
        }

        double sizeToCheck;
        if (settings.SizeCheck.SizeEvaluationType == SizeEvaluationTypeDto.Percent)
        {
            // GetPercent is scaled by 100 to match thresholds that GetLogText prints as
            // percentages.
            sizeToCheck = size.GetPercent() * 100.0;
        }
        else
        {
            // In the other mode UsedSpace is compared directly, and GetLogText labels the
            // threshold in MB.
            sizeToCheck = size.UsedSpace;
        }

        if (settings.SizeCheck.ErrorSize > 0 && sizeToCheck > settings.SizeCheck.ErrorSize)
        {
            logText = GetLogText(settings, "Error", settings.SizeCheck.ErrorSize);

            return ResourceStatusCodeDto.Unhealthy;
        }

        if (settings.SizeCheck.WarningSize > 0 && sizeToCheck > settings.SizeCheck.WarningSize)
        {
            logText = GetLogText(settings, "Warning", settings.SizeCheck.WarningSize);

            return ResourceStatusCodeDto.Degraded;
        }

        return ResourceStatusCodeDto.Healthy;
    }

    /// <summary>
    /// Builds the message for a crossed threshold. For example, Percent mode with type Error and 90
    /// gives "Size Error, the database is above the threshold of 90%".
    /// </summary>
    private static string GetLogText(AzureSqlDatabaseSettings settings, string type, double maxSize)
    {
        string sizeText;
        if (settings.SizeCheck.SizeEvaluationType == SizeEvaluationTypeDto.Percent)
        {
            sizeText = $"{maxSize}%";
        }
        else
        {
            sizeText = $"{maxSize} MB";
        }

        return $"Size {type}, the database is above the threshold of {sizeText}";
    }

    /// <summary>
    /// Runs the enabled statements one after another in their configured order, each on its own
    /// connection, and returns one result per enabled statement. ExecuteSqlStatementAsync captures
    /// failures inside each result, so a failing statement does not stop the ones after it.
    /// </summary>
    public async Task<List<AzureSqlStatementResult>> ExecuteSqlStatementsAsync(
        AzureSqlDatabaseSettings connection)
    {
        var result = new List<AzureSqlStatementResult>();

        // ToList fixes the set once, so the count in both log lines matches the statements
        // actually run.
        var enabledStatements = connection.SqlStatements.Where(s => s.Enabled).ToList();
        
        _logger.LogDebug("AzureSqlDatabaseHelperService: Executing {Count} SQL statements for connection '{ConnectionName}'", enabledStatements.Count, connection.Name);
        
        foreach (var sqlStatement in enabledStatements)
        {
            var statementResult = await ExecuteSqlStatementAsync(sqlStatement, connection.ConnectionString);
            
            result.Add(statementResult);
        }

        _logger.LogInformation("AzureSqlDatabaseHelperService: Completed executing {Count} SQL statements for connection '{ConnectionName}'", enabledStatements.Count, connection.Name);

        return result;
    }

    /// <summary>
    /// Runs one statement and returns its first scalar as text together with the return value, or
    /// the caught exception with no Result. An empty or whitespace command is skipped and gives a
    /// result that holds only the statement.
    /// </summary>
    public async Task<AzureSqlStatementResult> ExecuteSqlStatementAsync(SqlStatement sqlStatement, string connectionString)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
            {
                _logger.LogDebug("AzureSqlDatabaseHelperService: Skipping empty SQL statement '{DisplayName}'", sqlStatement.DisplayName);
                return new AzureSqlStatementResult { Statement = sqlStatement };
            }

            // A statement's own connection string overrides the database's, so one statement can
            // target another database.
            var connectionStringToUse = !string.IsNullOrWhiteSpace(sqlStatement.ConnectionString)
               ? sqlStatement.ConnectionString
               : connectionString;

            _logger.LogDebug("AzureSqlDatabaseHelperService: Executing SQL statement '{DisplayName}'", sqlStatement.DisplayName);

            var sqlConnection = await GetSqlConnectionAsync(connectionStringToUse);
            await using (sqlConnection)
            {
                var cmd = sqlConnection.CreateCommand();
                await using (cmd)
                {
                    cmd.CommandText = sqlStatement.ExecuteCommand;
                    cmd.CommandType = sqlStatement.CommandType;

                    var returnParameter = cmd.Parameters.Add("@RETURN_VALUE", SqlDbType.Int);
                    returnParameter.Direction = ParameterDirection.ReturnValue;

                    // ExecuteScalarAsync yields the first column of the first row, and
                    // interpolating it below turns null into an empty string.
                    var result = await cmd.ExecuteScalarAsync();
                    // The return-value parameter is filled only after the command has run, which
                    // is why it is read after ExecuteScalarAsync.
                    var returnValue = (int)returnParameter.Value;

                    _logger.LogInformation("AzureSqlDatabaseHelperService: Successfully executed SQL statement '{DisplayName}', ReturnValue={ReturnValue}", 
                        sqlStatement.DisplayName, returnValue);

                    return new AzureSqlStatementResult
                    {
                        Result = $"{result}",
                        ReturnValue = returnValue,
                        Statement = sqlStatement
                    };
                }
            }
        }
        catch (Exception ex) // Log exception.
        {
            _logger.LogError(ex, "AzureSqlDatabaseHelperService: Failed to execute SQL statement '{DisplayName}'", sqlStatement.DisplayName);

            // Returning the exception inside the result lets the batch loop continue and keeps the
            // statement for reporting.
            var result = new AzureSqlStatementResult
            {
                Exception = ex,
                Statement = sqlStatement
            };

            return result;
        }
    }

    /// <summary>
    /// Collects the current state of an Azure SQL database including connection status, server info, database size, and SQL statement results.
    /// </summary>
    /// <param name="connection">The database connection settings.</param>
    /// <returns>The collected database state.</returns>
    public async Task<AzureSqlDatabaseState> CollectStateAsync(AzureSqlDatabaseSettings connection)
    {
        _logger.LogInformation("AzureSqlDatabaseHelperService: Starting state collection for connection '{ConnectionName}'", connection.Name);

        var state = new AzureSqlDatabaseState();

        // Check connection availability
        (state.IsConnectionAvailable, state.ConnectionException) = await CheckAvailabilityAsync(connection);

        // The text is built only on failure; on success it keeps its empty default.
        if (state.ConnectionException != null)
        {
            state.IsConnectionAvailableLogText = "There is an issue establishing a connection with the Azure database. The exception states: '" + state.ConnectionException.Message + "'";
        }

        // When the database is unreachable, statements and size are skipped, so SqlStatements and
        // DatabaseSize keep whatever defaults AzureSqlDatabaseState gives them.
        if (!state.IsConnectionAvailable)
        {
            _logger.LogWarning("AzureSqlDatabaseHelperService: Connection unavailable for '{ConnectionName}', skipping state collection", connection.Name);
            return state;
        }

        // Execute SQL statements if configured
        state.SqlStatements = await ExecuteSqlStatementsAsync(connection);

        // Get server info and database size if size check is enabled
        if (connection.SizeCheck.Enabled)
        {
            try
            {
                // The database name for the size query comes from connection-string parsing in
                // GetServerInfoAsync. If the connection string has no Initial Catalog, an empty
                // name is passed to the size query.
                var serverInfo = await GetServerInfoAsync(connection);
                state.DatabaseSize = await GetDatabaseSizeAsync(serverInfo.Database, connection.ConnectionString);
            }
            catch (Exception ex)
            {
                var logText = "Failed to evaluate Azure SQL Database Size";
                _logger.LogError(ex, "AzureSqlDatabaseHelperService: {ErrorText} for connection '{ConnectionName}'", logText, connection.Name);
                // Only the short text goes into the state; the exception details go to the log.
                state.DatabaseSizeErrorText = logText + ". See more in the diagnostics";
            }
        }

        _logger.LogInformation("AzureSqlDatabaseHelperService: Completed state collection for connection '{ConnectionName}'", connection.Name);

        return state;
    }

    /// <summary>
    /// Maps a SqlException to a status and a message. The starting status depends on the
    /// exception's State: 1 gives Unhealthy and anything else gives Degraded. Each error number
    /// listed in the switch sets AgentExecuteError, and no later error lowers it, so one such error
    /// decides the outcome. Example: errors 18456 then 50000 give AgentExecuteError with both
    /// messages joined by a newline.
    /// </summary>
    public static ResourceStatusCodeDto GetSQLExceptionResourceStatus(SqlException sqlEx, out string logText)
    {
        var resourceStatus = sqlEx.State == 1 ? ResourceStatusCodeDto.Unhealthy : ResourceStatusCodeDto.Degraded;

        logText = string.Empty;
        foreach (SqlError err in sqlEx.Errors)
        {
            // A newline separates messages once some text has been gathered.
            if (!string.IsNullOrEmpty(logText))
                logText += Environment.NewLine;

            switch (err.Number)
            {
                // SQL Server Error 229: Access denied to object "xxx", database "yyy", owner "zzz".

                case 229:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    // This is an assignment, not an append, so this text replaces any messages
                    // gathered from earlier errors, and later errors append to it.
                    logText = "Cannot evaluate the resource as access is denied.";
                    break;

                // Error 53. SQL Server Error. A network-related or instance-specific error has occurred while establishing a connection to SQL Server

                // Server is not found or not accessible. Check if instance name is correct and if SQL Server is configured to allow remote connections.     
                // exception: System.Data.SqlClient.SqlException (0x80131904): A network-related or instance-specific error has occurred while establishing a 
                // a connection to SQL Server. Server is not found or not accessible. Check if instance name is correct and if SQL Server is configured to 
                // allow remote connections. For more information see SQL Server Books Online.
                // at System.Data.SqlClient.SqlInternalConnectionTds..ctor(DbConnectionPoolIdentity identity, SqlConnectionString connectionOptions, 
                // SqlCredential credential, Object providerInfo, String newPassword, SecureString newSecurePassword, Boolean redirectedUserInstance, 
                // SqlConnectionString userConnectionOptions, SessionData reconnectSessionData, Boolean applyTransientFaultHandling, String accessToken, 
                // DbConnectionPool pool) in System.Data.SqlClient.SqlConnection.Open()

                case 53:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    // This also replaces earlier text, keeping the explanation plus this error's
                    // own message.
                    logText = @"The SQL Server client cannot connect to the server. This error could occur because either the client cannot resolve the name of the server or the name of the server is incorrect. " + err.Message;
                    break;

                // For these numbers the server's own message is appended unchanged.
                case 2812:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    logText += err.Message;
                    break;

                case 18456:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    logText += err.Message;
                    break;

                case -1:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    logText += err.Message;
                    break;

                case 4060:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    logText += err.Message;
                    break;

                case 8115:
                    resourceStatus = ResourceStatusCodeDto.AgentExecuteError;
                    logText += err.Message;
                    break;

                // Unlisted numbers add their message but leave the status as it was.
                default:
                    logText += err.Message;
                    break;
            }
        }

        // The exception message is the fallback when the errors left no text and the status is not
        // AgentExecuteError.
        if (resourceStatus != ResourceStatusCodeDto.AgentExecuteError && string.IsNullOrEmpty(logText))
        {
            logText = sqlEx.Message;
        }

        return resourceStatus;
    }
}
