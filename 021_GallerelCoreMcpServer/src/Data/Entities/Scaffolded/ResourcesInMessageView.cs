/*
 * Joins a resource to a message view by their ids, with an optional ArtifactRenaming string for
 * that pairing and audit fields for creation and last change.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourcesInMessageView
{
    public int ResourceId { get; set; }

    public int MessageViewId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public virtual Resource Resource { get; set; } = null!;
}
