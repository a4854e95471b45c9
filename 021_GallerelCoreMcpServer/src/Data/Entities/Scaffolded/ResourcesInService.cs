/*
 * Joins a resource to a service by their ids, with audit fields for creation and last change and
 * navigations to both sides.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourcesInService
{
    public int ResourceId { get; set; }

    public int ServiceId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public virtual Resource Resource { get; set; } = null!;

    public virtual Service Service { get; set; } = null!;
}
