/*
 * Join row naming a display field that a log view groups by, with Order giving its position among
 * the grouping fields and an optional ArtifactRenaming text. LogView is typed as MessageView.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogViewsGroupByDisplayField
{
    public int LogViewId { get; set; }

    public int DisplayFieldId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public int Order { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual DisplayField DisplayField { get; set; } = null!;

    public virtual MessageView LogView { get; set; } = null!;
}
