/*
 * Entity for a relation between two services; a row carries two service pairs, ServiceId and
 * RelatedServiceId with navigations, and LhsServiceId and RhsServiceId without.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Relation from a service to a related service.
/// </summary>
public class ServiceRelation
{
    public int ServiceRelationId { get; set; }

    public int ServiceId { get; set; }

    public int RelatedServiceId { get; set; }

    public virtual Service Service { get; set; } = null!;

    public virtual Service RelatedService { get; set; } = null!;

    public bool WhereUsedInformation { get; set; }

    public bool IsActive { get; set; }

    public int LhsServiceId { get; set; }

    public int RhsServiceId { get; set; }

    public string? Description { get; set; }

    public string? RelationType { get; set; }

    /// <summary>
    /// MetadataRelationKey and MetadataRelationValue are optional strings stored with the relation.
    /// </summary>
    public string? MetadataRelationKey { get; set; }

    public string? MetadataRelationValue { get; set; }
}
