namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents summary statistics for a single C4 diagram within a diagram set.
/// </summary>
/// <param name="DiagramId">The diagram identifier.</param>
/// <param name="DiagramName">The diagram name.</param>
/// <param name="CoveragePercent">Coverage percentage.</param>
/// <param name="SuggestionCount">Number of open suggestions.</param>
/// <param name="ImpactCount">Number of open impacts.</param>
/// <param name="SuppressionCount">Number of active suppressions.</param>
/// <param name="CoverageCellCount">Total number of cells in the diagram.</param>
/// <param name="CoveredCellCount">Number of cells that are covered.</param>
public record C4DiagramSummaryDto(
    int DiagramId,
    string DiagramName,
    double CoveragePercent,
    int SuggestionCount,
    int ImpactCount,
    int SuppressionCount,
    int CoverageCellCount,
    int CoveredCellCount);
