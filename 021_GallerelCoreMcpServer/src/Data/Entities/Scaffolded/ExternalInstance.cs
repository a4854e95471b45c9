/*
 * Standalone record of an external instance with a required Name and optional Description and URI;
 * it has a deletion flag but no active flag, and no navigation properties.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class ExternalInstance
{
    public int ExternalInstanceId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? URI { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;
}
