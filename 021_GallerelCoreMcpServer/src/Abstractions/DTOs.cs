/*
 * Immutable records carrying endpoint, domain, integration and metadata values, with endpoints
 * also exposing a readable name for their optional message encoding.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Abstractions;

public record EndPointDto(int Id, string Name, string? Description, string URI, string? DynamicURI, int Direction, bool IsActive, DateTime CreatedUtc, MessageEncodingType? MessageEncodingType)
{
    /// <summary>
    /// Recomputed on each read: null when no encoding type is set, otherwise the name
    /// MessageEncodingManager.GetName gives for that type.
    /// </summary>
    public string? MessageEncodingName => MessageEncodingType.HasValue
        ? MessageEncodingManager.GetName(MessageEncodingType.Value)
        : null;
}

public record DomainDto(int Id, string Name, string? Description, bool IsActive, DateTime CreatedUtc);

public record IntegrationDto(int Id, string Name, bool IsActive, DateTime CreatedUtc, string? Description);

public record MetadataValueDto(string MetadataName, string Value, string? Description);

/// <summary>
/// Same fields as IntegrationDto plus its metadata name/value pairs.
/// </summary>
public record IntegrationWithMetadataDto(int Id, string Name, bool IsActive, DateTime CreatedUtc, string? Description, IReadOnlyList<MetadataValueDto> MetadataValues);
