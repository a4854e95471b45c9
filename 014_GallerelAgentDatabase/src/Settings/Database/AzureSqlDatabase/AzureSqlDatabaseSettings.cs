namespace Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;

/// <summary>
/// One monitored Azure SQL Database: availability, size check and custom SQL statements.
/// </summary>
public class AzureSqlDatabaseSettings : ConnectionBase
{
    public AzureSqlDatabaseSizeCheck SizeCheck { get; set; } = new();
}
