/*
 * Turns a topology graph's runtime-flow edges into numbered diagram nodes and connectors, clears
 * the per-run lookup state, and attaches generated services and their relations to an integration
 * landscape. AggregateDynamicRuntimeEdges filters runtime edges, merges them into buckets and
 * orders them, falling back to synthetic edges when only runtime evidence exists.
 * GenerateDynamicDiagramContentAsync then inserts one node per participant and one connector per
 * merged step. ResetGenerationCaches gives each run a new correlation id and empty maps, which the
 * insert and landscape code share. UpsertIntegrationLandscapeAsync reads _generatedServiceIds, so
 * it only sees services recorded earlier in the same run.
 */
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System.Globalization;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns a map from topology node id to inserted diagram node id; the map is empty when no
    /// runtime step survives aggregation, and no nodes or connectors are written in that case.
    /// </summary>
    private async Task<Dictionary<string, int>> GenerateDynamicDiagramContentAsync(int diagramId, int setId, BizTalkTopologyGraphDto topology, bool generateGallerelRepositoryArtifacts)
    {
        Dictionary<string, int> nodeIdMap = new(StringComparer.OrdinalIgnoreCase);
        DynamicRuntimeEdgeSelectionResult runtimeSelection = AggregateDynamicRuntimeEdges(topology);
        List<BizTalkTopologyEdgeDto> runtimeEdges = runtimeSelection.Edges;

        // Omitted steps are only logged, so skipped runtime evidence never fails the generation.
        if (runtimeSelection.Issues.Count > 0)
        {
            _logger.LogInformation(
                "Collapsed BizTalk runtime evidence for '{Application}' with {IssueCount} omitted runtime step(s): {Issues}",
                topology.ApplicationName,
                runtimeSelection.Issues.Count,
                string.Join(" | ", runtimeSelection.Issues));
        }

        if (runtimeEdges.Count == 0)
        {
            return nodeIdMap;
        }

        // Collect only nodes that are participants in runtime flow edges, in the edge definition order.
        List<string> runtimeNodeIds = [];
        // Node ids that differ only in case collapse to their first node.
        Dictionary<string, BizTalkTopologyNodeDto> topologyNodesById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        foreach (BizTalkTopologyEdgeDto edge in runtimeEdges)
        {
            // Collects participants in first-seen order without duplicates; for example, edges
            // A->B and B->C give A, B, C, which becomes the node order.
            if (!runtimeNodeIds.Contains(edge.SourceId, StringComparer.OrdinalIgnoreCase))
            {
                runtimeNodeIds.Add(edge.SourceId);
            }

            if (!runtimeNodeIds.Contains(edge.TargetId, StringComparer.OrdinalIgnoreCase))
            {
                runtimeNodeIds.Add(edge.TargetId);
            }
        }

        int order = 0;

        foreach (string topologyNodeId in runtimeNodeIds)
        {
            // Every participant id must exist among the topology nodes; a missing id throws
            // KeyNotFoundException from the indexer.
            BizTalkTopologyNodeDto topologyNode = topologyNodesById[topologyNodeId];
            // Nodes are top-level (no parent) and get relOrder 0, 1, 2... in participant order,
            // with the element kind derived from the node type.
            int insertedNodeId = await InsertNodeAsync(
                diagramId,
                setId,
                topologyNode,
                boundaryId: null,
                elementKind: MapNodeTypeToDynamicElement(topologyNode.NodeType),
                order: order++,
                generateGallerelRepositoryArtifacts: generateGallerelRepositoryArtifacts);
            // Keyed by the node's own Id as stored in the topology, which is the value edges are
            // later looked up against.
            nodeIdMap[topologyNode.Id] = insertedNodeId;
        }

        // Step numbers start at 1 and advance only when a connector is written, so with three
        // edges where the second has an unmapped end, the written steps are 1 and 2.
        int step = 1;
        foreach (BizTalkTopologyEdgeDto edge in runtimeEdges)
        {
            if (nodeIdMap.TryGetValue(edge.SourceId, out int sourceNodeId) &&
                nodeIdMap.TryGetValue(edge.TargetId, out int targetNodeId))
            {
                // The label falls back to the edge type when the edge has no label, and RelOrder
                // carries the step number that orders the dynamic diagram.
                C4DiagramConnectorModel connector = new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = sourceNodeId,
                    TargetC4DiagramNodeId = targetNodeId,
                    Label = edge.Label ?? edge.EdgeType,
                    Protocol = edge.Technology,
                    RelOrder = step++,
                    GenerationSource = GenerationSourceBizTalk,
                };

                // The connector is tagged with the run's correlation id, which
                // ResetGenerationCaches renews.
                await _diagramService.InsertConnectorAsync(connector, _generationCorrelationId);
            }
        }

        return nodeIdMap;
    }

    /// <summary>
    /// Produces the merged, ordered runtime steps plus a list of human-readable reasons for every
    /// step that was dropped.
    /// </summary>
    private DynamicRuntimeEdgeSelectionResult AggregateDynamicRuntimeEdges(BizTalkTopologyGraphDto topology)
    {
        Dictionary<string, BizTalkTopologyNodeDto> nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        // Keeps only runtime-flow edges (case-insensitive) whose source and target are both known
        // nodes.
        List<BizTalkTopologyEdgeDto> runtimeEdgeSource = topology.Edges
            .Where(edge => string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase))
            .Where(edge => nodeById.ContainsKey(edge.SourceId) && nodeById.ContainsKey(edge.TargetId))
            .ToList();

        // When no explicit runtime-flow edge exists but the topology still carries runtime
        // evidence, synthetic edges stand in for them.
        if (runtimeEdgeSource.Count == 0 && HasRuntimeEvidence(topology))
        {
            runtimeEdgeSource = BuildSyntheticRuntimeEdges(topology);
        }

        if (runtimeEdgeSource.Count == 0)
        {
            return new DynamicRuntimeEdgeSelectionResult([], []);
        }

        List<string> issues = [];
        Dictionary<string, DynamicRuntimeEdgeAccumulator> buckets = new(StringComparer.OrdinalIgnoreCase);

        foreach (BizTalkTopologyEdgeDto edge in runtimeEdgeSource)
        {
            // This check also covers synthetic edges, which did not pass through the endpoint
            // filter above.
            if (!nodeById.TryGetValue(edge.SourceId, out BizTalkTopologyNodeDto sourceNode) ||
                !nodeById.TryGetValue(edge.TargetId, out BizTalkTopologyNodeDto targetNode))
            {
                issues.Add($"Skipped runtime step {edge.SourceId}->{edge.TargetId}: source or target node was missing.");
                continue;
            }

            int order = GetDynamicEdgeOrder(edge, nodeById);
            // Order values of 90 or more are treated as unsupported participant paths; they are
            // reported in issues and never drawn.
            if (order >= 90)
            {
                issues.Add($"Skipped runtime step {sourceNode.Label}->{targetNode.Label}: unsupported participant path.");
                continue;
            }

            (string directMessageType, string directMessageIdentifier, long messageTypeCount) = ResolveRuntimeMessageType(edge, sourceNode, targetNode);
            // Include the resolved message type so steps on the same (order, source, target)
            // that carry different message types don't get merged into one arrow.
            string key = string.Join('|',
                order.ToString(CultureInfo.InvariantCulture),
                edge.SourceId,
                edge.TargetId,
                directMessageType,
                directMessageIdentifier);

            // The first edge for a key fixes the bucket's action, segment, technology and message
            // type; later edges with the same key only add counts, widen the time window and
            // append skip reasons.
            if (!buckets.TryGetValue(key, out DynamicRuntimeEdgeAccumulator bucket))
            {
                // Action falls back from the action property to the first label segment to the
                // edge type; Segment defaults to "Observed"; Technology takes the first non-blank
                // of property, edge, source node and target node. MessageTypeCount starts at 0
                // because it is summed below.
                bucket = new DynamicRuntimeEdgeAccumulator(
                    sourceId: edge.SourceId,
                    targetId: edge.TargetId,
                    edgeType: edge.EdgeType,
                    order: order,
                    action: BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault(RuntimeFlowActionPropertyKey),
                        BizTalkTopologyLabelHelper.GetFirstLabelSegment(edge.Label),
                        edge.EdgeType),
                    segment: BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault(RuntimeFlowSegmentPropertyKey),
                        "Observed"),
                    technology: BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault(RuntimeFlowTechnologyPropertyKey),
                        edge.Technology,
                        sourceNode.Technology,
                        targetNode.Technology),
                    messageTypeKey: directMessageType,
                    messageTypeDisplay: directMessageIdentifier,
                    messageTypeCount: 0);
                buckets.Add(key, bucket);
            }

            // Metrics are summed over all edges merged into the bucket; for example, two steps
            // reporting 3 and 4 instances give InstanceCount 7.
            bucket.InstanceCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, RuntimeFlowInstanceCountPropertyKey, "instance(s)");
            bucket.CompletedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, RuntimeFlowCompletedCountPropertyKey, "completed");
            bucket.FailedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, RuntimeFlowFailedCountPropertyKey, "failed/terminated");
            bucket.ObservedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, RuntimeFlowObservedCountPropertyKey, "logpoint(s)");
            bucket.MessageTypeCount += messageTypeCount;

            (DateTimeOffset? firstSeen, DateTimeOffset? lastSeen, string? skipReason) = ResolveRuntimeWindow(edge, sourceNode, targetNode);
            // The window widens to the earliest first-seen and the latest last-seen time across
            // merged edges.
            bucket.FirstSeen = BizTalkTopologyLabelHelper.Min(bucket.FirstSeen, firstSeen);
            bucket.LastSeen = BizTalkTopologyLabelHelper.Max(bucket.LastSeen, lastSeen);

            // An explicit skip-reason property takes precedence over the reason derived from the
            // runtime window.
            string? bucketReason = BizTalkTopologyLabelHelper.FirstNonBlank(
                edge.Properties?.GetValueOrDefault(RuntimeFlowSkipReasonPropertyKey),
                skipReason);

            if (!string.IsNullOrWhiteSpace(bucketReason))
            {
                bucket.SkipReasons.Add(bucketReason);
            }
        }

        // Sorting by order, then source, target and message type key (case-insensitive) fixes a
        // stable sequence, which becomes the connector step numbering.
        List<BizTalkTopologyEdgeDto> edges = buckets.Values
            .OrderBy(bucket => bucket.Order)
            .ThenBy(bucket => bucket.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.MessageTypeKey, StringComparer.OrdinalIgnoreCase)
            .Select(BuildRuntimeFlowEdge)
            .ToList();

        // If every candidate was skipped but runtime evidence exists, synthetic edges are used
        // instead, while the collected issues are still returned.
        if (edges.Count == 0 && HasRuntimeEvidence(topology))
        {
            edges = BuildSyntheticRuntimeEdges(topology);
        }

        return new DynamicRuntimeEdgeSelectionResult(edges, issues);
    }

    private void ResetGenerationCaches()
    {
        // A new sequential id groups everything written in this run; the clears below keep lookups
        // from an earlier run from leaking into this one.
        _generationCorrelationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
        _serviceIdByTopologyNodeKey.Clear();
        _groupNameByMonitorAgentId.Clear();
        _systemIdByApplicationName.Clear();
        _generatedServiceIds.Clear();
        _subjectBoundaryIdByDiagramId.Clear();
        _subjectBoundaryBindingByDiagramId.Clear();
        _externalPartyServiceIdByKey.Clear();
        _syncedTransportContractKeys.Clear();
        _endPointsBySourceId.Clear();
        _reservedDiagramNames.Clear();
    }

    /// <summary>
    /// Does nothing unless the options ask for a landscape update, and only logs a warning when the
    /// integration or service manager is unavailable.
    /// </summary>
    private async Task UpsertIntegrationLandscapeAsync(
        BizTalkC4IntegrationOptions integrationOptions,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        Guid correlationId)
    {
        if (integrationOptions is null || !integrationOptions.UpdateIntegrationLandscape)
        {
            return;
        }

        if (_integrationManager is null || _serviceManager is null)
        {
            _logger.LogWarning("Skipped BizTalk Integration landscape upsert because required managers were not available.");
            return;
        }

        Integration? integration = ResolveOrCreateTargetIntegration(integrationOptions, correlationId);
        // Stops without changes when no integration could be resolved or it has no id, which
        // happens when neither a target id nor a target name is given.
        if (integration?.IntegrationId is not int integrationId)
        {
            return;
        }

        // Sorting gives a repeatable order in which the generated services are added.
        List<int> generatedServiceIds = _generatedServiceIds
            .OrderBy(id => id)
            .ToList();
        int addedServices = AddServicesToIntegration(integration, generatedServiceIds, correlationId);

        // Relations are kept only when both ends are in the integration's Services list, and a
        // null list counts as empty, so pairs reaching outside the landscape are dropped.
        HashSet<int> existingGeneratedServiceIds = (integration.Services ?? [])
            .Where(service => service.ServiceId.HasValue)
            .Select(service => service.ServiceId!.Value)
            .ToHashSet();

        List<ServiceRelationPair> relationPairs = await CollectGeneratedServiceRelationPairsAsync(topologyGraphs);
        List<ServiceRelationPair> embeddedPairs = relationPairs
            .Where(pair => existingGeneratedServiceIds.Contains(pair.SourceServiceId) &&
                           existingGeneratedServiceIds.Contains(pair.TargetServiceId))
            .ToList();

        // The returned count is the number of source services whose relation sets were updated,
        // used only for the log entry.
        int updatedRelationSources = EnsureServiceRelations(embeddedPairs, correlationId);

        _logger.LogInformation(
            "Upserted BizTalk Integration landscape for IntegrationId {IntegrationId}: added {AddedServices} service(s), updated {UpdatedSources} source relation set(s).",
            integration.IntegrationId,
            addedServices,
            updatedRelationSources);
    }

    /// <summary>
    /// Resolves in priority order: a positive target id, which must exist or KeyNotFoundException
    /// is thrown; then the trimmed target name; then a new integration with that name. Returns null
    /// when the manager is missing or no id and no name are given.
    /// </summary>
    private Integration? ResolveOrCreateTargetIntegration(BizTalkC4IntegrationOptions integrationOptions, Guid correlationId)
    {
        if (_integrationManager is null)
        {
            return null;
        }

        // A zero or negative id is ignored, and resolution falls through to the name.
        if (integrationOptions.TargetIntegrationId.HasValue && integrationOptions.TargetIntegrationId.Value > 0)
        {
            Integration? byId = _integrationManager.GetById(integrationOptions.TargetIntegrationId.Value);
            if (byId is null)
            {
                throw new KeyNotFoundException($"Integration {integrationOptions.TargetIntegrationId.Value} was not found.");
            }

            return byId;
        }

        string? integrationName = integrationOptions.TargetIntegrationName?.Trim();
        if (string.IsNullOrWhiteSpace(integrationName))
        {
            return null;
        }

        Integration? byName = _integrationManager.GetByName(integrationName);
        if (byName is not null)
        {
            return byName;
        }

        Integration newIntegration = new()
        {
            Name = integrationName,
            Description = $"Auto-created from BizTalk C4 generation for '{integrationName}'.",
            Services = [],
        };

        // The saved integration starts with an empty Services list, and the saved instance
        // returned by the manager is used from here on.
        return _integrationManager.Save(newIntegration, correlationId);
    }

    /// <summary>
    /// Gathers directed service-to-service pairs from every graph's component edges and external
    /// parties, using a set so a pair reached by several edges or graphs is kept once.
    /// </summary>
    private async Task<List<ServiceRelationPair>> CollectGeneratedServiceRelationPairsAsync(
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
    {
        HashSet<ServiceRelationPair> relationPairs = [];

        foreach (BizTalkTopologyGraphDto topology in topologyGraphs)
        {
            Dictionary<string, BizTalkTopologyNodeDto> nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            Dictionary<string, List<BizTalkTopologyEdgeDto>> receiveLocationMemberships = BuildEdgeLookup(topology.Edges, "has-receive-location");
            // Activation-filter and publishes-to edges are left out, so they never produce service
            // relations.
            IEnumerable<BizTalkTopologyEdgeDto> componentEdges = BuildComponentConnectorEdges(topology)
                .Where(edge => edge.EdgeType is not "activation-filter" and not "publishes-to");

            foreach (BizTalkTopologyEdgeDto edge in componentEdges)
            {
                if (!nodeById.TryGetValue(edge.SourceId, out BizTalkTopologyNodeDto sourceNode) ||
                    !nodeById.TryGetValue(edge.TargetId, out BizTalkTopologyNodeDto targetNode))
                {
                    continue;
                }

                bool generateGallerelRepositoryArtifacts = IsRepositoryArtifactGenerationEnabled(topology);

                List<int> sourceServiceIds = await ResolveRelationServiceIdsAsync(
                    sourceNode,
                    receiveLocationMemberships,
                    nodeById,
                    generateGallerelRepositoryArtifacts);
                List<int> targetServiceIds = await ResolveRelationServiceIdsAsync(
                    targetNode,
                    receiveLocationMemberships,
                    nodeById,
                    generateGallerelRepositoryArtifacts);

                foreach (int sourceServiceId in sourceServiceIds)
                {
                    // Builds the cross product of source and target services without
                    // self-relations; for example, sources {1, 2} and targets {2, 3} give 1->2,
                    // 1->3 and 2->3.
                    foreach (int targetServiceId in targetServiceIds.Where(targetServiceId => targetServiceId != sourceServiceId))
                    {
                        relationPairs.Add(new ServiceRelationPair(sourceServiceId, targetServiceId));
                    }
                }
            }

            // External-party relations are added per graph, after its component edges.
            foreach (ServiceRelationPair externalPair in await CollectExternalPartyRelationPairsAsync(topology, nodeById))
            {
                relationPairs.Add(externalPair);
            }
        }

        return relationPairs.ToList();
    }
}
