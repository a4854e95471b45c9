/*
 * Holds statement results; the list starts empty rather than null.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Models;

using Gallerel.Agent.Database.Services;

public class AzureSqlStatementData
{
    public List<AzureSqlStatementResult> SqlStatements { get; set; } = new();
}
