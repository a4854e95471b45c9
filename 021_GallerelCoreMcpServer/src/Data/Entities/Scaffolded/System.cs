/*
 * Entity for a system row with separate IsActive and IsDeleted flags; Services lists the services
 * whose optional SystemId points at it.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// System (application) in the repository.
/// </summary>
public class System
{
    public int SystemId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }

    public virtual ICollection<Service> Services { get; set; } = new List<Service>();
}
