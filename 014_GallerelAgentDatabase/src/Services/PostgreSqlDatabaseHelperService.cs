/*
 * Talks to PostgreSQL through Npgsql in three independent ways: a reachability probe, a batch of
 * monitoring queries that each record their first scalar value, and synchronous execution of
 * action scripts that captures every result set. CollectStateAsync ties the first two together,
 * probing availability and running the enabled monitoring statements only when the probe succeeds.
 * No connection is shared: every probe, statement and script opens and disposes its own, and a
 * non-empty parent statement connection string overrides the connection's default. Mapping error
 * codes to resource statuses is a separate static helper that uses no instance state.
 */
using System.Text;

using Microsoft.Extensions.Logging;

using Npgsql;

using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// Service for interacting with PostgreSQL databases to collect state and execute SQL script actions.
/// </summary>
public class PostgreSqlDatabaseHelperService
{
    private readonly ILogger<PostgreSqlDatabaseHelperService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostgreSqlDatabaseHelperService"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    public PostgreSqlDatabaseHelperService(ILogger<PostgreSqlDatabaseHelperService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Checks if a database connection is available.
    /// </summary>
    /// <param name="connection">The connection settings to check.</param>
    /// <returns>A tuple containing the availability status and any exception that occurred.</returns>
    public async Task<(bool IsAvailable, Exception? Exception)> CheckAvailabilityAsync(PostgreSqlSettings connection)
    {
        _logger.LogDebug("PostgreSqlDatabaseHelperService: Checking availability for connection '{ConnectionName}'", connection.Name);

        try
        {
            // A fresh connection is opened and closed only to prove reachability and is never
            // reused. Any failure inside this try is caught below and returned instead of thrown,
            // so callers always get a tuple whose Exception is set exactly when IsAvailable is
            // false.
            var postgresConn = new NpgsqlConnection(connection.ConnectionString);
            // ConfigureAwait(false) on the await using keeps the asynchronous disposal from
            // resuming on a captured synchronization context, matching the other awaits in this
            // class.
            await using (postgresConn.ConfigureAwait(false))
            {
                await postgresConn.OpenAsync().ConfigureAwait(false);
                postgresConn.Close();

                _logger.LogInformation("PostgreSqlDatabaseHelperService: Connection '{ConnectionName}' is available", connection.Name);
                return (IsAvailable: true, Exception: null);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlDatabaseHelperService: Failed to connect to '{ConnectionName}'. Error: {ErrorMessage}", connection.Name, ex.Message);
            return (IsAvailable: false, Exception: ex);
        }
    }

    /// <summary>
    /// Executes monitoring SQL statements on a PostgreSQL database.
    /// </summary>
    /// <param name="connection">The connection settings containing SQL statements to execute.</param>
    /// <returns>A list of execution results.</returns>
    public async Task<List<PostgreSqlStatementResult>> ExecuteSqlStatementsAsync(PostgreSqlSettings connection)
    {
        try
        {
            // ToList materializes the enabled statements once, so the count logged here and after
            // the loop matches the number actually run. Each entry pairs a statement with its
            // parent, whose connection string can override the connection's own.
            var enabledStatements = connection.GetEnabledMonitoringStatements().ToList();
            _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing {Count} SQL statements for connection '{ConnectionName}'", enabledStatements.Count, connection.Name);

            var result = new List<PostgreSqlStatementResult>();

            // Statements run one after another, each on its own connection. Failures while running
            // a statement are stored in that statement's result instead of thrown, so one bad
            // query does not stop the rest of the batch.
            foreach (var (parentSqlStatement, sqlStatement) in enabledStatements)
            {
                var executionResult = await ExecuteSqlStatementAsync(parentSqlStatement, sqlStatement, connection).ConfigureAwait(false);
                result.Add(executionResult);
            }

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Completed executing {Count} SQL statements for connection '{ConnectionName}'", enabledStatements.Count, connection.Name);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlDatabaseHelperService: Failed to execute SQL statements for connection '{ConnectionName}'. Error: {ErrorMessage}", connection.Name, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Executes a single SQL statement on a PostgreSQL database.
    /// </summary>
    /// <param name="parentSqlStatement">The parent SQL statement configuration.</param>
    /// <param name="sqlStatement">The SQL monitoring statement to execute.</param>
    /// <param name="connection">The connection settings.</param>
    /// <returns>The execution result.</returns>
    private async Task<PostgreSqlStatementResult> ExecuteSqlStatementAsync(SqlStatement parentSqlStatement, SqlMonitoringStatement sqlStatement, PostgreSqlSettings connection)
    {
        var result = new PostgreSqlStatementResult
        {
            Statement = sqlStatement
        };

        // A blank or whitespace-only command is never sent to the server; the returned result
        // carries only the statement, with Result and Exception both null.
        if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
        {
            _logger.LogDebug("PostgreSqlDatabaseHelperService: Skipping empty SQL statement '{DisplayName}'", sqlStatement.DisplayName);
            return result;
        }

        _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing SQL statement '{DisplayName}'", sqlStatement.DisplayName);

        try
        {
            // The parent statement's connection string wins when it is non-empty; otherwise the
            // connection's own string is used. ExecuteActionScript applies the same precedence.
            var connectionString = string.IsNullOrEmpty(parentSqlStatement.ConnectionString)
                ? connection.ConnectionString
                : parentSqlStatement.ConnectionString;

            var postgresConn = new NpgsqlConnection(connectionString);
            await using (postgresConn.ConfigureAwait(false))
            {
                await postgresConn.OpenAsync().ConfigureAwait(false);

                var cmd = new NpgsqlCommand(sqlStatement.ExecuteCommand, postgresConn);
                await using (cmd.ConfigureAwait(false))
                {
                    // Only the first column of the first row is read. A query that returns no rows
                    // yields null and leaves Result null, while a SQL NULL in that cell arrives as
                    // DBNull, which the interpolation turns into an empty string.
                    var executeScalarAsync = await cmd.ExecuteScalarAsync().ConfigureAwait(false);

                    if (executeScalarAsync != null)
                    {
                        result.Result = $"{executeScalarAsync}";
                    }

                    _logger.LogInformation("PostgreSqlDatabaseHelperService: Successfully executed SQL statement '{DisplayName}', ReturnValue={ReturnValue}", sqlStatement.DisplayName, result.Result ?? "null");
                }
            }
        }
        catch (Exception ex)
        {
            // Storing the exception instead of rethrowing lets the remaining statements still run;
            // callers inspect Exception on each result to tell failures from values.
            result.Exception = ex;
            _logger.LogError(ex, "PostgreSqlDatabaseHelperService: Failed to execute SQL statement '{DisplayName}'. Error: {ErrorMessage}", sqlStatement.DisplayName, ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Collects the complete state of a PostgreSQL database.
    /// </summary>
    /// <param name="connection">The connection settings.</param>
    /// <returns>The complete database state.</returns>
    public async Task<PostgreSqlDatabaseState> CollectStateAsync(PostgreSqlSettings connection)
    {
        try
        {
            _logger.LogInformation("PostgreSqlDatabaseHelperService: Starting state collection for connection '{ConnectionName}'", connection.Name);

            var state = new PostgreSqlDatabaseState();

            // Availability is checked first on a separate connection. Because the returned
            // Exception is non-null exactly when IsAvailable is false, the log text and the early
            // return below describe the same case.
            var (isAvailable, connectionException) = await CheckAvailabilityAsync(connection).ConfigureAwait(false);
            state.IsConnectionAvailable = isAvailable;
            state.ConnectionException = connectionException;

            if (connectionException != null)
            {
                state.IsConnectionAvailableLogText = "There is an issue establishing a connection to the PostgreSQL server. The exception states: " + connectionException.Message;
            }

            if (!state.IsConnectionAvailable)
            {
                _logger.LogWarning("PostgreSqlDatabaseHelperService: Connection unavailable for '{ConnectionName}', skipping state collection", connection.Name);
                // An unreachable server returns the state without running any monitoring
                // statement, so SqlStatements is not assigned on this path.
                return state;
            }

            // Statements can still fail one by one if the server becomes unreachable after the
            // probe; those failures come back inside each statement's result rather than ending
            // collection.
            state.SqlStatements = await ExecuteSqlStatementsAsync(connection).ConfigureAwait(false);

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Completed state collection for connection '{ConnectionName}'", connection.Name);

            return state;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "PostgreSqlDatabaseHelperService: Failed to collect state for connection '{ConnectionName}'. Error: {ErrorMessage}", connection.Name, ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Gets the resource status code based on a PostgreSQL exception.
    /// </summary>
    /// <param name="pEx">The PostgreSQL exception.</param>
    /// <param name="logText">The log text output.</param>
    /// <returns>The resource status code.</returns>
    public static ResourceStatusCodeDto GetExceptionResourceStatus(PostgresException pEx, out string logText)
    {
        ResourceStatusCodeDto status;

        // The SqlState is compared exactly against three codes, each mapped to a milder status.
        // Every other code falls through to ERROR.
        if (pEx.SqlState == "P0001")
        {
            status = ResourceStatusCodeDto.WARNING;
        }
        else if (pEx.SqlState == "01000")
        {
            status = ResourceStatusCodeDto.INFO;
        }
        else if (pEx.SqlState == "00000")
        {
            status = ResourceStatusCodeDto.OK;
        }
        else
        {
            status = ResourceStatusCodeDto.ERROR;
        }

        // The server's hint is preferred as log text when present; otherwise the exception message
        // is used, so logText is assigned on every path.
        logText = pEx.Hint ?? pEx.Message;

        return status;
    }

    #region Action Script Operations

    /// <summary>
    /// Executes an action script SQL command against the PostgreSQL database.
    /// </summary>
    /// <param name="connectionString">The connection string of the PostgreSQL connection.</param>
    /// <param name="actionScript">The action script containing the SQL command to execute.</param>
    /// <param name="parentSqlStatement">The parent statement of the action script.</param>
    /// <returns>The result of executing the action script SQL command.</returns>
    public ActionScriptResultViewModel ExecuteActionScript(string connectionString, SqlActionScript actionScript, SqlStatement parentSqlStatement)
    {
        _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing action script '{DisplayName}'", actionScript.DisplayName);

        // A blank command is rejected with ArgumentException before any connection is opened, and
        // the error is logged before the throw.
        if (!string.IsNullOrWhiteSpace(actionScript.ExecuteCommand))
        {
            try
            {
                // A non-empty parent connection string overrides the one passed in, mirroring
                // ExecuteSqlStatementAsync.
                if (!string.IsNullOrEmpty(parentSqlStatement.ConnectionString))
                {
                    return DoExecute(parentSqlStatement.ConnectionString);
                }
                else
                {
                    return DoExecute(connectionString);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PostgreSqlDatabaseHelperService: Failed to execute action script '{DisplayName}'. Error: {ErrorMessage}", actionScript.DisplayName, ex.Message);
                // Exceptions are logged and rethrown unchanged, so this method never returns a
                // view model with Succeeded false.
                throw;
            }
        }
        else
        {
            _logger.LogError("PostgreSqlDatabaseHelperService: ExecuteCommand parameter is empty for action script '{DisplayName}'", actionScript.DisplayName);
            throw new ArgumentException("The Execute Command parameter must be set for the action script");
        }

        // Runs synchronously with blocking calls and captures actionScript from the enclosing
        // method; the nested using blocks dispose reader, command and connection in reverse order
        // of creation.
        ActionScriptResultViewModel DoExecute(string constr)
        {
            using (var sqlConnection = new NpgsqlConnection(constr))
            {
                using (var cmd = sqlConnection.CreateCommand())
                {
                    cmd.CommandText = actionScript.ExecuteCommand;
                    // CommandType comes from the action script, so the command text is interpreted
                    // according to the kind the script configures.
                    cmd.CommandType = actionScript.CommandType;

                    sqlConnection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        var resultText = new StringBuilder();
                        var resultEntries = 0;
                        var tables = new List<object>();

                        // Each pass consumes one result set, building header and row lists for the
                        // structured output while appending the same data tab-separated to
                        // resultText. The loop keeps going while NextResult can advance to another
                        // result set, including empty ones.
                        do
                        {
                            if (reader.FieldCount == 0)
                            {
                                continue;
                            }
                            var headerRows = new List<TableValue>();
                            var dataRows = new List<List<TableValue>>();

                            // The separator is written only before the second and later tables,
                            // because the first table's header line already makes resultText
                            // non-empty. For two tables the raw text is header, rows, blank line,
                            // marker, blank line, header, rows.
                            if (resultText.Length > 0)
                            {
                                resultText.AppendLine();
                                resultText.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                                resultText.AppendLine();
                            }

                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                // Each column name is also stored in headerRows with its ordinal,
                                // so the structured and raw forms stay aligned by index.
                                var columnname = reader.GetName(i) ?? "";

                                headerRows.Add(new TableValue() { Index = i, Value = columnname });

                                if (i > 0)
                                {
                                    resultText.Append("\t");
                                }

                                resultText.Append($"{columnname}");
                            }

                            resultText.AppendLine();

                            while (reader.Read())
                            {
                                // resultEntries counts data rows across all tables, not per table:
                                // two tables with 3 and 2 rows give Sum 5.
                                resultEntries++;
                                var row = new List<TableValue>();

                                dataRows.Add(row);

                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    var obj = reader.GetValue(i);
                                    var value = $"{obj}";

                                    // A SQL NULL is kept as a null Value in the structured row,
                                    // while the raw text gets the empty string that DBNull formats
                                    // to, so the two forms differ only there.
                                    if (obj is System.DBNull)
                                    {
                                        row.Add(new TableValue() { Index = i, Value = null });
                                    }
                                    else
                                    {
                                        row.Add(new TableValue() { Index = i, Value = value });
                                    }

                                    if (i > 0)
                                    {
                                        resultText.Append("\t");
                                    }

                                    resultText.Append($"{value}");
                                }

                                resultText.AppendLine();
                            }

                            // Each table is stored as an anonymous object holding its headers and
                            // rows, which is why tables is a list of object.
                            tables.Add(new { headers = headerRows, rows = dataRows });
                        }
                        while (reader.NextResult());

                        // Succeeded is always true here; any failure leaves through the exception
                        // path in ExecuteActionScript instead.
                        var viewModel = new ActionScriptResultViewModel()
                        {
                            Tables = tables,
                            Succeeded = true,
                            Raw = resultText.ToString(),
                            Sum = resultEntries
                        };

                        _logger.LogInformation("PostgreSqlDatabaseHelperService: Successfully executed action script '{DisplayName}', Sum={Sum}", actionScript.DisplayName, resultEntries);

                        return viewModel;
                    }
                }
            }
        }
    }

    #endregion
}
