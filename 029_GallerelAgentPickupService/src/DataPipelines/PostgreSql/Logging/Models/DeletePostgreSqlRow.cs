namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;

/// <summary>
/// Represents the parameters for deleting a record from a PostgreSQL logging table.
/// </summary>
/// <param name="SourceConfigId">The source configuration identifier.</param>
/// <param name="PostgreSqlServerType">The type of PostgreSQL database.</param>
public record DeletePostgreSqlRow(Guid SourceConfigId, PostgreSqlServerMessageType PostgreSqlServerType);
