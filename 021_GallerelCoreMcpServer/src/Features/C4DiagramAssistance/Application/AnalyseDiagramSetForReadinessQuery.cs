/*
 * Immutable records that only carry data: one describes a suggested missing diagram, and three
 * nest as set, scope group, then diagram item.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;
namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Each affected-entity and suggested-type code is nullable and paired with its own name string.
/// </summary>
public record C4MissingDiagramCandidateDto
(
    string RuleId,
    string Title,
    string Description,
    int? AffectedEntityType,
    string AffectedEntityTypeName,
    int? AffectedEntityId,
    string AffectedEntityName,
    int? SuggestedDiagramType,
    string SuggestedDiagramTypeName,
    string EvidenceSource,
    IReadOnlyList<C4SupportingDiagramDto> SupportingDiagrams
);

/// <summary>
/// SetId identifies the set whose diagrams the scope groups divide.
/// </summary>
public record C4DiagramScopeComparisonDto
(
    int SetId,
    IReadOnlyList<C4DiagramScopeGroupDto> ScopeGroups
);

public record C4DiagramScopeGroupDto
(
    int? ScopeEntityType,
    int? ScopeEntityId,
    string ScopeEntityName,
    IReadOnlyList<C4DiagramScopeItemDto> Diagrams
);

/// <summary>
/// Type and state appear both as numeric codes and as names.
/// </summary>
public record C4DiagramScopeItemDto
(
    int DiagramId,
    string Name,
    int DiagramType,
    string DiagramTypeName,
    int DiagramState,
    string DiagramStateName
);
