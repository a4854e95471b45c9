/*
 * Builds read-only views of C4 diagram sets and single diagrams for tool callers by combining
 * three injected services. The diagram service supplies sets, diagram lists and full diagrams; the
 * assistance service supplies per-diagram suggestions, coverage summaries and set-level
 * recommendations; the impact service supplies impact records. Each public method checks the
 * cancellation token once, fetches what it needs, and maps library models into flat DTOs.
 * Set-level methods that use the diagram service load the set by id first and then list its
 * diagrams by the set's name. Private static helpers derive scope rules and status text for each
 * diagram, reading entity type codes 1 and 2 as System and Service.
 */
namespace Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;


using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

public sealed class C4DiagramAssistanceToolService : IC4DiagramAssistanceToolService
{
    private readonly IC4DiagramAssistanceService _assistanceService;
    private readonly IC4DiagramAssistanceImpactService _impactService;
    private readonly IC4DiagramService _diagramService;

    public C4DiagramAssistanceToolService(
        IC4DiagramAssistanceService assistanceService,
        IC4DiagramAssistanceImpactService impactService,
        IC4DiagramService diagramService)
    {
        _assistanceService = assistanceService;
        _impactService = impactService;
        _diagramService = diagramService;
    }

    /// <summary>
    /// Returns null only when the set id is unknown. The diagram list and the coverage summaries
    /// are fetched separately and returned as two parallel lists, not joined, so their lengths need
    /// not match.
    /// </summary>
    public async Task<C4DiagramSetOverviewDto?> GetSetOverviewAsync(int setId, CancellationToken ct = default)
    {
        // The token is checked only here; the awaited service calls below are not given it, so
        // cancelling after this point does not interrupt them.
        ct.ThrowIfCancellationRequested();

        var diagramSet = await _diagramService.GetSetAsync(setId);
        if (diagramSet is null)
        {
            return null;
        }

        // Diagrams are filtered by set name rather than id, which is why the set has to be loaded
        // first.
        var diagrams = await _diagramService.GetAllAsync(diagramSetName: diagramSet.Name);
        var summaries = await _assistanceService.GetSetSummaryAsync(setId);

        var overviewItems = diagrams.Select(d => new C4DiagramOverviewItemDto(
            d.C4DiagramId,
            d.Name,
            d.Description,
            (int)d.DiagramType,
            d.DiagramType.ToString(),
            (int)d.DiagramState,
            d.DiagramState.ToString(),
            d.ScopeEntityType,
            d.ScopeEntityId,
            d.ScopeEntityName,
            GetRequiredScopeEntityType(d.DiagramType),
            GetRequiredScopeEntityTypeName(d.DiagramType),
            GetScopeRequirement(d.DiagramType),
            GetScopeStatus(d))).ToList();

        // Counts are derived from the summary's collections, while CoveragePercent is passed
        // through as reported. For example, a summary with 10 coverage cells of which 7 are
        // covered yields 10 and 7.
        var summaryDtos = summaries.Select(s => new C4DiagramSummaryDto(
            s.C4DiagramId,
            s.DiagramName,
            s.CoveragePercent,
            s.Suggestions.Count,
            s.Impacts.Count,
            s.Suppressions.Count,
            s.CoverageCells.Count,
            s.CoverageCells.Count(c => c.IsCovered))).ToList();

        return new C4DiagramSetOverviewDto(
            diagramSet.C4DiagramSetId,
            diagramSet.Name,
            diagramSet.Description,
            diagramSet.Created,
            diagramSet.Changed,
            overviewItems,
            summaryDtos);
    }

    /// <summary>
    /// Unlike the overview, this does not check that the set exists, so it never returns null; an
    /// unknown id yields whatever summary list the assistance service gives back.
    /// </summary>
    public async Task<C4CoverageMatrixDto?> GetCoverageMatrixAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var summaries = await _assistanceService.GetSetSummaryAsync(setId);

