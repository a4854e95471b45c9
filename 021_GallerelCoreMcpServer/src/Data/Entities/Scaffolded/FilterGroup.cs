/*
 * Forms a tree of filter groups: ParentFilterGroupId and ParentFilterGroup point up,
 * InverseParentFilterGroup lists the child groups, and a root group has a null parent. A group may
 * belong to a message view, combines its Filters with an optional LogicalOperator, and is ordered
 * among siblings by DisplayOrder.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class FilterGroup
{
    public int FilterGroupId { get; set; }

    public int? ParentFilterGroupId { get; set; }

    public int? LogicalOperatorId { get; set; }

    public int? MessageViewId { get; set; }

    public bool IsPostGroup { get; set; }

    public int DisplayOrder { get; set; }

    public int RestrictionType { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<FilterGroup> InverseParentFilterGroup { get; set; } = new List<FilterGroup>();

    public virtual LogicalOperator? LogicalOperator { get; set; }

    public virtual MessageView? MessageView { get; set; }

    public virtual FilterGroup? ParentFilterGroup { get; set; }

    public virtual ICollection<Filter> Filters { get; set; } = new List<Filter>();
}
