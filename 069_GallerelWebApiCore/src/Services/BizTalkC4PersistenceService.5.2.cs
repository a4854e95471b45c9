/*
 * Builds the container-level C4 diagram for one BizTalk application from a topology graph. It
 * creates an application boundary, places the external nodes outside it, and then fills up to four
 * nested subgraph boundaries: ingress, processing, transformation and egress. Every rendered node
 * is first stored as an element in the set and then placed as a diagram node. The map from
 * topology node ids to diagram node ids is built as nodes are placed, so the connectors have to be
 * created last. The same map is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
    {
        /// <summary>
        /// Returns a map from each rendered topology node id to the diagram node id created for it.
        /// A single nodeOrder counter runs across all node kinds, so order values never repeat
        /// within a diagram. For example, two external nodes take orders 0 and 1, and the first
        /// receive port then takes 2.
        /// </summary>
        private async Task<Dictionary<string, int>> GenerateContainerDiagramContentAsync(
            int diagramId,
            int setId,
            BizTalkTopologyGraphDto topology,
            string diagramSubjectKey,
            bool generateGallerelRepositoryArtifacts)
        {
            var nodeIdMap = new Dictionary<string, int>();
            // Tracks every node already placed, ignoring case, so that pipelines and stray receive
            // locations are not placed a second time.
            var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Each lookup groups edges of one relation type, so the member nodes of a port or
            // location can be fetched by relation.
            var receiveLocationMemberships = BuildEdgeLookup(topology.Edges, "has-receive-location");
            var receivePipelineMemberships = BuildEdgeLookup(topology.Edges, "uses-receive-pipeline");
            var sendPipelineMemberships = BuildEdgeLookup(topology.Edges, "uses-send-pipeline");
            // Node ids that differ only in case collapse to their first node.
            var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            var seededPositions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);

            // The application boundary takes order 0 and is the only boundary created with
            // isGenerated true. Every subgraph below is nested inside it.
            var appBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"boundary_{topology.ApplicationName}"), topology.ApplicationName, C4BoundaryType.Group, 0,
                BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "subject"), null, null, isGenerated: true);

            // Starts at 1 because the application boundary holds 0. The counter grows only when a
            // boundary is actually created, so the orders stay contiguous. For example, a topology
            // with only maps gives the transformation boundary order 1.
            var boundaryOrder = 1;
            var nodeOrder = 0;

            // External nodes are sorted by outside sort order, then label, then id. This gives
            // them stable positions from one run to the next.
            var externalNodes = topology.Nodes
                .Where(node => node.NodeType is "ExternalEndpoint" or "ExternalSystem")
                .OrderBy(ResolveContextOutsideSortOrder)
                .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Anchors the outside layout on the Application node, or on the BizTalkServer node if
            // there is none. Both can be missing, and then the anchor is null.
            var ownerNode = topology.Nodes.FirstOrDefault(node => node.NodeType == "Application")
                ?? topology.Nodes.FirstOrDefault(node => node.NodeType == "BizTalkServer");

            SeedContainerOutsideBoundaryPositions(topology, ownerNode, externalNodes, seededPositions);

            foreach (var externalNode in externalNodes)
            {
                // ExternalSystem nodes become SoftwareSystem elements, and ExternalEndpoint nodes
                // become ExternalSystem elements. Neither kind is given a boundary.
                var kind = externalNode.NodeType is "ExternalSystem" or "ReferencedApplication"
                    ? C4ElementKind.SoftwareSystem
                    : C4ElementKind.ExternalSystem;

                var elementNodeId = await AddContainerNodeAsync(externalNode, null, kind, nodeOrder++, null);
                nodeIdMap[externalNode.Id] = elementNodeId;
                renderedNodeIds.Add(externalNode.Id);
            }

            var receivePorts = GetOrderedNodes(topology, "ReceivePort");
            var allReceiveLocations = GetOrderedNodes(topology, "ReceiveLocation");

            // The ingress boundary is created when there are receive ports or receive locations,
            // even when no port exists.
            if (receivePorts.Count > 0 || allReceiveLocations.Count > 0)
            {
                var receivePortBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"container_ingress_{topology.ApplicationName}"), "Ingress Messaging", C4BoundaryType.Subgraph, boundaryOrder++,
                    BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "ingress"), appBoundaryId, null, isGenerated: false);

                foreach (var receivePort in receivePorts)
                {
                    var receivePortNodeId = await AddContainerNodeAsync(receivePort, receivePortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                    nodeIdMap[receivePort.Id] = receivePortNodeId;
                    renderedNodeIds.Add(receivePort.Id);

                    // Receive locations come from has-receive-location edges and are placed right
                    // after their port. The pipelines of each location follow it.
                    foreach (var receiveLocation in GetRelatedNodes(receivePort, receiveLocationMemberships, nodeById, "ReceiveLocation"))
                    {
                        var receiveLocationNodeId = await AddContainerNodeAsync(receiveLocation, receivePortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                        nodeIdMap[receiveLocation.Id] = receiveLocationNodeId;
                        renderedNodeIds.Add(receiveLocation.Id);

                        // Pipelines linked by either receive-pipeline or send-pipeline edges are
                        // placed, but only the first time any location reaches them.
                        foreach (var pipeline in GetRelatedNodes(receiveLocation, receivePipelineMemberships, nodeById, "Pipeline")
                            .Concat(GetRelatedNodes(receiveLocation, sendPipelineMemberships, nodeById, "Pipeline"))
                            .Where(node => !renderedNodeIds.Contains(node.Id)))
                        {
                            var pipelineNodeId = await AddContainerNodeAsync(pipeline, receivePortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                            nodeIdMap[pipeline.Id] = pipelineNodeId;
                            renderedNodeIds.Add(pipeline.Id);
                        }
                    }
                }

                // Receive locations that no port reached are still placed in the ingress boundary,
                // after all the ports.
                foreach (var receiveLocation in allReceiveLocations.Where(node => !renderedNodeIds.Contains(node.Id)))
                {
                    var receiveLocationNodeId = await AddContainerNodeAsync(receiveLocation, receivePortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                    nodeIdMap[receiveLocation.Id] = receiveLocationNodeId;
                    renderedNodeIds.Add(receiveLocation.Id);
                }
            }

            var orchestrations = GetOrderedNodes(topology, "Orchestration");
            if (orchestrations.Count > 0)
            {
                var orchestrationBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"container_processing_{topology.ApplicationName}"), "Processing and Orchestration", C4BoundaryType.Subgraph, boundaryOrder++,
                    BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "processing"), appBoundaryId, null, isGenerated: false);

                foreach (var orchestration in orchestrations)
                {
                    // Only orchestrations pass the "BizTalk Service" subtype. Every other node
                    // passes null.
                    var orchestrationNodeId = await AddContainerNodeAsync(orchestration, orchestrationBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, "BizTalk Service");
                    nodeIdMap[orchestration.Id] = orchestrationNodeId;
                    renderedNodeIds.Add(orchestration.Id);
                }
            }

            var maps = GetOrderedNodes(topology, "Map");
            if (maps.Count > 0)
            {
                var transformationBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"container_transformation_{topology.ApplicationName}"), "Transformation", C4BoundaryType.Subgraph, boundaryOrder++,
                    BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "transformation"), appBoundaryId, null, isGenerated: false);

                foreach (var map in maps)
                {
                    var mapNodeId = await AddContainerNodeAsync(map, transformationBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                    nodeIdMap[map.Id] = mapNodeId;
                    renderedNodeIds.Add(map.Id);
                }
            }

            var sendPortGroups = GetOrderedNodes(topology, "SendPortGroup");
            var sendPorts = GetOrderedNodes(topology, "SendPort");

            if (sendPortGroups.Count > 0 || sendPorts.Count > 0)
            {
                var sendPortBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"container_egress_{topology.ApplicationName}"), "Egress Messaging", C4BoundaryType.Subgraph, boundaryOrder++,
                    BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "egress"), appBoundaryId, null, isGenerated: false);

                foreach (var sendPortGroup in sendPortGroups)
                {
                    // Send port groups are placed as Container elements and come before the
                    // individual send ports, which are ServiceNodes.
                    var sendPortGroupNodeId = await AddContainerNodeAsync(sendPortGroup, sendPortBoundaryId, C4ElementKind.Container, nodeOrder++, null);
                    nodeIdMap[sendPortGroup.Id] = sendPortGroupNodeId;
                    renderedNodeIds.Add(sendPortGroup.Id);
                }

                foreach (var sendPort in sendPorts)
                {
                    var sendPortNodeId = await AddContainerNodeAsync(sendPort, sendPortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                    nodeIdMap[sendPort.Id] = sendPortNodeId;
                    renderedNodeIds.Add(sendPort.Id);

                    // A pipeline already placed under a receive location is skipped here. A
                    // pipeline shared by both sides therefore stays in the ingress boundary.
                    foreach (var pipeline in GetRelatedNodes(sendPort, receivePipelineMemberships, nodeById, "Pipeline")
                        .Concat(GetRelatedNodes(sendPort, sendPipelineMemberships, nodeById, "Pipeline"))
                        .Where(node => !renderedNodeIds.Contains(node.Id)))
                    {
                        var pipelineNodeId = await AddContainerNodeAsync(pipeline, sendPortBoundaryId, C4ElementKind.ServiceNode, nodeOrder++, null);
                        nodeIdMap[pipeline.Id] = pipelineNodeId;
                        renderedNodeIds.Add(pipeline.Id);
                    }
                }
            }

            // Runs after every node is placed, so that nodeIdMap can resolve both ends of each
            // edge. Only edges that ShouldPersistEdge accepts for container diagrams are passed
            // on, together with a case-insensitive node lookup.
            await CreateConnectorsFromEdgesAsync(diagramId, topology.Edges.Where(edge => ShouldPersistEdge(edge, C4DiagramType.Container)), nodeIdMap,
                topology.Nodes.GroupBy(n => n.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase), generateGallerelRepositoryArtifacts);

            return nodeIdMap;

            // Captures setId and diagramId from the enclosing method. It first adds an element
            // carrying the node's label, description and topology id, at a position derived from
            // the order. It then places that element as a diagram node in the given boundary, or
            // outside any boundary when boundaryId is null.
            async Task<int> AddContainerNodeAsync(BizTalkTopologyNodeDto node, int? boundaryId, C4ElementKind kind, int order, string subType)
            {
                var elementId = await AddElementAsync(setId, node.Label, GetElementSubType(kind), BuildGeneratedElementDescription(node),
                    C4Position.Create(order, GetRowIndex(order)), node.Id, subType: subType);
                return await CreateNodeAsync(diagramId, elementId, boundaryId, kind, order, null);
            }
        }

        /// <summary>
        /// Sorts the external nodes into a left lane and a right lane around the anchor, then fills
        /// seededPositions for each lane through SeedLane.
        /// </summary>
        private static void SeedContainerOutsideBoundaryPositions(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto containerAnchorNode,
            IReadOnlyList<BizTalkTopologyNodeDto> externalNodes,
            Dictionary<string, (double X, double Y)> seededPositions)
        {
            // With no external nodes there is nothing to seed, and the dictionary stays as it is.
            if (externalNodes.Count == 0)
            {
                return;
            }

            var leftLaneNodes = new List<BizTalkTopologyNodeDto>();
            var rightLaneNodes = new List<BizTalkTopologyNodeDto>();

            foreach (var externalNode in externalNodes)
            {
                // The anchor may be null, so its id is passed on with a null-conditional. Any lane
                // other than Left falls through to the right lane.
                var lane = ResolveContextLayoutLane(topology, externalNode, containerAnchorNode?.Id);
                if (lane == ContextLayoutLane.Left)
                {
                    leftLaneNodes.Add(externalNode);
                    continue;
                }

                rightLaneNodes.Add(externalNode);
            }

            // The two lanes are seeded with the same arguments except the first, which is 260 for
            // the left lane and 1580 for the right.
            SeedLane(leftLaneNodes, 260, 860, 170, seededPositions, topRowY: 620);
            SeedLane(rightLaneNodes, 1580, 860, 170, seededPositions, topRowY: 620);
        }
    }
}
