namespace Gallerel.Agent.Database.Services.Database;

/// <summary> 
/// Container for carrying all the information we get from the PostgreSQL monitoring. 
/// </summary> 
public class PostgreSqlDatabaseState
{
    /// <summary>
    /// When this is false, ConnectionException holds the cause and SqlStatements stays empty.
    /// </summary>
    public bool IsConnectionAvailable { get; set; }

    public Exception ConnectionException { get; set; }

    public string IsConnectionAvailableLogText { get; set; } = string.Empty;

    public List<PostgreSqlStatementResult> SqlStatements { get; set; } = [];
}
