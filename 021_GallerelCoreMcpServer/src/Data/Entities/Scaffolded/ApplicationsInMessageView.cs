/*
 * Links an Application to a MessageView by id, with an optional ArtifactRenaming string, created
 * and changed audit fields and a byte-array Timestamp. Both navigations are null until assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ApplicationsInMessageView
{
    public int MessageViewId { get; set; }

    public int ApplicationId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Application Application { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
