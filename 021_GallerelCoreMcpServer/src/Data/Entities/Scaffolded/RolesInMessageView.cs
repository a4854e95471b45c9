using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Joins a role to a message view by their ids, with audit fields for creation and last change, a
/// timestamp and navigations to both sides.
/// </summary>
public class RolesInMessageView
{
    public int RoleId { get; set; }

    public int MessageViewId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public virtual Role Role { get; set; } = null!;
}
