/*
 * Lookup row for a logical operator with a required DisplayName, Operator text and Description,
 * sorted by DisplayOrder. Filters require one through LogicalOperatorId, while filter groups refer
 * to it optionally, and both back-collections start empty.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogicalOperator
{
    public int LogicalOperatorId { get; set; }

    public string DisplayName { get; set; } = null!;

    public string Operator { get; set; } = null!;

    public string Description { get; set; } = null!;

    public int DisplayOrder { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<FilterGroup> FilterGroups { get; set; } = new List<FilterGroup>();

    public virtual ICollection<Filter> Filters { get; set; } = new List<Filter>();
}
