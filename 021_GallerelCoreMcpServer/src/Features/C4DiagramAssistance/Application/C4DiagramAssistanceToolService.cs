/*
 * Serves the MCP server's read-only C4 tools by loading a diagram set or one diagram through the
 * diagram, assistance and impact services and reshaping the results into flat DTOs. Set-level
 * calls first resolve the set by id and then gather its diagrams by searching on the set's name,
 * while coverage, suggestions and recommendations come from the assistance service keyed by set or
 * diagram id. Suggestions are narrowed to fixed rule-id lists, and set-level candidates are merged
 * and de-duplicated before returning. No state is shared between calls beyond the injected
 * services, so methods can be called in any order. Cancellation is checked once at the start of
 * each method, and the token is not passed on to the services.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Application façade over the C4 diagram assistance services for the MCP server's set-based read tools.
/// </summary>
public sealed partial class C4DiagramAssistanceToolService : IC4DiagramAssistanceToolService
{
    /// <summary>
    /// Injected collaborators: diagram loading and search come from diagramService, rule results
    /// from assistanceService, and stored impact records from impactService.
    /// </summary>
    private readonly IC4DiagramAssistanceService assistanceService;
    private readonly IC4DiagramAssistanceImpactService impactService;
    private readonly IC4DiagramService diagramService;
    private readonly TransportContractManager? transportContractManager;

    public C4DiagramAssistanceToolService(
        IC4DiagramAssistanceService assistanceService,
        IC4DiagramAssistanceImpactService impactService,
        IC4DiagramService diagramService,
        TransportContractManager? transportContractManager = null)
    {
        this.assistanceService = assistanceService;
        this.impactService = impactService;
        this.diagramService = diagramService;
        this.transportContractManager = transportContractManager;
    }

    /// <inheritdoc />
    public async Task<C4DiagramSetOverviewDto?> GetSetOverviewAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // A missing set ends the call with null before any diagram or summary lookup runs.
        var diagramSet = await this.diagramService.GetSetAsync(setId);
        if (diagramSet is null)
            return null;

        // Diagram membership comes from a search on the set's name, while the summaries below are
        // fetched by set id, so the two lists are built independently and need not hold the same
        // diagrams.
        var diagrams = await this.diagramService.GetAllAsync(searchString: diagramSet.Name);
        var summaries = await this.assistanceService.GetSetSummaryAsync(setId);

        var diagramItems = diagrams.Select(d => new C4DiagramOverviewItemDto(
            d.C4DiagramId, d.Name, d.Description, (int)d.DiagramType, d.DiagramType.ToString(),
            (int)d.DiagramState, d.DiagramState.ToString(),
            d.ScopeEntityType, d.ScopeEntityId, d.ScopeEntityName, (int?)d.SubjectEntityType, d.SubjectEntityId, d.SubjectEntityName,
            d.ClonedFromC4DiagramId,
            GetRequiredScopeEntityType(d.DiagramType), GetRequiredScopeEntityTypeName(d.DiagramType),
            GetScopeRequirement(d.DiagramType), GetScopeStatus(d))).ToList();

        // The last two counts are the total coverage cells and the covered ones; a summary with 8
        // cells of which 6 are covered yields 8 and 6.
        var assistanceItems = summaries.Select(s => new C4DiagramSummaryDto(
            s.C4DiagramId, s.DiagramName, s.CoveragePercent,
            s.Suggestions.Count, s.Impacts.Count, s.Suppressions.Count,
            s.CoverageCells.Count, s.CoverageCells.Count(c => c.IsCovered))).ToList();

        return new C4DiagramSetOverviewDto(
            diagramSet.C4DiagramSetId, diagramSet.Name, diagramSet.Description, diagramSet.Created, diagramSet.Changed,
            diagramItems, assistanceItems);
    }

    /// <inheritdoc />
    public async Task<C4CoverageMatrixDto> GetCoverageMatrixAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var summaries = await this.assistanceService.GetSetSummaryAsync(setId);

        // Each diagram's coverage cells are copied one to one with no filtering, so the matrix
        // holds every element and rule pair the summary reports.
        var diagrams = summaries.Select(s => new C4CoverageMatrixDiagramDto(
            s.C4DiagramId,
            s.DiagramName,
            s.CoveragePercent,
            s.CoverageCells.Select(c => new C4CoverageCellDto(
                c.ElementAlias, c.ElementName, c.RuleId, c.IsCovered, c.Detail)).ToList())).ToList();

        return new C4CoverageMatrixDto(setId, diagrams);
    }

    /// <inheritdoc />
    public async Task<C4EntityUsageDto> GetEntityUsageAsync(int setId, int? entityId = default, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // An unknown set returns an empty usage list rather than null, unlike GetSetOverviewAsync.
        var diagramSet = await this.diagramService.GetSetAsync(setId);
        if (diagramSet is null)
            return new C4EntityUsageDto(setId, []);

        var diagrams = await this.diagramService.GetAllAsync(searchString: diagramSet.Name);
        var entityMap = new Dictionary<string, (int? Id, int? Type, string Name, List<C4EntityDiagramRefDto> Diagrams)>();

        foreach (var diagram in diagrams)
        {
            // The search results lack nodes, so each diagram is reloaded in full, one awaited call
            // per diagram in sequence; diagrams that no longer load are skipped.
            var fullDiagram = await this.diagramService.GetByIdAsync(diagram.C4DiagramId);

            if (fullDiagram is null)
                continue;

            foreach (var node in fullDiagram.Nodes)
            {
                // Nodes not linked to a repository entity cannot be tracked as usage and are left
                // out.
                if (node.RepositoryEntityId is null)
                    continue;

                // The optional filter compares only the entity id, not its type, so entities of
                // different types that share the id are all returned.
                if (entityId.HasValue && node.RepositoryEntityId != entityId.Value)
                    continue;

                // The key joins type and id, so the same id under two entity types stays separate;
                // type 2 with id 15 gives "2_15".
                var entityKey = $"{(int)node.RepositoryEntityType}_{node.RepositoryEntityId}";

                // The first node seen for an entity fixes its id, type and name, with the alias
                // used when the display name is null.
                if (!entityMap.TryGetValue(entityKey, out var record))
                {
                    record = (node.RepositoryEntityId, (int)node.RepositoryEntityType, node.DisplayName ?? node.Alias, []);
                    entityMap[entityKey] = record;
                }

                // The tuple is a copy, but its list is shared with the map entry, so this add
                // updates the stored record. A diagram is added once for every matching node, so
                // it can appear more than once for one entity.
                record.Diagrams.Add(new C4EntityDiagramRefDto(diagram.C4DiagramId, diagram.Name));
            }
        }

        // Items are sorted by the name taken from the first matching node.
        var items = entityMap.Values.Select(e => new C4EntityUsageItemDto(e.Id, e.Type, e.Name, e.Diagrams)).OrderBy(e => e.EntityName).ToList();
        return new C4EntityUsageDto(setId, items);
    }

    /// <inheritdoc />
    public async Task<C4RelatedEntityCandidatesDto> GetRelatedEntityCandidatesAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var suggestions = await this.assistanceService.GetSuggestionsAsync(diagramId);
        // This set of addition rule ids is repeated as a pattern in ExplainDiagramContextAsync,
        // and the two must be kept the same for both tools to report the same candidates.
        var additionRules = new HashSet<string> { "C4-ADD-001", "C4-ADD-002", "C4-ADD-003", "C4-ADD-004" };

        var candidates = suggestions
            .Where(s => additionRules.Contains(s.RuleId))
            .Select(s => new C4CandidateDto(
                s.RuleId, s.RiskLevel.ToString(), s.Title, s.Description,
                s.EvidenceSource.ToString(),
                s.AffectedEntityType, GetScopeEntityTypeName(s.AffectedEntityType), s.AffectedEntityId, s.AffectedEntityName,
                s.SuggestedDiagramType,
                s.SuggestedDiagramTypeName,
                MapSupportingDiagrams(s.SupportingDiagrams)))
            .ToList();

        return new C4RelatedEntityCandidatesDto(diagramId, candidates);
    }

    /// <inheritdoc />
    public async Task<C4ImpactReviewDto> GetImpactReviewAsync(int setId, string? status = default, string? riskLevel = default, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // The status and risk filters are passed through as raw strings, and the impact service
        // applies them; null leaves that filter off.
        var impacts = await this.impactService.GetImpactsAsync(setId, status, riskLevel);
        var items = impacts.Select(i => new C4ImpactItemDto(
            i.C4DiagramAssistanceImpactId, i.SourceDiagramId, i.TargetDiagramId, i.TriggerType, i.RuleId,
            i.RiskLevel, i.Status, i.EvidencePayload, i.CreatedBy, i.CreatedAt, i.ResolvedBy, i.ResolvedAt)).ToList();

        return new C4ImpactReviewDto(setId, items);
    }

    /// <inheritdoc />
    public async Task<C4MissingDiagramCandidatesDto> GetMissingDiagramCandidatesAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var summaries = await this.assistanceService.GetSetSummaryAsync(setId);
        var recommendations = await this.assistanceService.GetSetRecommendationsAsync(setId);

        // Only coverage and addition rules count as missing-diagram signals from the per-diagram
        // summaries, while the set recommendations added below are taken unfiltered.
        var candidates = summaries.SelectMany(s => s.Suggestions)
            .Where(s => s.RuleId == "C4-COV-003" ||
                        s.RuleId == "C4-ADD-001" ||
                        s.RuleId == "C4-ADD-004")
            .Select(s => new C4MissingDiagramCandidateDto(
                s.RuleId,
                s.Title,
                s.Description,
                s.AffectedEntityType,
                GetScopeEntityTypeName(s.AffectedEntityType),
                s.AffectedEntityId,
                s.AffectedEntityName,
                s.SuggestedDiagramType,
                s.SuggestedDiagramTypeName,
                s.EvidenceSource.ToString(),
                MapSupportingDiagrams(s.SupportingDiagrams)))
            .ToList();

        candidates.AddRange(recommendations.Select(s => new C4MissingDiagramCandidateDto(
            s.RuleId,
            s.Title,
            s.Description,
            s.AffectedEntityType,
            GetScopeEntityTypeName(s.AffectedEntityType),
            s.AffectedEntityId,
            s.AffectedEntityName,
            s.SuggestedDiagramType,
            s.SuggestedDiagramTypeName,
            s.EvidenceSource.ToString(),
            MapSupportingDiagrams(s.SupportingDiagrams))));

        // Candidates are de-duplicated by rule id, affected entity id and title; a null entity id
        // leaves an empty segment, as in "C4-ADD-001::Title". The first candidate in each group
        // keeps its other fields.
        candidates = candidates
            .GroupBy(c => $"{c.RuleId}:{c.AffectedEntityId}:{c.Title}")
            .Select(group =>
            {
                var candidate = group.First();
                // Supporting diagrams from every duplicate are merged, keeping the first entry per
                // diagram id, then sorted by diagram type and then by name using ordinal
                // comparison, so the output order is stable.
                var supportingDiagrams = group
                    .SelectMany(candidateGroup => candidateGroup.SupportingDiagrams)
                    .GroupBy(diagram => diagram.DiagramId)
                    .Select(diagramGroup => diagramGroup.First())
                    .OrderBy(diagram => diagram.DiagramType)
                    .ThenBy(diagram => diagram.DiagramName, StringComparer.Ordinal)
                    .ToList();

                return candidate with { SupportingDiagrams = supportingDiagrams };
            })
            .ToList();

        return new C4MissingDiagramCandidatesDto(setId, candidates);
    }

    /// <inheritdoc />
    public async Task<C4DiagramScopeComparisonDto> CompareDiagramsByScopeAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagramSet = await this.diagramService.GetSetAsync(setId);
        if (diagramSet is null)
            return new C4DiagramScopeComparisonDto(setId, []);

        var diagrams = await this.diagramService.GetAllAsync(searchString: diagramSet.Name);

        // Diagrams with the same scope type and id form one group, and diagrams with no scope
        // group together. The group's scope name is taken from its first diagram.
        var scopeGroups = diagrams
            .GroupBy(d => new { d.ScopeEntityType, d.ScopeEntityId })
            .Select(g =>
            {
                var first = g.First();
                var items = g.Select(d => new C4DiagramScopeItemDto(
                    d.C4DiagramId, d.Name, (int)d.DiagramType, d.DiagramType.ToString(), (int)d.DiagramState, d.DiagramState.ToString())).ToList();
                return new C4DiagramScopeGroupDto(first.ScopeEntityType, first.ScopeEntityId, first.ScopeEntityName, items);
            })
            .ToList();

        return new C4DiagramScopeComparisonDto(setId, scopeGroups);
    }

    /// <inheritdoc />
    public async Task<C4DiagramContextDto?> ExplainDiagramContextAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        // A missing diagram returns null before suggestions or steps are requested, because step
        // resolution needs the loaded diagram.
        var diagram = await this.diagramService.GetByIdAsync(diagramId);
        if (diagram is null)
            return null;

        var suggestions = await this.assistanceService.GetSuggestionsAsync(diagramId);
        var steps = await this.assistanceService.ResolveDynamicDiagramStepsAsync(diagram);

        var nodes = diagram.Nodes.Select(n => new C4DiagramNodeSummaryDto(
            n.C4DiagramNodeId, n.DisplayName, n.Description, (int)n.C4ElementKind, (int)n.RepositoryEntityType, n.RepositoryEntityId, n.EntityName)).ToList();

        var boundaries = diagram.Boundaries.Select(b => new C4DiagramBoundarySummaryDto(
            b.C4DiagramBoundaryId, b.DisplayName, b.BoundaryType)).ToList();

        var connectors = diagram.Connectors.Select(c => new C4DiagramConnectorSummaryDto(
            c.C4DiagramConnectorId, c.Label, c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId)).ToList();

        var candidates = suggestions
            .Where(s => s.RuleId is "C4-ADD-001" or "C4-ADD-002" or "C4-ADD-003" or "C4-ADD-004")
            .Select(s => new C4CandidateDto(
                s.RuleId, s.RiskLevel.ToString(), s.Title, s.Description,
                s.EvidenceSource.ToString(),
                s.AffectedEntityType, GetScopeEntityTypeName(s.AffectedEntityType), s.AffectedEntityId, s.AffectedEntityName,
                s.SuggestedDiagramType,
                s.SuggestedDiagramTypeName,
                MapSupportingDiagrams(s.SupportingDiagrams)))
            .ToList();

        return new C4DiagramContextDto(
            diagram.C4DiagramId, diagram.Name, diagram.Description, (int)diagram.DiagramType,
            nodes, boundaries, connectors,
            steps.Sum(step => step.Issues.Count),
            candidates);
    }

    // ── Private helpers ──────────────────────────────────────────────────────

    private static int? GetRequiredScopeEntityType(C4DiagramType diagramType)
        => C4ModelRules.RequiresScope(diagramType) ? 1 : default(int?);

    /// <summary>
    /// Gives the scope label only when the diagram type requires a scope, so it is null exactly
    /// when GetRequiredScopeEntityType is null.
    /// </summary>
    private static string? GetRequiredScopeEntityTypeName(C4DiagramType diagramType)
        => C4ModelRules.RequiresScope(diagramType) ? C4ModelRules.ScopeLabel(diagramType) : default;

    /// <summary>
    /// Resolves a scope entity type id to its display label.
    /// </summary>
    private static string? GetScopeEntityTypeName(int? scopeEntityType)
        => C4ModelRules.ScopeEntityTypeName(scopeEntityType);

    /// <summary>
    /// Null and empty inputs both give an empty list, so DTO consumers never see a null
    /// supporting-diagram list.
    /// </summary>
    private static IReadOnlyList<C4SupportingDiagramDto> MapSupportingDiagrams(
        IReadOnlyList<C4DiagramAssistanceDiagramReference>? supportingDiagrams)
    {
        if (supportingDiagrams is null || supportingDiagrams.Count == 0)
            return [];

        return supportingDiagrams.Select(diagram => new C4SupportingDiagramDto(
            diagram.DiagramId,
            diagram.DiagramName,
            diagram.DiagramType,
            diagram.DiagramTypeName)).ToList();
    }

    /// <summary>
    /// Chooses one of three messages: the scope is required, it is optional because some scope
    /// entity types are allowed, or the type takes no scope.
    /// </summary>
    private static string GetScopeRequirement(C4DiagramType diagramType)
    {
        if (C4ModelRules.RequiresScope(diagramType))
            return $"{C4ModelRules.DiagramTypeName(diagramType)} diagrams need an Architectural Scope that is a System before they can be promoted.";

        return C4ModelRules.AllowedScopeEntityTypes(diagramType).Count > 0
            ? $"{C4ModelRules.DiagramTypeName(diagramType)} diagrams may have an Architectural Scope that is a System, or none."
            : "This diagram type has no Architectural Scope.";
    }
}
