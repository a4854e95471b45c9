/*
 * Checks the diagrams of one diagram set for documentation gaps and turns the results into
 * per-diagram summaries, filtered suggestion lists, set-level recommendations, scope coverage rows
 * and previews of add-only changes. Every public async method loads the diagram set first, plus
 * the set's suppression records where suggestions are involved, then hands the data to static
 * methods that do no I/O. Coverage cells come only from the diagram's own nodes, boundaries and
 * connectors, while suggestions also take the sibling diagrams in the set. A preview keeps only
 * suggestions whose rule is on the safe-add list and converts each one into a diff item: a node, a
 * connector copied from a sibling diagram, or a boundary.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Implements the C4 Diagram Assistance engine on top of the existing <see cref="IC4DiagramService"/> infrastructure.
/// </summary>
/// <remarks>
/// All methods are non-mutating (read-only).
/// </remarks>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    /// <summary>
    /// Loads single diagrams and whole diagram sets; every public async method starts from this
    /// service.
    /// </summary>
    private readonly IC4DiagramService _diagramService;
    /// <summary>
    /// May be null, so any code that reads suppressions has to work without a store.
    /// </summary>
    private readonly IC4DiagramAssistanceSuppressionStore? _suppressionStore;

    /// <summary>
    /// Constructs a <see cref="C4DiagramAssistanceService"/>.
    /// </summary>
    /// <param name="diagramService">Service for loading diagram models.</param>
    /// <param name="suppressionStore">Optional blob store for suppression records. When null, suppression state is silently absent.</param>
    /// <exception cref="ArgumentNullException"><paramref name="diagramService"/> is null.</exception>
    public C4DiagramAssistanceService(IC4DiagramService diagramService, IC4DiagramAssistanceSuppressionStore? suppressionStore = null)
    {
        // Rejected here so that a missing diagram service fails at construction rather than on the
        // first request.
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        // A null store is accepted as is.
        _suppressionStore = suppressionStore;
    }

    // -----------------------------------------------------------------------
    // Public API
    // -----------------------------------------------------------------------

    /// <inheritdoc />
    public async Task<List<C4DiagramAssistanceSummary>> GetSetSummaryAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);

        // An empty or unknown set returns an empty list before suppressions are loaded.
        if (diagrams.Count == 0)
            return [];

        // Suppressions are loaded once for the whole set and shared by every diagram in the loop
        // below.
        var suppressions = await LoadSuppressionsAsync(setId);

        var summaries = new List<C4DiagramAssistanceSummary>();
        foreach (var diagram in diagrams)
        {
            var coverageCells = ComputeCoverageCells(diagram);
            // Dismissed suggestions are always left out of summaries; only GetSuggestionsAsync can
            // ask for them.
            var suggestions = ComputeSuggestions(diagram, diagrams, suppressions, includeDismissed: false);

            var totalCell = coverageCells.Count;
            var coveredCell = coverageCells.Count(c => c.IsCovered);
            // A diagram with no cells counts as fully covered: 7 covered out of 9 cells gives
            // 77.78, and 0 cells gives 100.
            var pct = totalCell > 0 ? Math.Round(100.0 * coveredCell / totalCell, 2) : 100.0;

            // GeneratedAt is read separately for each diagram, so the timestamps in one response
            // can differ slightly, and Impacts is always empty.
            summaries.Add(new C4DiagramAssistanceSummary
            {
                C4DiagramId = diagram.C4DiagramId,
                DiagramType = (int)diagram.DiagramType,
                ScopeEntityType = diagram.ScopeEntityType,
                ScopeEntityId = diagram.ScopeEntityId,
                ScopeEntityName = diagram.ScopeEntityName,
                DiagramName = diagram.Name,
                GeneratedAt = DateTime.UtcNow,
                CoverageCells = coverageCells,
                Suggestions = suggestions,
                Impacts = [],
                Suppressions = MapSuppressions(suppressions, diagram.C4DiagramId),
                CoveragePercent = pct
            });
        }

        return summaries;
    }

    /// <inheritdoc />
    public async Task<List<C4DiagramAssistanceSuggestion>> GetSetRecommendationsAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);
        // There is no empty-set guard here, so ComputeSetRecommendations receives an empty list as
        // is.
        return ComputeSetRecommendations(diagrams);
    }

    /// <inheritdoc />
    public async Task<C4DiagramSetScopeCoverageResponse> GetSetScopeCoverageAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);

        // An empty set returns a default response rather than calling BuildScopeCoverageRows.
        if (diagrams.Count == 0)
            return new C4DiagramSetScopeCoverageResponse();

        var rows = BuildScopeCoverageRows(diagrams);

        return new C4DiagramSetScopeCoverageResponse
        {
            Rows = rows
        };
    }

    /// <inheritdoc />
    public async Task<List<C4DiagramAssistanceSuggestion>> GetSuggestionsAsync(int diagramId, int? repositoryEntityType = null, int? repositoryEntityId = null, bool includeDismissed = false)
    {
        // An unknown diagram ID gives an empty list, not an exception.
        var diagram = await _diagramService.GetByIdAsync(diagramId);
        if (diagram is null)
            return [];

        // The whole set is loaded because the suggestion rules compare the diagram with its
        // siblings.
        var diagrams = await LoadSetDiagramsAsync(diagram.C4DiagramSetId);
        var suppressions = await LoadSuppressionsAsync(diagram.C4DiagramSetId);

        var suggestions = ComputeSuggestions(diagram, diagrams, suppressions, includeDismissed);

        // Apply optional entity-type / entity-id filters.
        if (repositoryEntityType.HasValue)
            suggestions = [.. suggestions.Where(s => s.AffectedEntityType == repositoryEntityType.Value)];

        // Both filters apply together, so giving type 2 and ID 15 keeps only suggestions that
        // match both; suggestions with no affected entity are dropped whenever a filter is given.
        if (repositoryEntityId.HasValue)
            suggestions = [.. suggestions.Where(s => s.AffectedEntityId == repositoryEntityId.Value)];

        return suggestions;
    }

    // -----------------------------------------------------------------------
    // IC4DiagramAssistanceService — preview / safe-add actions
    // -----------------------------------------------------------------------

    /// <summary>Returns whether the given rule produces a safe add-only action.</summary>
    public static bool IsSafeAddRule(string ruleId) => SafeAddRuleIds.Contains(ruleId);

    /// <inheritdoc />
    public async Task<C4DiagramAssistancePreviewResult?> PreviewAssistanceAsync(int diagramId, List<string>? ruleIds = null, int? affectedEntityId = null, int? targetEntityId = null)
    {
        // Null here means the diagram does not exist, which callers can tell apart from an empty
        // preview.
        var diagram = await _diagramService.GetByIdAsync(diagramId);
        if (diagram is null)
            return null;

        var setDiagrams = await LoadSetDiagramsAsync(diagram.C4DiagramSetId);
        var suppressions = await LoadSuppressionsAsync(diagram.C4DiagramSetId);

        // Previews start from the same undismissed suggestions that a summary would show.
        var allSuggestions = ComputeSuggestions(diagram, setDiagrams, suppressions, includeDismissed: false);

        // Filter to the requested UI-selected suggestions.
        var candidates = allSuggestions
            .Where(s => affectedEntityId == null || s.AffectedEntityId == affectedEntityId)
            .Where(s => targetEntityId == null || s.TargetEntityId == targetEntityId)
            .ToList();

        // Diff items are sorted into Nodes, Connectors and Boundaries by their action type, and
        // every skipped suggestion leaves a warning.
        var result = new C4DiagramAssistancePreviewResult
        {
            DiagramId = diagramId
        };

        // Holds only rules that produced at least one diff item, each once, no matter how many
        // suggestions shared the rule.
        var rulesUsed = new HashSet<string>();

        // Optional rule-ID filter (null or empty → all safe suggestions for the scope).
        var ruleFilter = ruleIds is { Count: > 0 } ? new HashSet<string>(ruleIds) : null;

        foreach (var suggestion in candidates)
        {
            // Suggestions excluded by the rule filter are skipped without a warning, so an
            // explicit filter never reports rules the caller did not ask for.
            if (ruleFilter is not null && !ruleFilter.Contains(suggestion.RuleId))
                continue;

            // Rules that are not safe-add get a warning instead of a diff item, which keeps the
            // preview add-only.
            if (!SafeAddRuleIds.Contains(suggestion.RuleId))
            {
                result.Warnings.Add($"Rule '{suggestion.RuleId}' is not a safe add-only action and was skipped.");
                continue;
            }

            var diffItem = ConvertSuggestionToDiffItem(suggestion, diagram, setDiagrams);
            // A null result comes from missing entity IDs, an unknown rule, or an integration with
            // no connector to copy.
            if (diffItem is null)
            {
                result.Warnings.Add($"Could not convert suggestion '{suggestion.Title}' (rule {suggestion.RuleId}) to a diff item.");
                continue;
            }

            rulesUsed.Add(suggestion.RuleId);

            // ConvertSuggestionToDiffItem only produces these three action types, so no diff item
            // falls through the switch.
            switch (diffItem.ActionType)
            {
                case C4DiagramAssistanceActionType.AddNode:
                    result.Nodes.Add(diffItem);
                    break;
                case C4DiagramAssistanceActionType.AddConnector:
                    result.Connectors.Add(diffItem);
                    break;
                case C4DiagramAssistanceActionType.AddBoundary:
                    result.Boundaries.Add(diffItem);
                    break;
            }
        }

        // Sorted ordinally so the same selection always yields the same rule list, whatever order
        // the suggestions arrived in.
        result.ContributingRuleIds = [.. rulesUsed.OrderBy(r => r, StringComparer.Ordinal)];

        return result;
    }

    /// <summary>Converts a <see cref="C4DiagramAssistanceSuggestion"/> into a concrete <see cref="C4DiagramAssistancePreviewDiffItem"/>.</summary>
    public static C4DiagramAssistancePreviewDiffItem? ConvertSuggestionToDiffItem(
        C4DiagramAssistanceSuggestion suggestion,
        C4DiagramModel diagram,
        List<C4DiagramModel> setDiagrams)
    {
        // Maps each safe-add rule to one kind of diff item, and any other rule ID falls to the
        // default case and returns null.
        switch (suggestion.RuleId)
        {
            // ---- C4-ADD-001 / C4-ADD-004: missing Application / AppGroup node ----
            case "C4-ADD-001" or "C4-ADD-004":
            {
                // Without an affected entity ID, no node can be built.
                if (!suggestion.AffectedEntityId.HasValue)
                    return null;

                // C4-ADD-001 adds an Application node and C4-ADD-004 adds an AppGroup node.
                var entityType = suggestion.RuleId == "C4-ADD-001"
                    ? C4NodeEntityType.Application
                    : C4NodeEntityType.AppGroup;

                // Look up an example from any other diagram in the set to get the C4ElementKind.
                var exampleNode = setDiagrams
                    .Where(d => d.C4DiagramId != diagram.C4DiagramId)
                    .SelectMany(d => d.Nodes)
                    .FirstOrDefault(n => n.RepositoryEntityType == entityType && n.RepositoryEntityId == suggestion.AffectedEntityId);

                // C4ElementKind is taken from the first sibling diagram, in set order, that
                // already shows the same entity; if none does, it stays null.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddNode,
                    RuleId = suggestion.RuleId,
                    EntityName = suggestion.AffectedEntityName ?? string.Empty,
                    Description = suggestion.Description,
                    RepositoryEntityType = (int)entityType,
                    RepositoryEntityId = suggestion.AffectedEntityId,
                    C4ElementKind = exampleNode is null ? null : (int)exampleNode.C4ElementKind
                };
            }

            // ---- C4-ADD-002: missing Integration connector ----
            case "C4-ADD-002":
                // Unlike the node rules, this one needs both an affected and a target entity and
                // an existing connector to copy.
                return ConvertMissingIntegration(suggestion, diagram, setDiagrams);

            // ---- C4-ADD-003: suggest a boundary ----
            case "C4-ADD-003":
            {
                // open a boundary-ready diff item so the user can review and accept.
                var unboundedCount = diagram.Nodes.Count(n => n.C4DiagramBoundaryId == null && diagram.Boundaries.Count > 0);
                // The count covers nodes without a boundary, but it is zero whenever the diagram
                // has no boundaries at all, because the lambda checks the boundary count for every
                // node.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddBoundary,
                    RuleId = suggestion.RuleId,
                    EntityName = "Suggested boundary",
                    Description = suggestion.Description,
                    UnboundedNodeCount = unboundedCount
                };
            }

            // Unknown rule IDs produce null, which the preview reports as a conversion warning.
            default:
                return null;
        }
    }

    /// <summary>
    /// Builds the connector diff item for C4-ADD-002 by copying a matching connector, with its
    /// label, protocol and styling, from another diagram in the set.
    /// </summary>
    private static C4DiagramAssistancePreviewDiffItem? ConvertMissingIntegration(
        C4DiagramAssistanceSuggestion suggestion,
        C4DiagramModel diagram,
        List<C4DiagramModel> setDiagrams)
    {
        // Both endpoints are required because a connector has to join two things.
        if (!suggestion.AffectedEntityId.HasValue || !suggestion.TargetEntityId.HasValue)
            return null;

        // The pair is ordered smallest first, so 12 to 5 and 5 to 12 both become (5, 12) and the
        // direction does not matter when matching.
        var pair = (Math.Min(suggestion.AffectedEntityId.Value, suggestion.TargetEntityId.Value), Math.Max(suggestion.AffectedEntityId.Value, suggestion.TargetEntityId.Value));

        // Check the local diagram already has this pair — should not arrive here but guard anyway.
        var localAlreadyHas = diagram.Connectors.Any(c =>
        {
            // A connector whose source or target node is not in the node list cannot be matched
            // and counts as absent.
            var src = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == c.SourceC4DiagramNodeId);
            var tgt = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == c.TargetC4DiagramNodeId);
            if (src is null || tgt is null)
                return false;
            var p = (Math.Min(src.C4DiagramNodeId, tgt.C4DiagramNodeId), Math.Max(src.C4DiagramNodeId, tgt.C4DiagramNodeId));
            return p == pair;
        });

        // Returning null here means the preview warns about the suggestion instead of proposing a
        // duplicate connector.
        if (localAlreadyHas)
            return null; // Skip: nothing to add.

        // Build a fast lookup: (entityType, entityId) → local node in the selected diagram; the
        // smallest node id wins, as in the suggestion's pair.
        var entityKeyToLocalNode = diagram.Nodes
            .Where(n => n.RepositoryEntityId.HasValue)
            .GroupBy(n => (n.RepositoryEntityType, n.RepositoryEntityId!.Value))
            .ToDictionary(g => g.Key, g => g.MinBy(n => n.C4DiagramNodeId)!);

        // Find a connector that serves this pair anywhere in the set.
        foreach (var sourceDiagram in setDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId))
        {
            // Sibling diagrams are searched in set order, and the first matching connector wins.
            foreach (var connector in sourceDiagram.Connectors)
            {
                var srcNode = sourceDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.SourceC4DiagramNodeId);
                var tgtNode = sourceDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.TargetC4DiagramNodeId);
                // Connectors with a dangling endpoint are skipped rather than copied.
                // The suggestion's pair holds local node ids, so each sibling endpoint is mapped by
                // its repository entity to the local node.
                if (srcNode is null || tgtNode is null || srcNode.RepositoryEntityId is not int srcEntityId || tgtNode.RepositoryEntityId is not int tgtEntityId
                    || !entityKeyToLocalNode.TryGetValue((srcNode.RepositoryEntityType, srcEntityId), out var localSrc)
                    || !entityKeyToLocalNode.TryGetValue((tgtNode.RepositoryEntityType, tgtEntityId), out var localTgt))
                    continue;

                var connPair = (Math.Min(localSrc.C4DiagramNodeId, localTgt.C4DiagramNodeId), Math.Max(localSrc.C4DiagramNodeId, localTgt.C4DiagramNodeId));
                if (connPair != pair)
                    continue;

                // The source and target node IDs refer to nodes in the sibling diagram, and each
                // node name falls back from DisplayName to EntityName to Alias.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddConnector,
                    RuleId = suggestion.RuleId,
                    EntityName = suggestion.Title,
                    Description = suggestion.Description,
                    SourceNodeId = srcNode.C4DiagramNodeId,
                    TargetNodeId = tgtNode.C4DiagramNodeId,
                    SourceNodeName = srcNode.DisplayName ?? srcNode.EntityName ?? srcNode.Alias,
                    TargetNodeName = tgtNode.DisplayName ?? tgtNode.EntityName ?? tgtNode.Alias,
                    ConnectorLabel = connector.Label,
                    ConnectorProtocol = connector.Protocol,
                    ConnectorDirection = connector.Direction,
                    ConnectorIsBidirectional = connector.IsBidirectional,
                    ConnectorIsDashed = connector.IsDashed
                };
            }
        }

        // Null here makes PreviewAssistanceAsync add a could-not-convert warning for this
        // suggestion.
        return null; // No source connector available to copy — skip silently.
    }

    // -----------------------------------------------------------------------
    // Pure computation methods — no I/O; testable without a database
    // -----------------------------------------------------------------------

    /// <summary>
    /// Builds the coverage cell matrix for a single diagram.
    /// One cell per element / rule combination.
    /// </summary>
    public static List<C4DiagramAssistanceCoverageCell> ComputeCoverageCells(C4DiagramModel diagram)
    {
        // Cells are added in a fixed order: node descriptions, boundary descriptions, technology
        // notes, then connector labels. For example, 3 nodes of which 2 are containers, 1 boundary
        // and 2 connectors give 3+1+2+2 = 8 cells.
        var cells = new List<C4DiagramAssistanceCoverageCell>();

        // ---- C4-COV-001: node description coverage ----
        foreach (var node in diagram.Nodes)
        {
            // A description made only of whitespace counts as missing, and Detail is set only on
            // uncovered cells.
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = node.Alias,
                ElementName = node.DisplayName ?? node.EntityName ?? node.Alias,
                RuleId = "C4-COV-001",
                IsCovered = !string.IsNullOrWhiteSpace(node.Description),
                Detail = string.IsNullOrWhiteSpace(node.Description) ? "Node has no description text." : null
            });
        }

        // ---- C4-COV-001: boundary description coverage ----
        foreach (var boundary in diagram.Boundaries)
        {
            // Boundaries share rule C4-COV-001 with nodes, and their name comes from DisplayName
            // with no fallback.
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = boundary.Alias,
                ElementName = boundary.DisplayName,
                RuleId = "C4-COV-001",
                IsCovered = !string.IsNullOrWhiteSpace(boundary.Description),
                Detail = string.IsNullOrWhiteSpace(boundary.Description) ? "Boundary has no description text." : null
            });
        }

        // ---- C4-COV-002: technology annotation on Container and Component nodes ----
        foreach (var node in diagram.Nodes.Where(n => n.C4ElementKind is C4ElementKind.Container or C4ElementKind.ContainerDatabase or C4ElementKind.Component or C4ElementKind.ComponentDatabase))
        {
            // Only the four container and component kinds are checked, so a container node yields
            // two cells and other nodes yield one.
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = node.Alias,
                ElementName = node.DisplayName ?? node.EntityName ?? node.Alias,
                RuleId = "C4-COV-002",
                IsCovered = !string.IsNullOrWhiteSpace(node.Technology),
                Detail = string.IsNullOrWhiteSpace(node.Technology) ? "Container or component node has no technology annotation." : null
            });
        }

        // ---- C4-COV-004: connector description/label coverage ----
        foreach (var connector in diagram.Connectors)
        {
            // If an endpoint node is not found or has no DisplayName, the label uses Node#
            // followed by the connector's node ID, for example Node#42.
            var srcNode = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.SourceC4DiagramNodeId);
            var tgtNode = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.TargetC4DiagramNodeId);
            var connLabel = $"{srcNode?.DisplayName ?? $"Node#{connector.SourceC4DiagramNodeId}"} → {tgtNode?.DisplayName ?? $"Node#{connector.TargetC4DiagramNodeId}"}";

            // Connectors get an alias built from their ID, such as con_7, and only Label decides
            // whether the connector is covered.
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = $"con_{connector.C4DiagramConnectorId}",
                ElementName = connLabel,
                RuleId = "C4-COV-004",
                IsCovered = !string.IsNullOrWhiteSpace(connector.Label),
                Detail = string.IsNullOrWhiteSpace(connector.Label) ? "Connector has no label or description." : null
            });
        }

        // The cell count is the denominator for CoveragePercent in GetSetSummaryAsync.
        return cells;
    }
}
