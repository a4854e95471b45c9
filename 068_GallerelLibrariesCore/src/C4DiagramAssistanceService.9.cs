/*
 * Builds read-only assistance results for C4 diagrams: per-diagram coverage cells, suggestions,
 * set-level recommendations, scope coverage rows and an add-only change preview. Each public entry
 * point loads the diagrams of a set through the diagram service, and some also load the set's
 * suppressions, then passes them to computations that return new result objects and never write
 * diagrams back. The preview path takes the computed suggestions and keeps those whose rule id was
 * requested and is listed in SafeAddRuleIds. It converts each kept suggestion into a diff item
 * sorted into node, connector or boundary lists, and records a warning for each one it skips. The
 * diagram service is required, while the suppression store is optional.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Provides static read-only diagram assistance analysis.
/// Implements <see cref="IC4DiagramAssistanceService"/>.
/// </summary>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    private readonly IC4DiagramService _diagramService;
    /// <summary>
    /// Optional collaborator that stays null when the constructor is called without one.
    /// </summary>
    private readonly IC4DiagramAssistanceSuppressionStore _suppressionStore;

    public C4DiagramAssistanceService(
        IC4DiagramService diagramService,
        IC4DiagramAssistanceSuppressionStore suppressionStore = null)
    {
        // Fails at construction because every entry point below reads diagrams through this
        // service.
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        _suppressionStore = suppressionStore;
    }

    /// <summary>
    /// Produces one summary per diagram in the set, each combining that diagram's coverage cells,
    /// suggestions and suppressions with a percentage of covered cells.
    /// </summary>
    public async Task<List<C4DiagramAssistanceSummary>> GetSetSummaryAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);
        // An empty set returns before suppressions are loaded, so the store is not queried for
        // nothing.
        if (diagrams.Count == 0)
        {
            return new List<C4DiagramAssistanceSummary>();
        }

        var suppressions = await LoadSuppressionsAsync(setId);
        var summaries = new List<C4DiagramAssistanceSummary>();

        foreach (var diagram in diagrams)
        {
            var coverageCells = ComputeCoverageCells(diagram);
            // The whole set is passed so suggestions can be judged against sibling diagrams; false
            // sits where GetSuggestionsAsync passes includeDismissed, so dismissed suggestions are
            // left out of summaries.
            var suggestions = ComputeSuggestions(diagram, diagrams, suppressions, false);
            var totalCells = coverageCells.Count;
            var coveredCells = coverageCells.Count(c => c.IsCovered);
            // Rounded to two places, e.g. 2 of 3 cells covered gives 100.0 * 2 / 3 = 66.666… →
            // 66.67; a diagram with no cells counts as fully covered (100.0) rather than dividing
            // by zero.
            var coveragePercent = totalCells > 0 ? Math.Round(100.0 * coveredCells / totalCells, 2) : 100.0;

            // GeneratedAt is read separately for each diagram, Impacts is always an empty list
            // here, and Suppressions is narrowed to this diagram's id.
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
                Impacts = new List<C4DiagramAssistanceImpact>(),
                Suppressions = MapSuppressions(suppressions, diagram.C4DiagramId),
                CoveragePercent = coveragePercent
            });
        }

        return summaries;
    }

    /// <summary>
    /// Concatenates the coverage cells of every diagram in set order; an empty set simply yields an
    /// empty list without a special case.
    /// </summary>
    public async Task<List<C4DiagramAssistanceCoverageCell>> GetCoverageAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);
        var cells = new List<C4DiagramAssistanceCoverageCell>();
        foreach (var diagram in diagrams)
        {
            cells.AddRange(ComputeCoverageCells(diagram));
        }

        return cells;
    }

    public async Task<List<C4DiagramAssistanceSuggestion>> GetSetRecommendationsAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);
        // Recommendations are computed from the diagrams alone, without suppressions.
        return ComputeSetRecommendations(diagrams);
    }

    public async Task<C4DiagramSetScopeCoverageResponse> GetSetScopeCoverageAsync(int setId)
    {
        var diagrams = await LoadSetDiagramsAsync(setId);
        if (diagrams.Count == 0)
        {
            // An empty set returns a response with Rows left at its default instead of calling
            // BuildScopeCoverageRows.
            return new C4DiagramSetScopeCoverageResponse();
        }

        var rows = BuildScopeCoverageRows(diagrams);
        return new C4DiagramSetScopeCoverageResponse { Rows = rows };
    }

    public async Task<List<C4DiagramAssistanceSuggestion>> GetSuggestionsAsync(
        int diagramId,
        int? repositoryEntityType = null,
        int? repositoryEntityId = null,
        bool includeDismissed = false)
    {
        // An unknown diagram id yields an empty list here, whereas PreviewAssistanceAsync returns
        // null for the same case.
        var diagram = await _diagramService.GetByIdAsync(diagramId);
        if (diagram == null)
        {
            return new List<C4DiagramAssistanceSuggestion>();
        }

        // The set id is taken from the loaded diagram, so callers only need the diagram id.
        var diagrams = await LoadSetDiagramsAsync(diagram.C4DiagramSetId);
        var suppressions = await LoadSuppressionsAsync(diagram.C4DiagramSetId);
        var suggestions = ComputeSuggestions(diagram, diagrams, suppressions, includeDismissed);

        // Optional filtering by repository entity
        if (repositoryEntityType.HasValue)
        {
            // With a type given, the entity id narrows the result further; with only an id,
            // suggestions match that id whatever their type. E.g. type 3 and id null keeps every
            // suggestion whose AffectedEntityType is 3.
            suggestions = suggestions.Where(s => s.AffectedEntityType == repositoryEntityType).ToList();
            if (repositoryEntityId.HasValue)
            {
                suggestions = suggestions.Where(s => s.AffectedEntityId == repositoryEntityId.Value).ToList();
            }
        }
        else if (repositoryEntityId.HasValue)
        {
            suggestions = suggestions.Where(s => s.AffectedEntityId == repositoryEntityId.Value).ToList();
        }

        return suggestions;
    }

    /// <summary>
    /// Returns true when <paramref name="ruleId"/> is one the online preview can materialize today.
    /// </summary>
    public static bool IsSafeAddRule(string ruleId) => SafeAddRuleIds.Contains(ruleId);

    /// <summary>
    /// Returns null for an unknown diagram; a null or empty ruleIds list means every rule is
    /// considered.
    /// </summary>
    public async Task<C4DiagramAssistancePreviewResult> PreviewAssistanceAsync(
        int diagramId,
        List<string> ruleIds = null)
    {
        var diagram = await _diagramService.GetByIdAsync(diagramId);
        if (diagram == null)
        {
            return null;
        }

        var diagrams = await LoadSetDiagramsAsync(diagram.C4DiagramSetId);
        var suppressions = await LoadSuppressionsAsync(diagram.C4DiagramSetId);
        var allSuggestions = ComputeSuggestions(diagram, diagrams, suppressions, false);

        var result = new C4DiagramAssistancePreviewResult
        {
            DiagramId = diagramId,
        };

        // Filter suggestions by ruleIds if provided, and only keep rules whose
        // materialization is currently supported by the online preview service.
        var allowedRuleIds = ruleIds != null && ruleIds.Count > 0
            ? new HashSet<string>(ruleIds)
            : null;

        var contributing = new HashSet<string>();
        foreach (var suggestion in allSuggestions)
        {
            // Rules the caller did not ask for are skipped silently, without a warning.
            if (allowedRuleIds != null && !allowedRuleIds.Contains(suggestion.RuleId))
            {
                continue;
            }

            // Suggestions from rules outside SafeAddRuleIds are reported in Warnings instead of
            // being previewed.
            if (!SafeAddRuleIds.Contains(suggestion.RuleId))
            {
                result.Warnings.Add($"Rule '{suggestion.RuleId}' is not a safe add-only action and was skipped.");
                continue;
            }

            // Convert suggestion to a diff item with proper ActionType and links.
            var diffItem = ConvertSuggestionToDiffItem(suggestion, diagram, diagrams);
            if (diffItem == null)
            {
                result.Warnings.Add($"Could not convert suggestion '{suggestion.Title}' (rule {suggestion.RuleId}) to a diff item.");
                continue;
            }

            // A rule is recorded as contributing only after a successful conversion; the set keeps
            // it once even if it yields several items.
            contributing.Add(suggestion.RuleId);

            // ConvertSuggestionToDiffItem only creates these three action types, so each converted
            // item lands in exactly one list.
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

        // Ordinal ordering gives a culture-independent, repeatable rule list.
        result.ContributingRuleIds = contributing.OrderBy(r => r, StringComparer.Ordinal).ToList();
        return result;
    }

    /// <summary>
    /// Converts a gap suggestion into a preview diff item with proper C4 semantics.
    /// Handles AddNode (C4-ADD-001, C4-ADD-004), AddConnector (C4-ADD-002),
    /// and AddBoundary (C4-ADD-003).
    /// </summary>
    internal static C4DiagramAssistancePreviewDiffItem ConvertSuggestionToDiffItem(
        C4DiagramAssistanceSuggestion suggestion,
        C4DiagramModel diagram,
        List<C4DiagramModel> setDiagrams)
    {
        // Returns null for any rule id it does not handle and for suggestions lacking the data a
        // case needs, which the preview turns into a warning.
        switch (suggestion.RuleId)
        {
            case "C4-ADD-001":
            case "C4-ADD-004":
            {
                // Missing Application / API component — still AddNode on the current diagram.
                if (!suggestion.AffectedEntityId.HasValue)
                {
                    return null;
                }

                // C4-ADD-001 maps to an Application entity and C4-ADD-004 to a BusinessInterface
                // entity.
                var entityType = suggestion.RuleId == "C4-ADD-001"
                    ? C4NodeEntityType.Application
                    : C4NodeEntityType.BusinessInterface;

                // Resolve the repository entity's C4ElementKind from any sibling diagram in the
                // same set where this (entityId, entityType) is already drawn. Default to null
                // when no such node exists.
                var siblingNode = setDiagrams
                    .Where(d => d.C4DiagramSetId == diagram.C4DiagramSetId)
                    .SelectMany(d => d.Nodes)
                    .FirstOrDefault(n => n.RepositoryEntityType == entityType
                        && n.RepositoryEntityId == suggestion.AffectedEntityId);

                // The set filter also includes the current diagram itself; C4ElementKind stays
                // null when no matching node exists anywhere in the set, and a null entity name
                // becomes an empty string.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddNode,
                    RuleId = suggestion.RuleId,
                    EntityName = suggestion.AffectedEntityName ?? string.Empty,
                    Description = suggestion.Description,
                    RepositoryEntityType = (int)entityType,
                    RepositoryEntityId = suggestion.AffectedEntityId,
                    C4ElementKind = (int?)siblingNode?.C4ElementKind,
                };
            }

            // For this rule AffectedEntityId is matched against node ids on the current diagram,
            // not against repository entity ids.
            case "C4-ADD-002":
            {
                // Missing connector — AddConnector between nodes already on the current diagram.
                if (!suggestion.AffectedEntityId.HasValue)
                {
                    return null;
                }

                // May be null; the result then falls back to the raw AffectedEntityId and
                // AffectedEntityName for the source.
                var sourceNode = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == suggestion.AffectedEntityId);

                // Maps each (entity type, entity id) pair to a node on this diagram, keeping the
                // first node when several share a pair and ignoring nodes not linked to a
                // repository entity.
                var nodesByEntity = diagram.Nodes
                    .Where(n => n.RepositoryEntityType != C4NodeEntityType.None && n.RepositoryEntityId.HasValue)
                    .GroupBy(n => (n.RepositoryEntityType, n.RepositoryEntityId.Value))
                    .ToDictionary(g => g.Key, g => g.First());

                // Find a sibling diagram where the same two entities are connected.
                C4DiagramNodeModel targetNode = null;
                string connectorLabel = null;
                // Searches other diagrams of the set for a connector whose two ends are both drawn
                // here and one end is the affected node, e.g. sibling A→B with local nodes for A
                // (affected) and B proposes a connector to the local B and copies the sibling's
                // label.
                foreach (var siblingDiagram in setDiagrams
                    .Where(d => d.C4DiagramSetId == diagram.C4DiagramSetId && d.C4DiagramId != diagram.C4DiagramId))
                {
                    foreach (var connector in siblingDiagram.Connectors)
                    {
                        var siblingSource = siblingDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.SourceC4DiagramNodeId);
                        var siblingTarget = siblingDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.TargetC4DiagramNodeId);
                        // Connectors with an endpoint that is missing or not linked to a
                        // repository entity cannot be matched by entity, so they are ignored.
                        if (siblingSource == null || siblingTarget == null
                            || siblingSource.RepositoryEntityType == C4NodeEntityType.None || !siblingSource.RepositoryEntityId.HasValue
                            || siblingTarget.RepositoryEntityType == C4NodeEntityType.None || !siblingTarget.RepositoryEntityId.HasValue)
                        {
                            continue;
                        }

                        var sourceKey = (siblingSource.RepositoryEntityType, siblingSource.RepositoryEntityId.Value);
                        var targetKey = (siblingTarget.RepositoryEntityType, siblingTarget.RepositoryEntityId.Value);

                        if (nodesByEntity.TryGetValue(sourceKey, out var localNode)
                            && nodesByEntity.TryGetValue(targetKey, out var otherNode)
                            && localNode.C4DiagramNodeId == suggestion.AffectedEntityId)
                        {
                            targetNode = otherNode;
                            connectorLabel = connector.Label;
                            break;
                        }

                        // Covers the reverse direction, where the affected node was the target on
                        // the sibling; the proposed connector still starts at the affected node.
                        if (nodesByEntity.TryGetValue(targetKey, out localNode)
                            && nodesByEntity.TryGetValue(sourceKey, out otherNode)
                            && localNode.C4DiagramNodeId == suggestion.AffectedEntityId)
                        {
                            targetNode = otherNode;
                            connectorLabel = connector.Label;
                            break;
                        }
                    }

                    // Stops scanning further sibling diagrams once the first match is found.
                    if (targetNode != null)
                    {
                        break;
                    }
                }

                // Without a matching sibling connector there is no target to propose, so the
                // suggestion cannot be previewed.
                if (targetNode == null)
                {
                    return null;
                }

                // The target name falls back from display name to entity name to alias.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddConnector,
                    RuleId = suggestion.RuleId,
                    EntityName = suggestion.Title,
                    Description = suggestion.Description,
                    SourceNodeId = sourceNode?.C4DiagramNodeId ?? suggestion.AffectedEntityId,
                    TargetNodeId = targetNode.C4DiagramNodeId,
                    SourceNodeName = sourceNode?.DisplayName ?? sourceNode?.EntityName ?? suggestion.AffectedEntityName,
                    TargetNodeName = targetNode.DisplayName ?? targetNode.EntityName ?? targetNode.Alias,
                    ConnectorLabel = connectorLabel,
                };
            }

            case "C4-ADD-003":
            {
                // Unbounded nodes — AddBoundary.
                var unboundedCount = diagram.Nodes.Count(n => n.C4BoundaryAlias == null);
                // Counts nodes whose boundary alias is null, so an empty-string alias counts as
                // bounded; this case never returns null and ignores AffectedEntityId.
                return new C4DiagramAssistancePreviewDiffItem
                {
                    ActionType = C4DiagramAssistanceActionType.AddBoundary,
                    RuleId = suggestion.RuleId,
                    EntityName = "Suggested boundary",
                    Description = suggestion.Description,
                    UnboundedNodeCount = unboundedCount,
                };
            }

            default:
                return null;
        }
    }

    /// <summary>
    /// Computes static coverage cells for a diagram.
    /// </summary>
    public static List<C4DiagramAssistanceCoverageCell> ComputeCoverageCells(C4DiagramModel diagram)
    {
        // Cells are appended in a fixed order: node descriptions, boundary descriptions,
        // technology annotations, then connector labels; whitespace-only text counts as missing.
        var cells = new List<C4DiagramAssistanceCoverageCell>();

        foreach (var node in diagram.Nodes)
        {
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = node.Alias,
                ElementName = node.DisplayName ?? node.EntityName ?? node.Alias,
                RuleId = "C4-COV-001",
                IsCovered = !string.IsNullOrWhiteSpace(node.Description),
                Detail = string.IsNullOrWhiteSpace(node.Description) ? "Node has no description text." : null
            });
        }

        // Boundaries share rule C4-COV-001 with nodes, but their name comes only from DisplayName,
        // without the node fallbacks.
        foreach (var boundary in diagram.Boundaries)
        {
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = boundary.Alias,
                ElementName = boundary.DisplayName,
                RuleId = "C4-COV-001",
                IsCovered = !string.IsNullOrWhiteSpace(boundary.Description),
                Detail = string.IsNullOrWhiteSpace(boundary.Description) ? "Boundary has no description text." : null
            });
        }

        foreach (var node in diagram.Nodes)
        {
            // Only these four element kinds get a C4-COV-002 technology cell; nodes of any other
            // kind add nothing in this loop.
            if (node.C4ElementKind == C4ElementKind.SoftwareSystem
                || node.C4ElementKind == C4ElementKind.Container
                || node.C4ElementKind == C4ElementKind.ContainerInstance
                || node.C4ElementKind == C4ElementKind.Component)
            {
                cells.Add(new C4DiagramAssistanceCoverageCell
                {
                    ElementAlias = node.Alias,
                    ElementName = node.DisplayName ?? node.EntityName ?? node.Alias,
                    RuleId = "C4-COV-002",
                    IsCovered = !string.IsNullOrWhiteSpace(node.Technology),
                    Detail = string.IsNullOrWhiteSpace(node.Technology)
                        ? "Container or component node has no technology annotation."
                        : null
                });
            }
        }

        foreach (var connector in diagram.Connectors)
        {
            // An endpoint that is not found, or has no DisplayName, is shown as Node#id, e.g.
            // Node#7; unlike node cells this does not fall back to EntityName.
            var sourceNode = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.SourceC4DiagramNodeId);
            var sourceName = sourceNode?.DisplayName ?? $"Node#{connector.SourceC4DiagramNodeId}";
            var targetNode = diagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.TargetC4DiagramNodeId);
            var targetName = targetNode?.DisplayName ?? $"Node#{connector.TargetC4DiagramNodeId}";

            // The alias is synthesized from the connector id, e.g. id 12 gives "con_12", since
            // connectors have no alias of their own here.
            cells.Add(new C4DiagramAssistanceCoverageCell
            {
                ElementAlias = $"con_{connector.C4DiagramConnectorId}",
                ElementName = sourceName + " → " + targetName,
                RuleId = "C4-COV-004",
                IsCovered = !string.IsNullOrWhiteSpace(connector.Label),
                Detail = string.IsNullOrWhiteSpace(connector.Label)
                    ? "Connector has no label or description."
                    : null
            });
        }

        // The total is nodes + boundaries + nodes of the four technology kinds + connectors, e.g.
        // 2 nodes (one Container), 1 boundary and 1 connector give 5 cells.
        return cells;
    }
}
