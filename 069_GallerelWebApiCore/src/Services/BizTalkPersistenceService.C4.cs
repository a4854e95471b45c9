/*
 * Turns a BizTalk topology graph into the content of a Context or Landscape C4 diagram. Each
 * generator orders the topology nodes, computes a seeded X/Y per node, and inserts the nodes one
 * by one through InsertNodeAsync with a running order index. It records which inserted element id
 * each topology node Id received, then passes that map to CreateConnectorsFromEdgesAsync so edges
 * can be drawn between the inserted elements. The Context view also moves edges that touch nodes
 * outside the view onto one anchor node and removes duplicates. ResetGenerationCaches gives the
 * instance-level lookups used during generation a fresh start and a new correlation id.
 */
using Dapper;
using LazyCache;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Exceptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi.Common.Generic;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.BizTalkPlugins;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Connectivity.Types;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Builds the Context view: keeps only nodes passing ShouldIncludeInContextDiagram, inserts
    /// them in a stable order (sort rank, then label, then Id, all case-insensitive), and returns
    /// the map from topology Id to inserted element id.
    /// </summary>
    private async Task<Dictionary<string, int>> GenerateContextDiagramContentAsync(
        int diagramId,
        int setId,
        BizTalkTopologyGraphDto topology,
        bool generateGallerelRepositoryArtifacts)
    {
        // Uses the default case-sensitive comparer, so lookups must use the exact topology Id
        // casing, unlike the case-insensitive sets built below.
        var nodeIdMap = new Dictionary<string, int>();
        var relevantNodes = topology.Nodes
            .Where(ShouldIncludeInContextDiagram)
            .OrderBy(n => GetContextNodeSortRank(topology, n))
            .ThenBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var contextNodeIds = relevantNodes.Select(node => node.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Only an Application node anchors connectors. Without one, edges touching nodes outside
        // the view are dropped rather than redirected, even though the layout falls back to a
        // BizTalkServer anchor.
        var contextAnchorNodeId = relevantNodes.FirstOrDefault(node => node.NodeType == "Application")?.Id;
        var seededPositions = BuildContextSeededPositions(topology, relevantNodes);
        var order = 0;

        foreach (var tNode in relevantNodes)
        {
            // NodeType is matched case-sensitively here. Every type other than the three external
            // kinds, including unknown ones, becomes a Container.
            var c4Kind = tNode.NodeType switch
            {
                "ExternalSystem" or "ExternalEndpoint" => C4ElementKind.ExternalSystem,
                "ReferencedApplication" => C4ElementKind.ExternalSystem,
                "BizTalkServer" => C4ElementKind.Container,
                _ => C4ElementKind.Container
            };

            // A node without a seeded entry gets the default tuple, so X and Y are both 0.
            seededPositions.TryGetValue(tNode.Id, out var seededPosition);
            var id = await InsertNodeAsync(
                diagramId,
                setId,
                tNode,
                serviceId: null,
                kind: c4Kind,
                order: order++,
                generateGallerelRepositoryArtifacts: generateGallerelRepositoryArtifacts,
                explicitSubjectBoundaryId: null,
                seededPositionX: seededPosition.X,
                seededPositionY: seededPosition.Y);
            nodeIdMap[tNode.Id] = id;
        }

        // Connectors are built from the rewritten edge list rather than from topology.Edges, so
        // edges that leave the view end on the anchor.
        var contextConnectorEdges = BuildContextConnectorEdges(topology, contextNodeIds, contextAnchorNodeId);
        await CreateConnectorsFromEdgesAsync(
            diagramId,
            contextConnectorEdges,
            nodeIdMap,
            topology.Nodes.ToDictionary(n => n.Id, StringComparer.OrdinalIgnoreCase),
            generateGallerelRepositoryArtifacts);

        return nodeIdMap;
    }

    /// <summary>
    /// Builds the Landscape view: inserts every topology node as a Container, BizTalkServer nodes
    /// first, and draws every topology edge without the Context filtering.
    /// </summary>
    private async Task<Dictionary<string, int>> GenerateLandscapeDiagramContentAsync(
        int diagramId,
        int setId,
        BizTalkTopologyGraphDto topology,
        bool generateGallerelRepositoryArtifacts)
    {
        var nodeIdMap = new Dictionary<string, int>();
        var orderedNodes = topology.Nodes
            .OrderBy(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // The layout is computed from the same ordered list used for insertion, so grid slots
        // follow the insertion order.
        var seededPositions = BuildLandscapeSeededPositions(orderedNodes);
        var order = 0;

        foreach (var node in orderedNodes)
        {
            seededPositions.TryGetValue(node.Id, out var seededPosition);
            var id = await InsertNodeAsync(
                diagramId,
                setId,
                node,
                serviceId: null,
                kind: C4ElementKind.Container,
                order: order++,
                generateGallerelRepositoryArtifacts: generateGallerelRepositoryArtifacts,
                explicitSubjectBoundaryId: null,
                seededPositionX: seededPosition.X,
                seededPositionY: seededPosition.Y);
            nodeIdMap[node.Id] = id;
        }

        await CreateConnectorsFromEdgesAsync(
            diagramId,
            topology.Edges,
            nodeIdMap,
            topology.Nodes.ToDictionary(n => n.Id, StringComparer.OrdinalIgnoreCase),
            generateGallerelRepositoryArtifacts);

        return nodeIdMap;
    }

    /// <summary>
    /// Places the first BizTalkServer node at (860, 220) and lays the other nodes out below it in
    /// rows of four, each row centred on x = 860. For example, with 6 nodes, row 0 gets x = 290,
    /// 670, 1050, 1430 at y = 480, and row 1 gets x = 670, 1050 at y = 740. Any further
    /// BizTalkServer nodes are left out of both and get no entry.
    /// </summary>
    private static Dictionary<string, (double X, double Y)> BuildLandscapeSeededPositions(IReadOnlyList<BizTalkTopologyNodeDto> orderedNodes)
    {
        var seededPositions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);

        if (orderedNodes.Count == 0)
        {
            return seededPositions;
        }

        var bizTalkNode = orderedNodes.FirstOrDefault(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase));
        if (bizTalkNode is not null)
        {
            seededPositions[bizTalkNode.Id] = (860, 220);
        }

        var workRelatedNodes = orderedNodes
            .Where(node => !string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase))
            .ToList();

        for (var index = 0; index < workRelatedNodes.Count; index++)
        {
            var row = index / 4;
            var column = index % 4;
            // A last row that is only partly full is centred on its own width rather than aligned
            // left.
            var columnsInRow = Math.Min(4, workRelatedNodes.Count - (row * 4));
            var offset = (column - ((columnsInRow - 1) / 2d)) * 380;
            var x = 860 + offset;
            var y = 480 + (row * 260);
            seededPositions[workRelatedNodes[index].Id] = (x, y);
        }

        return seededPositions;
    }

    /// <summary>
    /// Lays out the Context view in three columns around an anchor, which is the first Application
    /// node or else the first BizTalkServer node. Nodes are split by ResolveContextLayoutLane, and
    /// the anchor is placed at the vertical middle of the longest side lane.
    /// </summary>
    private static Dictionary<string, (double X, double Y)> BuildContextSeededPositions(
        BizTalkTopologyGraphDto topology,
        IReadOnlyList<BizTalkTopologyNodeDto> relevantNodes)
    {
        var seededPositions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);

        if (relevantNodes.Count == 0)
        {
            return seededPositions;
        }

        var anchorNode = relevantNodes.FirstOrDefault(node => node.NodeType == "Application")
            ?? relevantNodes.FirstOrDefault(node => node.NodeType == "BizTalkServer");

        var leftLaneNodes = new List<BizTalkTopologyNodeDto>();
        var centerLaneNodes = new List<BizTalkTopologyNodeDto>();
        var rightLaneNodes = new List<BizTalkTopologyNodeDto>();

        foreach (var node in relevantNodes)
        {
            // The anchor is positioned separately, so it must not also be assigned to a lane.
            if (anchorNode is not null && string.Equals(node.Id, anchorNode.Id, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var lane = ResolveContextLayoutLane(topology, node, anchorNode?.Id);
            if (lane == ContextLayoutLane.Left)
            {
                leftLaneNodes.Add(node);
                continue;
            }

            if (lane == ContextLayoutLane.Right)
            {
                rightLaneNodes.Add(node);
                continue;
            }

            centerLaneNodes.Add(node);
        }

        const double anchorY = 220;
        const double topY = 220;
        const double verticalGap = 190;
        const double leftLaneX = 260;
        const double rightLaneX = 1460;
        const double centerLaneX = 860;

        var maxSideCount = Math.Max(leftLaneNodes.Count, rightLaneNodes.Count);
        // The anchor is aligned with the middle of the taller side lane. For example, with 3 left
        // nodes and 1 right node, sideLaneCenterY is 220 + 2 * 190 / 2 = 410. The left lane then
        // gets y = 220, 410, 600, and the single right node gets y = 410.
        var sideLaneCenterY = maxSideCount <= 1
            ? anchorY
            : anchorY + ((maxSideCount - 1) * verticalGap / 2);

        if (anchorNode is not null)
        {
            seededPositions[anchorNode.Id] = (centerLaneX, sideLaneCenterY);
        }

        SeedLane(leftLaneNodes, leftLaneX, sideLaneCenterY, verticalGap, seededPositions);
        SeedLane(rightLaneNodes, rightLaneX, sideLaneCenterY, verticalGap, seededPositions);
        // The computed side-lane centre is passed as the anchor Y, so the centre grid starts one
        // gap below the anchor.
        SeedContextCenterLane(centerLaneNodes, centerLaneX, topY, sideLaneCenterY, verticalGap, anchorNode is not null, seededPositions);

        return seededPositions;
    }

    /// <summary>
    /// Places centre-lane nodes. Without an anchor they form a single column starting at topY. With
    /// an anchor they form rows of up to three, 380 apart and centred on centerLaneX, starting one
    /// verticalGap below anchorY. For example, 4 nodes with anchorY 220 give x = 480, 860, 1240 at
    /// y = 410, then x = 860 at y = 600. topY is only used when there is no anchor.
    /// </summary>
    private static void SeedContextCenterLane(
        IReadOnlyList<BizTalkTopologyNodeDto> centerLaneNodes,
        double centerLaneX,
        double topY,
        double anchorY,
        double verticalGap,
        bool hasAnchor,
        Dictionary<string, (double X, double Y)> seededPositions)
    {
        const double columnOffsetX = 380;
        const int maxColumns = 3;

        if (centerLaneNodes.Count == 0)
        {
            return;
        }

        if (!hasAnchor)
        {
            for (var index = 0; index < centerLaneNodes.Count; index++)
            {
                var node = centerLaneNodes[index];
                seededPositions[node.Id] = (centerLaneX, topY + (index * verticalGap));
            }

            return;
        }

        for (var index = 0; index < centerLaneNodes.Count; index++)
        {
            var row = index / maxColumns;
            var column = index % maxColumns;
            var columnsInRow = Math.Min(maxColumns, centerLaneNodes.Count - (row * maxColumns));
            var offset = (column - ((columnsInRow - 1) / 2d)) * columnOffsetX;
            var x = centerLaneX + offset;
            var y = anchorY + verticalGap + (row * verticalGap);
            var node = centerLaneNodes[index];
            seededPositions[node.Id] = (X: x, Y: y);
        }
    }

    /// <summary>
    /// Stacks a lane vertically with its middle at centerY. minY keeps the first node from rising
    /// above a limit, but none of the calls here pass it, so it stays at negative infinity and
    /// never applies.
    /// </summary>
    private static void SeedLane(
        IReadOnlyList<BizTalkTopologyNodeDto> laneNodes,
        double laneX,
        double centerY,
        double verticalGap,
        Dictionary<string, (double X, double Y)> seededPositions,
        double minY = double.NegativeInfinity)
    {
        if (laneNodes.Count == 0)
        {
            return;
        }

        var totalLaneHeight = (laneNodes.Count - 1) * verticalGap;
        var firstNodeY = centerY - (totalLaneHeight / 2d);
        if (firstNodeY < minY)
        {
            firstNodeY = minY;
        }

        for (var index = 0; index < laneNodes.Count; index++)
        {
            var node = laneNodes[index];
            seededPositions[node.Id] = (laneX, firstNodeY + (index * verticalGap));
        }
    }

    /// <summary>
    /// Picks a lane for one node. An ExternalEndpoint with a known Inbound or Outbound direction
    /// goes directly left or right; any other direction falls through to edge counting. Despite its
    /// name, bizTalkNodeId holds the anchor Id, which may be an Application node, and a blank value
    /// sends the node to the Center lane.
    /// </summary>
    private static ContextLayoutLane ResolveContextLayoutLane(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto node, string bizTalkNodeId)
    {
        if (string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase))
        {
            var endpointDirection = ResolveExternalEndpointDirection(topology, node);
            switch (endpointDirection)
            {
                case BizTalkExternalEndpointDirection.Inbound:
                    return ContextLayoutLane.Left;
                case BizTalkExternalEndpointDirection.Outbound:
                    return ContextLayoutLane.Right;
            }
        }

        if (string.IsNullOrWhiteSpace(bizTalkNodeId))
        {
            return ContextLayoutLane.Center;
        }

        // The second count is unfiltered, so an "ingress-from" edge to the anchor counts twice and
        // any other edge to the anchor counts once. The outgoing count below weighs "egress-to"
        // and "egress-fallback-to" edges the same way. For example, one ingress-from edge in (2)
        // and one untyped edge out (1) gives Left, and a tie gives Center.
        var incomingEdges = topology.Edges.Count(edge =>
            edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase)
            && edge.TargetId.Equals(bizTalkNodeId, StringComparison.OrdinalIgnoreCase)
            && edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase))
            + topology.Edges.Count(edge =>
                edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase)
                && edge.TargetId.Equals(bizTalkNodeId, StringComparison.OrdinalIgnoreCase));
        var outgoingEdges = topology.Edges.Count(edge =>
            edge.SourceId.Equals(bizTalkNodeId, StringComparison.OrdinalIgnoreCase)
            && edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase)
            && (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase)
                || edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));
        outgoingEdges += topology.Edges.Count(edge =>
            edge.SourceId.Equals(bizTalkNodeId, StringComparison.OrdinalIgnoreCase)
            && edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase));

        if (incomingEdges > outgoingEdges)
        {
            return ContextLayoutLane.Left;
        }

        if (outgoingEdges > incomingEdges)
        {
            return ContextLayoutLane.Right;
        }

        return ContextLayoutLane.Center;
    }

    /// <summary>
    /// Rewrites the edges allowed by ShouldPersistEdge for the Context type so both endpoints are
    /// nodes in the view. Edges that would become self-loops or repeat an earlier one are dropped.
    /// </summary>
    private static IReadOnlyList<BizTalkTopologyEdgeDto> BuildContextConnectorEdges(
        BizTalkTopologyGraphDto topology,
        ISet<string> contextNodeIds,
        string contextAnchorNodeId)
    {
        var contextEdges = new List<BizTalkTopologyEdgeDto>();
        var contextEdgeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var edge in topology.Edges.Where(edge => ShouldPersistEdge(edge, C4DiagramType.Context)))
        {
            var sourceId = MapContextConnectorEndpoint(edge.SourceId, contextNodeIds, contextAnchorNodeId);
            var targetId = MapContextConnectorEndpoint(edge.TargetId, contextNodeIds, contextAnchorNodeId);

            if (string.IsNullOrWhiteSpace(sourceId)
                || string.IsNullOrWhiteSpace(targetId)
                // Never persist a connector that starts and ends on the same C4 element (visual self-loop in Context view).
                || sourceId.Equals(targetId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Edges are treated as duplicates when their mapped endpoints, type, label and
            // technology match case-insensitively. For example, edges from two hidden nodes A and
            // B to X both become anchor→X, and only the first is kept.
            var edgeKey = string.Join(
                "|",
                sourceId,
                targetId,
                edge.EdgeType,
                edge.Label ?? string.Empty,
                edge.Technology ?? string.Empty);
            if (!contextEdgeKeys.Add(edgeKey))
            {
                continue;
            }

            // A new DTO is built so the original topology edge keeps its real endpoints. Only
            // these five properties are carried over.
            contextEdges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceId,
                TargetId = targetId,
                EdgeType = edge.EdgeType,
                Label = edge.Label,
                Technology = edge.Technology
            });
        }

        return contextEdges;
    }

    /// <summary>
    /// Returns an Id unchanged when the node is in the view. Otherwise it returns the anchor Id, or
    /// null when there is no anchor, which makes the caller skip the edge.
    /// </summary>
    private static string MapContextConnectorEndpoint(
        string endpointId,
        ISet<string> contextNodeIds,
        string contextAnchorNodeId)
    {
        if (contextNodeIds.Contains(endpointId))
        {
            return endpointId;
        }

        if (string.IsNullOrWhiteSpace(contextAnchorNodeId))
        {
            return null;
        }

        return contextAnchorNodeId;
    }

    /// <summary>
    /// Starts a generation run with a new sequential correlation id and empties every
    /// instance-level lookup, so values from an earlier run on the same instance are not reused.
    /// </summary>
    private void ResetGenerationCaches()
    {
        _generationCorrelationId = SequentialGuid.NewSequentialGuid();
        _serviceIdByTopologyNodeKey.Clear();
        _groupNameByMonitorAgentId.Clear();
        _systemIdByApplicationName.Clear();
        _generatedServiceIds.Clear();
        _subjectBoundaryIdByDiagramId.Clear();
        _syncedTransportContractKeys.Clear();
        _endPointsBySourceId.Clear();
        _reservedDiagramNames.Clear();
    }
}
