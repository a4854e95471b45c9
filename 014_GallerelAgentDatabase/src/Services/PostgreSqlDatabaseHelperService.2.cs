/*
 * Checks whether a PostgreSQL server can be reached, runs configured scalar SQL statements, and
 * combines both into a monitoring state object. It also maps a PostgresException's SQLSTATE to a
 * resource status, and runs action scripts whose result sets come back as tables.
 * CollectStateAsync calls CheckAvailabilityAsync first and runs ExecuteSqlStatementsAsync only if
 * that open succeeded. Each statement and script opens and disposes its own connection, and the
 * logger is the only state the class keeps. A failure in one statement is stored on that
 * statement's result, while failures anywhere else are logged and then rethrown to the caller.
 */
using System.Data;
using System.Text;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Agent.Database.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Npgsql;

namespace Gallerel.Agent.Database.Services;

/// <summary>
/// Service for PostgreSQL database operations and monitoring.
/// </summary>
public class PostgreSqlDatabaseHelperService
{
    private readonly ILogger<PostgreSqlDatabaseHelperService> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostgreSqlDatabaseHelperService"/> class.
    /// </summary>
    public PostgreSqlDatabaseHelperService(
        ILogger<PostgreSqlDatabaseHelperService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Checks if the PostgreSQL connection is available.
    /// </summary>
    public async Task<(bool Available, Exception? Exception)> CheckAvailabilityAsync(
        PostgreSqlSettings connection)
    {
        _logger.LogDebug("PostgreSqlDatabaseHelperService: Checking availability for connection '{ConnectionName}'", connection.Name);

        try
        {
            // Opening the connection is the whole test, since no command runs. Any failure to open
            // lands in the catch below, and the using declaration disposes the connection on both
            // paths.
            await using var postgresConn = new NpgsqlConnection(connection.ConnectionString);

            await postgresConn.OpenAsync();

            postgresConn.Close();

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Connection '{ConnectionName}' is available", connection.Name);
            // On success the exception slot is null, so callers can test either member of the
            // tuple.
            return (true, null);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception,
                "PostgreSqlDatabaseHelperService: Failed to connect to '{ConnectionName}'. Error: {ErrorMessage}",
                connection.Name, exception.Message);

            // Connection failures are returned, not thrown, so CollectStateAsync can record the
            // reason and keep going.
            return (false, exception);
        }
    }

    /// <summary>
    /// Executes all enabled SQL statements and returns the results.
    /// </summary>
    public async Task<List<PostgreSqlStatementResult>> ExecuteSqlStatementsAsync(
        PostgreSqlSettings connection)
    {
        try
        {
            // Disabled statements are dropped here. The order of the rest follows the settings,
            // and the result list keeps that same order.
            var enabledStatements = connection.SqlStatements.Where(s => s.Enabled).ToList();

            _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing {Count} SQL statements for connection '{ConnectionName}'",
                enabledStatements.Count, connection.Name);

            var result = new List<PostgreSqlStatementResult>();

            // Statements run one after another, each on its own connection.
            // ExecuteSqlStatementAsync catches its own errors, so a failing statement does not
            // stop the ones after it.
            foreach (var statement in enabledStatements)
            {
                var sqlResult = await ExecuteSqlStatementAsync(statement, connection);
                result.Add(sqlResult);
            }

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Completed executing {Count} SQL statements for connection '{ConnectionName}'",
                enabledStatements.Count, connection.Name);

