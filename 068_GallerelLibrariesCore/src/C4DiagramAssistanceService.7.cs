/*
 * Declares the private value types the assistance service uses for landscape scope members, each
 * branch's coverage of those members, entity identity keys, suggestion candidates and ranked
 * suggestions. The record structs compare equal when all their properties match, so they can serve
 * as dictionary or set keys. The ranked suggestion class instead carries its own string key for
 * removing duplicates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Libraries.Abstracts;
using Gallerel.Libraries.Core.DataAccessLayer;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;
public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    private readonly partial record struct LandscapeScopeMember : IEquatable<LandscapeScopeMember>
    {
        public string Key { get; init; }

        public string Label { get; init; }

        public int? ScopeEntityType { get; init; }

        public int? ScopeEntityId { get; init; }

        public string ScopeEntityName { get; init; }
    }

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

    private sealed class RankedSuggestion(int rank, C4DiagramAssistanceSuggestion suggestion, int? entityType, int? entityId, string deduplicationKey = null)
    {
        public int Rank { get; } = rank;
        public C4DiagramAssistanceSuggestion Suggestion { get; } = suggestion;
        public int? EntityType { get; } = entityType;
        public int? EntityId { get; } = entityId;
        /// <summary>
        /// Only a null key is replaced, and in that case suggestion must not be null. For example,
        /// RuleId R1 with entity type 2 and id 15 gives R1:2:15. With both entity values null it
        /// gives R1::, so every entity-less suggestion of one rule shares a key.
        /// </summary>
        public string DeduplicationKey { get; } = deduplicationKey ?? $"{suggestion.RuleId}:{entityType}:{entityId}";
    }
}
