/*
 * Holds a named repository with an optional display name and description, active and deleted
 * flags, audit fields, and the display fields that belong to it.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Repository
{
    public int RepositoryId { get; set; }

    public string Name { get; set; } = null!;

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    /// <summary>
    /// Starts as an empty list, so a new repository can take display fields without a null check.
    /// </summary>
    public virtual ICollection<DisplayField> DisplayFields { get; set; } = new List<DisplayField>();
}
