namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Minimal diagram reference attached to an entity-usage item.
/// </summary>
public record C4EntityDiagramRefDto(
    int DiagramId,
    string DiagramName
);
