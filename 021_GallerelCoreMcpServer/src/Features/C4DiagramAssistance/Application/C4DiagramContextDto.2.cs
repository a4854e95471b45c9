/*
 * Bundles one diagram's identity, type, state, set and scope details with element counts and
 * summary lists of its nodes, boundaries, connectors and suggested candidates.
 */
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Each numeric type or state code travels beside a matching name string, and the scope entity ids
/// are nullable.
/// </summary>
public record C4DiagramContextDto(
    int DiagramId,
    string Name,
    string Description,
    int DiagramType,
    string DiagramTypeName,
    int DiagramState,
    string DiagramStateName,
    int SetId,
    string SetName,
    int? ScopeEntityType,
    int? ScopeEntityId,
    string ScopeEntityName,
    int? RequiredScopeEntityType,
    string RequiredScopeEntityTypeName,
    string ScopeRequirement,
    string ScopeStatus,
    int NodeCount,
    int BoundaryCount,
    int ConnectorCount,
    IReadOnlyList<C4DiagramNodeSummaryDto> Nodes,
    IReadOnlyList<C4DiagramBoundarySummaryDto> Boundaries,
    IReadOnlyList<C4DiagramConnectorSummaryDto> Connectors,
    IReadOnlyList<C4CandidateDto> Suggestions
);
