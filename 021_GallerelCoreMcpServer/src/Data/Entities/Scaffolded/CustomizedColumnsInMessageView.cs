/*
 * Places a DisplayField in a MessageView by id, with a required ArtifactRenaming string and an int
 * Order, plus created and changed audit fields and a byte-array Timestamp. Both navigations are
 * null until assigned.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CustomizedColumnsInMessageView
{
    public int DisplayFieldId { get; set; }

    public int MessageViewId { get; set; }

    public string ArtifactRenaming { get; set; } = null!;

    public int Order { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual DisplayField DisplayField { get; set; } = null!;

    public virtual MessageView MessageView { get; set; } = null!;
}
