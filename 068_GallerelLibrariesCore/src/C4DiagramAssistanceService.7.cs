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
