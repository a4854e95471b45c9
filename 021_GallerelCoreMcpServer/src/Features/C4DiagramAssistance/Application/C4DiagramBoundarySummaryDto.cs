/*
 * Immutable positional record holding one boundary's id, name and numeric type code.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

public record C4DiagramBoundarySummaryDto(
    int BoundaryId,
    string Name,
    int BoundaryType
);
