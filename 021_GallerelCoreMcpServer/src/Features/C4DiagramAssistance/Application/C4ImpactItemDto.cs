namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents a single impacted diagram entry and supporting context.
/// </summary>
/// <param name="ImpactId">The impact identifier.</param>
/// <param name="SourceDiagramId">The source diagram ID that triggered impact.</param>
/// <param name="TargetDiagramId">The target diagram ID potentially impacted.</param>
/// <param name="TriggerType">The trigger type that caused impact.</param>
/// <param name="RuleId">Optional rule identifier that produced the impact.</param>
/// <param name="RiskLevel">Optional risk level.</param>
/// <param name="Status">Impact lifecycle status.</param>
/// <param name="EvidencePayload">Serialized evidence payload.</param>
/// <param name="CreatedBy">Impact creator identifier.</param>
/// <param name="CreatedAt">Impact creation timestamp in UTC.</param>
/// <param name="ResolvedBy">Impact resolver identifier.</param>
/// <param name="ResolvedAt">Impact resolution timestamp in UTC.</param>
public record C4ImpactItemDto(
    int ImpactId,
    int SourceDiagramId,
    int? TargetDiagramId,
    string TriggerType,
    string? RuleId,
    string? RiskLevel,
    string Status,
    string EvidencePayload,
    string CreatedBy,
    DateTime CreatedAt,
    string? ResolvedBy,
    DateTime? ResolvedAt);
