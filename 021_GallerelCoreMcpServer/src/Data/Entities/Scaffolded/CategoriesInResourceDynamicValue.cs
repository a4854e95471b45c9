/*
 * Links a Category to a ResourceDynamicValue by id, with a required Action string, audit fields
 * and a byte-array Timestamp. The null! initialiser leaves Action null until it is set.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class CategoriesInResourceDynamicValue
{
    public int CategoryId { get; set; }

    public int ResourceDynamicValueId { get; set; }

    public string Action { get; set; } = null!;

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Category Category { get; set; } = null!;

    public virtual ResourceDynamicValue ResourceDynamicValue { get; set; } = null!;
}
