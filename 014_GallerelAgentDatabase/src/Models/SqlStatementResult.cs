/*
 * Holds the outcome of running one monitoring statement: the statement, its return value, the
 * scalar result text and any exception. Statement, ReturnValue and Result start as a new
 * statement, zero and empty text, and Exception starts null.
 */
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Models;

public class SqlStatementResult
{
    public SqlMonitoringStatement Statement { get; set; } = new SqlMonitoringStatement();

    /// <summary>
    /// Return value from the execution of query or stored procedure.
    /// </summary>
    public int ReturnValue { get; set; } = 0;

    /// <summary>
    /// If query was executed with ExecuteScalar the result value is added.
    /// </summary>
    public string? Result { get; set; } = string.Empty;

    /// <summary>
    /// Any occurrred errors added as exceptions.
    /// </summary>
    public Exception? Exception { get; set; }
}
