/*
 * Plain entity for one metadata value on an integration; MetadataTypeId names the metadata type by
 * number, and MetadataValue may be null.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Metadata value set on an integration.
/// </summary>
public class IntegrationInformation
{
    public int Id { get; set; }

    public int IntegrationId { get; set; }

    public virtual MonitorIntegration Integration { get; set; } = null!;

    public int MetadataTypeId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? MetadataValue { get; set; }

    /// <summary>
    /// ChangedDateTime is non-nullable, so every row carries a change time.
    /// </summary>
    public DateTime ChangedDateTime { get; set; }
}
