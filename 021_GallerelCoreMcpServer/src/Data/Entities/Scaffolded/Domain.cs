/*
 * Plain entity for a business domain row, with separate IsActive and IsDeleted flags and a
 * non-null Created time.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Business domain.
/// </summary>
public class Domain
{
    public int DomainId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }
}
