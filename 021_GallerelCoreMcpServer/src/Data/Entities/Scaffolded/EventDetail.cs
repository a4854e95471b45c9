/*
 * Named event detail with optional Name, DisplayName and Description plus activity and deletion
 * flags. DisplayFields and Filters gather the display fields and filters that reference it through
 * their nullable EventDetailId, so both lists may be empty.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class EventDetail
{
    public int EventDetailId { get; set; }

    public string? Name { get; set; }

    public string? DisplayName { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<DisplayField> DisplayFields { get; set; } = new List<DisplayField>();

    public virtual ICollection<Filter> Filters { get; set; } = new List<Filter>();
}
