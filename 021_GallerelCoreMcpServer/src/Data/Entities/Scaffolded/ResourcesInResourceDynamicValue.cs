/*
 * Joins a resource to a dynamic value by their ids, with a required Action string for that
 * pairing, audit fields and a timestamp.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ResourcesInResourceDynamicValue
{
    public int ResourceId { get; set; }

    public int ResourceDynamicValueId { get; set; }

    /// <summary>
    /// Initialized with null!, so it is null on a new instance until set, despite its non-nullable
    /// type.
    /// </summary>
    public string Action { get; set; } = null!;

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual Resource Resource { get; set; } = null!;

    public virtual ResourceDynamicValue ResourceDynamicValue { get; set; } = null!;
}
