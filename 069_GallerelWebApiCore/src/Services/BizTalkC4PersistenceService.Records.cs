/*
 * Declares private data carriers nested in BizTalkC4PersistenceService: positional records for a
 * saved diagram with its per-node maps, a directed service pair, an edge selection with its issue
 * strings, and a filter criterion, plus one mutable accumulator class. The records compare by
 * value, so equal field values make equal instances, usable as set members or dictionary keys. The
 * accumulator fixes its edge identity in the constructor and leaves counters, timestamps and skip
 * reasons open to later updates.
 */
namespace Gallerel.WebAPICore.Services
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Compression;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security;
    using System.Security.Claims;
    using System.Security.Cryptography;
    using System.Text.Json;
    using Dapper;
    using LazyCache;
    using Microsoft.Data.SqlClient;
    using Newtonsoft.Json;
    using Gallerel.Libraries.Authorization;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Common;
    using Gallerel.Libraries.SecretManagement;
    using Gallerel.WebApiCore.ApiControllers.Dtos;

    public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
    {
        /// <summary>
        /// Both dictionaries are keyed by topology node id, one giving an integer node id and the
        /// other a generation key string. Record equality compares these dictionaries by reference,
        /// not by contents. SubjectBoundaryId may be null.
        /// </summary>
        private sealed record PersistedBizTalkDiagram(
            Gallerel.Libraries.Model.Config.Types.C4DiagramType DiagramType,
            int DiagramId,
            string SubjectKey,
            Dictionary<string, int> NodeIdsByTopologyId,
            Dictionary<string, string> NodeGenerationKeysByTopologyId,
            int? SubjectBoundaryId);

        /// <summary>
        /// Direction matters: (1, 2) and (2, 1) are different values because equality compares each
        /// field in position.
        /// </summary>
        private sealed record ServiceRelationPair(int SourceServiceId, int TargetServiceId);

        /// <summary>
        /// The record's properties are init-only, but the two lists stay mutable after
        /// construction.
        /// </summary>
        private sealed record DynamicRuntimeEdgeSelectionResult(
            List<BizTalkTopologyEdgeDto> Edges,
            List<string> Issues);

        private sealed partial record BizTalkExternalPartyGroundingProvenance;

        /// <summary>
        /// Equality covers all three fields, so the same Value under a different source or kind is
        /// a distinct criterion.
        /// </summary>
        private sealed record FilterCriterion(
            FilterSourceKind SourceKind,
            FilterCriterionKind Kind,
            string Value);

        /// <summary>
        /// This is a class, not a record, so two accumulators with identical fields are still
        /// different objects.
        /// </summary>
        private sealed class DynamicRuntimeEdgeAccumulator
        {
            public DynamicRuntimeEdgeAccumulator(
                string sourceId,
                string targetId,
                string edgeType,
                int order,
                string action,
                string segment,
                string technology,
                string messageTypeKey,
                string messageTypeDisplay,
                long messageTypeCount)
            {
                this.SourceId = sourceId;
                this.TargetId = targetId;
                this.EdgeType = edgeType;
                this.Order = order;
                this.Action = action;
                this.Segment = segment;
                this.Technology = technology;
                this.MessageTypeKey = messageTypeKey;
                this.MessageTypeDisplay = messageTypeDisplay;
                this.MessageTypeCount = messageTypeCount;
            }

            public string SourceId { get; }

            public string TargetId { get; }

            public string EdgeType { get; }

            public int Order { get; }

            public string Action { get; }

            public string Segment { get; }

            public string Technology { get; }

            public string MessageTypeKey { get; }

            public string MessageTypeDisplay { get; }

            /// <summary>
            /// Unlike the other constructor values, MessageTypeCount has a setter, so it can change
            /// after construction.
            /// </summary>
            public long MessageTypeCount { get; set; }

            /// <summary>
            /// The constructor does not set this or the next three counters, so they start at zero.
            /// </summary>
            public long InstanceCount { get; set; }

            public long CompletedCount { get; set; }

            public long FailedCount { get; set; }

            public long ObservedCount { get; set; }

            /// <summary>
            /// FirstSeen and LastSeen stay null until a time is assigned.
            /// </summary>
            public DateTimeOffset? FirstSeen { get; set; }

            public DateTimeOffset? LastSeen { get; set; }

            /// <summary>
            /// The comparer is ordinal and ignores case, so "Timeout" and "timeout" are stored
            /// once. The set itself cannot be replaced, but its contents can grow.
            /// </summary>
            public HashSet<string> SkipReasons { get; } = new(StringComparer.OrdinalIgnoreCase);
        }
    }
}
