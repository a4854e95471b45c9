namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// A reference to a C4 entity — either a Config entity (integration, source-system,
/// detail-type, auth-identity, boundary, diagram-type) or a transaction entity
/// (monitor-view, message-flow) — by its type discriminator and primary key.
/// <paramref name="EntityType"/> is the C4 entity type of the referenced entity,
/// <paramref name="EntityId"/> is its primary key.
/// </summary>
/// <param name="EntityType">The C4 entity type of the referenced entity (Integration, Boundary, DetailType, MonitorView, etc.).</param>
/// <param name="EntityId">The primary key of the referenced entity.</param>
public sealed record C4EntityReference(C4NodeEntityType EntityType, int EntityId);
