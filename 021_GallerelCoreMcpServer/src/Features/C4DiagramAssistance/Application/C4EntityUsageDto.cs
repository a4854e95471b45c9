using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Entities of a set, each with the diagrams it appears on.
/// </summary>
public record C4EntityUsageDto(
    int SetId,
    IReadOnlyList<C4EntityUsageItemDto> Entities
);
