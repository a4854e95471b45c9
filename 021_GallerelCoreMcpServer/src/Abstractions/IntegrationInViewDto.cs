using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// One integration that logs an In for a message type, plus its In
/// metadata values.
/// </summary>
public record IntegrationInViewDto(
    int IntegrationId,
    string IntegrationName,
    IReadOnlyList<MetadataValueDto> MetadataValues);
