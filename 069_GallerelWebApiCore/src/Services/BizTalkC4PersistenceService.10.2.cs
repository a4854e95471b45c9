/*
 * Turns BizTalk topology graphs into C4 diagram material. It gathers and scores text terms to
 * match topology nodes against existing resources, picks and ranks nodes for context and container
 * views, and decides which edge types each diagram level keeps. It also builds a landscape graph
 * that hangs one application node per topology off a single server node, and forms diagram names,
 * descriptions and generation keys. Almost all helpers are static and depend only on their
 * arguments. ReserveUniqueDiagramName is the exception: it adds to the instance set
 * _reservedDiagramNames, so each name it returns affects the names handed out by later calls on
 * the same instance.
 */
using System.Globalization;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Common.Constants;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Templates;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Models;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils.Extensions;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Controllers;
using Gallerel.WebApiCore.Properties;

// ReSharper disable once CheckNamespace
namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Collects the node label plus up to eight endpoint and address properties, in a fixed order,
    /// as raw trimmed match terms. When Properties is null, only the label can contribute.
    /// Duplicate values are kept, and blank values are skipped.
    /// </summary>
    private static IEnumerable<string> BuildMonitoringSearchTerms(BizTalkTopologyNodeDto topologyNode)
    {
        var terms = new List<string>();
        AddTerm(topologyNode.Label);
        var properties = topologyNode.Properties;
        AddTerm(properties?.GetValueOrDefault("ObservedEndPointName"));
        AddTerm(properties?.GetValueOrDefault("NormalizedEndpointIdentity"));
        AddTerm(properties?.GetValueOrDefault("NormalizedEndpointDisplayName"));
        AddTerm(properties?.GetValueOrDefault("NormalizedSecondaryEndpointIdentity"));
        AddTerm(properties?.GetValueOrDefault("NormalizedSecondaryEndpointDisplayName"));
        AddTerm(properties?.GetValueOrDefault("Address"));
        AddTerm(properties?.GetValueOrDefault("PrimaryAddress"));
        AddTerm(properties?.GetValueOrDefault("SecondaryAddress"));

        return terms;

        // Local function that appends to the captured terms list, so every call adds to the same
        // result.
        void AddTerm(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                terms.Add(value.Trim());
        }
    }

    /// <summary>
    /// Sums weights for every term, then adds a category bonus. For the name, an exact match gives
    /// 100, and if that fails, containment in either direction gives 60. Containment in the
    /// description adds 20 and in the log text adds 10. For example, the single term "orders"
    /// against name "orders", description "orders queue" and a matching category scores 100 + 20 +
    /// 50 = 170.
    /// </summary>
    private static int ScoreResourceCandidate(Resource resource, HashSet<string> normalizedTerms, string? expectedCategory)
    {
        var score = 0;
        var resourceName = NormalizeTextForMatch(resource.Name);
        var resourceDescription = NormalizeTextForMatch(resource.Description);
        var resourceLogText = NormalizeTextForMatch(resource.LogText);

        foreach (var term in normalizedTerms)
        {
            if (resourceName.Equals(term, StringComparison.OrdinalIgnoreCase))
                score += 100;
            else if (resourceName.Contains(term, StringComparison.OrdinalIgnoreCase) || term.Contains(resourceName, StringComparison.OrdinalIgnoreCase))
                score += 60;

            // Blank fields are skipped because every string contains the empty string, which would
            // otherwise score on every term.
            if (!string.IsNullOrWhiteSpace(resourceDescription))
            {
                if (resourceDescription.Contains(term, StringComparison.OrdinalIgnoreCase) || term.Contains(resourceDescription, StringComparison.OrdinalIgnoreCase))
                    score += 20;
            }

            if (!string.IsNullOrWhiteSpace(resourceLogText))
            {
                if (resourceLogText.Contains(term, StringComparison.OrdinalIgnoreCase) || term.Contains(resourceLogText, StringComparison.OrdinalIgnoreCase))
                    score += 10;
            }
        }

        var resourceCategory = resource.Category?.Name;
        // The bonus applies only when both categories are non-blank and equal ignoring case. It is
        // added once, not per term.
        if (!string.IsNullOrWhiteSpace(expectedCategory) && !string.IsNullOrWhiteSpace(resourceCategory) && string.Equals(expectedCategory, resourceCategory, StringComparison.OrdinalIgnoreCase))
            score += 50;

        return score;
    }

    private static string NormalizeTextForMatch(string? value)
    {
        // Null or whitespace becomes empty, so callers never have to check for null before
        // comparing.
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim().ToLowerInvariant();
    }

    private static bool ShouldIncludeInContextDiagram(BizTalkTopologyNodeDto node)
    {
        // Only these four node types reach a context diagram. The match is exact and
        // case-sensitive.
        return node.NodeType is "Application"
               or "ReferencedApplication"
               or "ExternalSystem"
               or "ExternalEndpoint";
    }

    /// <summary>
    /// Orders context nodes as applications (0), referenced applications (1), external systems (2),
    /// then endpoints. Endpoints land at 20 (inbound), 30 (outbound), 40 (bidirectional) or 50
    /// (unknown) after the +10 offset. Any other type sorts last at 99.
    /// </summary>
    private static int GetContextNodeSortRank(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto node)
    {
        return node.NodeType switch
        {
            "Application" => 0,
            "ReferencedApplication" => 1,
            "ExternalSystem" => 2,
            "ExternalEndpoint" => GetExternalEndpointDirectionRank(topology, node) + 10,
            _ => 99
        };
    }

    /// <summary>
    /// Same ordering idea for containers, without the application rank. Endpoint ranks of 10 to 40
    /// still fall after external systems and before the fallback of 99.
    /// </summary>
    private static int GetContainerExternalNodeSortRank(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto node)
    {
        return node.NodeType switch
        {
            "ReferencedApplication" => 0,
            "ExternalSystem" => 1,
            "ExternalEndpoint" => GetExternalEndpointDirectionRank(topology, node),
            _ => 99
        };
    }

    private static int GetExternalEndpointDirectionRank(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto node)
    {
        // Unknown, including any node that is not an endpoint, maps to 40, so endpoints of
        // unresolved direction sort after all resolved ones.
        return ResolveExternalEndpointDirection(topology, node) switch
        {
            BizTalkExternalEndpointDirection.Inbound => 10,
            BizTalkExternalEndpointDirection.Outbound => 20,
            BizTalkExternalEndpointDirection.Bidirectional => 30,
            _ => 40
        };
    }

    /// <summary>
    /// Any node whose type is not ExternalEndpoint gets Unknown. An explicit Direction property of
    /// Inbound or Outbound wins outright. Any other Direction value falls through to inference from
    /// the edges.
    /// </summary>
    private static BizTalkExternalEndpointDirection ResolveExternalEndpointDirection(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto node)
    {
        if (!string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase))
            return BizTalkExternalEndpointDirection.Unknown;

        if (node.Properties is not null && node.Properties.TryGetValue("Direction", out var explicitDirection))
        {
            if (explicitDirection.Equals("Inbound", StringComparison.OrdinalIgnoreCase))
                return BizTalkExternalEndpointDirection.Inbound;

            if (explicitDirection.Equals("Outbound", StringComparison.OrdinalIgnoreCase))
                return BizTalkExternalEndpointDirection.Outbound;
        }

        // An endpoint counts as inbound when it is the source of an ingress-from edge, and as
        // outbound when it is the target of an egress-to or egress-fallback-to edge. Both checks
        // scan every edge in the graph.
        var hasInboundEdge = topology.Edges.Any(edge => edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase)
                                                        && edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase));
        var hasOutboundEdge = topology.Edges.Any(edge => edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase)
                                                         && (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase) || edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));

        // An endpoint with both kinds of edge is treated as bidirectional. This can only come from
        // inference, never from the Direction property.
        if (hasInboundEdge && hasOutboundEdge)
            return BizTalkExternalEndpointDirection.Bidirectional;

        if (hasInboundEdge)
            return BizTalkExternalEndpointDirection.Inbound;

        if (hasOutboundEdge)
            return BizTalkExternalEndpointDirection.Outbound;

        return BizTalkExternalEndpointDirection.Unknown;
    }

    private static bool ShouldPersistEdge(BizTalkTopologyEdgeDto edge, C4DiagramType diagramType)
    {
        // Runtime flow edges appear only on Code diagrams. This check runs before the per-diagram
        // switches, so those switches never see them.
        if (string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase))
            return diagramType == C4DiagramType.Code;

        // Container diagram shows application-level connections. Config-level details belong in Component and Code diagrams.
        if (diagramType == C4DiagramType.Container)
        {
            // A blocklist: any edge type not named here, including unrecognized ones, stays on the
            // container diagram.
            return edge.EdgeType switch
            {
                "has-receive-location" => false,
                "contains-send-port" => false,
                "uses-schema" => false,
                "uses-message-type" => false,
                "uses-pipeline" => false,
                "map-input" => false,
                "map-output" => false,
                "map-source-schema" => false,
                "map-target-schema" => false,
                "uses-receive-pipeline" => false,
                "uses-send-pipeline" => false,
                _ => true
            };
        }

        // Component diagram includes full technical configuration for each application
        if (diagramType == C4DiagramType.Component)
        {
            // An allowlist, unlike the container case: edge types not named here, such as
            // uses-schema or uses-pipeline, are dropped.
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
                _ => false
            };
        }

        // Every other diagram type keeps all edges except runtime-flow, which the first check only
        // allows on Code diagrams.
        return true;
    }

    private static bool IsConfigurationOrReferenceEdge(string edgeType)
    {
        // Exact, case-sensitive match against fifteen edge types. Any other spelling or casing
        // returns false.
        return edgeType switch
        {
            "uses-receive-pipeline" => true,
            "uses-send-pipeline" => true,
            "uses-pipeline" => true,
            "map-input" => true,
            "map-output" => true,
            "map-source-schema" => true,
            "map-target-schema" => true,
            "uses-schema" => true,
            "uses-message-type" => true,
            "inbound-message-type" => true,
            "outbound-message-type" => true,
            "transforms" => true,
            "orchestration-binding" => true,
            "has-receive-location" => true,
            "contains-send-port" => true,
            _ => false
        };
    }

    /// <summary>
    /// Only the server node and one application node per topology are produced. Every other node
    /// and edge from the inputs is left out. The first BizTalkServer node found across the
    /// normalized inputs is copied with its own id. If none exists, a node with id "biztalk_server"
    /// is created instead.
    /// </summary>
    public static BizTalkTopologyGraphDto BuildLandscapeTopology(IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs, string landscapeName)
    {
        var normalizedTopologies = NormalizeTopologies(topologyGraphs);
        var nodes = new List<BizTalkTopologyNodeDto>();
        var edges = new List<BizTalkTopologyEdgeDto>();
        var serverNode = normalizedTopologies
            .SelectMany(topology => topology.Nodes)
            .FirstOrDefault(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase));
        var topologyNodeId = serverNode?.Id ?? "biztalk_server";
        nodes.Add(serverNode is null
            ? new BizTalkTopologyNodeDto
            {
                Id = topologyNodeId,
                NodeType = "BizTalkServer",
                Label = GenerationSourceBizTalk
            }
            : CloneNode(serverNode, topologyNodeId, "BizTalkServer"));

        // Sorting by application name ignoring case makes the node and edge order the same
        // whatever order the input graphs arrive in.
        foreach (var topology in normalizedTopologies.OrderBy(topology => topology.ApplicationName, StringComparer.OrdinalIgnoreCase))
        {
            var applicationNodeId = $"app_{SanitizeAlias(topology.ApplicationName)}";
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
            // Each application gets one hosted-by edge pointing at the shared server node id.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = applicationNodeId,
                TargetId = topologyNodeId,
                EdgeType = "hosted-by",
                Label = topology.ApplicationName
            });
        }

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
        // Names are joined in input order, not sorted. For example, inputs A then B give
        // "landscape:A+B", while B then A gives a different key.
        return $"landscape:{string.Join("+", topologyGraphs.Select(topology => topology.ApplicationName))}";
    }

    /// <summary>
    /// Copies the display fields but takes the id and type from the arguments. Properties are
    /// copied into a new dictionary, so later edits to the clone's map leave the source node
    /// unchanged.
    /// </summary>
    private static BizTalkTopologyNodeDto CloneNode(BizTalkTopologyNodeDto node, string id, string nodeType)
    {
        return new BizTalkTopologyNodeDto
        {
            Id = id,
            NodeType = nodeType,
            Label = node.Label,
            Technology = node.Technology,
            Description = node.Description,
            Properties = node.Properties is null ? null : new Dictionary<string, string>(node.Properties)
        };
    }

    private static string BuildDiagramName(string applicationName, C4DiagramType diagramType, DateTimeOffset generatedAtUtc)
    {
        // The UTC time is converted to the server's local zone and cut to minutes. The invariant
        // culture keeps the digits and separators independent of the thread culture.
        var localGeneratedAt = generatedAtUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        var diagramLabel = diagramType == C4DiagramType.Landscape ? "Landscape" : diagramType.ToString();
        // Produces a name shaped like "Orders - Container (yyyy-MM-dd HH:mm)".
        return $"{applicationName} - {diagramLabel} ({localGeneratedAt})";
    }

    /// <summary>
    /// HashSet.Add returns false for a name already reserved, so the loop tries the base name, then
    /// "base (2)", "base (3)" and so on. Three calls with the same base return the base, then
    /// "(2)", then "(3)".
    /// </summary>
    private string ReserveUniqueDiagramName(string baseName)
    {
        var candidateName = baseName;
        var suffix = 2;

        while (_reservedDiagramNames.Add(candidateName) is false)
        {
            candidateName = $"{baseName} ({suffix})";
            suffix++;
        }

        return candidateName;
    }

    private static string BuildDiagramDescription(string diagramSubjectName, C4DiagramType diagramType, BizTalkSnapshotProvenance provenance)
    {
        // A null environment shows as "n/a". The generation time uses the round-trip "O" format,
        // so it keeps full precision and its offset.
        return string.Create(CultureInfo.InvariantCulture,
            $"Auto-generated BizTalk {diagramType} snapshot for '{diagramSubjectName}'. Source: {provenance.Source}. Environment: {provenance.EnvironmentIdentifier ?? "n/a"}. Applications: {string.Join(", ", provenance.SelectedApplications)}. Runtime evidence: {(provenance.RuntimeEvidenceContributed ? "yes" : "no")}. Generated: {provenance.GeneratedAtUtc:O}.");
    }

    /// <summary>
    /// Keys are built only from the diagram type and the sanitized subject, so the same subject and
    /// type always give the same key.
    /// </summary>
    private static string BuildDiagramGenerationKey(C4DiagramType diagramType, string diagramSubjectKey)
    {
        return $"gen:biztalk:diagram:{diagramType}:{SanitizeAlias(diagramSubjectKey)}";
    }

    private static string BuildNodeGenerationKey(string topologyNodeId)
    {
        return $"gen:biztalk:node:{SanitizeAlias(topologyNodeId)}";
    }

    /// <summary>
    /// The boundary key adds a semantic key, so several boundaries on one diagram can each have
    /// their own key.
    /// </summary>
    private static string BuildBoundaryGenerationKey(C4DiagramType diagramType, string diagramSubjectKey, string semanticKey)
    {
        return $"gen:biztalk:boundary:{diagramType}:{SanitizeAlias(diagramSubjectKey)}:{SanitizeAlias(semanticKey)}";
    }

    /// <summary>
    /// Includes both ends, the node and the link type, so links from the same node to different
    /// targets or of different kinds get distinct keys.
    /// </summary>
    private static string BuildLinkGenerationKey(C4DiagramType sourceDiagramType, string sourceSubjectKey, string topologyNodeId, C4DiagramType targetDiagramType, string targetSubjectKey, C4DiagramLinkType linkType)
    {
        return $"gen:biztalk:link:{sourceDiagramType}:{SanitizeAlias(sourceSubjectKey)}:{SanitizeAlias(topologyNodeId)}:{linkType}:{targetDiagramType}:{SanitizeAlias(targetSubjectKey)}";
    }

    private static string BuildBoundaryLinkGenerationKey(C4DiagramType sourceDiagramType, string sourceSubjectKey, string boundarySemanticKey, C4DiagramType targetDiagramType, string targetSubjectKey, C4DiagramLinkType linkType)
    {
        // The "boundary:" segment after "link:" keeps these keys apart from node link keys built
        // from the same values.
        return $"gen:biztalk:link:boundary:{sourceDiagramType}:{SanitizeAlias(sourceSubjectKey)}:{SanitizeAlias(boundarySemanticKey)}:{linkType}:{targetDiagramType}:{SanitizeAlias(targetSubjectKey)}";
    }

    /// <summary>
    /// Groups edges of one type by source id, matching both the type and the id case-insensitively.
    /// Sources with no such edge have no entry, so lookups must allow for a missing key.
    /// </summary>
    private static Dictionary<string, List<BizTalkTopologyEdgeDto>> BuildEdgeLookup(IEnumerable<BizTalkTopologyEdgeDto> edges, string edgeType)
    {
        return edges
            .Where(edge => string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase))
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);
    }

    private static List<BizTalkTopologyNodeDto> GetOrderedNodes(BizTalkTopologyGraphDto topology, params string[] nodeTypes)
    {
        // Matching node types ignores case. An empty nodeTypes array matches nothing and yields an
        // empty list.
        var typeSet = nodeTypes.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Ordering by label and then id gives a stable order even when labels repeat.
        return topology.Nodes
            .Where(node => typeSet.Contains(node.NodeType))
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
