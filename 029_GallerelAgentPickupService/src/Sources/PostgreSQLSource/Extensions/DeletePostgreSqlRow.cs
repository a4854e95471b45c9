using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Extensions;

/// <summary>
/// Record representing a row to be deleted from the PostgreSQL Queue table
/// </summary>
public record DeletePostgreSqlRow(System.Guid SourceConfigId, PostgreSQLMessageType SqlServerType);
