/*
 * Turns topology graph edges and nodes into runtime-flow edge data and transport contracts.
 * BuildRuntimeFlowEdge writes an accumulated bucket into invariant-culture string properties and a
 * " | "-joined label. ResolveRuntimeMessageType and ResolveRuntimeWindow read those same property
 * keys and label wording back, together with node properties, so the writer and the readers must
 * agree on both. GetDynamicEdgeOrder ranks edges by their place in the flow, and the filter
 * helpers normalise, map and unquote filter terms. SyncTransportContractsAsync walks message-type
 * edges, matches each endpoint to a stored End Point through the topology's log-agent source, and
 * resolves or creates the ids a contract needs.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    #region Private Methods

    private static BizTalkTopologyEdgeDto BuildRuntimeFlowEdge(DynamicRuntimeEdgeAccumulator bucket)
    {
        // The dictionary ignores key case, so lookups by any casing of a key hit the same entry.
        // Counts are written in invariant culture so they read back the same on any locale. Skip
        // reasons are sorted, so the same set of reasons always gives the same text whatever order
        // they were added in. No reasons gives an empty string, and the key is still present.
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [RuntimeFlowActionPropertyKey] = bucket.Action,
            [RuntimeFlowSegmentPropertyKey] = bucket.Segment,
            [RuntimeFlowTechnologyPropertyKey] = bucket.Technology ?? string.Empty,
            [RuntimeFlowInstanceCountPropertyKey] = bucket.InstanceCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowCompletedCountPropertyKey] = bucket.CompletedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowFailedCountPropertyKey] = bucket.FailedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowObservedCountPropertyKey] = bucket.ObservedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowMessageTypePropertyKey] = bucket.MessageTypeKey,
            [RuntimeFlowMessageTypeDisplayPropertyKey] = bucket.MessageTypeDisplay ?? string.Empty,
            [RuntimeFlowMessageTypeCountPropertyKey] = bucket.MessageTypeCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowSkipReasonPropertyKey] = bucket.SkipReasons.Count == 0
                ? string.Empty
                : string.Join("; ", bucket.SkipReasons.OrderBy(reason => reason, StringComparer.OrdinalIgnoreCase))
        };

        // Timestamps are written only when known, in the "O" round-trip format, which keeps the
        // offset and full precision for ResolveRuntimeWindow to parse back.
        if (bucket.FirstSeen.HasValue)
        {
            properties[RuntimeFlowFirstSeenPropertyKey] = bucket.FirstSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.LastSeen.HasValue)
        {
            properties[RuntimeFlowLastSeenPropertyKey] = bucket.LastSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.FirstSeen.HasValue && bucket.LastSeen.HasValue)
        {
            var duration = bucket.LastSeen.Value - bucket.FirstSeen.Value;
            // The cast truncates toward zero and Math.Max clamps a reversed window to zero. For
            // example, 90.9 s gives "90", and LastSeen 5.5 s before FirstSeen gives -5, which
            // becomes "0". The summary on the next line is still built from the unclamped
            // duration.
            properties[RuntimeFlowDurationSecondsPropertyKey] = Math.Max(0, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            properties[RuntimeFlowDurationSummaryPropertyKey] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        // Parts are added in a fixed order and only when non-zero or non-blank. For example,
        // Action "Receive", technology FILE, 3 instances, 2 completed and 1 failed gives "Receive
        // | transport FILE | 3 instance(s) | 2 completed | 1 failed/terminated".
        var labelParts = new List<string>
        {
            bucket.Action
        };

        if (!string.IsNullOrWhiteSpace(bucket.Technology))
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"transport {bucket.Technology}"));
        }

        if (bucket.InstanceCount > 0)
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.InstanceCount} instance(s)"));
        }

        if (bucket.CompletedCount > 0)
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.CompletedCount} completed"));
        }

        if (bucket.FailedCount > 0)
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.FailedCount} failed/terminated"));
        }

        if (!string.IsNullOrWhiteSpace(bucket.MessageTypeDisplay))
        {
            // ResolveRuntimeMessageType looks for the "message type " prefix in labels, so
            // changing this wording breaks that fallback.
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"message type {BizTalkTopologyLabelHelper.FormatMessageType(bucket.MessageTypeDisplay, bucket.MessageTypeCount)}"));
        }

        if (bucket.ObservedCount > 0)
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.ObservedCount} logpoint(s)"));
        }

        // The summary exists only when both timestamps were known, so an open-ended window adds no
        // duration part.
        if (properties.TryGetValue(RuntimeFlowDurationSummaryPropertyKey, out var durationSummary) && !string.IsNullOrWhiteSpace(durationSummary))
        {
            labelParts.Add(string.Create(CultureInfo.InvariantCulture, $"duration {durationSummary}"));
        }

        return new BizTalkTopologyEdgeDto
        {
            SourceId = bucket.SourceId,
            TargetId = bucket.TargetId,
            EdgeType = bucket.EdgeType,
            Label = string.Join(" | ", labelParts),
            Technology = bucket.Technology,
            Properties = properties
        };
    }

    /// <summary>
    /// Ranks follow the flow from an external endpoint through receive, processing and send, back
    /// out to an external endpoint. Unknown node ids give an empty node type, and unlisted pairs
    /// rank 99, so they sort after every staged edge. The string patterns match ordinally, so node
    /// types must match exactly, including case. Several pairs share rank 2 or 3.
    /// </summary>
    private static int GetDynamicEdgeOrder(
        BizTalkTopologyEdgeDto edge,
        IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById)
    {
        var sourceNodeType = nodeById.TryGetValue(edge.SourceId, out var sourceNode) ? sourceNode.NodeType : string.Empty;
        var targetNodeType = nodeById.TryGetValue(edge.TargetId, out var targetNode) ? targetNode.NodeType : string.Empty;

        return (sourceNodeType, targetNodeType) switch
        {
            ("ExternalEndpoint", "ReceiveLocation") => 0,
            ("ReceiveLocation", "ReceivePort") => 1,
            ("ReceiveLocation", "Orchestration") => 2,
            ("ReceiveLocation", "DtaService") => 2,
            ("ReceivePort", "Orchestration") => 2,
            ("ReceivePort", "DtaService") => 2,
            ("ReceiveLocation", "SendPortGroup") => 3,
            ("ReceiveLocation", "SendPort") => 3,
            ("ReceivePort", "SendPortGroup") => 3,
            ("ReceivePort", "SendPort") => 3,
            ("Orchestration", "SendPortGroup") => 3,
            ("Orchestration", "SendPort") => 3,
            ("SendPortGroup", "SendPort") => 4,
            ("SendPort", "ExternalEndpoint") => 5,
            _ => 99
        };
    }

    /// <summary>
    /// The display value is picked in this order: the edge's display property, then its
    /// message-type key property, then the text after "message type " in the label, then the target
    /// node's observed default, then the source node's. The key is normalised from whichever
    /// display won. The count comes from the edge property. Only when that yields 0 and the label
    /// supplied a value is a trailing count parsed from the label text, such as the one
    /// FormatMessageType appended when the edge was built.
    /// </summary>
    private static (string? MessageTypeKey, string? MessageTypeDisplay, long MessageTypeCount) ResolveRuntimeMessageType(
        BizTalkTopologyEdgeDto edge,
        BizTalkTopologyNodeDto sourceNode,
        BizTalkTopologyNodeDto targetNode)
    {
        var edgeDisplay = BizTalkTopologyLabelHelper.FirstNonBlank(new[]
        {
            edge.Properties?.GetValueOrDefault(RuntimeFlowMessageTypeDisplayPropertyKey),
            edge.Properties?.GetValueOrDefault(RuntimeFlowMessageTypePropertyKey)
        });
        var labelDisplay = BizTalkTopologyLabelHelper.TryExtractLabelValue(edge.Label, "message type ");
        var nodeDisplay = BizTalkTopologyLabelHelper.FirstNonBlank(new[]
        {
            targetNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType"),
            sourceNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType")
        });
        var display = BizTalkTopologyLabelHelper.FirstNonBlank(new[] { edgeDisplay, labelDisplay, nodeDisplay });
        var key = BizTalkTopologyLabelHelper.NormalizeMessageTypeKey(display);
        var count = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, RuntimeFlowMessageTypeCountPropertyKey);
        if (count == 0 && !string.IsNullOrWhiteSpace(labelDisplay))
        {
            count = BizTalkTopologyLabelHelper.TryExtractTrailingCount(labelDisplay);
        }

        return (key, display, count);
    }

    /// <summary>
    /// Each participant prefers its Observed timestamps over its Runtime ones. The window is the
    /// overlap of all known ranges: the latest first-seen and the earliest last-seen. For example,
    /// edge 10:00–10:30, source 10:05–10:40 and a target with no times give 10:05–10:30 with no
    /// skip reason.
    /// </summary>
    private static (DateTimeOffset? FirstSeen, DateTimeOffset? LastSeen, string? SkipReason) ResolveRuntimeWindow(
        BizTalkTopologyEdgeDto edge,
        BizTalkTopologyNodeDto sourceNode,
        BizTalkTopologyNodeDto targetNode)
    {
        var sourceFirstSeen =
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedFirstSeen") ??
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeFirstSeen");
        var sourceLastSeen =
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedLastSeen") ??
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeLastSeen");
        var targetFirstSeen =
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedFirstSeen") ??
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeFirstSeen");
        var targetLastSeen =
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedLastSeen") ??
            BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeLastSeen");
        var edgeFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, RuntimeFlowFirstSeenPropertyKey);
        var edgeLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, RuntimeFlowLastSeenPropertyKey);

        var lowerCandidates = new List<DateTimeOffset>();
        var upperCandidates = new List<DateTimeOffset>();
        BizTalkTopologyLabelHelper.AddIfHasValue(lowerCandidates, edgeFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(lowerCandidates, sourceFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(lowerCandidates, targetFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(upperCandidates, edgeLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(upperCandidates, sourceLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(upperCandidates, targetLastSeen);

        // If either bound has no evidence, the edge's own timestamps are returned as they are,
        // possibly null, along with a reason.
        if (lowerCandidates.Count == 0 || upperCandidates.Count == 0)
        {
            return (edgeFirstSeen, edgeLastSeen, "Runtime duration could not be bounded from participant evidence.");
        }

        var participantFirstSeen = lowerCandidates.Max();
        var participantLastSeen = upperCandidates.Min();

        // Ranges that do not overlap fall back to their union. For example, source 10:00–10:10 and
        // target 10:20–10:30 give a latest start of 10:20, after the earliest end of 10:10, so the
        // result is 10:00–10:30 with a reason.
        if (participantLastSeen < participantFirstSeen)
        {
            return (
                lowerCandidates.Min(),
                upperCandidates.Max(),
                "Runtime duration fell back to the broader observed window because participant evidence did not overlap.");
        }

        return (participantFirstSeen, participantLastSeen, null);
    }

    /// <summary>
    /// The first non-blank value in SupportedFilterExpressionPropertyKeys order wins and is
    /// returned trimmed. Null or empty properties, or all-blank values, give null.
    /// </summary>
    private static string? ResolveFilterExpression(BizTalkTopologyNodeDto node)
    {
        var properties = node.Properties;
        if (properties == null || properties.Count == 0)
        {
            return null;
        }

        foreach (var key in SupportedFilterExpressionPropertyKeys)
        {
            var value = properties.GetValueOrDefault(key);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// For example, " [BTS.ReceivePortName] " becomes "BTS.RECEIVEPORTNAME", the upper-case form
    /// that TryMapFilterProperty's cases expect. Every leading '[' and trailing ']' is removed, not
    /// just one.
    /// </summary>
    private static string NormalizeFilterPropertyName(string propertyName)
    {
        return propertyName
            .Trim()
            .TrimStart('[')
            .TrimEnd(']')
            .ToUpperInvariant();
    }

    /// <summary>
    /// Cases match exact upper-case text, so names must pass through NormalizeFilterPropertyName
    /// first. The default branch assigns the out values only because C# requires it, so callers
    /// should ignore them when false comes back.
    /// </summary>
    private static bool TryMapFilterProperty(
        string propertyName,
        out FilterSourceKind sourceKind,
        out FilterCriterionKind criterionKind)
    {
        switch (propertyName)
        {
            case "BTS.RECEIVEPORTNAME":
            case "RECEIVEPORTNAME":
                sourceKind = FilterSourceKind.ReceivePort;
                criterionKind = FilterCriterionKind.Name;
                return true;

            case "BTS.RECEIVEPORTTYPE":
            case "RECEIVEPORTTYPE":
                sourceKind = FilterSourceKind.ReceivePort;
                criterionKind = FilterCriterionKind.Type;
                return true;

            case "BTS.SERVICENAME":
            case "SERVICENAME":
            case "ORCHESTRATIONNAME":
                sourceKind = FilterSourceKind.Orchestration;
                criterionKind = FilterCriterionKind.Name;
                return true;

            case "BTS.SERVICETYPE":
            case "SERVICETYPE":
            case "ORCHESTRATIONTYPE":
            case "FULLNAME":
                sourceKind = FilterSourceKind.Orchestration;
                criterionKind = FilterCriterionKind.Type;
                return true;

            default:
                sourceKind = FilterSourceKind.ReceivePort;
                criterionKind = FilterCriterionKind.Name;
                return false;
        }
    }

    /// <summary>
    /// Examples: "N'O''Brien'" gives O'Brien, "'abc'" gives abc, and "\"a\"\"b\"" gives a"b.
    /// Doubled quotes inside are collapsed back to one. The length checks stop "N'" or a lone quote
    /// from being sliced, and "N''" yields an empty string. Text with no matching quotes comes back
    /// trimmed but otherwise unchanged.
    /// </summary>
    private static string UnquoteFilterValue(string quotedValue)
    {
        var trimmed = quotedValue.Trim();

        if (trimmed.Length >= 3 &&
            (trimmed.StartsWith("N'", StringComparison.OrdinalIgnoreCase) || trimmed.StartsWith("n'", StringComparison.OrdinalIgnoreCase)) &&
            trimmed.EndsWith('\''))
        {
            return trimmed[2..^1].Replace("''", "'", StringComparison.Ordinal);
        }

        if (trimmed.Length >= 2 && trimmed[0] == '\'' && trimmed[^1] == '\'')
        {
            return trimmed[1..^1].Replace("''", "'", StringComparison.Ordinal);
        }

        if (trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[^1] == '"')
        {
            return trimmed[1..^1].Replace("\"\"", "\"", StringComparison.Ordinal);
        }

        return trimmed;
    }

    private static string BuildConnectorPairKey(BizTalkTopologyEdgeDto edge)
    {
        return BuildConnectorPairKey(edge.SourceId, edge.TargetId);
    }

    /// <summary>
    /// The key is "source|target" with ids kept as given, so two edges between the same nodes
    /// produce the same key.
    /// </summary>
    private static string BuildConnectorPairKey(string sourceId, string targetId)
    {
        return $"{sourceId}|{targetId}";
    }

    /// <summary>
    /// Does nothing when either manager is absent, and skips topologies whose repository artifact
    /// generation is off.
    /// </summary>
    private async System.Threading.Tasks.Task SyncTransportContractsAsync(
        IReadOnlyList<BizTalkTopologyGraphDto> topologies,
        Guid correlationId)
    {
        if (_transportContractManager == null || _messageTypeManager == null)
        {
            return;
        }

        var written = 0;

        foreach (var topology in topologies)
        {
            if (!IsRepositoryArtifactGenerationEnabled(topology))
            {
                continue;
            }

            var logAgentSourceId = ResolveLogAgentSourceId(topology);
            // Node ids that differ only in case collapse to their first node.
            var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var edge in topology.Edges)
            {
                var inbound = string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase);
                var outbound = string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase);
                if (!inbound && !outbound)
                {
                    continue;
                }

                // Inbound edges run from the message type to the endpoint, and outbound edges from
                // the endpoint to the message type. For example, an inbound edge MT1→RL1 gives
                // endpoint RL1 and message type MT1.
                var endpointId = inbound ? edge.TargetId : edge.SourceId;
                var messageTypeId = inbound ? edge.SourceId : edge.TargetId;
                if (!nodeById.TryGetValue(endpointId, out var endpointNode) ||
                    !nodeById.TryGetValue(messageTypeId, out var messageTypeNode))
                {
                    continue;
                }

                // A topology with no valid log-agent source matches no End Point, so each of its
                // message-type edges is logged at debug level and skipped.
                var endPoint = MatchEndPoint(endpointNode, logAgentSourceId);
                if (endPoint?.EndPointId is not { } endPointId)
                {
                    _logger.LogDebug("No End Point matches '{EndPoint}'; its Service gets no Transport Contract.", endpointNode.Label);
                    continue;
                }

                if (ResolveOrCreateMessageTypeId(messageTypeNode, true) is not { } messageTypeDbId)
                {
                    continue;
                }

                if (await ResolveOrCreateBizTalkServiceIdAsync(endpointNode, null, true) is not { } serviceId)
                {
                    continue;
                }

                // Only contracts that CompleteTransportContract reports as written are counted.
                if (CompleteTransportContract(serviceId, messageTypeDbId, endPoint, endPointId, endpointNode, messageTypeNode, correlationId))
                {
                    written++;
                }
            }
        }

        if (written > 0)
        {
            // The cache is invalidated once after the whole pass, and only when at least one
            // contract was written.
            _serviceManager?.InvalidateCache();
        }
    }

    /// <summary>
    /// Reads the log-agent source a topology was captured for, stamped on its root.
    /// Null when the topology carries no valid stamp.
    /// </summary>
    public static int? ResolveLogAgentSourceId(BizTalkTopologyGraphDto topology)
    {
        // Only a positive integer in invariant format is accepted. A missing key, "0", "-3" or
        // "abc" all give null.
        return topology.Properties?.TryGetValue(EnvironmentLogAgentSourceIdPropertyKey, out var raw) == true
            && int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
            && parsed > 0
                ? parsed
                : null;
    }

    /// <summary>
    /// Finds the End Point a topology endpoint corresponds to.
    /// </summary>
    private EndPoint MatchEndPoint(BizTalkTopologyNodeDto endpointNode, int? logAgentSourceId)
    {
        if (logAgentSourceId is not { } sourceId)
        {
            return null;
        }

        var (host, identity) = ResolveEndPointIdentity(endpointNode);
        if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(identity))
        {
            return null;
        }

        // The lookup uses the End Points loaded for this source, keyed by the same
        // host-and-identity key; no entry gives null.
        return LoadEndPointsForSource(sourceId)
            .GetValueOrDefault(BuildEndPointIdentityKey(host, identity));
    }

    /// <summary>
    /// For a receive location, the host is its receive port name and the identity is its address.
    /// For a send port, the host is the node label and the identity is PrimaryAddress, or the
    /// literal "Dynamic URI" when that is blank, so a send port without an address still gets a
    /// key. Any other node type gives nulls, which MatchEndPoint treats as no match.
    /// </summary>
    public static (string Host, string Identity) ResolveEndPointIdentity(BizTalkTopologyNodeDto endpointNode)
    {
        var properties = endpointNode.Properties;

        if (string.Equals(endpointNode.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase))
        {
            return (
                properties?.GetValueOrDefault("ReceivePortName"),
                properties?.GetValueOrDefault("Address"));
        }

        if (string.Equals(endpointNode.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase))
        {
            var uri = properties?.GetValueOrDefault("PrimaryAddress");
            return (
                endpointNode.Label,
                string.IsNullOrWhiteSpace(uri) ? "Dynamic URI" : uri);
        }

        return (null, null);
    }

    #endregion
}
