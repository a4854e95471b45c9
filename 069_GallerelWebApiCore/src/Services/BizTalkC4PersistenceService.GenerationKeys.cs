/*
 * Decides which topology relationships appear on each C4 diagram level, folds several application
 * topology graphs into one landscape graph under a single server node, and derives the
 * deterministic keys and unique names used to persist diagrams. Edge filtering depends only on the
 * edge type and the diagram type. Diagram, boundary and link keys all start with 'gen:biztalk:'
 * followed by the diagram type and sanitized subject parts, so the same input always yields the
 * same key. Node keys combine the owning application name with an alias, and the drill-through
 * lookup matches those keys against already persisted component diagrams. Name reservation is the
 * only instance member and relies on a per-instance set of names already handed out.
 */
using Dapper;

using LazyCache;

using Microsoft.AspNetCore.Http;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    // Diagram-type "allow" check only.
    private static bool ShouldPersistEdge(BizTalkTopologyEdgeDto edge, C4DiagramType diagramType)
    {
        // Runtime-flow edges belong only on Dynamic diagrams. This check runs first, so no later
        // rule can admit them elsewhere. It ignores case, while every later check compares the
        // edge type exactly.
        if (string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase))
        {
            return diagramType == C4DiagramType.Dynamic;
        }

        // Activation-filter and publishes-to edges are kept on Container and Component diagrams
        // and dropped from every other diagram type, including Dynamic.
        if (edge.EdgeType is "activation-filter" or "publishes-to")
        {
            return diagramType is C4DiagramType.Container or C4DiagramType.Component;
        }

        // Container diagrams use a deny list: every edge type is kept except these configuration,
        // message, schema, map and pipeline edges, so unknown types pass through. For example,
        // 'hosted-by' is kept and 'uses-schema' is dropped.
        if (diagramType == C4DiagramType.Container)
        {
            return edge.EdgeType is not ("has-receive-location" or "receiveport-map" or "sendport-map" or "transforms" or "inbound-message-type" or "outbound-message-type" or "contains-send-port" or "uses-schema" or "uses-message-type" or "uses-pipeline" or "map-input" or "map-output" or "map-source-schema" or "map-target-schema" or "uses-receive-pipeline" or "uses-send-pipeline");
        }

        // Component diagrams use an allow list instead, so any edge type not named here is hidden.
        // The generic 'uses-schema', 'uses-message-type' and 'uses-pipeline' edges are excluded,
        // while the receive and send pipeline variants are included.
        if (diagramType == C4DiagramType.Component)
        {
            return edge.EdgeType switch
            {
                "has-receive-location" => true,
                "orchestration-binding" => true,
                "contains-send-port" => true,
                "map-input" => true,
                "map-output" => true,
                "map-source-schema" => true,
                "map-target-schema" => true,
                "inbound-message-type" => true,
                "outbound-message-type" => true,
                "uses-receive-pipeline" => true,
                "uses-send-pipeline" => true,
                "transforms" => true,
                "routes-to" => true,
                "loopback" => true,
                _ => false
            };
        }

        // Any other diagram type accepts every edge not already decided by the two checks above.
        return true;
    }

    /// <summary>
    /// Marks edges that describe configuration or references (pipelines, maps, schemas, message
    /// types, bindings, containment) rather than message flow. The match is exact and
    /// case-sensitive.
    /// </summary>
    private static bool IsConfigurationOrReferenceEdge(string edgeType)
    {
        return edgeType is "uses-receive-pipeline" or "uses-send-pipeline" or "uses-pipeline" or "map-input" or "map-output" or "map-source-schema" or "map-target-schema" or "uses-schema" or "uses-message-type" or "inbound-message-type" or "outbound-message-type" or "transforms" or "orchestration-binding" or "has-receive-location" or "contains-send-port";
    }

    /// <summary>
    /// Builds a synthetic landscape-level C4 topology by wrapping application graphs under one
    /// BizTalk C4 Server runtime node for one selected BizTalk Server subtree.
    /// </summary>
    /// <param name="topologyGraphs">Application-level topology graphs to aggregate.</param>
    /// <param name="landscapeName">Logical BizTalk Server / subtree label.</param>
    /// <returns>Consolidated landscape topology graph for persistence.</returns>
    public static BizTalkTopologyGraphDto BuildLandscapeTopology(IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs, string landscapeName)
    {
        // Only the graphs returned by NormalizeTopologies take part in the aggregation below.
        var normalizedTopologies = NormalizeTopologies(topologyGraphs);
        var nodes = new List<BizTalkTopologyNodeDto>();
        var edges = new List<BizTalkTopologyEdgeDto>();

        // The first node typed BizTalkServer across all graphs supplies the shared server
        // identity, with the type matched ignoring case. Server nodes in the other graphs are not
        // added.
        var sourceServer = normalizedTopologies
            .SelectMany(topology => topology.Nodes)
            .FirstOrDefault(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase));
        // When no server node exists, a fixed id is used so every hosted-by edge still has a
        // target.
        var aggregateServerId = sourceServer?.Id ?? "biztalk_server";

        // Exactly one server node is added either way. Cloning copies the found node's fields but
        // forces the canonical 'BizTalkServer' type spelling.
        nodes.Add(sourceServer == null
            ? new BizTalkTopologyNodeDto
            {
                Id = aggregateServerId,
                NodeType = "BizTalkServer",
                Label = GenerationSourceBizTalk
            }
            : CloneNode(sourceServer, aggregateServerId, "BizTalkServer"));

        // Applications are sorted ignoring case, so node and edge order does not depend on input
        // order. Each graph's inner nodes and edges are not carried over; only the server and
        // application nodes remain.
        foreach (var topology in normalizedTopologies.OrderBy(topology => topology.ApplicationName, StringComparer.OrdinalIgnoreCase))
        {
            // The node id is derived only from the sanitized application name.
            var applicationNodeId = "app_" + SanitizeAlias(topology.ApplicationName);
            nodes.Add(new BizTalkTopologyNodeDto
            {
                Id = applicationNodeId,
                NodeType = "Application",
                Label = topology.ApplicationName,
                Description = topology.Description,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["ApplicationName"] = topology.ApplicationName
                }
            });
            // Each application gets one hosted-by edge to the shared server node, labelled with
            // the application name.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = applicationNodeId,
                TargetId = aggregateServerId,
                EdgeType = "hosted-by",
                Label = topology.ApplicationName
            });
        }

        // The landscape name is stored as the graph's ApplicationName, and referenced applications
        // are marked as not included.
        return new BizTalkTopologyGraphDto
        {
            ApplicationName = landscapeName,
            IncludesReferencedApplications = false,
            Nodes = nodes,
            Edges = edges
        };
    }

    private static string BuildLandscapeSubjectKey(IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
    {
        // Names are joined with '+' in the order given, without sorting. For example, applications
        // A then B yield 'landscape:A+B'.
        return "landscape:" + string.Join("+", topologyGraphs.Select(topology => topology.ApplicationName));
    }

    private static BizTalkTopologyNodeDto CloneNode(BizTalkTopologyNodeDto node, string id, string nodeType)
    {
        // Properties are copied into a new dictionary, so later changes to one node's properties
        // do not reach the other.
        return new BizTalkTopologyNodeDto
        {
            Id = id,
            NodeType = nodeType,
            Label = node.Label,
            Technology = node.Technology,
            Description = node.Description,
            Properties = node.Properties == null ? null : new Dictionary<string, string>(node.Properties)
        };
    }

    private static string BuildDiagramName(string applicationName, C4DiagramType diagramType, DateTimeOffset generatedAtUtc)
    {
        // The timestamp uses the server's local time zone at minute precision and is formatted
        // with the invariant culture. SystemLandscape is shown as 'Landscape', giving names like
        // 'Orders - Landscape (yyyy-MM-dd HH:mm)'.
        var timestamp = generatedAtUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        var typeLabel = diagramType == C4DiagramType.SystemLandscape ? "Landscape" : diagramType.ToString();
        return $"{applicationName} - {typeLabel} ({timestamp})";
    }

    // C4.Name has a single-column UNIQUE index across the whole tenant database and InsertC4 rolls
    // back every created diagram on a unique-constraint violation. Two BizTalk regenerations that
    // resolve to the same applicationName in the same UTC minute (notably two Landscape generations
    // for two different servers) would therefore silently drop the second diagram.
    private string ReserveUniqueDiagramName(string baseName)
    {
        // For example, if 'X' and 'X (2)' are already reserved, the loop tries 'X', then 'X (2)',
        // and returns 'X (3)'. Suffixes start at 2 and are always appended to the base name, never
        // nested. Uniqueness covers only names reserved through this instance's set.
        var candidate = baseName;
        var suffix = 2;
        while (!_reservedDiagramNames.Add(candidate))
        {
            candidate = $"{baseName} ({suffix})";
            suffix++;
        }

        return candidate;
    }

    private static string BuildDiagramDescription(string diagramSubjectName, C4DiagramType diagramType, BizTalkSnapshotProvenance provenance)
    {
        // The invariant culture keeps the text independent of server locale. A missing environment
        // reads 'n/a', and the generation time uses the round-trip 'O' format.
        return string.Create(CultureInfo.InvariantCulture, $"Auto-generated BizTalk {diagramType} snapshot for '{diagramSubjectName}'. Source: {provenance.Source}. Environment: {provenance.EnvironmentIdentifier ?? "n/a"}. Applications: {string.Join(", ", provenance.SelectedApplications)}. Runtime evidence: {(provenance.RuntimeEvidenceContributed ? "yes" : "no")}. Generated: {provenance.GeneratedAtUtc:O}.");
    }

    private static string BuildDiagramGenerationKey(C4DiagramType diagramType, string diagramSubjectKey)
    {
        // Diagram type plus the sanitized subject key identify a diagram across regenerations,
        // independent of its timestamped display name.
        return $"gen:biztalk:diagram:{diagramType}:{SanitizeAlias(diagramSubjectKey)}";
    }

    /// <summary>
    /// Builds a deterministic BizTalk C4 generation key for a topology node.
    /// </summary>
    /// <param name="topologyNode">Source topology node.</param>
    /// <returns>Semantic generation key shared by generator, persistence, and regeneration cleanup.</returns>
    internal static string BuildNodeGenerationKey(BizTalkTopologyNodeDto topologyNode)
    {
        // An Application node owns itself through its label. Any other node takes its owner from
        // the ApplicationName property, which may be absent.
        var ownerKey = string.Equals(topologyNode.NodeType, "Application", StringComparison.OrdinalIgnoreCase)
            ? topologyNode.Label
            : topologyNode.Properties?.GetValueOrDefault("ApplicationName");

        var nodeKind = BizTalkArticleNodeInference.NodeKindPrefix(topologyNode.NodeType);
        // The kind-and-label alias is used only when the node type has a kind prefix and both
        // owner and label are present. Otherwise the key falls back to the sanitized topology id.
        var alias = nodeKind != null
            && !string.IsNullOrWhiteSpace(ownerKey)
            && !string.IsNullOrEmpty(topologyNode.Label)
            ? BizTalkArticleNodeInference.NodeAlias(nodeKind, topologyNode.Label)
            : SanitizeAlias(topologyNode.Id);

        return BizTalkArticleNodeInference.NodeKey(ownerKey, alias);
    }

    private static string BuildNodeGenerationKeyFromTopologyId(BizTalkTopologyNodeDto topologyNode)
    {
        var ownerKey = string.Equals(topologyNode.NodeType, "Application", StringComparison.OrdinalIgnoreCase)
            ? topologyNode.Label
            : topologyNode.Properties?.GetValueOrDefault("ApplicationName");
        // Uses the same owner rule as BuildNodeGenerationKey, but the alias is always the
        // sanitized topology id and never the label.
        return BizTalkArticleNodeInference.NodeKey(ownerKey, SanitizeAlias(topologyNode.Id));
    }

    private static string BuildBoundaryGenerationKey(C4DiagramType diagramType, string diagramSubjectKey, string semanticKey)
    {
        // The boundary key is scoped by diagram type and subject, so the same semantic key on two
        // diagrams yields two distinct keys.
        return $"gen:biztalk:boundary:{diagramType}:{SanitizeAlias(diagramSubjectKey)}:{SanitizeAlias(semanticKey)}";
    }

    private static string BuildLinkGenerationKey(C4DiagramType sourceDiagramType, string sourceSubjectKey, string topologyNodeId, C4DiagramType targetDiagramType, string targetSubjectKey, C4DiagramLinkType linkType)
    {
        // Encodes the source diagram and node, the link type and the target diagram, so each link
        // is unique per source node and target diagram.
        return $"gen:biztalk:link:{sourceDiagramType}:{SanitizeAlias(sourceSubjectKey)}:{SanitizeAlias(topologyNodeId)}:{linkType}:{targetDiagramType}:{SanitizeAlias(targetSubjectKey)}";
    }

    private static string BuildBoundaryLinkGenerationKey(C4DiagramType sourceDiagramType, string sourceSubjectKey, string boundarySemanticKey, C4DiagramType targetDiagramType, string targetSubjectKey, C4DiagramLinkType linkType)
    {
        // The extra 'boundary' segment keeps boundary link keys apart from node link keys built
        // from the same parts.
        return $"gen:biztalk:link:boundary:{sourceDiagramType}:{SanitizeAlias(sourceSubjectKey)}:{SanitizeAlias(boundarySemanticKey)}:{linkType}:{targetDiagramType}:{SanitizeAlias(targetSubjectKey)}";
    }

    private static Dictionary<string, List<BizTalkTopologyEdgeDto>> BuildEdgeLookup(IEnumerable<BizTalkTopologyEdgeDto> edges, string edgeType)
    {
        // Groups edges of one type by source id, ignoring case both in the type match and in the
        // dictionary keys. Within each group, edges keep their input order.
        return edges
            .Where(edge => string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase))
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
    }

    private static List<BizTalkTopologyNodeDto> GetOrderedNodes(BizTalkTopologyGraphDto topology, params string[] nodeTypes)
    {
        // Sorting by label and then id, both ignoring case, makes the output order deterministic.
        var typeSet = nodeTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
        return topology.Nodes
            .Where(node => typeSet.Contains(node.NodeType))
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<BizTalkTopologyNodeDto> GetRelatedNodes(BizTalkTopologyNodeDto sourceNode, IReadOnlyDictionary<string, List<BizTalkTopologyEdgeDto>> edgesBySourceId, IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById, params string[] expectedNodeTypes)
    {
        // A node with no outgoing edges of the looked-up type yields an empty list rather than
        // null.
        if (!edgesBySourceId.TryGetValue(sourceNode.Id, out var edges))
        {
            return new List<BizTalkTopologyNodeDto>();
        }

        var expectedTypes = expectedNodeTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Edges whose target is not in nodeById are skipped without error, and results are sorted
        // the same way as GetOrderedNodes.
        return edges
            .Select(edge => nodeById.GetValueOrDefault(edge.TargetId))
            .Where(node => node != null)
            .Where(node => expectedTypes.Contains(node.NodeType))
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static bool ShouldCreateCrossLevelLink(BizTalkTopologyNodeDto node)
    {
        // Application, referenced-application and external-system nodes get no cross-level link.
        // The type comparison is exact.
        return node.NodeType is
            not "Application"
            and not "ReferencedApplication"
            and not "ExternalSystem";
    }


    private static bool ShouldCreateComponentDrillThroughLink(BizTalkTopologyNodeDto node)
    {
        // Component drill-through follows exactly the same node-type rule as cross-level links.
        return ShouldCreateCrossLevelLink(node);
    }

    private static bool ShouldCreateDynamicComponentDrillThroughLink(BizTalkTopologyNodeDto node)
    {
        // Applies the same exclusion set as ShouldCreateCrossLevelLink, written out separately.
        return node.NodeType is
            not "Application"
            and not "ReferencedApplication"
            and not "ExternalSystem";
    }

    private static List<PersistedBizTalkDiagram> ResolveComponentDrillThroughCandidates(IReadOnlyList<PersistedBizTalkDiagram> componentDiagrams, BizTalkTopologyNodeDto topologyNode, string generationKey)
    {
        // A diagram matches when any of its node keys equals the generation key, ignoring case. If
        // the node has an owning application, matches are narrowed to diagrams whose subject key
        // is that application; otherwise every match is returned.
        var ownerSubjectKey = ResolveOwningSubjectKey(topologyNode);
        var matches = componentDiagrams.Where(diagram => diagram.NodeGenerationKeysByTopologyId.Values.Any(candidate => candidate.Equals(generationKey, StringComparison.OrdinalIgnoreCase)));

        if (!string.IsNullOrWhiteSpace(ownerSubjectKey))
        {
            return matches.Where(diagram => diagram.SubjectKey.Equals(ownerSubjectKey, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        return matches.ToList();
    }

    private static string ResolveOwningSubjectKey(BizTalkTopologyNodeDto topologyNode)
    {
        // A non-blank ApplicationName property wins and is trimmed. Unlike BuildNodeGenerationKey,
        // this property is checked before the node type, so an Application node falls back to its
        // untrimmed label only when the property is missing or blank.
        if (topologyNode.Properties?.TryGetValue("ApplicationName", out var appName) == true && !string.IsNullOrWhiteSpace(appName))
        {
            return appName.Trim();
        }

        if (string.Equals(topologyNode.NodeType, "Application", StringComparison.OrdinalIgnoreCase))
        {
            return topologyNode.Label;
        }

        // Nodes with neither an application property nor the Application type have no owner, and
        // callers then skip the subject filter.
        return null;
    }
}
