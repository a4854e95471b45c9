/*
 * Links a Category to a MessageView by id, with an optional ArtifactRenaming string, created and
 * changed audit fields and a byte-array Timestamp. It has the same shape as
 * ApplicationsInMessageView.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CategoriesInMessageView
{
    public int MessageViewId { get; set; }

    public int CategoryId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Category Category { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
