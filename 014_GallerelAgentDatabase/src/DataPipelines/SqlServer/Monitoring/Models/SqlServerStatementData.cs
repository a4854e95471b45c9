namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;

using System.Collections.Generic;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Settings.Database;

/// <summary>
/// Represents a single SQL Statement at a point in time.
/// </summary>
public class SqlServerStatementData
{
    /// <summary>
    /// Available statements
    /// </summary>
    public List<SqlStatementResult> SqlStatements { get; set; } = new List<SqlStatementResult>();
}