        var diagramMatrices = summaries.Select(s =>
        {
            var cells = s.CoverageCells.Select(c => new C4CoverageCellDto(
                c.ElementAlias,
                c.ElementName,
                c.RuleId,
                c.IsCovered,
                c.Detail)).ToList();

            return new C4CoverageMatrixDiagramDto(s.C4DiagramId, s.DiagramName, s.CoveragePercent, cells);
        }).ToList();

        return new C4CoverageMatrixDto(setId, diagramMatrices);
    }

    /// <summary>
    /// An unknown set produces an empty usage list rather than null.
    /// </summary>
    public async Task<C4EntityUsageDto?> GetEntityUsageAsync(int setId, int? entityId = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagramSet = await _diagramService.GetSetAsync(setId);
        if (diagramSet is null)
        {
            return new C4EntityUsageDto(setId, []);
        }

        var diagrams = await _diagramService.GetAllAsync(diagramSetName: diagramSet.Name);

        // Keyed by entity type and id; each entry holds the first-seen name and the diagrams that
        // reference the entity.
        var entityMap = new Dictionary<string, (int? EntityId, int? EntityType, string EntityName, List<C4EntityDiagramRefDto> Diagrams)>();

        foreach (var diagram in diagrams)
        {
            // Each listed diagram is reloaded by id to get its nodes, one extra call per diagram;
            // a diagram that cannot be loaded is skipped.
            var fullDiagram = await _diagramService.GetByIdAsync(diagram.C4DiagramId);
            if (fullDiagram is null)
            {
                continue;
            }

            foreach (var node in fullDiagram.Nodes)
            {
                // Nodes not linked to a repository entity are left out of the usage map.
                if (!node.RepositoryEntityId.HasValue)
                {
                    continue;
                }

                // The optional filter compares ids only, so nodes of different entity types that
                // share the requested id are all kept, each under its own key.
                if (entityId.HasValue && node.RepositoryEntityId.Value != entityId.Value)
                {
                    continue;
                }

                // Combining type code and id keeps the same id under different types apart, e.g.
                // type 2 with id 15 gives "2_15" while type 1 with id 15 gives "1_15".
                var key = $"{(int)node.RepositoryEntityType}_{node.RepositoryEntityId}";
                if (!entityMap.TryGetValue(key, out var entry))
                {
                    // The name comes from the first node seen for the entity, with DisplayName
                    // falling back to Alias; later nodes with other names do not change it.
                    entry = (node.RepositoryEntityId, (int)node.RepositoryEntityType, node.DisplayName ?? node.Alias, []);
                    entityMap[key] = entry;
                }

                // The tuple is a value copy, but its Diagrams list is a reference shared with the
                // stored entry, so this add updates the map. A diagram with two nodes for the same
                // entity is added twice.
                entry.Diagrams.Add(new C4EntityDiagramRefDto(diagram.C4DiagramId, diagram.Name));
            }
        }

        // Sorted by entity name with the default string comparer.
        var items = entityMap.Values.Select(e => new C4EntityUsageItemDto(
            e.EntityId,
            e.EntityType,
            e.EntityName,
            e.Diagrams)).OrderBy(e => e.EntityName).ToList();

        return new C4EntityUsageDto(setId, items);
    }

    /// <summary>
    /// Keeps only suggestions from the four entity-addition rules; the diagram's existence is not
    /// checked here.
    /// </summary>
    public async Task<C4RelatedEntityCandidatesDto?> GetRelatedEntityCandidatesAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var suggestions = await _assistanceService.GetSuggestionsAsync(diagramId);

        // HashSet<string> uses ordinal, case-sensitive equality by default, so rule ids must match
        // exactly.
        var entityAdditionRules = new HashSet<string> { "C4-ADD-001", "C4-ADD-002", "C4-ADD-003", "C4-ADD-004" };

        var candidates = suggestions
            .Where(s => entityAdditionRules.Contains(s.RuleId))
            .Select(s => new C4CandidateDto(
                s.RuleId,
                s.RiskLevel.ToString(),
                s.Title,
                s.Description,
                s.EvidenceSource.ToString(),
                s.AffectedEntityType,
                GetScopeEntityTypeName(s.AffectedEntityType),
                s.AffectedEntityId,
                s.AffectedEntityName,
                s.SuggestedDiagramType,
                s.SuggestedDiagramTypeName,
                MapSupportingDiagrams(s.SupportingDiagrams)))
            .ToList();

        return new C4RelatedEntityCandidatesDto(diagramId, candidates);
    }

    /// <summary>
    /// Status and risk filters are passed through unchanged; any filtering happens in the impact
    /// service.
    /// </summary>
    public async Task<C4ImpactReviewDto?> GetImpactReviewAsync(int setId, string? status = null, string? riskLevel = null, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var impacts = await _impactService.GetImpactsAsync(setId, status, riskLevel);

        var items = impacts.Select(i => new C4ImpactItemDto(
            i.C4DiagramAssistanceImpactId,
            i.SourceDiagramId,
            i.TargetDiagramId,
            i.TriggerType,
            i.RuleId,
            i.RiskLevel,
            i.Status,
            i.EvidencePayload,
            i.CreatedBy,
            i.CreatedAt,
            i.ResolvedBy,
            i.ResolvedAt)).ToList();

        return new C4ImpactReviewDto(setId, items);
    }

    public async Task<C4MissingDiagramCandidatesDto?> GetMissingDiagramCandidatesAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var summaries = await _assistanceService.GetSetSummaryAsync(setId);
        // Set-level recommendations are added below in full, with no rule filter, unlike the
        // per-diagram suggestions.
        var maturityRecommendations = await _assistanceService.GetSetRecommendationsAsync(setId);

        // Only the coverage rule C4-COV-003 is taken from the per-diagram suggestions.
        var candidates = summaries
            .SelectMany(s => s.Suggestions)
            .Where(s => s.RuleId == "C4-COV-003")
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

        candidates.AddRange(maturityRecommendations.Select(s => new C4MissingDiagramCandidateDto(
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

        // Duplicates are merged on rule, entity id and title; a null id becomes empty, so
        // "C4-COV-003::Add diagram" and "C4-COV-003:7:Add diagram" stay separate. Because coverage
        // suggestions are added first, the first candidate in a mixed group comes from them.
        candidates = candidates
            .GroupBy(c => $"{c.RuleId}:{c.AffectedEntityId?.ToString() ?? string.Empty}:{c.Title}")
            .Select(group =>
            {
                var candidate = group.First();
                // Supporting diagrams from every duplicate are unioned, deduplicated by DiagramId
                // keeping the first, then ordered by type and by name with ordinal comparison for
                // a stable output.
                var supportingDiagrams = group
                    .SelectMany(candidate => candidate.SupportingDiagrams)
                    .GroupBy(diagram => diagram.DiagramId)
                    .Select(diagramGroup => diagramGroup.First())
                    .OrderBy(diagram => diagram.DiagramType)
                    .ThenBy(diagram => diagram.DiagramName, StringComparer.Ordinal)
                    .ToList();

                // The kept candidate is copied with only its supporting diagram list replaced.
                return candidate with { SupportingDiagrams = supportingDiagrams };
            })
            .ToList();

        return new C4MissingDiagramCandidatesDto(setId, candidates);
    }

    /// <summary>
    /// An unknown set gives an empty comparison rather than null.
    /// </summary>
    public async Task<C4DiagramScopeComparisonDto?> CompareDiagramsByScopeAsync(int setId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagramSet = await _diagramService.GetSetAsync(setId);
        if (diagramSet is null)
        {
            return new C4DiagramScopeComparisonDto(setId, []);
        }

        var diagrams = await _diagramService.GetAllAsync(diagramSetName: diagramSet.Name);

        // The anonymous-type key compares both members by value, so all diagrams with no scope
        // type and no scope id fall into one group. The group's scope name comes from its first
        // diagram, so differing names inside a group are not shown.
        var groups = diagrams.GroupBy(d => new { d.ScopeEntityType, d.ScopeEntityId })
            .Select(g =>
            {
                var first = g.First();
                var items = g.Select(d => new C4DiagramScopeItemDto(
                    d.C4DiagramId,
                    d.Name,
                    (int)d.DiagramType,
                    d.DiagramType.ToString(),
                    (int)d.DiagramState,
                    d.DiagramState.ToString())).ToList();

                return new C4DiagramScopeGroupDto(first.ScopeEntityType, first.ScopeEntityId, first.ScopeEntityName, items);
            }).ToList();

        return new C4DiagramScopeComparisonDto(setId, groups);
    }

    /// <summary>
    /// Returns null when the diagram is missing. Unlike GetRelatedEntityCandidatesAsync, every
    /// suggestion for the diagram is returned, not only the entity-addition rules.
    /// </summary>
    public async Task<C4DiagramContextDto?> ExplainDiagramContextAsync(int diagramId, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var diagram = await _diagramService.GetByIdAsync(diagramId);
        if (diagram is null)
        {
            return null;
        }

        var suggestions = await _assistanceService.GetSuggestionsAsync(diagramId);

        var nodes = diagram.Nodes.Select(n => new C4DiagramNodeSummaryDto(
            n.C4DiagramNodeId,
            n.DisplayName,
            n.Description,
            (int)n.C4ElementKind,
            (int)n.RepositoryEntityType,
            n.RepositoryEntityId,
            n.EntityName)).ToList();

        var boundaries = diagram.Boundaries.Select(b => new C4DiagramBoundarySummaryDto(
            b.C4DiagramBoundaryId,
            b.DisplayName,
            b.BoundaryType)).ToList();

        var connectors = diagram.Connectors.Select(c => new C4DiagramConnectorSummaryDto(
            c.C4DiagramConnectorId,
            c.Label,
            c.SourceC4DiagramNodeId,
            c.TargetC4DiagramNodeId)).ToList();

        var candidates = suggestions.Select(s => new C4CandidateDto(
            s.RuleId,
            s.RiskLevel.ToString(),
            s.Title,
            s.Description,
            s.EvidenceSource.ToString(),
            s.AffectedEntityType,
            GetScopeEntityTypeName(s.AffectedEntityType),
            s.AffectedEntityId,
            s.AffectedEntityName,
            s.SuggestedDiagramType,
            s.SuggestedDiagramTypeName,
            MapSupportingDiagrams(s.SupportingDiagrams))).ToList();

        return new C4DiagramContextDto(
            diagram.C4DiagramId,
            diagram.Name,
            diagram.Description,
            (int)diagram.DiagramType,
            diagram.DiagramType.ToString(),
            (int)diagram.DiagramState,
            diagram.DiagramState.ToString(),
            diagram.C4DiagramSetId,
            diagram.C4DiagramSetName,
            diagram.ScopeEntityType,
            diagram.ScopeEntityId,
            diagram.ScopeEntityName,
            GetRequiredScopeEntityType(diagram.DiagramType),
            GetRequiredScopeEntityTypeName(diagram.DiagramType),
            GetScopeRequirement(diagram.DiagramType),
            GetScopeStatus(diagram),
            diagram.Nodes.Count,
            diagram.Boundaries.Count,
            diagram.Connectors.Count,
            nodes,
            boundaries,
            connectors,
            candidates);
    }

    /// <summary>
    /// Only Container and Component diagrams have a required scope type; the codes match those
    /// GetScopeEntityTypeName reads.
    /// </summary>
    private static int? GetRequiredScopeEntityType(C4DiagramType diagramType)
    {
        return diagramType switch
        {
            C4DiagramType.Container => 1,   // System
            C4DiagramType.Component => 2,   // Service
            _ => null
        };
    }

    private static string? GetRequiredScopeEntityTypeName(C4DiagramType diagramType)
    {
        // Any diagram type without a required scope yields null here, because a null code maps to
        // a null name.
        var scopeEntityType = GetRequiredScopeEntityType(diagramType);
        return GetScopeEntityTypeName(scopeEntityType);
    }

    /// <summary>
    /// Null and any code other than 1 or 2 map to null, and callers then use null or a generic
    /// "Entity" label.
    /// </summary>
    private static string? GetScopeEntityTypeName(int? scopeEntityType)
    {
        return scopeEntityType switch
        {
            1 => "System",
            2 => "Service",
            _ => null
        };
    }

    /// <summary>
    /// Null or empty input gives a new empty list, so the DTOs never carry a null list.
    /// </summary>
    private static IReadOnlyList<C4SupportingDiagramDto> MapSupportingDiagrams(
        IReadOnlyList<Gallerel.Libraries.Model.Config.C4DiagramAssistanceDiagramReference>? supportingDiagrams)
    {
        if (supportingDiagrams is null || supportingDiagrams.Count == 0)
        {
            return [];
        }

        return supportingDiagrams
            .Select(diagram => new C4SupportingDiagramDto(
                diagram.DiagramId,
                diagram.DiagramName,
                diagram.DiagramType,
                diagram.DiagramTypeName))
            .ToList();
    }

    /// <summary>
    /// Dynamic diagrams get their own text, but GetRequiredScopeEntityType returns null for them,
    /// so GetScopeStatus treats their scope as optional.
    /// </summary>
    private static string GetScopeRequirement(C4DiagramType diagramType)
    {
        return diagramType switch
        {
            C4DiagramType.Container => "Container diagrams must be scoped to their parent System.",
            C4DiagramType.Component => "Component diagrams must be scoped to their parent Service.",
            C4DiagramType.Dynamic => "Dynamic diagrams can optionally be scoped to a System or Service.",
            _ => "This diagram type does not require a single scope entity."
        };
    }

    /// <summary>
    /// Example: a Container diagram with scope type 1, id 42 and a blank name gives "Uses System
    /// 'System #42' as required scope."; the same diagram with scope type 2 gives "Missing required
    /// System scope."
    /// </summary>
    private static string GetScopeStatus(Gallerel.Libraries.Model.Config.C4DiagramModel diagram)
    {
        var requiredScopeEntityType = GetRequiredScopeEntityType(diagram.DiagramType);
        var actualScopeEntityTypeName = GetScopeEntityTypeName(diagram.ScopeEntityType);

        if (requiredScopeEntityType is not null)
        {
            var requiredTypeName = GetScopeEntityTypeName(requiredScopeEntityType);
            // A wrong type or a missing id both count as missing; the scope name is not checked.
            if (diagram.ScopeEntityType != requiredScopeEntityType || diagram.ScopeEntityId is null)
            {
                return $"Missing required {requiredTypeName} scope.";
            }

            var scopeName = !string.IsNullOrWhiteSpace(diagram.ScopeEntityName)
                ? diagram.ScopeEntityName
                : $"{requiredTypeName} #{diagram.ScopeEntityId}";
            return $"Uses {requiredTypeName} '{scopeName}' as required scope.";
        }

        // Reached only for types with no required scope; a scope type without an id, or the
        // reverse, counts as unset.
        if (diagram.ScopeEntityType is null || diagram.ScopeEntityId is null)
        {
            return "No required single-entity scope is set.";
        }

        // For an unmapped type code such as 3 with id 5 and no name, this yields "Optional scope
        // set to Entity 'Entity #5'."
        var optionalScopeName = string.IsNullOrWhiteSpace(diagram.ScopeEntityName)
            ? $"{actualScopeEntityTypeName ?? "Entity"} #{diagram.ScopeEntityId}"
            : diagram.ScopeEntityName;
        return $"Optional scope set to {actualScopeEntityTypeName ?? "Entity"} '{optionalScopeName}'.";
    }
}
