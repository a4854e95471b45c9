/*
 * Join row including one log agent source in one message view, keyed by both ids, with an optional
 * ArtifactRenaming text; both navigation properties are required.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogAgentSourcesInMessageView
{
    public int LogAgentSourceId { get; set; }

    public int MessageViewId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual LogAgentSource LogAgentSource { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
