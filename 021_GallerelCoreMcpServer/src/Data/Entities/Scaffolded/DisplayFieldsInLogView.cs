/*
 * Join row adding a display field to a log view, with an optional ArtifactRenaming text.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class DisplayFieldsInLogView
{
    public int DisplayFieldId { get; set; }

    public int LogViewId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual DisplayField DisplayField { get; set; } = null!;

    /// <summary>
    /// Typed as MessageView and paired with LogViewId, so a log view here is a MessageView row.
    /// </summary>
    public virtual MessageView LogView { get; set; } = null!;
}