            return result;
        }
        catch (Exception exception)
        {
            // Failures outside a single statement end up here, for example Where throwing on a
            // null SqlStatements. These are logged and rethrown instead of being stored.
            _logger.LogError(exception,
                "PostgreSqlDatabaseHelperService: Failed to execute SQL statements for connection '{ConnectionName}'. Error: {ErrorMessage}",
                connection.Name, exception.Message);
            throw;
        }
    }

    private async Task<PostgreSqlStatementResult> ExecuteSqlStatementAsync(
        SqlStatement sqlStatement,
        PostgreSqlSettings connection)
    {
        // The statement is attached first, so even a skipped or failed result shows which
        // statement it belongs to.
        var result = new PostgreSqlStatementResult { Statement = sqlStatement };

        // A blank or whitespace-only command is skipped, leaving both Result and Exception unset.
        if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
        {
            _logger.LogDebug("PostgreSqlDatabaseHelperService: Skipping empty SQL statement '{DisplayName}'", sqlStatement.DisplayName);
            return result;
        }

        _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing SQL statement '{DisplayName}'", sqlStatement.DisplayName);

        try
        {
            // A per-statement connection string overrides the shared one. Only null or empty falls
            // back to the shared string, so a whitespace-only value is still used.
            var connectionString = !string.IsNullOrEmpty(sqlStatement.ConnectionString)
                ? sqlStatement.ConnectionString
                : connection.ConnectionString;

            await using var postgresConn = new NpgsqlConnection(connectionString);

            await postgresConn.OpenAsync();

            await using var cmd = new NpgsqlCommand(sqlStatement.ExecuteCommand, postgresConn);

            // ExecuteScalarAsync gives the first column of the first row. For example, SELECT
            // count(*) returning 42 becomes Result "42". No rows gives null and SQL NULL gives
            // DBNull, and both leave Result null.
            var scalarResult = await cmd.ExecuteScalarAsync();

            if (scalarResult != null && scalarResult is not DBNull)
            {
                result.Result = $"{scalarResult}";
            }

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Successfully executed SQL statement '{DisplayName}', ReturnValue={ReturnValue}",
                sqlStatement.DisplayName, result.Result ?? "null");

            return result;
        }
        catch (Exception exception)
        {
            // The exception is stored instead of thrown, so the caller's loop can go on to the
            // next statement.
            result.Exception = exception;

            _logger.LogError(exception,
                "PostgreSqlDatabaseHelperService: Failed to execute SQL statement '{DisplayName}'. Error: {ErrorMessage}",
                sqlStatement.DisplayName, exception.Message);

            return result;
        }
    }

    /// <summary>
    /// Collects the complete PostgreSQL database state for monitoring.
    /// </summary>
    public async Task<PostgreSqlDatabaseState> CollectStateAsync(
        PostgreSqlSettings connection)
    {
        try
        {
            _logger.LogInformation("PostgreSqlDatabaseHelperService: Starting state collection for connection '{ConnectionName}'", connection.Name);

            var state = new PostgreSqlDatabaseState();

            // Check if the connection string can be reached
            var (isAvailable, connectionException) = await CheckAvailabilityAsync(connection);
            // The connection flags are copied onto the state before the early return, so even an
            // unavailable result shows why it failed.
            state.IsConnectionAvailable = isAvailable;
            state.ConnectionException = connectionException;

            if (connectionException != null)
            {
                state.IsConnectionAvailableLogText = $"There is an issue establishing a connection to the PostgreSQL server. The exception states: {connectionException.Message}";
            }

            // When the server can't be reached, SqlStatements is left unset and no statement is
            // run.
            if (!state.IsConnectionAvailable)
            {
                _logger.LogWarning("PostgreSqlDatabaseHelperService: Connection unavailable for '{ConnectionName}', skipping state collection", connection.Name);
                return state;
            }

            // Execute the SQL Statements and collect result
            state.SqlStatements = await ExecuteSqlStatementsAsync(connection);

            _logger.LogInformation("PostgreSqlDatabaseHelperService: Completed state collection for connection '{ConnectionName}'", connection.Name);
            return state;
        }
        catch (Exception exception)
        {
            // CheckAvailabilityAsync reports its own failures through the tuple, so this mostly
            // logs rethrown statement-level failures before passing them up.
            _logger.LogError(exception,
                "PostgreSqlDatabaseHelperService: Failed to collect state for connection '{ConnectionName}'. Error: {ErrorMessage}",
                connection.Name, exception.Message);
            throw;
        }
    }

    /// <summary>
    /// Extracts custom values from PostgreSQL exceptions.
    /// Supports custom SQLSTATE codes for mapping to Gallerel status codes.
    /// </summary>
    public static ResourceStatusCodeDto GetExceptionResourceStatus(
        PostgresException pEx,
        out string logText)
    {
        ResourceStatusCodeDto returnValue;

        // Check for exception that contains SQLSTATE code P0001 (Raise Exception)
        // This SQLSTATE code is caused by using RAISE EXCEPTION in the query.
        if (pEx.SqlState == "P0001")
        {
            // P0001 lets a query signal an error status on purpose by raising an exception.
            returnValue = ResourceStatusCodeDto.Error;
        }
        // Check for exception that contains SQLSTATE code 01000 (Warning Message)
        // This SQLSTATE code is caused by using RAISE WARNING in the query.
        else if (pEx.SqlState == "01000")
        {
            returnValue = ResourceStatusCodeDto.Warning;
        }
        // Check for exception that contains SQLSTATE code 00000 (Successful Completion)
        else if (pEx.SqlState == "00000")
        {
            returnValue = ResourceStatusCodeDto.OK;
        }
        else
        {
            // Every SQLSTATE other than the three above is treated as Unavailable.
            returnValue = ResourceStatusCodeDto.Unavailable;
        }

        // The hint is preferred when the server sent one. Only a null hint falls back to the
        // message, so an empty hint is returned as is.
        logText = pEx.Hint ?? pEx.Message;

        return returnValue;
    }

    /// <summary>
    /// Executes an SQL action script.
    /// </summary>
    public ActionScriptResultViewModel ExecuteActionScript(
        string connectionString,
        SqlActionScript actionScript,
        SqlStatement parentSqlStatement)
    {
        _logger.LogDebug("PostgreSqlDatabaseHelperService: Executing action script '{DisplayName}'", actionScript.DisplayName);

        // An empty command skips the whole block and reaches the ArgumentException at the end.
        if (!string.IsNullOrWhiteSpace(actionScript.ExecuteCommand))
        {
            try
            {
                // The local function takes the connection string as a parameter, so the choice
                // between the parent statement's string and the argument can be made below.
                ActionScriptResultViewModel DoExecute(string constr)
                {
                    using (var npgsqlConnection = new NpgsqlConnection(constr))
                    {
                        using (var cmd = npgsqlConnection.CreateCommand())
                        {
                            cmd.CommandText = actionScript.ExecuteCommand;
                            // The command type comes from the script, so it can be plain text or
                            // another CommandType value such as a stored procedure name.
                            cmd.CommandType = actionScript.CommandType;

                            npgsqlConnection.Open();
                            // Default behaviour allows several result sets from one script, and
                            // the loop below walks through each of them.
                            using (NpgsqlDataReader? reader = cmd.ExecuteReader(CommandBehavior.Default))
                            {
                                StringBuilder result = new StringBuilder();
                                int I = 0;
                                // Each entry holds one result set's header list and its rows, in
                                // the order the server returned them.
                                List<object> tables = [];
                                // FieldCount is set for every result set, including one without
                                // rows, so empty result sets are kept and later sets are still
                                // read.
                                while (reader.FieldCount > 0)
                                {
                                    var resultTable = new List<TableValue>();
                                    var resultRows = new List<List<TableValue>>();

                                    // The raw text is still empty before the first header, so the
                                    // separator appears only between result sets.
                                    if (result.Length > 0)
                                    {
                                        result.AppendLine();
                                        result.AppendLine(" --O--O--O--  NEW TABLE --O--O--O--  ");
                                        result.AppendLine();
                                    }

                                    //                    HEADER

                                    for (int J = 0; J < reader.FieldCount; J++)
                                    {
                                        // A null column name is stored as an empty string so the
                                        // header always has one entry per column.
                                        var name = reader.GetName(J) ?? "";
                                        resultTable.Add(new TableValue() { Index = J, Value = name });
                                        if (J > 0) result.Append("\t");
                                        result.Append($"{name}");
                                    }

                                    result.AppendLine();

                                    while (reader.Read())
                                    {
                                        I++;
                                        var resultRow = new List<TableValue>();
                                        resultRows.Add(resultRow);
                                        for (int J = 0; J < reader.FieldCount; J++)
                                        {
                                            var t = reader.GetValue(J);
                                            var value = $"{t}";

                                            // SQL NULL becomes a null Value in the table. In the
                                            // raw text it prints as an empty cell, because DBNull
                                            // formats as an empty string.
                                            if (t is DBNull)
                                            {
                                                resultRow.Add(new TableValue() { Index = J, Value = null });
                                            }
                                            else
                                            {
                                                resultRow.Add(new TableValue() { Index = J, Value = value });
                                            }

                                            if (J > 0) result.Append("\t");
                                            result.Append($"{value}");
                                        }

                                        result.AppendLine();
                                    }

                                    // The header and rows are stored together, so each table stays
                                    // self-contained even when it has no rows.
                                    tables.Add(new { resultTable, resultRows });

                                    // Once no result set remains, the outer loop exits.
                                    if (!reader.NextResult()) break;
                                }

                                // Succeeded is always true on this path, because failures leave by
                                // exception instead of a false flag.
                                var returnValue = new ActionScriptResultViewModel() { Tables = tables, Succeeded = true, Raw = result.ToString(), Sum = I };

                                _logger.LogInformation("PostgreSqlDatabaseHelperService: Successfully executed action script '{DisplayName}', Sum={Sum}",
                                    actionScript.DisplayName, I);

                                return returnValue;
                            }
                        }
                    }
                }

                // As in ExecuteSqlStatementAsync, a non-empty connection string on the parent
                // statement wins. The connectionString argument is used only when the parent has
                // none.
                if (!string.IsNullOrEmpty(parentSqlStatement.ConnectionString))
                {
                    return DoExecute(parentSqlStatement.ConnectionString);
                }

                return DoExecute(connectionString);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception,
                    "PostgreSqlDatabaseHelperService: Failed to execute action script '{DisplayName}'. Error: {ErrorMessage}",
                    actionScript.DisplayName, exception.Message);

                // Unlike scalar statements, script failures are rethrown, so the caller must
                // handle them.
                throw;
            }
        }

        _logger.LogError("PostgreSqlDatabaseHelperService: ExecuteCommand parameter is empty for action script '{DisplayName}'",
            actionScript.DisplayName);

        // This is reached only when the command is blank. The error is logged first so the failing
        // script's name is recorded.
        throw new ArgumentException("The Execute Command parameter must be set for the action script");
    }
}
