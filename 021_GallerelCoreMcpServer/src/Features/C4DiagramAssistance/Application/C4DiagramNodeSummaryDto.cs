/*
 * Immutable record summarising one node, its C4 element kind, and an optional linked entity.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

public record C4DiagramNodeSummaryDto(
    int NodeId,
    string Name,
    string Description,
    int C4ElementKind,
    int? EntityType,
    int? EntityId,
    string EntityName
);
