/*
 * Holds a named dynamic value with an optional description, active and deleted flags and audit
 * fields. Applications, categories and resources join it through their own link entities, and
 * display fields refer to it directly.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourceDynamicValue
{
    public int ResourceDynamicValueId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    /// <summary>
    /// Each link collection starts empty, so a new instance can take links without a null check.
    /// </summary>
    public virtual ICollection<ApplicationsInResourceDynamicValue> ApplicationsInResourceDynamicValues { get; set; } = new List<ApplicationsInResourceDynamicValue>();

    public virtual ICollection<CategoriesInResourceDynamicValue> CategoriesInResourceDynamicValues { get; set; } = new List<CategoriesInResourceDynamicValue>();

    public virtual ICollection<DisplayField> DisplayFields { get; set; } = new List<DisplayField>();

    /// <summary>
    /// Resources join through ResourcesInResourceDynamicValue, whose required Action string is set
    /// for each pairing.
    /// </summary>
    public virtual ICollection<ResourcesInResourceDynamicValue> ResourcesInResourceDynamicValues { get; set; } = new List<ResourcesInResourceDynamicValue>();
}
