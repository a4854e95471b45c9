/*
 * Helpers for persisting BizTalk topology graphs: working out an edge's runtime window from
 * timestamp properties, reading and parsing subscription-filter text, building lookup keys, and
 * creating Transport Contracts for message-type edges. The transport-contract sync walks each
 * eligible topology's inbound and outbound message-type edges and resolves or creates the message
 * type and service ids. It matches a repository endpoint through a per-log-agent cache, then
 * inserts a contract. Two instance fields persist across calls and are never cleared here:
 * _endPointsBySourceId caches endpoints per log agent, and _syncedTransportContractKeys holds the
 * contract keys already handled. Message-type resolution for connector edges caches its results in
 * the TopologyGenerationState passed by reference.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Order matters: ResolveFilterExpression returns the value of the first key here that holds
    /// non-whitespace text, so "FilterExpression" wins over "Filter", and so on down the list.
    /// </summary>
    private static readonly string[] SupportedFilterExpressionPropertyKeys = new[]
    {
        "FilterExpression",
        "Filter",
        "SubscriptionFilter",
        "SubscriptionExpression"
    };

    /// <summary>
    /// Matches exactly one equality clause, anchored at both ends. The property is either a
    /// bracketed name or dotted word characters, the operator is == or =, and the value is
    /// single-quoted with an optional N prefix and '' escapes, or double-quoted with "" escapes.
    /// For example "[BTS.ReceivePortName] == 'RP_In'" gives property "[BTS.ReceivePortName]" and
    /// value "'RP_In'", while "A = 'x' AND B = 'y'" does not match.
    /// </summary>
    private static readonly Regex SupportedFilterClauseRegex = new(
        @"^\s*(?<property>(?:\[[^\]]+\]|[\w\.]+))\s*(?<operator>==|=)\s*(?<value>N?'(?:[^']|'')*'|""(?:[^""]|"""")*"")\s*$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    private sealed partial record BizTalkSnapshotProvenance(
        string Source,
        string? EnvironmentIdentifier,
        IReadOnlyList<string> SelectedApplications,
        DateTimeOffset GeneratedAtUtc,
        bool RuntimeEvidenceContributed);

    /// <summary>
    /// Narrows the edge's runtime window to the span where the persisted edge evidence and both
    /// endpoint nodes overlap: the latest first-seen and the earliest last-seen. The third tuple
    /// item is null only when that intersection is valid.
    /// </summary>
    private static (DateTimeOffset? FirstSeenUtc, DateTimeOffset? LastSeenUtc, string? RuntimeDurationExplanation) ResolveRuntimeWindow(
        BizTalkTopologyEdgeDto edge,
        BizTalkTopologyNodeDto sourceNode,
        BizTalkTopologyNodeDto targetNode)
    {
        // For each node the Observed* key is tried first; the Runtime* key is used only when the
        // Observed* parse yields null.
        var sourceFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedFirstSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeFirstSeen");
        var sourceLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedLastSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeLastSeen");
        var targetFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedFirstSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeFirstSeen");
        var targetLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedLastSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeLastSeen");

        var persistedFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, RuntimeFlowFirstSeenPropertyKey);
        var persistedLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, RuntimeFlowLastSeenPropertyKey);

        var firstSeenCandidates = new List<DateTimeOffset>();
        var lastSeenCandidates = new List<DateTimeOffset>();

        BizTalkTopologyLabelHelper.AddIfHasValue(firstSeenCandidates, persistedFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(firstSeenCandidates, sourceFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(firstSeenCandidates, targetFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(lastSeenCandidates, persistedLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(lastSeenCandidates, sourceLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(lastSeenCandidates, targetLastSeen);

        // When either list is empty, the persisted edge values are returned as they are, possibly
        // null. A persisted first-seen can therefore come back alongside a null last-seen.
        if (firstSeenCandidates.Count == 0 || lastSeenCandidates.Count == 0)
        {
            return (persistedFirstSeen, persistedLastSeen, "Runtime duration could not be bounded from participant evidence.");
        }

        // Example: source first seen 10:00, target 10:05, and no persisted value give a lower
        // bound of 10:05. Last seen at 11:00 and 10:30 give an upper bound of 10:30, so the window
        // is 10:05–10:30.
        var observedLowerBound = firstSeenCandidates.Max();
        var observedUpperBound = lastSeenCandidates.Min();

        // Disjoint evidence, for example source 10:00–10:10 and target 10:20–10:30, gives a lower
        // bound of 10:20 above an upper bound of 10:10. The window then widens to the union,
        // 10:00–10:30, and carries an explanation.
        if (observedUpperBound < observedLowerBound)
        {
            return (
                firstSeenCandidates.Min(),
                lastSeenCandidates.Max(),
                "Runtime duration fell back to the broader observed window because participant evidence did not overlap.");
        }

        return (observedLowerBound, observedUpperBound, null);
    }

    /// <summary>
    /// Returns the trimmed text of the first supported key with a non-whitespace value. It returns
    /// null when the node has no properties or none of the keys holds text.
    /// </summary>
    private static string? ResolveFilterExpression(BizTalkTopologyNodeDto node)
    {
        var properties = node.Properties;
        if (properties == null || properties.Count == 0)
        {
            return null;
        }

        foreach (var propertyKey in SupportedFilterExpressionPropertyKeys)
        {
            var value = properties.GetValueOrDefault(propertyKey);
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// Expects a property name taken from a filter clause. Only the outer whitespace is trimmed
    /// before the brackets are stripped, so " [BTS.ReceivePortName] " becomes
    /// "BTS.RECEIVEPORTNAME", but "[ Name ]" keeps its inner spaces as " NAME ".
    /// </summary>
    private static string NormalizeFilterPropertyName(string propertyName)
    {
        return propertyName.Trim().TrimStart('[').TrimEnd(']').ToUpperInvariant();
    }

    /// <summary>
    /// Expects input already uppercased by NormalizeFilterPropertyName, because the case labels are
    /// compared exactly. Both BTS-prefixed and bare forms map to the same result.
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
                // The out values are filled only because the language requires it; callers must
                // rely on the false return, not on ReceivePort/Name.
                sourceKind = FilterSourceKind.ReceivePort;
                criterionKind = FilterCriterionKind.Name;
                return false;
        }
    }

    /// <summary>
    /// The N-prefixed form is checked before the plain single-quote form, because "N'x'" does not
    /// start with a quote and would otherwise be returned untouched. Example: N'O''Brien' becomes
    /// O'Brien, and "say ""hi""" becomes say "hi". Unquoted or unbalanced input comes back only
    /// trimmed.
    /// </summary>
    private static string UnquoteFilterValue(string quotedValue)
    {
        var trimmed = quotedValue.Trim();

        // A length of at least 3 allows the shortest form N'', which unquotes to an empty string.
        if (trimmed.Length >= 3
            && (trimmed.StartsWith("N'", StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith("n'", StringComparison.OrdinalIgnoreCase))
            && trimmed[^1] == '\'')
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

    /// <summary>
    /// The key is ordered, so A→B and B→A produce different keys ("A|B" and "B|A").
    /// </summary>
    private static string BuildConnectorPairKey(BizTalkTopologyEdgeDto edge)
    {
        return BuildConnectorPairKey(edge.SourceId, edge.TargetId);
    }

    private static string BuildConnectorPairKey(string sourceId, string targetId)
    {
        return $"{sourceId}|{targetId}";
    }

    /// <summary>
    /// Does nothing unless both the transport-contract and message-type managers are present. Each
    /// resolution failure skips a single edge quietly rather than stopping the sync.
    /// </summary>
    private async Task SyncTransportContractsAsync(
        IReadOnlyList<BizTalkTopologyGraphDto> topologies,
        Guid correlationId)
    {
        if (_transportContractManager == null || _messageTypeManager == null)
        {
            return;
        }

        foreach (var topology in topologies)
        {
            if (!IsRepositoryArtifactGenerationEnabled(topology))
            {
                continue;
            }

            // The log-agent id is used only for endpoint matching; service resolution below is
            // deliberately given null.
            var logAgentSourceId = ResolveLogAgentSourceId(topology);
            // Node ids that differ only in case collapse to their first node.
            var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var edge in topology.Edges)
            {
                // An inbound message-type edge runs from the message type to the endpoint, and an
                // outbound one runs from the endpoint to the message type. The two id assignments
                // below swap roles accordingly.
                var isInboundMessageType = string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase);
                var isOutboundMessageType = string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase);

                if (!isInboundMessageType && !isOutboundMessageType)
                {
                    continue;
                }

                var endpointNodeId = isInboundMessageType ? edge.TargetId : edge.SourceId;
                var messageTypeNodeId = isInboundMessageType ? edge.SourceId : edge.TargetId;

                // Edges whose ends are not nodes of this topology are skipped.
                if (!nodeById.TryGetValue(endpointNodeId, out var endpointNode)
                    || !nodeById.TryGetValue(messageTypeNodeId, out var messageTypeNode))
                {
                    continue;
                }

                // Artifact generation is passed as true because the topology already passed the
                // IsRepositoryArtifactGenerationEnabled check above.
                var messageTypeId = ResolveOrCreateMessageTypeId(messageTypeNode, isRepositoryArtifactGenerationEnabled: true);
                if (!messageTypeId.HasValue)
                {
                    continue;
                }

                var serviceId = await ResolveOrCreateBizTalkServiceIdAsync(endpointNode, logAgentSourceId: null, isRepositoryArtifactGenerationEnabled: true);
                if (!serviceId.HasValue)
                {
                    continue;
                }

                // May be null. The contract is then still created, with an empty endpoint list and
                // an endpoint id of 0 in the dedup key.
                var matchedEndPoint = MatchEndPoint(endpointNode, logAgentSourceId);

                UpsertTransportContract(
                    serviceId.Value,
                    messageTypeId.Value,
                    matchedEndPoint,
                    endpointNode,
                    messageTypeNode,
                    correlationId);
            }
        }
    }

    /// <summary>
    /// Reads the environment's log-agent id with invariant integer parsing and accepts positive
    /// values only. For example "12" gives 12, while "0", "-3", "abc" or a missing property give
    /// null.
    /// </summary>
    public static int? ResolveLogAgentSourceId(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(EnvironmentLogAgentSourceIdPropertyKey, out var value) == true
            && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var sourceId)
            && sourceId > 0)
        {
            return sourceId;
        }

        return null;
    }

    /// <summary>
    /// Returns null when there is no endpoint manager, no log-agent id, or the node yields a blank
    /// name or URI. Otherwise it looks the endpoint up by normalized identity key among that log
    /// agent's endpoints.
    /// </summary>
    private EndPoint? MatchEndPoint(BizTalkTopologyNodeDto endpointNode, int? logAgentSourceId)
    {
        if (_endPointManager == null || !logAgentSourceId.HasValue)
        {
            return null;
        }

        var (endpointName, endpointUri) = ResolveEndPointIdentity(endpointNode);
        if (string.IsNullOrWhiteSpace(endpointName) || string.IsNullOrWhiteSpace(endpointUri))
        {
            return null;
        }

        var endpointsBySource = LoadEndPointsForSource(logAgentSourceId.Value);

        return endpointsBySource.GetValueOrDefault(BuildEndPointIdentityKey(endpointName, endpointUri));
    }

    /// <summary>
    /// Receive locations are identified by their receive port name and Address. Send ports use
    /// their label and PrimaryAddress, or the literal "Dynamic URI" when the address is blank, so a
    /// send port always has a non-blank URI. Any other node type yields (null, null), which makes
    /// MatchEndPoint return null.
    /// </summary>
    public static (string? ServicePortName, string? Uri) ResolveEndPointIdentity(BizTalkTopologyNodeDto endpointNode)
    {
        var properties = endpointNode.Properties;

        if (string.Equals(endpointNode.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase))
        {
            return (properties?.GetValueOrDefault("ReceivePortName"), properties?.GetValueOrDefault("Address"));
        }

        if (string.Equals(endpointNode.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase))
        {
            var primaryAddress = properties?.GetValueOrDefault("PrimaryAddress");
            var effectiveUri = string.IsNullOrWhiteSpace(primaryAddress)
                ? "Dynamic URI"
                : primaryAddress;
            return (endpointNode.Label, effectiveUri);
        }

        return (null, null);
    }

    /// <summary>
    /// Each log agent's endpoints are queried once per service instance and then served from the
    /// cache. Empty results are cached as well, including when no endpoint manager exists, so
    /// endpoints added later are not seen by this instance.
    /// </summary>
    private Dictionary<string, EndPoint> LoadEndPointsForSource(int logAgentSourceId)
    {
        if (_endPointsBySourceId.TryGetValue(logAgentSourceId, out var cachedEndPoints))
        {
            return cachedEndPoints;
        }

        var endpointsBySource = new Dictionary<string, EndPoint>(StringComparer.Ordinal);

        if (_endPointManager != null)
        {
            // Only the LogAgent argument carries a value from this call; the rest are passed as
            // -1, empty or null.
            var endPoints = _endPointManager.GetAll(
                -1,
                -1,
                string.Empty,
                (Direction?)null,
                (EndPointType?)null,
                new LogAgent { LogAgentId = logAgentSourceId },
                (List<CustomMetaDataFilter>?)null,
                string.Empty,
                (string?)null,
                (int?)null);

            foreach (var endPoint in endPoints)
            {
                // Entries without an id, name or URI are dropped because the identity key needs
                // both name and URI, and the contract needs an id.
                if (endPoint?.EndPointId == null
                    || string.IsNullOrWhiteSpace(endPoint.Name)
                    || string.IsNullOrWhiteSpace(endPoint.URI))
                {
                    continue;
                }

                // When two endpoints normalize to the same key, the first one returned is kept.
                endpointsBySource.TryAdd(
                    BuildEndPointIdentityKey(endPoint.Name, endPoint.URI),
                    endPoint);
            }
        }

        _endPointsBySourceId[logAgentSourceId] = endpointsBySource;
        return endpointsBySource;
    }

    public static string BuildEndPointIdentityKey(string name, string uri)
    {
        return string.Concat(name.Trim().ToLowerInvariant(), "\u0001", uri.Trim().ToLowerInvariant());
    }

    /// <summary>
    /// Creates a contract only; an existing contract is never modified.
    /// </summary>
    private void UpsertTransportContract(
        int serviceId,
        int messageTypeId,
        EndPoint? endPoint,
        BizTalkTopologyNodeDto endpointNode,
        BizTalkTopologyNodeDto messageTypeNode,
        Guid correlationId)
    {
        if (_transportContractManager == null)
        {
            return;
        }

        var endPointId = endPoint?.EndPointId ?? 0;
        // The key is recorded before the repository check and before the insert, so a tuple whose
        // insert failed is not retried by this instance.
        if (!_syncedTransportContractKeys.Add((serviceId, messageTypeId, endPointId)))
        {
            return;
        }

        var transportContractName = BuildTransportContractName(endpointNode, endPoint, messageTypeNode);

        // Lookup is by generated name. Two different service, message type and endpoint tuples
        // that build the same name therefore share one contract, and the second creates nothing.
        var existing = _transportContractManager.GetByName(transportContractName);
        if (existing?.TransportContractId != null)
        {
            return;
        }

        // Create a TransportContract linking this MessageType to the Service + EndPoint
        var transportContract = new TransportContract
        {
            Name = transportContractName,
            Description = BuildTransportContractDescription(endpointNode, endPoint, messageTypeNode),
            Service = new Service { ServiceId = serviceId },
            MessageTypes = new List<MessageType> { new() { MessageTypeId = messageTypeId } },
            EndPoints = endPoint?.EndPointId != null
                ? new List<EndPoint> { new() { EndPointId = endPoint.EndPointId.Value } }
                : new List<EndPoint>()
        };

        // Insert failures are logged as warnings and swallowed so the remaining edges still sync.
        try
        {
            _transportContractManager.Insert(transportContract, correlationId);
            _logger.LogDebug(
                "Created Transport Contract '{Name}' on Service {ServiceId} (MessageTypeId={MessageTypeId}, EndPointId={EndPointId}).",
                transportContractName, serviceId, messageTypeId, endPoint?.EndPointId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "Failed to create Transport Contract '{Name}' on Service {ServiceId} (MessageTypeId={MessageTypeId}, EndPointId={EndPointId}).",
                transportContractName, serviceId, messageTypeId, endPoint?.EndPointId);
        }
    }

    /// <summary>
    /// Builds a human-readable Transport Contract name: "{EndpointName} - {MessageTypeName}".
    /// </summary>
    private static string BuildTransportContractName(
        BizTalkTopologyNodeDto endpointNode,
        EndPoint? endPoint,
        BizTalkTopologyNodeDto messageTypeNode)
    {
        // Only the port name is used here; the URI half of the identity is discarded.
        var (servicePortName, uri) = ResolveEndPointIdentity(endpointNode);
        // Preference order: the matched repository endpoint's name, then the node's port name or
        // send-port label, then the node label, then "Endpoint".
        var endpointName = endPoint?.Name ?? servicePortName ?? endpointNode.Label ?? "Endpoint";
        var messageTypeName = !string.IsNullOrWhiteSpace(messageTypeNode.Label)
            ? messageTypeNode.Label
            : (messageTypeNode.Properties?.GetValueOrDefault("MessageType") ?? "MessageType");

        var name = $"{endpointName} - {messageTypeName}";
        // Names are cut to their first 256 characters. A 300-character name keeps characters
        // 0–255, which can remove the message-type part entirely.
        return name.Length <= 256 ? name : name[..256];
    }

    /// <summary>
    /// Builds a Transport Contract description explaining auto-origin, message type, and endpoint.
    /// </summary>
    private static string BuildTransportContractDescription(
        BizTalkTopologyNodeDto endpointNode,
        EndPoint? endPoint,
        BizTalkTopologyNodeDto messageTypeNode)
    {
        // Unlike the name builder, this prefers the MessageType property over the label. The URI
        // prefers the matched endpoint, then the node's Address, then its PrimaryAddress, so the
        // "Dynamic URI" placeholder never appears here.
        var messageType = messageTypeNode.Properties?.GetValueOrDefault("MessageType")
                          ?? messageTypeNode.Label ?? "unknown";
        var endpointName = endPoint?.Name ?? endpointNode.Label ?? "unknown";
        var uri = endPoint?.URI
                  ?? endpointNode.Properties?.GetValueOrDefault("Address")
                  ?? endpointNode.Properties?.GetValueOrDefault("PrimaryAddress")
                  ?? "unknown";

        return $"Auto-generated by Gallerel from BizTalk topology generation. Message Type: {messageType}. Endpoint: {endpointName} ({uri}).";
    }

    /// <summary>
    /// Resolves the MessageType node for a connector edge and returns its
    /// repository-registered MessageTypeId.
    ///
    /// <para>Resolution order:</para>
    /// <list type="number">
    /// <item>The edge's explicit <c>MessageTypeNodeId</c> property.</item>
    /// <item>Directional fallback: the source node for <c>map-input</c> /
    /// <c>inbound-message-type</c>, the target node for <c>map-output</c> /
    /// <c>outbound-message-type</c>, otherwise whichever node of the edge
    /// is a MessageType.</item>
    /// </list>
    ///
    /// <para>Returns <c>null</c> when no MessageType node can be resolved.</para>
    /// </summary>
    private int? ResolveMessageTypeIdForEdge(
        BizTalkTopologyEdgeDto edge,
        ref TopologyGenerationState state)
    {
        // Without the node lookup, nothing can be resolved.
        if (state.topologyNodesById == null)
        {
            return null;
        }

        var messageTypeNodeId = edge.Properties?.GetValueOrDefault(MessageTypeNodeEdgePropertyKey);
        if (string.IsNullOrWhiteSpace(messageTypeNodeId))
        {
            if (string.Equals(edge.EdgeType, "map-input", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                messageTypeNodeId = edge.SourceId;
            }
            else if (string.Equals(edge.EdgeType, "map-output", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                messageTypeNodeId = edge.TargetId;
            }
            else
            {
                if (state.topologyNodesById.TryGetValue(edge.SourceId, out var srcNode)
                    && string.Equals(srcNode.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase))
                {
                    messageTypeNodeId = edge.SourceId;
                }
                else if (state.topologyNodesById.TryGetValue(edge.TargetId, out var tgtNode)
                         && string.Equals(tgtNode.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase))
                {
                    messageTypeNodeId = edge.TargetId;
                }
            }
        }

        if (string.IsNullOrWhiteSpace(messageTypeNodeId))
        {
            return null;
        }

        // Results are cached per node id in the generation state, including null results.
        // TryGetValue tells a cached null apart from an id not yet seen, so failed lookups are not
        // repeated.
        if (state.messageTypeIdByNodeId.TryGetValue(messageTypeNodeId, out var cached))
        {
            return cached;
        }

        if (!state.topologyNodesById.TryGetValue(messageTypeNodeId, out var messageTypeNode))
        {
            // An id that names no node is recorded as null so later edges pointing at it return
            // immediately.
            state.messageTypeIdByNodeId[messageTypeNodeId] = null;
            return null;
        }

        // The generation-state flag decides whether a missing message type may be created; the
        // transport-contract sync always passes true.
        var resolvedId = ResolveOrCreateMessageTypeId(
            messageTypeNode,
            state.generateGallerelRepositoryArtifacts);

        state.messageTypeIdByNodeId[messageTypeNodeId] = resolvedId;
        return resolvedId;
    }

    /// <summary>
    /// Defaults to 1 when the property is missing, blank or not an integer. Any parsed value,
    /// including 0 or a negative number, is returned unchanged; for example "2" gives 2 and "x"
    /// gives 1.
    /// </summary>
    internal static int ResolveConnectorDirection(BizTalkTopologyEdgeDto edge)
    {
        var rawValue = edge.Properties?.GetValueOrDefault(ConnectorDirectionPropertyKey);

        return string.IsNullOrWhiteSpace(rawValue) || !int.TryParse(
            rawValue,
            NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out var parsedDirection)
            ? 1
            : parsedDirection;
    }

    /// <summary>
    /// Appends a trimmed, case-insensitively-unique term onto the accumulator, skipping
    /// nulls, whitespace-only strings, and terms already present.
    /// </summary>
    private static void AppendTermIfPresent(string? value, ref TopologyTermsState state)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        var normalized = value.Trim();
        if (normalized.Length == 0)
        {
            return;
        }

        // The duplicate check is a linear case-insensitive scan, and the first spelling wins:
        // adding "Alpha" and then " ALPHA " leaves only "Alpha".
        if (!state.terms.Contains(normalized, StringComparer.OrdinalIgnoreCase))
        {
            state.terms.Add(normalized);
        }
    }

}
