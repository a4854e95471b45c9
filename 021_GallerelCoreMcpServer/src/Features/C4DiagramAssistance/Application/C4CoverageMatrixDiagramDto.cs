using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Per-diagram coverage of rule hits.
/// </summary>
public record C4CoverageMatrixDiagramDto(
    int DiagramId,
    string DiagramName,
    double CoveragePercent,
    IReadOnlyList<C4CoverageCellDto> Cells
);
