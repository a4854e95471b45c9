namespace Gallerel.Agent.Database.Settings.Database.PostgreSql;

/// <summary>
/// One monitored PostgreSQL connection: availability plus its custom SQL statements.
/// </summary>
public class PostgreSqlSettings : ConnectionBase
{
}
