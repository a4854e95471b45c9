/*
 * Derives extra diagram edges from a deployment topology graph, and finds the source nodes behind
 * an outbound port's subscription filter. BuildComponentMessageTypeFlowConnectors indexes the
 * graph's typed edges into lookup maps. It then picks receive-side and send-side counterparts for
 * each map key and emits deduplicated two-hop edges through shared middle nodes. Filter resolution
 * runs in two stages: TryParseSupportedFilterExpression turns a flat AND-only expression into
 * criteria, then TryResolveFilterSources narrows ReceivePort or Orchestration nodes with
 * MatchesFilterCriterion until each source kind has exactly one node. Every failure returns false
 * with a message, which LogFilterResolutionIssue writes through _logger at a level set by
 * isAmbiguous.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

using Dapper;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns only new edges of type component-messagetype-flow; the topology is only read, its
    /// existing edges are not copied into the result, and a graph with no matching edges yields an
    /// empty list.
    /// </summary>
    private static List<BizTalkTopologyEdgeDto> BuildComponentMessageTypeFlowConnectors(
        BizTalkTopologyGraphDto topology)
    {
        // Node ids that differ only in case collapse to their first node; this dictionary is
        // used only to check that every endpoint of a synthesized edge exists.
        var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        // Keyed by the target of each has-receive-location edge, with the edge's source as the
        // value; a second edge into the same target overwrites the first.
        var receivePortByLocation = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // Each list map below keys on one end of its edge type: inbound-message-type by source,
        // outbound-message-type by target, map-input, receiveport-map and sendport-map by target,
        // and map-output by source. Values keep duplicates in edge order.
        var locationsByInboundMessageType = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var sendPortsByOutboundMessageType = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var inboundCommandsByMapNode = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var outboundCommandsByMapNode = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var receivePortCommandsByMapNode = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var sendPortCommandsByMapNode = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        // Each edge lands in at most one map; edge types compare case-insensitively and any other
        // type is ignored.
        foreach (var edge in topology.Edges)
        {
            if (string.Equals(edge.EdgeType, "has-receive-location", StringComparison.OrdinalIgnoreCase))
            {
                receivePortByLocation[edge.TargetId] = edge.SourceId;
                continue;
            }

            if (string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(locationsByInboundMessageType, edge.SourceId, edge.TargetId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(sendPortsByOutboundMessageType, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "map-input", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(inboundCommandsByMapNode, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "map-output", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(outboundCommandsByMapNode, edge.SourceId, edge.TargetId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "receiveport-map", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(receivePortCommandsByMapNode, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "sendport-map", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(sendPortCommandsByMapNode, edge.TargetId, edge.SourceId);
            }
        }

        var synthesized = new List<BizTalkTopologyEdgeDto>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // These hold a node id only when the graph has exactly one node of that type; they are the
        // last-resort counterparts below.
        var receivePortFallback = SingleNodeIdOfType(topology, "ReceivePort");
        var sendPortFallback = SingleNodeIdOfType(topology, "SendPort");
        // A single receiveport-map edge anywhere switches every key to the explicit path, so keys
        // without their own receiveport-map entry get no receive counterparts and no fallback;
        // sendport-map edges work the same way for the send side.
        var hasExplicitReceivePortMaps = receivePortCommandsByMapNode.Count > 0;
        var hasExplicitSendPortMaps = sendPortCommandsByMapNode.Count > 0;

        // Emits two edges, source to middle and middle to target, with the same FlowOrder; nothing
        // is added if any id is blank or not a node, so a half-resolved chain never yields a
        // dangling edge.
        void AddComponentMessageTypeFlow(
            string sourceComponentId,
            string targetComponentId,
            string messageTypeNodeId,
            int commandFlowToCounterpartOrder)
        {
            if (string.IsNullOrWhiteSpace(sourceComponentId) ||
                string.IsNullOrWhiteSpace(targetComponentId) ||
                string.IsNullOrWhiteSpace(messageTypeNodeId) ||
                !nodeById.ContainsKey(sourceComponentId) ||
                !nodeById.ContainsKey(targetComponentId) ||
                !nodeById.ContainsKey(messageTypeNodeId))
            {
                return;
            }

            AddConnector(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceComponentId,
                TargetId = messageTypeNodeId,
                EdgeType = "component-messagetype-flow",
                Properties = new() { [RelOrderEdgePropertyKey] = commandFlowToCounterpartOrder.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            });
            AddConnector(new BizTalkTopologyEdgeDto
            {
                SourceId = messageTypeNodeId,
                TargetId = targetComponentId,
                EdgeType = "component-messagetype-flow",
                Properties = new() { [RelOrderEdgePropertyKey] = commandFlowToCounterpartOrder.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            });
        }

        // Visits each id that is a target of map-input edges or a source of map-output edges once,
        // regardless of case. The key becomes the far endpoint (target for receive counterparts,
        // source for send counterparts), and the entries of its two lists become the middle nodes.
        foreach (var messageType in inboundCommandsByMapNode.Keys
                     .Concat(outboundCommandsByMapNode.Keys)
                     .Distinct(StringComparer.OrdinalIgnoreCase)
                     .ToList())
        {
            // A key present in only one map gets an empty list for the other, so that side
            // contributes no edges.
            var inboundForMap = inboundCommandsByMapNode.GetValueOrDefault(messageType) ?? [];
            var outboundForMap = outboundCommandsByMapNode.GetValueOrDefault(messageType) ?? [];

            // Prefer explicit BizTalk map -> ReceivePort/SendPort declarations when the binding package provides them.
            // Otherwise the counterparts are derived from the message types bound to receive locations and send ports.
            List<string> counterpartReceivePorts;
            if (hasExplicitReceivePortMaps)
            {
                counterpartReceivePorts = (receivePortCommandsByMapNode.GetValueOrDefault(messageType) ?? []).ToList();
            }
            else
            {
                // Each map-input source is looked up among inbound-message-type sources, and the
                // targets found there are looked up among has-receive-location targets, whose
                // sources become the counterparts. Example: X map-input K, X inbound-message-type
                // L and P has-receive-location L give P for K.
                counterpartReceivePorts = inboundForMap
                    .SelectMany(inboundMessageTypeId => locationsByInboundMessageType.GetValueOrDefault(inboundMessageTypeId) ?? [])
                    .Select(locationId => receivePortByLocation.GetValueOrDefault(locationId) ?? string.Empty)
                    .Where(receivePortId => !string.IsNullOrWhiteSpace(receivePortId))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // If no has-receive-location edge covers those targets, the targets themselves
                // stand in as counterparts, so edges attach to them instead of a port.
                if (counterpartReceivePorts.Count == 0)
                {
                    counterpartReceivePorts = inboundForMap
                        .SelectMany(inboundMessageTypeId => locationsByInboundMessageType.GetValueOrDefault(inboundMessageTypeId) ?? [])
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }

                // Used only when nothing was derived and the graph has exactly one ReceivePort
                // node.
                if (counterpartReceivePorts.Count == 0 && receivePortFallback != null)
                {
                    counterpartReceivePorts = [receivePortFallback];
                }
            }

            List<string> counterpartSendPorts;
            if (hasExplicitSendPortMaps)
            {
                counterpartSendPorts = (sendPortCommandsByMapNode.GetValueOrDefault(messageType) ?? []).ToList();
            }
            else
            {
                // Each map-output target is looked up among outbound-message-type targets, and the
                // sources of those edges become send counterparts. Example: K map-output Y and S
                // outbound-message-type Y give S for K.
                counterpartSendPorts = outboundForMap
                    .SelectMany(outboundMessageTypeId => sendPortsByOutboundMessageType.GetValueOrDefault(outboundMessageTypeId) ?? [])
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // Unlike the receive side there is no intermediate fallback; it goes straight to
                // the single SendPort node, if exactly one exists.
                if (counterpartSendPorts.Count == 0 && sendPortFallback != null)
                {
                    counterpartSendPorts = [sendPortFallback];
                }
            }

            // Receive counterparts flow into the key: R to middle to K. Example: counterpart R,
            // key K, inbound [X] and outbound [Y] give R->X and X->K with order 2, then R->Y and
            // Y->K with order 3.
            foreach (var receivePortId in counterpartReceivePorts)
            {
                foreach (var inboundMapId in inboundForMap)
                {
                    AddComponentMessageTypeFlow(receivePortId, messageType, inboundMapId, commandFlowToCounterpartOrder: 2);
                }

                foreach (var outboundMapId in outboundForMap)
                {
                    AddComponentMessageTypeFlow(receivePortId, messageType, outboundMapId, commandFlowToCounterpartOrder: 3);
                }
            }

            // Send counterparts flow out of the key: K to middle to S, with the same orders 2 and
            // 3.
            foreach (var sendPortId in counterpartSendPorts)
            {
                foreach (var inboundMapId in inboundForMap)
                {
                    AddComponentMessageTypeFlow(messageType, sendPortId, inboundMapId, commandFlowToCounterpartOrder: 2);
                }

                foreach (var outboundMapId in outboundForMap)
                {
                    AddComponentMessageTypeFlow(messageType, sendPortId, outboundMapId, commandFlowToCounterpartOrder: 3);
                }
            }
        }
        // Result order follows first insertion: for each key, receive-side edges come before
        // send-side edges.
        return synthesized;

        // The dedup key is the upper-cased source, target and edge type, so FlowOrder and IsDashed
        // are not part of it. When one middle id sits in both lists, the order-2 edge is added
        // first and the order-3 copy is dropped.
        void AddConnector(BizTalkTopologyEdgeDto connector)
        {
            var key = $"{connector.SourceId}->{connector.TargetId}:{connector.EdgeType}".ToUpperInvariant();
            if (seen.Add(key))
            {
                synthesized.Add(connector);
            }
        }
    }

    /// <summary>
    /// Creates the list on first use of a key and appends without checking duplicates; repeated
    /// values only repeat connector attempts, which AddConnector collapses.
    /// </summary>
    private static void AddToListMap(Dictionary<string, List<string>> map, string key, string value)
    {
        if (!map.TryGetValue(key, out var values))
        {
            values = [];
            map[key] = values;
        }

        values.Add(value);
    }

    /// <summary>
    /// Returns the id of the only node whose NodeType matches case-insensitively; returns null both
    /// when none matches and as soon as a second match appears, so the two cases look alike to
    /// callers.
    /// </summary>
    private static string? SingleNodeIdOfType(BizTalkTopologyGraphDto topology, string nodeType)
    {
        string? result = null;
        foreach (var node in topology.Nodes)
        {
            if (string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase))
            {
                if (result != null)
                {
                    return null;
                }

                result = node.Id;
            }
        }

        return result;
    }

    /// <summary>
    /// Resolves one node per source kind named in the filter and returns true only if every kind
    /// resolved to exactly one node. Example: a ReceivePort criterion and an Orchestration
    /// criterion that each match one node yield two sources, sorted by label then id.
    /// </summary>
    private static bool TryResolveFilterSources(
        BizTalkTopologyGraphDto topology,
        BizTalkTopologyNodeDto sendTarget,
        string filterExpression,
        out List<BizTalkTopologyNodeDto> resolvedSources,
        out string issue,
        out bool isAmbiguous)
    {
        resolvedSources = [];
        issue = string.Empty;
        isAmbiguous = false;

        // A parse failure passes its message straight through in issue, with isAmbiguous left
        // false.
        if (!TryParseSupportedFilterExpression(filterExpression, out var criteria, out issue))
        {
            return false;
        }

        // Criteria of the same kind are combined with AND: each pass filters the survivors of the
        // previous one, so a name criterion and a type criterion must both hold for the same node.
        foreach (var group in criteria.GroupBy(criterion => criterion.SourceKind))
        {
            // A kind without a case here starts from an empty list and so always fails below with
            // a no-match issue.
            List<BizTalkTopologyNodeDto> candidates = group.Key switch
            {
                FilterSourceKind.ReceivePort => GetOrderedNodes(topology, "ReceivePort"),
                FilterSourceKind.Orchestration => GetOrderedNodes(topology, "Orchestration"),
                _ => []
            };

            foreach (var criterion in group)
            {
                // Re-sorting on every pass keeps candidates[0] and the ambiguity message in
                // label-then-id order.
                candidates = candidates
                    .Where(candidate => MatchesFilterCriterion(candidate, criterion))
                    .OrderBy(candidate => candidate.Label, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(candidate => candidate.Id, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            // One kind with no match ends the whole resolution, even if the other kinds would have
            // matched.
            if (!candidates.Any())
            {
                issue = $"Skipped filter-derived connector for '{sendTarget.Label}': no {group.Key} matched supported criteria in '{filterExpression}'.";
                return false;
            }

            // Only this case sets isAmbiguous; the message lists distinct labels, so two nodes
            // sharing a label show it once.
            if (candidates.Count > 1)
            {
                isAmbiguous = true;
                issue =
                    $"Skipped filter-derived connector for '{sendTarget.Label}': supported criteria in '{filterExpression}' matched multiple {group.Key} nodes ({string.Join(", ", candidates.Select(candidate => candidate.Label).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(label => label, StringComparer.OrdinalIgnoreCase))}).";
                return false;
            }

            resolvedSources.Add(candidates[0]);
        }

        // Sorting again makes the output order independent of the order in which the groups were
        // formed.
        resolvedSources = resolvedSources
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        return resolvedSources.Count > 0;
    }

    private static bool TryParseSupportedFilterExpression(
        string filterExpression,
        out List<FilterCriterion> criteria,
        out string issue)
    {
        criteria = [];
        issue = string.Empty;

        if (string.IsNullOrWhiteSpace(filterExpression))
        {
            issue = "Skipped filter-derived connector: filter expression was empty.";
            return false;
        }

        var normalized = filterExpression.Trim();
        // The word boundaries keep ORDER or NOTE from triggering, but a value containing a
        // parenthesis or the separate word or or not, in any case, still rejects the whole
        // expression.
        if (normalized.Contains('(') || normalized.Contains(')') ||
            Regex.IsMatch(normalized, @"\bOR\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase) ||
            Regex.IsMatch(normalized, @"\bNOT\b", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
        {
            issue = $"Skipped filter-derived connector: unsupported filter syntax '{filterExpression}'.";
            return false;
        }

        // AND splits only with whitespace on both sides and in any case, so a value like Sales and
        // Billing is cut into two clauses, while BRAND stays whole.
        var clauses = Regex.Split(normalized, @"\s+AND\s+", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)
            .Where(clause => !string.IsNullOrWhiteSpace(clause))
            .ToList();

        if (clauses.Count == 0)
        {
            issue = $"Skipped filter-derived connector: filter expression '{filterExpression}' contained no supported clauses.";
            return false;
        }

        foreach (var clause in clauses)
        {
            var match = SupportedFilterClauseRegex.Match(clause);
            if (!match.Success)
            {
                issue = $"Skipped filter-derived connector: unsupported filter clause '{clause}' in '{filterExpression}'.";
                return false;
            }

            // The normalized name, not the raw text, is what gets mapped and what appears in the
            // unsupported-property message.
            var propertyName = NormalizeFilterPropertyName(match.Groups["property"].Value);
            if (!TryMapFilterProperty(propertyName, out var sourceKind, out var kind))
            {
                issue = $"Skipped filter-derived connector: unsupported filter property '{propertyName}' in '{filterExpression}'.";
                return false;
            }

            // The blank check runs on the unquoted value, so anything UnquoteFilterValue reduces
            // to blank is reported as having no value.
            var value = UnquoteFilterValue(match.Groups["value"].Value);
            if (string.IsNullOrWhiteSpace(value))
            {
                issue = $"Skipped filter-derived connector: filter clause '{clause}' in '{filterExpression}' had no value.";
                return false;
            }

            criteria.Add(new FilterCriterion(sourceKind, kind, value));
        }

        return criteria.Count > 0;
    }

    /// <summary>
    /// True when the candidate has the criterion's node type and its name or type value equals the
    /// criterion value as a whole string, ignoring case; there is no wildcard or partial match.
    /// </summary>
    private static bool MatchesFilterCriterion(BizTalkTopologyNodeDto candidate, FilterCriterion criterion)
    {
        if (criterion.SourceKind == FilterSourceKind.ReceivePort && !string.Equals(candidate.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (criterion.SourceKind == FilterSourceKind.Orchestration && !string.Equals(candidate.NodeType, "Orchestration", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Name compares the label. Type passes properties to
        // BizTalkTopologyLabelHelper.FirstNonBlank in an order that depends on kind:
        // ReceivePortType, PortType, Type, FullName for receive ports; FullName, ServiceType,
        // OrchestrationType, Type for orchestrations. A null Properties leaves every lookup null.
        var actualValue = criterion.Kind switch
        {
            FilterCriterionKind.Name => candidate.Label,
            FilterCriterionKind.Type => criterion.SourceKind == FilterSourceKind.ReceivePort
                ? BizTalkTopologyLabelHelper.FirstNonBlank(
                    candidate.Properties?.GetValueOrDefault("ReceivePortType"),
                    candidate.Properties?.GetValueOrDefault("PortType"),
                    candidate.Properties?.GetValueOrDefault("Type"),
                    candidate.Properties?.GetValueOrDefault("FullName"))
                : BizTalkTopologyLabelHelper.FirstNonBlank(
                    candidate.Properties?.GetValueOrDefault("FullName"),
                    candidate.Properties?.GetValueOrDefault("ServiceType"),
                    candidate.Properties?.GetValueOrDefault("OrchestrationType"),
                    candidate.Properties?.GetValueOrDefault("Type")),
            _ => null
        };

        if (!string.IsNullOrWhiteSpace(actualValue) &&
            actualValue.Equals(criterion.Value, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // A receive port whose own type value differs can still match through its
        // semicolon-separated ReceiveLocationTypes; example: A; B;;C splits into A, B and C, so a
        // criterion value of b matches.
        if (criterion.SourceKind == FilterSourceKind.ReceivePort && criterion.Kind == FilterCriterionKind.Type)
        {
            var receiveLocationTypes = candidate.Properties?.GetValueOrDefault("ReceiveLocationTypes");
            if (!string.IsNullOrWhiteSpace(receiveLocationTypes))
            {
                return receiveLocationTypes
                    .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Any(value => value.Equals(criterion.Value, StringComparison.OrdinalIgnoreCase));
            }
        }

        return false;
    }

    /// <summary>
    /// Ambiguous matches log as warnings, while every other skip, including parse failures and
    /// no-match cases, logs only at debug level. Both branches share one template, with the
    /// topology's ApplicationName logged under the SubjectKey placeholder.
    /// </summary>
    private void LogFilterResolutionIssue(
        BizTalkTopologyGraphDto topology,
        BizTalkTopologyNodeDto sendTarget,
        string filterExpression,
        string issue,
        bool isAmbiguous)
    {
        if (isAmbiguous)
        {
            _logger.LogWarning(
                "{Issue} Target={TargetId} Subject={SubjectKey} Filter={FilterExpression}",
                issue,
                sendTarget.Id,
                topology.ApplicationName,
                filterExpression);
        }
        else
        {
            _logger.LogDebug(
                "{Issue} Target={TargetId} Subject={SubjectKey} Filter={FilterExpression}",
                issue,
                sendTarget.Id,
                topology.ApplicationName,
                filterExpression);
        }
    }
}
