using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Metadata type that integration metadata values and alarm rules refer to.
/// </summary>
public class MetadataTypeInformation
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;
}
