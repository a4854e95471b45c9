using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Value of a custom metadata on an integration.
/// </summary>
public class MetadataValuesOnIntegration
{
    public int IntegrationId { get; set; }

    public int MetadataId { get; set; }

    public string Value { get; set; } = null!;

    public virtual CustomMetaData Metadata { get; set; } = null!;
}
