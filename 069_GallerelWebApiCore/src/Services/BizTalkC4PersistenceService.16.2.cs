/*
 * Nested data types for the C4 persistence service: an immutable filter criterion and a per-edge
 * accumulator whose identity is fixed at construction while its counters and time range can be
 * updated in place.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Handles persistence of BizTalk-generated C4 diagram sets.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Being a record, two criteria with the same source kind, kind and Value compare equal, and
    /// Value compares case-sensitively.
    /// </summary>
    private sealed record FilterCriterion(FilterSourceKind SourceKind, FilterCriterionKind Kind, string Value);

    private sealed class DynamicRuntimeEdgeAccumulator
    {
        public DynamicRuntimeEdgeAccumulator(string sourceId, string targetId, string edgeType, int order, string action, string segment, string technology, string messageTypeKey, string messageTypeDisplay, long messageTypeCount)
        {
            SourceId = sourceId;
            TargetId = targetId;
            EdgeType = edgeType;
            Order = order;
            Action = action;
            Segment = segment;
            Technology = technology;
            MessageTypeKey = messageTypeKey;
            MessageTypeDisplay = messageTypeDisplay;
            MessageTypeCount = messageTypeCount;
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
        /// The only constructor-supplied value that can still be changed afterwards.
        /// </summary>
        public long MessageTypeCount { get; set; }

        /// <summary>
        /// This and the next three counters start at zero because the constructor never sets them.
        /// </summary>
        public long InstanceCount { get; set; }

        public long CompletedCount { get; set; }

        public long FailedCount { get; set; }

        public long ObservedCount { get; set; }

        /// <summary>
        /// FirstSeen and LastSeen stay null until a caller assigns them.
        /// </summary>
        public DateTimeOffset? FirstSeen { get; set; }

        public DateTimeOffset? LastSeen { get; set; }

        /// <summary>
        /// Case-insensitive, so "Timeout" and "timeout" are stored only once.
        /// </summary>
        public HashSet<string> SkipReasons { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
