namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents a detected candidate issue requiring a C4 diagram discussion.
/// </summary>
public record C4CandidateDto(
    string RuleId,
    string RiskLevel,
    string Title,
    string Description,
    string EvidenceSource,
    int? AffectedEntityType,
    string? AffectedEntityTypeName,
    int? AffectedEntityId,
    string? AffectedEntityName,
    int? SuggestedDiagramType,
    string? SuggestedDiagramTypeName,
    IReadOnlyList<C4SupportingDiagramDto> SupportingDiagrams);
