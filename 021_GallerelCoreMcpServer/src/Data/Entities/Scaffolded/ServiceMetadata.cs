using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Metadata value on a service.
/// </summary>
public class ServiceMetadata
{
    public int ServiceMetadataId { get; set; }

    public int ServiceId { get; set; }

    public string Key { get; set; } = null!;

    public string Value { get; set; } = null!;
}
