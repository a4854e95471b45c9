/*
 * Holds a named resource detail with a required display name, an optional description, active and
 * deleted flags, audit fields, and the display fields that refer to it.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourceDetail
{
    public int ResourceDetailId { get; set; }

    public string Name { get; set; } = null!;

    public string DisplayName { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<DisplayField> DisplayFields { get; set; } = new List<DisplayField>();
}
