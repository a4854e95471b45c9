/*
 * Joins a message type to a message view by their ids, with an optional ArtifactRenaming string
 * for that pairing and audit fields recording who created and last changed it.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageTypesInMessageView
{
    public int MessageTypeId { get; set; }

    public int MessageViewId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual MessageType MessageType { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
