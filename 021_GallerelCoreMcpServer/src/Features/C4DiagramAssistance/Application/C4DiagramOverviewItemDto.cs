namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Represents a single diagram in the overview of a C4 diagram set.
/// </summary>
/// <param name="DiagramId">The diagram identifier.</param>
/// <param name="Name">The diagram name.</param>
/// <param name="Description">The diagram description.</param>
/// <param name="DiagramType">Diagram type code.</param>
/// <param name="DiagramTypeName">Human-readable diagram type name.</param>
/// <param name="DiagramState">Lifecycle state code.</param>
/// <param name="DiagramStateName">Human-readable state name.</param>
/// <param name="ScopeEntityType">Scope entity type code, if scoped.</param>
/// <param name="ScopeEntityId">Scope entity ID, if scoped.</param>
/// <param name="ScopeEntityName">Scope entity name, if scoped.</param>
/// <param name="RequiredScopeEntityType">Required scope entity type code for this diagram type.</param>
/// <param name="RequiredScopeEntityTypeName">Required scope entity type name.</param>
/// <param name="ScopeRequirement">Scope requirement.</param>
/// <param name="ScopeStatus">Scope status.</param>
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
    string? ScopeEntityName,
    int? RequiredScopeEntityType,
    string? RequiredScopeEntityTypeName,
    string ScopeRequirement,
    string ScopeStatus);
