namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Read-only projection of one diagram-set member.
/// </summary>
public record C4DiagramOverviewItemDto(
    int DiagramId,
    string Name,
    string Description,
    int DiagramType,
    string DiagramTypeName,
    int DiagramState,
    string DiagramStateName,
    int? ScopeEntityType,
    int? ScopeEntityId,
    string ScopeEntityName,
    int? SubjectEntityType,
    int? SubjectEntityId,
    string SubjectEntityName,
    int? ClonedFromDiagramId,
    int? RequiredScopeEntityType,
    string RequiredScopeEntityTypeName,
    string ScopeRequirement,
    string ScopeStatus);

/// <summary>
/// Read-only coverage summary for one diagram.
/// </summary>
public record C4DiagramSummaryDto(
    int DiagramId,
    string DiagramName,
    double CoveragePercent,
    int SuggestionCount,
    int ImpactCount,
    int SuppressionCount,
    int CoverageCellCount,
    int CoveredCellCount);

/// <summary>
/// Read-only coverage matrix for one diagram set.
/// </summary>
public record C4CoverageMatrixDto(
    int SetId,
    IReadOnlyList<C4CoverageMatrixDiagramDto> Diagrams);
