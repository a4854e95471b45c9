/*
 * Records one configured statement's run: the statement, result text, return value and any
 * exception.
 */
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Services.Database;

public class SqlStatementResult
{
    public SqlStatement Statement { get; set; } = new();

    public string Result { get; set; } = string.Empty;

    public int ReturnValue { get; set; }

    public Exception Exception { get; set; }
}
