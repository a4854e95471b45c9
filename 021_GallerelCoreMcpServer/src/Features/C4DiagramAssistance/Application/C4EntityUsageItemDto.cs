using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// One entity row in a C4EntityUsage result.
/// </summary>
public record C4EntityUsageItemDto(
    int? EntityId,
    int? EntityType,
    string EntityName,
    IReadOnlyList<C4EntityDiagramRefDto> AppearsOnDiagrams
);
