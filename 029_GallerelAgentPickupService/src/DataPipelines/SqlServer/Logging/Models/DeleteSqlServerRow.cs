/*
 * Pairs a SqlServer message that is to be deleted with the ID of its source configuration.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;

public record DeleteSqlServerRow(Guid SourceConfigId, SqlServerMessageType SqlServerType);
