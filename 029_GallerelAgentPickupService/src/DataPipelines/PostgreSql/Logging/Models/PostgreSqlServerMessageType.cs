/*
 * One LogEvents row in transit, carrying its own connection string so later handlers can reach the
 * right database.
 */
using System;

namespace Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;

public class PostgreSqlServerMessageType
{
    public string ConnectionString { get; set; } = null!;
    public DateTimeOffset Created { get; set; }
    public long Id { get; set; }
    public string LogEventJson { get; set; } = null!;
}
