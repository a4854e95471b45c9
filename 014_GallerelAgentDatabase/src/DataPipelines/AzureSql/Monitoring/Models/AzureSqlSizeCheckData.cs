/*
 * Size check result: an optional size or error text, plus the settings and server info used.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Models;

using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;

public class AzureSqlSizeCheckData
{
    public AzureDatabaseSize? DatabaseSize { get; set; }
    public string? DatabaseSizeErrorText { get; set; }
    public AzureSqlDatabaseSettings? Settings { get; set; }
    public AzureSqlServerInfo? ServerInfo { get; set; }
}
