namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// A supporting diagram in the set.
/// </summary>
public record C4SupportingDiagramDto(
    int DiagramId,
    string DiagramName,
    int DiagramType,
    string DiagramTypeName
);
