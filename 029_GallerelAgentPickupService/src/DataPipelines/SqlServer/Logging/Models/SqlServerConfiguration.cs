/*
 * SQL Server log source settings: a connection string marked for protection and a row limit
 * defaulting to 500.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;

public class SqlServerConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;

    public int MaxRowsLimit { get; set; } = 500;
}
