/*
 * Collects the repository entities a C4 diagram shows, plus the entity its scope points to, as
 * suggestion candidates with each entity listed once, and builds sorted, de-duplicated lists of
 * other diagrams that back a suggestion. Candidate gathering calls TryGetScopeEntityKey, which
 * maps the numeric scope type through GetEntityTypeFromScopeEntityType. Supporting lists from
 * BuildSupportingDiagramReferences can be merged into a suggestion and turned into a message by
 * BuildSupportingDiagramSentence. The coverage accumulator only fills cells its row already has.
 */
namespace Gallerel.Libraries.Core;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Default implementation of <see cref="IC4DiagramAssistanceService"/>.
/// </summary>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
	/// <summary>
	/// Ordinal comparison means a rule id matches only with exactly the same case.
	/// </summary>
	private static readonly HashSet<string> SafeAddRuleIds = new(StringComparer.Ordinal) { "C4-ADD-001", "C4-ADD-002", "C4-ADD-003", "C4-ADD-004" };

	/// <summary>
	/// Runs lazily as an iterator, so nothing is read until a caller enumerates it. The first node
	/// for a given entity type and id supplies the label, falling back from display name to entity
	/// name to alias.
	/// </summary>
	private static IEnumerable<SuggestionEntityCandidate> GetEntityCandidates(C4DiagramModel diagram)
	{
		HashSet<(C4NodeEntityType EntityType, int EntityId)> seen = [];

		foreach (var node in diagram.Nodes)
		{
			// Nodes with no linked repository entity never become candidates.
			if (node.RepositoryEntityType == C4NodeEntityType.None || node.RepositoryEntityId is null)
				continue;

			var key = (node.RepositoryEntityType, node.RepositoryEntityId.Value);
			if (!seen.Add(key))
				continue;

			yield return new SuggestionEntityCandidate(
				diagram.C4DiagramId,
				node.RepositoryEntityType,
				node.RepositoryEntityId.Value,
				node.DisplayName ?? node.EntityName ?? node.Alias);
		}

		// The scope entity comes last and only when the diagram is not already showing it. For
		// example, with scope type 1 and id 7, a System node with id 7 adds nothing more.
		if (!TryGetScopeEntityKey(diagram, out var scopeEntityKey))
			yield break;

		var scopeKey = (scopeEntityKey.EntityType, scopeEntityKey.EntityId);
		if (!seen.Add(scopeKey))
			yield break;

		// With no scope name, the label becomes the type name plus "#7", or "Entity #7" when the
		// rules give no name for that type.
		yield return new SuggestionEntityCandidate(
			diagram.C4DiagramId,
			scopeEntityKey.EntityType,
			scopeEntityKey.EntityId,
			diagram.ScopeEntityName ?? $"{GetScopeEntityTypeName(diagram.ScopeEntityType ?? 0)} #{scopeEntityKey.EntityId}");
	}

	private static List<C4DiagramAssistanceDiagramReference> BuildSupportingDiagramReferences(IEnumerable<C4DiagramModel> diagrams)
	{
		// Keeps the first diagram per id, then sorts by diagram type and then by name, with
		// case-sensitive ordering.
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
				DiagramTypeName = C4DiagramHelper.GetDisplayName(diagram.DiagramType)
			})
			.ToList();
	}

	private static void MergeSupportingDiagramReferences(C4DiagramAssistanceSuggestion suggestion, IEnumerable<C4DiagramAssistanceDiagramReference> supportingDiagrams)
	{
		// Existing references come first in the concatenation, so they win over incoming ones with
		// the same diagram id.
		suggestion.SupportingDiagrams = suggestion.SupportingDiagrams
			.Concat(supportingDiagrams)
			.GroupBy(diagram => diagram.DiagramId)
			.Select(group => group.First())
			.OrderBy(diagram => diagram.DiagramType)
			.ThenBy(diagram => diagram.DiagramName, StringComparer.Ordinal)
			.ToList();
	}

	private static string BuildSupportingDiagramSentence(IReadOnlyList<C4DiagramAssistanceDiagramReference> supportingDiagrams, string fallbackMessage)
	{
		if (supportingDiagrams.Count == 0)
			return fallbackMessage;

		var diagramNames = supportingDiagrams
			.Select(diagram => $"'{diagram.DiagramName}'")
			.ToList();

		// With four names A, B, C and D, the message reads "Already represented in 'A', 'B', and 2
		// other diagrams in this set, but missing here."
		return diagramNames.Count switch
		{
			1 => $"Already represented in {diagramNames[0]}, but missing here.",
			2 => $"Already represented in {diagramNames[0]} and {diagramNames[1]}, but missing here.",
			_ => $"Already represented in {diagramNames[0]}, {diagramNames[1]}, and {diagramNames.Count - 2} other diagrams in this set, but missing here."
		};
	}

	private static bool TryGetScopeEntityKey(C4DiagramModel diagram, out ScopeEntityKey scopeEntityKey)
	{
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
		// Only 1 and 2 map to an entity type; null or any other value gives None, so no scope
		// candidate is produced.
		return scopeEntityType switch
		{
			1 => C4NodeEntityType.System,
			2 => C4NodeEntityType.Service,
			_ => C4NodeEntityType.None
		};
	}

	private static string GetScopeEntityTypeName(int scopeEntityType)
	{
		return C4ModelRules.ScopeEntityTypeName(scopeEntityType) ?? "Entity";
	}

	private sealed class ScopeCoverageRowAccumulator(C4DiagramSetScopeCoverageRow row)
	{
		public void AddDiagram(int levelKey, C4DiagramModel diagram)
		{
			// Levels missing from the row's cells are ignored rather than added.
			if (!row.Cells.TryGetValue(levelKey, out var cell))
				return;

			AddDiagramToCoverageCell(cell, diagram);
		}

		public C4DiagramSetScopeCoverageRow ToRow() => row;
	}

	private readonly record struct ScopeCoverageSeed(
		string Key,
		string Label,
		string ScopeDetails,
		string RowKind,
		int? ScopeEntityType,
		int? ScopeEntityId,
		string ScopeEntityName)
	{
	}

	private readonly record struct LandscapeScopeMember(
		string Key,
		string Label,
		int? ScopeEntityType,
		int? ScopeEntityId,
		string ScopeEntityName);

	public record SuppressionRecord(
		int C4DiagramSetId,
		int? C4DiagramId,
		int? RepositoryEntityType,
		int? RepositoryEntityId,
		string RuleId,
		string SuppressionTypeName,
		DateTime? ExpiresUtc,
		string? Reason,
		string? CreatedBy,
		DateTime Created,
		string? ChangedBy,
		DateTime Changed);

    /// <summary>
    /// Equality and copying treat the HashSet and List properties by reference. Copies of one
    /// coverage therefore share the same collections, and a member added through any copy is seen
    /// by all of them.
    /// </summary>
    private readonly record struct LandscapeBranchCoverage(
        string BranchKey,
        HashSet<string> MemberKeys,
        List<string> MemberLabels,
        List<LandscapeScopeMember> Members,
        ScopeCoverageSeed RowSeed) : IEquatable<LandscapeBranchCoverage>
    {
        public string BranchKey { get; init; } = BranchKey;
        public HashSet<string> MemberKeys { get; init; } = MemberKeys;
        public List<string> MemberLabels { get; init; } = MemberLabels;
        public List<LandscapeScopeMember> Members { get; init; } = Members;
        public ScopeCoverageSeed RowSeed { get; init; } = RowSeed;
    }

    /// <summary>
    /// Unlike SuggestionEntityCandidate, this key leaves out the diagram and the name, so the same
    /// entity coming from different diagrams compares equal.
    /// </summary>
    private readonly record struct ScopeEntityKey(C4NodeEntityType EntityType, int EntityId) : IEquatable<ScopeEntityKey>
    {
        public C4NodeEntityType EntityType { get; init; } = EntityType;

        public int EntityId { get; init; } = EntityId;
    }

    private readonly record struct SuggestionEntityCandidate(
        int DiagramId,
        C4NodeEntityType EntityType,
        int EntityId,
        string EntityName) : IEquatable<SuggestionEntityCandidate>
    {
        public int DiagramId { get; init; } = DiagramId;

        public C4NodeEntityType EntityType { get; init; } = EntityType;

        public int EntityId { get; init; } = EntityId;

        public string EntityName { get; init; } = EntityName;
    }

    /// <summary>
    /// A suggestion with what orders it (group, then sort entity) and the key that merges repeats;
    /// suppressions are matched against its sort entity.
    /// </summary>
    private sealed class RankedSuggestion(int group, C4DiagramAssistanceSuggestion suggestion, int? sortEntityType, int? sortEntityId, string? suggestionKey)
    {
        public int Group { get; } = group;
        public C4DiagramAssistanceSuggestion Suggestion { get; } = suggestion;
        public int? SortEntityId { get; } = sortEntityId;
        public string? SuggestionKey { get; } = suggestionKey;
        public int? EntityType { get; } = sortEntityType;
        public int? EntityId => SortEntityId;
    }
}
