/*
 * One condition in a filter: a required LogicalOperator, an optional SearchField or EventDetail as
 * its subject, an optional MathematicalOperator, and a Value with optional Placeholder text.
 * FilterGroupId places it in a group, and DisplayOrder orders it there.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class Filter
{
    public int FilterId { get; set; }

    public int LogicalOperatorId { get; set; }

    public int? SearchFieldId { get; set; }

    public int? EventDetailId { get; set; }

    public int? EventCommentId { get; set; }

    public int? MathematicalOperatorId { get; set; }

    /// <summary>
    /// Plain id only; no navigation property for it is declared in this class.
    /// </summary>
    public int? PostGroupOperatorId { get; set; }

    public int? FilterGroupId { get; set; }

    public int DisplayOrder { get; set; }

    public string? Value { get; set; }

    public string? Placeholder { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual EventDetail? EventDetail { get; set; }

    public virtual FilterGroup? FilterGroup { get; set; }

    public virtual LogicalOperator LogicalOperator { get; set; } = null!;

    public virtual MathematicalOperator? MathematicalOperator { get; set; }

    public virtual SearchField? SearchField { get; set; }
}
