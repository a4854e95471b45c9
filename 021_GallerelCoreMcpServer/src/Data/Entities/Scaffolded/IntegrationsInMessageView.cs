/*
 * Join row including one integration in one message view, keyed by both ids, with an optional
 * ArtifactRenaming text; the Integration and MessageView navigations are both required.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class IntegrationsInMessageView
{
    public int IntegrationId { get; set; }

    public int MessageViewId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual Integration Integration { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
