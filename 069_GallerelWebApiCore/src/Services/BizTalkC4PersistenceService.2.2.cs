/*
 * Builds the contents of a BizTalk application component diagram from a topology graph. Under one
 * root boundary it adds up to four sections in a fixed order (ingress messaging, runtime flow,
 * egress messaging, referenced artifacts), inserting a diagram node for each topology node it
 * places. Every section shares three pieces of state: nodeIdMap, which maps topology ids to
 * inserted diagram node ids; renderedNodeIds, which stops a node being placed again in a later
 * section; and the running boundaryOrder and nodeOrder counters. Connectors are created only after
 * all nodes exist, because they are resolved through nodeIdMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns nodeIdMap so callers can reach each placed topology node's diagram node id. Note
    /// that nodeIdMap compares keys case-sensitively, while nodeById and renderedNodeIds ignore
    /// case.
    /// </summary>
    private async Task<Dictionary<string, int>> GenerateComponentDiagramContentAsync(int diagramId, int setId, BizTalkTopologyGraphDto topology, string diagramSubjectKey, bool generateGallerelRepositoryArtifacts)
    {
        var nodeIdMap = new Dictionary<string, int>();
        // ToDictionary throws on duplicate node ids, so ids that differ only in case also make
        // generation fail here.
        var nodeById = topology.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        // Each lookup indexes the topology edges of one relation name. GetRelatedNodes uses these
        // lookups to find a node's members of a given node type.
        var receiveLocationMemberships = BuildEdgeLookup(topology.Edges, "has-receive-location");
        var sendPortMemberships = BuildEdgeLookup(topology.Edges, "contains-send-port");
        var receivePipelineMemberships = BuildEdgeLookup(topology.Edges, "uses-receive-pipeline");
        var sendPipelineMemberships = BuildEdgeLookup(topology.Edges, "uses-send-pipeline");
        // Shared across all sections, so a node claimed by an earlier section is skipped by the
        // later filters.
        var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // The root boundary takes sort order 0, which is why boundaryOrder starts at 1 for the
        // child boundaries.
        var rootBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"boundary_component_{topology.ApplicationName}"), topology.ApplicationName, C4BoundaryType.System, sortOrder: 0, generationKey: BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, "subject"), isRootBoundary: true);
        var boundaryOrder = 1;
        var nodeOrder = 0;

        var receivePorts = GetOrderedNodes(topology, "ReceivePort");
        var allReceiveLocations = GetOrderedNodes(topology, "ReceiveLocation");
        // The ingress section is created only when the topology has at least one receive port or
        // receive location.
        if (receivePorts.Count > 0 || allReceiveLocations.Count > 0)
        {
            var ingressBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_ingress_{topology.ApplicationName}"), "Ingress Messaging", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, "ingress"), rootBoundaryId);
            foreach (var receivePort in receivePorts)
            {
                // Each receive port gets its own container nested in the ingress boundary. Its
                // locations and their pipelines are placed inside that container.
                var receivePortBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_receive_port_{receivePort.Id}"), $"Receive Port - {receivePort.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"receive-port:{receivePort.Id}"), ingressBoundaryId);
                var receivePortNodeId = await InsertNodeAsync(diagramId, setId, receivePort, receivePortBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[receivePort.Id] = receivePortNodeId;
                renderedNodeIds.Add(receivePort.Id);

                foreach (var receiveLocation in GetRelatedNodes(receivePort, receiveLocationMemberships, nodeById, "ReceiveLocation"))
                {
                    var receiveLocationNodeId = await InsertNodeAsync(diagramId, setId, receiveLocation, receivePortBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                    nodeIdMap[receiveLocation.Id] = receiveLocationNodeId;
                    renderedNodeIds.Add(receiveLocation.Id);

                    // Both receive-pipeline and send-pipeline edges are followed. The Where filter
                    // is evaluated lazily as the loop advances, so a pipeline reached through both
                    // edge kinds is seen as rendered after its first pass and is placed only once.
                    // A pipeline shared by several locations is placed under the first location
                    // that reaches it.
                    foreach (var pipeline in GetRelatedNodes(receiveLocation, receivePipelineMemberships, nodeById, "Pipeline").Concat(GetRelatedNodes(receiveLocation, sendPipelineMemberships, nodeById, "Pipeline")).Where(p => !renderedNodeIds.Contains(p.Id)))
                    {
                        var pipelineBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_pipeline_{pipeline.Id}"), $"Pipeline - {pipeline.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"pipeline:{pipeline.Id}"), receivePortBoundaryId);
                        var pipelineNodeId = await InsertNodeAsync(diagramId, setId, pipeline, pipelineBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                        nodeIdMap[pipeline.Id] = pipelineNodeId;
                        renderedNodeIds.Add(pipeline.Id);

                        // The helper inserts component nodes and returns the next free node order,
                        // so its result must replace nodeOrder.
                        nodeOrder = await AddPipelineComponentNodesAsync(diagramId, setId, pipelineBoundaryId, pipelineNodeId, receiveLocation, pipeline, nodeOrder);
                    }
                }
            }

            // Receive locations that no port edge reached are placed directly in the ingress
            // boundary, after all port-owned locations.
            foreach (var receiveLocation in allReceiveLocations.Where(cc => !renderedNodeIds.Contains(cc.Id)))
            {
                var receiveLocationNodeId = await InsertNodeAsync(diagramId, setId, receiveLocation, ingressBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[receiveLocation.Id] = receiveLocationNodeId;
                renderedNodeIds.Add(receiveLocation.Id);
            }
        }

        var orchestrations = GetOrderedNodes(topology, "Orchestration");
        // ToList materialises the filtered maps, so Count reflects only maps not yet placed.
        var maps = GetOrderedNodes(topology, "Map").Where(map => !renderedNodeIds.Contains(map.Id)).ToList();
        if (orchestrations.Count > 0 || maps.Count > 0)
        {
            // This boundary holds the runtime-flow section. Maps go into it directly, and each
            // orchestration gets its own nested container.
            var ingressBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_runtimeflow_{topology.ApplicationName}"), "Runtime Flow", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, "runtime-flow"), rootBoundaryId);

            // Maps are inserted before orchestrations, so maps always take the lower node orders
            // in this section.
            foreach (var map in maps)
            {
                var mapNodeId = await InsertNodeAsync(diagramId, setId, map, ingressBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[map.Id] = mapNodeId;
                renderedNodeIds.Add(map.Id);
            }

            foreach (var orchestration in orchestrations)
            {
                // Each orchestration gets its own container, mirroring the per-port layout of the
                // ingress section.
                var orchestrationBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_orchestration_{orchestration.Id}"), $"Orchestration - {orchestration.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"orchestration:{orchestration.Id}"), ingressBoundaryId);
                var orchestrationNodeId = await InsertNodeAsync(diagramId, setId, orchestration, orchestrationBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[orchestration.Id] = orchestrationNodeId;
                renderedNodeIds.Add(orchestration.Id);
            }
        }

        // Send side of the diagram: send port groups, send ports and their pipelines.
        var sendPortGroups = GetOrderedNodes(topology, "SendPortGroup");
        // All send ports are read here. Those placed inside a group below are marked rendered and
        // skipped by the ungrouped loop.
        var allSendPorts = GetOrderedNodes(topology, "SendPort");
        if ( sendPortGroups.Count > 0 || allSendPorts.Count > 0
        )
        {
            var ingressBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_egress_{topology.ApplicationName}"), "Egress Messaging", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, "egress"), rootBoundaryId);
            // The loop variables reuse receive-side names, but they hold send port groups and
            // their member send ports.
            foreach (var receivePort in sendPortGroups)
            {
                var receivePortBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_spg_{receivePort.Id}"), $"Send Port Group — {receivePort.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"send-port-group:{receivePort.Id}"), ingressBoundaryId);
                // The group node uses the BizTalkEGateway element kind. Every other node placed in
                // these sections uses BizTalkMessageBox.
                var receivePortNodeId = await InsertNodeAsync(diagramId, setId, receivePort, receivePortBoundaryId, C4ElementKind.BizTalkEGateway, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[receivePort.Id] = receivePortNodeId;
                renderedNodeIds.Add(receivePort.Id);

                // Send ports reached through contains-send-port edges are placed inside the group
                // container. Pipelines are resolved only for the ungrouped send ports handled
                // below.
                foreach (var receiveLocation in GetRelatedNodes(receivePort, sendPortMemberships, nodeById, "SendPort"))
                {
                    var receiveLocationNodeId = await InsertNodeAsync(diagramId, setId, receiveLocation, receivePortBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                    nodeIdMap[receiveLocation.Id] = receiveLocationNodeId;
                    renderedNodeIds.Add(receiveLocation.Id);
                }
            }

            // Ungrouped send ports have no container of their own. They and their pipeline
            // containers sit directly in the egress boundary.
            foreach (var sp in allSendPorts.Where(sp => !renderedNodeIds.Contains(sp.Id)))
            {
                var sendPortNodeId = await InsertNodeAsync(diagramId, setId, sp, ingressBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[sp.Id] = sendPortNodeId;
                renderedNodeIds.Add(sp.Id);

                // Pipelines: edges first, then fall back to the SendPipeline / SendPipelineData
                // properties of the send port.
                var resolvedPipelines = GetRelatedNodes(sp, receivePipelineMemberships, nodeById, "Pipeline")
                    .Concat(GetRelatedNodes(sp, sendPipelineMemberships, nodeById, "Pipeline"))
                    .Where(p => !renderedNodeIds.Contains(p.Id))
                    .ToList();

                // resolvedPipelines is materialised before this loop, so its Count can still
                // decide the synthetic fallback afterwards.
                foreach (var pipeline in resolvedPipelines)
                {
                    // The pipeline container is parented to the egress boundary, not to a per-port
                    // container.
                    var pipelineBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_pipeline_{pipeline.Id}"), $"Pipeline - {pipeline.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"pipeline:{pipeline.Id}"), ingressBoundaryId);
                    var pipelineNodeId = await InsertNodeAsync(diagramId, setId, pipeline, pipelineBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                    nodeIdMap[pipeline.Id] = pipelineNodeId;
                    renderedNodeIds.Add(pipeline.Id);
                    nodeOrder = await AddPipelineComponentNodesAsync(diagramId, setId, pipelineBoundaryId, pipelineNodeId, sp, pipeline, nodeOrder);
                }

                // Synthesise a pipeline node from the SendPipeline/SendPipelineData properties
                // when the topology has no explicit pipeline nodes for this send port.
                if (resolvedPipelines.Count == 0 && (!string.IsNullOrWhiteSpace(sp.Properties?.GetValueOrDefault("SendPipeline")) || !string.IsNullOrWhiteSpace(sp.Properties?.GetValueOrDefault("SendPipelineData"))))
                {
                    // The synthetic id is derived from the send port id, so it is unique per port;
                    // for example, port "SP1" yields "SP1__synthetic_send_pipeline". The label is
                    // the SendPipeline value, or "Send Pipeline" when that key is absent or
                    // Properties is null.
                    var synthetic = new BizTalkTopologyNodeDto
                    {
                        Id = $"{sp.Id}__synthetic_send_pipeline",
                        NodeType = "Pipeline",
                        Label = sp.Properties?.GetValueOrDefault("SendPipeline") ?? "Send Pipeline",
                        Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["PipelineType"] = "Send",
                            ["ApplicationName"] = topology.ApplicationName
                        }
                    };

                    // The boundary alias and generation key follow the same pipeline scheme as
                    // real pipelines, keyed by the synthetic id.
                    var pipelineBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_pipeline_{synthetic.Id}"), $"Pipeline - {synthetic.Label}", C4BoundaryType.Container, boundaryOrder++, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, $"pipeline:{synthetic.Id}"), ingressBoundaryId);
                    var pipelineNodeId = await InsertNodeAsync(diagramId, setId, synthetic, pipelineBoundaryId, C4ElementKind.BizTalkMessageBox, nodeOrder++, generateGallerelRepositoryArtifacts);
                    // The synthetic id is not added to renderedNodeIds. It is not in
                    // topology.Nodes, so no later filter would look for it anyway.
                    nodeIdMap[synthetic.Id] = pipelineNodeId;

                    // Connect the send port directly to the synthesized pipeline node so the diagram
                    // still shows the send pipeline association.
                    await _diagramService.InsertConnectorAsync(new C4DiagramConnectorModel
                    {
                        C4DiagramId = diagramId,
                        SourceC4DiagramNodeId = sendPortNodeId,
                        TargetC4DiagramNodeId = pipelineNodeId,
                        Label = synthetic.Label,
                        Protocol = "Send",
                        GenerationSource = GenerationSourceBizTalk,
                    }, _generationCorrelationId);

                    // Component nodes are derived from the send port and the synthetic pipeline,
                    // exactly as for edge-resolved pipelines.
                    nodeOrder = await AddPipelineComponentNodesAsync(diagramId, setId, pipelineBoundaryId, pipelineNodeId, sp, synthetic, nodeOrder);
                }
            }
        }

        // Collects Map and Pipeline nodes flagged IsReferencedArtifact that no earlier section
        // placed. A null Properties is replaced with an empty case-insensitive dictionary before
        // IsTrue reads the flag. Ordering by type, then label, puts all maps before all pipelines.
        var referencedArtifacts = topology.Nodes
            .Where(n => n.NodeType is "Map" or "Pipeline")
            .Where(n => IsTrue(n.Properties ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), "IsReferencedArtifact"))
            .Where(n => !renderedNodeIds.Contains(n.Id))
            .OrderBy(n => n.NodeType, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (referencedArtifacts.Count > 0)
        {
            // As the last boundary it uses the current boundaryOrder without incrementing it.
            var referencedBoundaryId = await CreateBoundaryAsync(diagramId, SanitizeAlias($"component_refs_{topology.ApplicationName}"), "Referenced Artifacts", C4BoundaryType.Container, boundaryOrder, BuildBoundaryGenerationKey(C4DiagramType.BizTalkApplicationComponent, diagramSubjectKey, "referenced"), rootBoundaryId);
            foreach (var artifact in referencedArtifacts)
            {
                // Unlike the other sections, the element kind here comes from the node type
                // through MapNodeTypeToComponentElement.
                var artifactNodeId = await InsertNodeAsync(diagramId, setId, artifact, referencedBoundaryId, MapNodeTypeToComponentElement(artifact.NodeType), nodeOrder++, generateGallerelRepositoryArtifacts);
                nodeIdMap[artifact.Id] = artifactNodeId;
                renderedNodeIds.Add(artifact.Id);
            }
        }

        // Runs only after every section has inserted its nodes, because connector endpoints are
        // looked up in nodeIdMap. A fresh case-insensitive id-to-node dictionary is passed in
        // alongside the component edge set.
        await CreateConnectorsFromEdgesAsync(diagramId, BuildComponentConnectorEdges(topology), nodeIdMap, topology.Nodes.ToDictionary(n => n.Id, StringComparer.OrdinalIgnoreCase), generateGallerelRepositoryArtifacts);
        // Callers receive every placed topology id, including synthetic pipeline ids, mapped to
        // its diagram node id.
        return nodeIdMap;
    }
}
