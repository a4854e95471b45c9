/*
 * Holds the Settings section: monitoring of SQL Server, Azure SQL and PostgreSQL connections with
 * a check interval, and logging with its own cycle interval.
 */
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings;

[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; }
    public Logging Logging { get; set; }
}
/// <summary>
/// The three connection lists start empty, so a list absent from the file still reads as empty
/// rather than null, and MergeDuplicateDescriptions can read all three.
/// </summary>
public class Monitoring
{
    /// <summary>
    /// Configuration for monitoring Connections.
    /// </summary>
    public List<Gallerel.Agent.Database.Settings.Database.SqlServer.SqlServerSettings> Connections { get; set; } = new List<Database.SqlServer.SqlServerSettings>();

    /// <summary>
    /// Configuration for monitoring Azure SQL Databases.
    /// </summary>
    public List<Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase.AzureSqlDatabaseSettings> AzureSqlDatabases { get; set; } = new List<Database.AzureSqlDatabase.AzureSqlDatabaseSettings>();

    /// <summary>
    /// Configuration for monitoring PostgreSQL Databases.
    /// </summary>
    public List<Gallerel.Agent.Database.Settings.Database.PostgreSql.PostgreSqlSettings> PostgreSqlDatabases { get; set; } = new List<Database.PostgreSql.PostgreSqlSettings>();

    /// <summary>
    /// This has no initializer, so it stays null when the file leaves it out.
    /// </summary>
    public MonitorPipelinesConfiguration MonitorPipelinesConfiguration { get; set; }

    /// <summary>
    /// Number of seconds between checks.
    /// </summary>
    public int IntervalInSeconds { get; set; }
}
/// <summary>
/// Logging keeps its own interval, separate from Monitoring.IntervalInSeconds.
/// </summary>
public class Logging
{
    /// <summary>
    /// This has no initializer, so it stays null when the file leaves it out.
    /// </summary>
    public LogPipelinesConfiguration LogPipelinesConfiguration { get; set; }

    /// <summary>
    /// Number of seconds for a cycle.
    /// </summary>
    public int IntervalInSeconds { get; set; }
}
