/*
 * Holds the private value types and the ranking wrapper that the C4 assistance service uses to
 * carry scope members, branch coverage, entity identities and suggestion candidates. The record
 * structs compare by value, so two keys or candidates with the same fields are equal.
 * RankedSuggestion pairs a suggestion with its rank, its optional entity, and a key that
 * identifies duplicates.
 */
using System.Text.Json;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Produces heuristic C4 Level 2 hierarchy suggestions.
/// </summary>
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    private readonly partial record struct LandscapeScopeMember
    {
        /// <summary>
        /// Every property is init-only, so a member's values cannot change after it is created.
        /// </summary>
        public string Key
        {
            get => acl;
            init => acl = value;
        }

        public string Label
        {
            get => acm;
            init => acm = value;
        }

        public int? ScopeEntityType
        {
            get => acn;
            init => acn = value;
        }

        public int? ScopeEntityId
        {
            get => aco;
            init => aco = value;
        }

        public string ScopeEntityName
        {
            get => acp;
            init => acp = value;
        }

        /// <summary>
        /// Supports positional deconstruction such as var (key, label, type, id, name) = member, in
        /// the same order as the properties.
        /// </summary>
        public void Deconstruct(out string Key, out string Label, out int? ScopeEntityType, out int? ScopeEntityId, out string ScopeEntityName)
        {
            Key = this.Key;
            Label = this.Label;
            ScopeEntityType = this.ScopeEntityType;
            ScopeEntityId = this.ScopeEntityId;
            ScopeEntityName = this.ScopeEntityName;
        }
    }

    /// <summary>
    /// The collections are references, so every copy of this struct shares the same set and lists.
    /// </summary>
    private readonly record struct LandscapeBranchCoverage(
        string BranchKey,
        HashSet<string> MemberKeys,
        List<string> MemberLabels,
        List<LandscapeScopeMember> Members,
        ScopeCoverageSeed RowSeed);

    /// <summary>
    /// Equality covers both fields, so the same id under a different entity type gives a different
    /// key.
    /// </summary>
    private readonly record struct ScopeEntityKey(C4NodeEntityType EntityType, int EntityId);

    private readonly record struct SuggestionEntityCandidate(int DiagramId, C4NodeEntityType EntityType, int EntityId, string EntityName);

    private sealed class RankedSuggestion
    {
        public int Rank { get; }

        public C4DiagramAssistanceSuggestion Suggestion { get; }

        public int? EntityType { get; }

        public int? EntityId { get; }

        public string DeduplicationKey { get; }

        public RankedSuggestion(int rank, C4DiagramAssistanceSuggestion suggestion, int? entityType, int? entityId, string deduplicationKey = null)
        {
            Rank = rank;
            Suggestion = suggestion;
            EntityType = entityType;
            EntityId = entityId;
            // With no key given, it is built from the rule id, entity type and entity id: rule
            // "R1", type 3 and id 42 give "R1:3:42". A null type and id give "R1::", because a
            // null nullable int interpolates as empty text.
            DeduplicationKey = deduplicationKey ?? $"{suggestion.RuleId}:{entityType}:{entityId}";
        }
    }
}
