/*
 * Builds and merges lists of other diagrams that reference an entity, turns such a list into a
 * readable sentence, and collects the repository entities one diagram points to through its nodes
 * and its scope. Reference lists are deduplicated by diagram id and sorted by type, then by
 * ordinal name, so repeated merges give a stable order. Numeric scope types map to entity types: 1
 * means system and 2 means service. The file also declares a suppression record, a coverage-row
 * accumulator that writes into an existing row's cells, and small value records for scope
 * coverage.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    private static void MergeSupportingDiagramReferences(
        C4DiagramAssistanceSuggestion suggestion,
        IEnumerable<C4DiagramAssistanceDiagramReference> supportingDiagrams)
    {
        // Existing references come first in the concatenation, so when a DiagramId repeats, the
        // entry already on the suggestion wins over the incoming one. The property is replaced
        // with a new list.
        suggestion.SupportingDiagrams = suggestion.SupportingDiagrams
            .Concat(supportingDiagrams)
            .GroupBy(diagram => diagram.DiagramId)
            .Select(group => group.First())
            .OrderBy(diagram => diagram.DiagramType)
            .ThenBy(diagram => diagram.DiagramName, StringComparer.Ordinal)
            .ToList();
    }

    private static List<C4DiagramAssistanceDiagramReference> BuildSupportingDiagramReferences(IEnumerable<C4DiagramModel> diagrams)
    {
        // Duplicate diagram ids keep their first occurrence. The type is stored both as its
        // integer value and as a display name, and sorting uses the enum's order.
        return diagrams
            .GroupBy(diagram => diagram.C4DiagramId)
            .Select(group => group.First())
            .OrderBy(diagram => diagram.DiagramType)
            .ThenBy(diagram => diagram.Name, StringComparer.Ordinal)
            .Select(diagram => new C4DiagramAssistanceDiagramReference
            {
                DiagramId = diagram.C4DiagramId,
                DiagramName = diagram.Name,
                DiagramType = (int)diagram.DiagramType,
                DiagramTypeName = C4DiagramHelper.GetDisplayName(diagram.DiagramType),
            })
            .ToList();
    }

    private static string BuildSupportingDiagramSentence(IReadOnlyList<C4DiagramAssistanceDiagramReference> supportingDiagrams, string fallbackMessage)
    {
        if (supportingDiagrams.Count == 0)
        {
            return fallbackMessage;
        }

        var supportingDiagramNames = supportingDiagrams
            .Select(diagram => $"'{diagram.DiagramName}'")
            .ToList();

        // With 'A', 'B' and 'C' this gives "Already represented in 'A', 'B', and 1 other diagrams
        // in this set, but missing here."
        return supportingDiagramNames.Count switch
        {
            1 => $"Already represented in {supportingDiagramNames[0]}, but missing here.",
            2 => $"Already represented in {supportingDiagramNames[0]} and {supportingDiagramNames[1]}, but missing here.",
            _ => $"Already represented in {supportingDiagramNames[0]}, {supportingDiagramNames[1]}, and {supportingDiagramNames.Count - 2} other diagrams in this set, but missing here.",
        };
    }

    private static IEnumerable<SuggestionEntityCandidate> GetEntityCandidates(C4DiagramModel diagram)
    {
        // Keyed on entity type plus id, so a node and the scope that point to the same entity
        // yield a single candidate.
        var seen = new HashSet<(C4NodeEntityType EntityType, int EntityId)>();

        foreach (var node in diagram.Nodes)
        {
            // Nodes not linked to a repository entity give no candidate.
            if (node.RepositoryEntityType == C4NodeEntityType.None || node.RepositoryEntityId is null)
            {
                continue;
            }

            var key = (node.RepositoryEntityType, node.RepositoryEntityId.Value);
            if (!seen.Add(key))
            {
                continue;
            }

            // The label falls back from display name to entity name to alias.
            yield return new SuggestionEntityCandidate(
                diagram.C4DiagramId,
                node.RepositoryEntityType,
                node.RepositoryEntityId.Value,
                node.DisplayName ?? node.EntityName ?? node.Alias);
        }

        if (!TryGetScopeEntityKey(diagram, out var scopeEntityKey))
        {
            yield break;
        }

        var scopeKeyTuple = (scopeEntityKey.EntityType, scopeEntityKey.EntityId);

        // The scope entity is skipped if a node already produced it.
        if (!seen.Add(scopeKeyTuple))
        {
            yield break;
        }

        yield return new SuggestionEntityCandidate(
            diagram.C4DiagramId,
            scopeEntityKey.EntityType,
            scopeEntityKey.EntityId,
            diagram.ScopeEntityName ?? $"{GetScopeEntityTypeName(diagram.ScopeEntityType ?? 0)} #{scopeEntityKey.EntityId}");
    }

    private static bool TryGetScopeEntityKey(C4DiagramModel diagram, out ScopeEntityKey scopeEntityKey)
    {
        // Any scope type other than 1 or 2 maps to None. A key is therefore produced only for
        // those two types, and only when an id is present.
        var entityType = GetEntityTypeFromScopeEntityType(diagram.ScopeEntityType);
        if (entityType == C4NodeEntityType.None || diagram.ScopeEntityId is null)
        {
            scopeEntityKey = default;
            return false;
        }

        scopeEntityKey = new ScopeEntityKey(entityType, diagram.ScopeEntityId.Value);
        return true;
    }

    private static C4NodeEntityType GetEntityTypeFromScopeEntityType(int? scopeEntityType)
    {
        return scopeEntityType switch
        {
            1 => C4NodeEntityType.System,
            2 => C4NodeEntityType.Service,
            _ => C4NodeEntityType.None,
        };
    }

    private static string GetScopeEntityTypeName(int scopeEntityType)
    {
        return scopeEntityType switch
        {
            1 => "System",
            2 => "Service",
            _ => "Entity",
        };
    }

    /// <summary>
    /// Uses the default string comparer, so membership checks are case-sensitive.
    /// </summary>
    private static readonly HashSet<string> SafeAddRuleIds = new()
    {
        "C4-ADD-001",
        "C4-ADD-002",
        "C4-ADD-003",
        "C4-ADD-004",
    };

    /// <summary>
    /// A positional record, so equality compares all twelve values, including the audit fields.
    /// </summary>
    public record SuppressionRecord(
        int C4DiagramSetId,
        int? C4DiagramId,
        int? RepositoryEntityType,
        int? RepositoryEntityId,
        string RuleId,
        string SuppressionTypeName,
        DateTime? ExpiresUtc,
        string Reason,
        string CreatedBy,
        DateTime Created,
        string ChangedBy,
        DateTime Changed);


    private sealed class ScopeCoverageRowAccumulator
    {
        private readonly C4DiagramSetScopeCoverageRow _row;

        public ScopeCoverageRowAccumulator(C4DiagramSetScopeCoverageRow row)
        {
            _row = row;
        }

        public void AddDiagram(int levelKey, C4DiagramModel diagram)
        {
            // Level keys with no pre-created cell are ignored silently, so the row's cells must be
            // set up before diagrams are added.
            if (!_row.Cells.TryGetValue(levelKey, out var cell))
            {
                return;
            }

            AddDiagramToCoverageCell(cell, diagram);
        }

        public C4DiagramSetScopeCoverageRow ToRow()
        {
            // Returns the same row instance that was wrapped, not a copy.
            return _row;
        }
    }

    private readonly record struct ScopeCoverageSeed(
        string Key,
        string Label,
        string ScopeDetails,
        string RowKind,
        int? ScopeEntityType,
        int? ScopeEntityId,
        string? ScopeEntityName);

    private readonly partial record struct LandscapeScopeMember(
        string Key,
        string Label,
        int? ScopeEntityType,
        int? ScopeEntityId,
        string? ScopeEntityName);
}
