/*
 * Carries one log event row: its Id, creation time, JSON payload and a connection string.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;

public class SqlServerMessageType
{
    public string? ConnectionString { get; set; }

    public DateTimeOffset Created { get; set; }

    public long Id { get; set; }

    public string? LogEventJson { get; set; }
}
