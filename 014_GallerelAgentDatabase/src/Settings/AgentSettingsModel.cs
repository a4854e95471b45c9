/*
 * Defines the tree of settings under the "Settings" section. Monitoring and Logging each pair a
 * pipeline configuration with a polling interval. Monitoring also holds the SQL Server, Azure SQL
 * Database and PostgreSQL connection lists, which start empty, so a file without them still gives
 * lists to enumerate.
 */
using System.Collections.Generic;

using Gallerel.Agent.Database.Settings.Database.SqlServer;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings;

[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; }

    public Logging Logging { get; set; }
}

public class Monitoring
{
    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; }

    /// <summary>
    /// There is no initializer, so a value absent from the input stays 0.
    /// </summary>
    public int IntervalInSeconds { get; set; } // Check every x seconds

    public List<SqlServerSettings> Connections { get; set; } = [];

    public List<Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase.AzureSqlDatabaseSettings> AzureSqlDatabases { get; set; } = [];

    public List<Gallerel.Agent.Database.Settings.Database.PostgreSql.PostgreSqlSettings> PostgreSqlDatabases { get; set; } = [];
}

public class Logging
{
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; }
    public int IntervalInSeconds { get; set; } // Check every x seconds
}
