namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents a coverage comparison matrix across all diagrams in a set,
/// showing which diagrams cover which cells.
/// </summary>
/// <param name="SetId">The diagram set identifier.</param>
/// <param name="Diagrams">Per-diagram coverage data, each containing their covered cells.</param>
public record C4CoverageMatrixDto(
    int SetId,
    IReadOnlyList<C4CoverageMatrixDiagramDto> Diagrams);
