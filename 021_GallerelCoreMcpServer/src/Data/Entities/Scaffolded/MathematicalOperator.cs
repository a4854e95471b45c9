/*
 * Holds one comparison operator: the operator text, a display label and sort position, and the
 * data type it applies to through SearchFieldDataTypeId. The filters that use the operator are
 * reachable through Filters.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MathematicalOperator
{
    public int MathematicalOperatorId { get; set; }

    public string DisplayName { get; set; } = null!;

    /// <summary>
    /// Initialized with null! to silence nullable warnings, so this is still null right after
    /// construction until something assigns it.
    /// </summary>
    public string Operator { get; set; } = null!;

    public string? Description { get; set; }

    public int DisplayOrder { get; set; }

    public int SearchFieldDataTypeId { get; set; }

    public bool IsPostGroup { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<Filter> Filters { get; set; } = new List<Filter>();

    public virtual SearchFieldDataType SearchFieldDataType { get; set; } = null!;
}
