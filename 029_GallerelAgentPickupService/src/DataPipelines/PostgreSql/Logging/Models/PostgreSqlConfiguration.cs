/*
 * Settings for one PostgreSQL log source; the connection string is marked [Protect], and
 * MaxRowsLimit defaults to 500.
 */
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;

public class PostgreSqlConfiguration : LogSourceConfig
{
    [Protect]
    public string ConnectionString { get; set; } = string.Empty;
    public int MaxRowsLimit { get; set; } = 500;
}
