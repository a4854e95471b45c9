/*
 * Named category under a log agent source, with optional description and web link.
 * LogAgentCategoryValueId is a required int, while LogAgentSourceId is nullable, so a category may
 * exist without a source.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogAgentCategory
{
    public int LogAgentCategoryId { get; set; }

    public int? LogAgentSourceId { get; set; }

    public int LogAgentCategoryValueId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? WebSite { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual LogAgentSource? LogAgentSource { get; set; }
}
