/*
 * Checks PostgreSQL connectivity and runs configured scalar statements, gathering the outcomes
 * into a state object. CollectStateAsync first calls CheckAvailabilityAsync, which opens and
 * closes a separate connection, and only when that succeeds calls ExecuteSqlStatementsAsync. That
 * method runs each enabled statement in configured order through ExecuteSqlStatementAsync, which
 * opens its own connection per statement, so one failing statement records its exception while the
 * rest still run. GetExceptionResourceStatus is a separate static mapping from a
 * PostgresException's SQLSTATE to a resource status and log text.
 */
using Gallerel.Agent.Database.Settings.Database.PostgreSql;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Npgsql;
using System.Data;
using System.Linq;

namespace Gallerel.Agent.Database.Services.Database;

public class PostgreSqlDatabaseHelperService(ILogger<PostgreSqlDatabaseHelperService> logger)
{
    private const string EXCEPTION_RAISED = "P0001";
    private const string WARNING = "01000";
    private const string SUCCESSFUL_COMPLETION = "00000";

    private readonly ILogger<PostgreSqlDatabaseHelperService> _logger = logger;

    /// <summary>
    /// Returns (true, null) when a connection opens; otherwise logs the error with the
    /// configuration name and returns false with the exception instead of throwing.
    /// </summary>
    public async Task<(bool IsConnectionAvailable, Exception ConnectionException)> CheckAvailabilityAsync(PostgreSqlSettings connection)
    {
        try
        {
            await using var postgresConn = new NpgsqlConnection(connection.ConnectionString);
            await postgresConn.OpenAsync();
            postgresConn.Close();
            return (true, null);
        }
        catch (Exception ex)
        {
            const string message = "There is an issue establishing a connection to the PostgreSQL server. The exception states: ";
            _logger.LogError(ex, "{Message}. Configuration ({Name})", message + ex.Message, connection.Name);
            return (false, ex);
        }
    }

    public async Task<List<PostgreSqlStatementResult>> ExecuteSqlStatementsAsync(PostgreSqlSettings connection)
    {
        List<PostgreSqlStatementResult> result = [];
        // Disabled statements are skipped and produce no result entry.
        foreach (var sqlStatement in connection.SqlStatements.Where(s => s.Enabled))
        {
            var sqlStatementResult = await ExecuteSqlStatementAsync(sqlStatement, connection);
            result.Add(sqlStatementResult);
        }

        return result;
    }

    private async Task<PostgreSqlStatementResult> ExecuteSqlStatementAsync(SqlStatement sqlStatement, PostgreSqlSettings connection)
    {
        var result = new PostgreSqlStatementResult
        {
            Statement = sqlStatement
        };

        // A blank command returns a result with only Statement assigned, without opening a
        // connection.
        if (string.IsNullOrWhiteSpace(sqlStatement.ExecuteCommand))
        {
            return result;
        }

        try
        {
            // Use ConnectionString if it is set        
            var connectionString = !string.IsNullOrEmpty(sqlStatement.ConnectionString) ? sqlStatement.ConnectionString : connection.ConnectionString;
            await using var postgresConn = new NpgsqlConnection(connectionString);
            await postgresConn.OpenAsync();
            await using (var cmd = new NpgsqlCommand(sqlStatement.ExecuteCommand, postgresConn))
            {
                // Only the first column of the first row is read; a null scalar leaves Result
                // unassigned, while a database NULL arrives as DBNull and interpolates to an empty
                // string.
                var scalar = await cmd.ExecuteScalarAsync();
                if (scalar != null)
                {
                    result.Result = $"{scalar}";
                }

                postgresConn.Close();
            }
        }
        catch (Exception oEx)
        {
            // The failure is stored on the result and logged as a warning rather than thrown, so
            // the caller's loop continues with the next statement.
            result.Exception = oEx;
            _logger.LogWarning(oEx, "Exception executing PostgreSQL statement '{DisplayName}'. Connection '{Name}'", sqlStatement.DisplayName, connection.Name);
        }

        return result;
    }

    public async Task<PostgreSqlDatabaseState> CollectStateAsync(PostgreSqlSettings connection)
    {
        var  state = new PostgreSqlDatabaseState();

        (state.IsConnectionAvailable, var factoryException) = await CheckAvailabilityAsync(connection);
        state.ConnectionException = factoryException;
        // Log text is set only when the check failed; otherwise it keeps its empty default.
        if (factoryException != null)
        {
            state.IsConnectionAvailableLogText = "There is an issue establishing a connection to the PostgreSQL server. The exception states: " + factoryException.Message;
        }
        
        // No need to continue if the server is not available
        if (!state.IsConnectionAvailable)
        {
            return state;
        }
        
        state.SqlStatements = await ExecuteSqlStatementsAsync(connection);

        return state;
    }

    /// <summary>
    /// Example: SQLSTATE P0001 maps to Error, 01000 to Warning, 00000 to Ok and any other code to
    /// Unknown; logText prefers the server's hint and falls back to the message.
    /// </summary>
    public static ResourceStatusCodeDto GetExceptionResourceStatus(PostgresException pEx, out string logText)
    {
        ResourceStatusCodeDto status;
        if (pEx.SqlState == EXCEPTION_RAISED)
        {
            status = ResourceStatusCodeDto.Error;
        }
        else if (pEx.SqlState == WARNING)
        {
            status = ResourceStatusCodeDto.Warning;
        }
        else if (pEx.SqlState == SUCCESSFUL_COMPLETION)
        {
            status = ResourceStatusCodeDto.Ok;
        }
        else
        {
            status = ResourceStatusCodeDto.Unknown;
        }

        logText = pEx.Hint ?? pEx.Message;
        return status;
    }
}
