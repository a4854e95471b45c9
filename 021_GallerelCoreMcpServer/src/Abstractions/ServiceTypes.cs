/*
 * Immutable records describing a system together with short summaries of its services.
 */
using Gallerel.Core.McpServer.Abstractions.Health;

namespace Gallerel.Core.McpServer.Abstractions;

public record SystemServiceSummaryDto(int Id, string Name, int Direction, bool IsActive);

/// <summary>
/// The Services property nests one summary record per service of this system.
/// </summary>
public record SystemWithServicesDto(
    int Id,
    string Name,
    string? Description,
    bool IsActive,
    DateTime CreatedUtc,
    string? WebSite,
    IReadOnlyList<SystemServiceSummaryDto> Services);
