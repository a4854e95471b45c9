using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Resource property a monitor view watches; MetadataType says whether ResourceId names integration or application metadata.
/// </summary>
public class WhenWatchResourceProperty
{
    public int Id { get; set; }

    public int MetadataType { get; set; }

    public int? ResourceId { get; set; }
}
