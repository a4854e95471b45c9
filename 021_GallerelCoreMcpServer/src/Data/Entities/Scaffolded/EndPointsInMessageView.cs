/*
 * Join row including one endpoint in one message view, keyed by both ids, with an optional
 * ArtifactRenaming text and audit stamps; both navigation properties are required.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class EndPointsInMessageView
{
    public int MessageViewId { get; set; }

    public int EndPointId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual EndPoint EndPoint { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
