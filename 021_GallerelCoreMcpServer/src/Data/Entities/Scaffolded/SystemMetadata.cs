using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Metadata value on a system; an encrypted value is never shown.
/// </summary>
public class SystemMetadata
{
    public int SystemMetadataId { get; set; }

    public int SystemId { get; set; }

    public string Key { get; set; } = null!;

    public string Value { get; set; } = null!;

    public bool IsEncrypted { get; set; }

    public string? Description { get; set; }

    public string? Category { get; set; }

    public bool IsActive { get; set; }

    public DateTime Created { get; set; }
}
