/*
 * Stores a named binary payload in Data with a version string, optional source customer and
 * environment labels, and IsProcessed and IsDeleted flags. It has no navigation properties.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Port
{
    public int PortId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public byte[] Data { get; set; } = null!;

    public string Version { get; set; } = null!;

    public string? SourceCustomer { get; set; }

    public string? SourceEnvironment { get; set; }

    public bool IsProcessed { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }
}
