/*
 * Join row placing one display field into one display field configuration, with an optional
 * ArtifactRenaming text and an Order position; both navigations are required, so a row needs both
 * ends.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class DisplayFieldsInDisplayFieldConfiguration
{
    public int DisplayFieldId { get; set; }

    public int DisplayFieldConfigurationId { get; set; }

    public string? ArtifactRenaming { get; set; }

    public int Order { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual DisplayField DisplayField { get; set; } = null!;

    public virtual DisplayFieldConfiguration DisplayFieldConfiguration { get; set; } = null!;
}
