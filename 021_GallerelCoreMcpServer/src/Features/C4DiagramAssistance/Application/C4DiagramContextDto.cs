/*
 * Immutable record that bundles one diagram's identifiers, numeric codes paired with display
 * names, scope details, counts and summary lists, so a caller can return the whole context as a
 * single value.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Each parameter becomes an init-only property. The counts are separate values that nothing here
/// checks against the list lengths. Record equality compares the lists by reference, so equal
/// contents in different list objects make two instances unequal.
/// </summary>
public record C4DiagramContextDto(
	int DiagramId,
	string Name,
	string? Description,
	int DiagramType,
	string DiagramTypeName,
	int DiagramState,
	string DiagramStateName,
	int SetId,
	string? SetName,
	int? ScopeEntityType,
	int? ScopeEntityId,
	string? ScopeEntityName,
	int? SubjectEntityType,
	int? SubjectEntityId,
	string? SubjectEntityName,
	int? ClonedFromDiagramId,
	int? RequiredScopeEntityType,
	string? RequiredScopeEntityTypeName,
	string ScopeRequirement,
	string ScopeStatus,
	int NodeCount,
	int BoundaryCount,
	int ConnectorCount,
	IReadOnlyList<C4DiagramNodeSummaryDto> Nodes,
	IReadOnlyList<C4DiagramBoundarySummaryDto> Boundaries,
	IReadOnlyList<C4DiagramConnectorSummaryDto> Connectors,
	IReadOnlyList<C4CandidateDto> Suggestions,
	IReadOnlyList<C4DynamicStepResolution> DynamicSteps,
	int DynamicStepIssueCount);
