/*
 * Marks a resource as excluded from a message view, with an optional note and an optional end
 * time, plus audit fields and navigations to both sides.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourcesExcludedFromMessageView
{
    public int ResourceId { get; set; }

    public int MessageViewId { get; set; }

    public string? ExcludeNote { get; set; }

    /// <summary>
    /// Nullable, so an exclusion can carry no end time at all.
    /// </summary>
    public DateTime? ExcludeUntilDateTime { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public virtual Resource Resource { get; set; } = null!;
}
