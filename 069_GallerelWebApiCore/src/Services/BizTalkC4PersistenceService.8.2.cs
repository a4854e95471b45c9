/*
 * Builds one C4 diagram of a requested type from a BizTalk topology graph and stores it. The
 * diagram record is inserted and tagged first, then filled with type-specific content, laid out on
 * the server for Container and Component types, scoped to a repository System, and optionally
 * given snapshot provenance metadata. Behaviour is switched by string flags in the topology's
 * Properties, where a missing or unparsable flag counts as enabled. Dynamic diagrams are built
 * only from aggregated runtime edges, whose order becomes the numbered steps of the connectors.
 */
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Models;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Plugins;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Persists BizTalk topology graph as C4 diagram entities.
/// Supports type-specific C4 diagram generation (Landscape, Context, Container, Component, Dynamic).
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns the persisted diagram with two maps keyed by topology node id, or null when a
    /// Dynamic diagram lacks runtime evidence or the type is not one of the five handled cases.
    /// </summary>
    private async Task<PersistedBizTalkDiagram?> GenerateDiagramAsync(
        int setId,
        C4DiagramType diagramType,
        BizTalkTopologyGraphDto topology,
        int tagId,
        string diagramSubjectName,
        string diagramSubjectKey,
        string? domainUser,
        Guid correlationId,
        BizTalkSnapshotProvenance provenance)
    {
        // This check runs before any insert, so a Dynamic request without runtime evidence leaves
        // no diagram record behind.
        if (diagramType == C4DiagramType.DynamicDiagram && !HasRuntimeEvidence(topology))
        {
            return null;
        }

        var generateGallerelRepositoryArtifacts = IsRepositoryArtifactGenerationEnabled(topology);
        var generateSnapshotProvenanceCustomMetadata = IsSnapshotProvenanceCustomMetadataEnabled(topology);

        // The generation key depends only on the diagram type and subject key, unlike the name,
        // which also carries the generation timestamp.
        var generationKey = BuildDiagramGenerationKey(diagramType, diagramSubjectKey);

        // The record starts in New state and View mode. Inserts in this method use the
        // service-wide _generationCorrelationId, while the tag insert and provenance use the
        // caller's correlationId.
        var diagram = new C4DiagramModel
        {
            C4DiagramSetId = setId,
            DiagramType = diagramType,
            DiagramState = C4DiagramState.New,
            DiagramMode = C4DiagramMode.View,
            Name = ReserveUniqueDiagramName(BuildDiagramName(diagramSubjectName, diagramType, provenance.GeneratedAtUtc)),
            Description = BuildDiagramDescription(diagramSubjectName, diagramType, provenance),
            GenerationKey = generationKey,
            IsGenerated = true,
            IsShared = true,
        };

        // The diagram must exist before tagging or content generation, because every later step
        // needs its database id.
        var insertedDiagram = await _diagramService.InsertAsync(diagram, _generationCorrelationId);
        var diagramId = insertedDiagram.C4DiagramId;

        await _diagramService.InsertTagInC4DiagramAsync(tagId, diagramId, correlationId);

        Dictionary<string, int> nodeIdMap;

        switch (diagramType)
        {
            case C4DiagramType.Landscape:
                nodeIdMap = await GenerateLandscapeDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts);
                break;

            case C4DiagramType.Context:
                nodeIdMap = await GenerateContextDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts);
                break;

            case C4DiagramType.Container:
                nodeIdMap = await GenerateContainerDiagramContentAsync(diagramId, setId, topology, diagramSubjectKey, generateGallerelRepositoryArtifacts);
                break;

            case C4DiagramType.Component:
                nodeIdMap = await GenerateComponentDiagramContentAsync(diagramId, setId, topology, diagramSubjectKey, generateGallerelRepositoryArtifacts);
                break;

            case C4DiagramType.DynamicDiagram:
                nodeIdMap = await GenerateDynamicDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts);
                break;

            default:
                return null;
        }

        // Layout runs after content generation, because it reads back the nodes and boundaries
        // that the content step persisted.
        await ApplyServerLayoutAsync(diagramId, diagramType);

        // Scope is set on the in-memory inserted diagram and saved only when it differs from the
        // stored values, which avoids a needless update.
        var diagramScopeUpdated = ApplyDiagramScope(insertedDiagram, diagramType, topology, generateGallerelRepositoryArtifacts);

        if (diagramScopeUpdated)
        {
            await _diagramService.UpdateAsync(insertedDiagram, _generationCorrelationId);
        }

        if (generateSnapshotProvenanceCustomMetadata)
        {
            await PersistSnapshotProvenanceAsync(insertedDiagram, diagramType, diagramSubjectName, diagramSubjectKey, topology, provenance, correlationId);
        }

        // nodeIdMap holds database node ids, while this map gives each of the same topology ids
        // its node generation key. Both compare keys ignoring case.
        var persistedNodeIdMap = nodeIdMap.Keys.ToDictionary(topologyNodeId => topologyNodeId, BuildNodeGenerationKey, StringComparer.OrdinalIgnoreCase);
        // When no subject boundary was recorded for this diagram id, the default value for the
        // map's value type is used.
        var subjectBoundaryId = _subjectBoundaryIdByDiagramId.GetValueOrDefault(diagramId);

        return new PersistedBizTalkDiagram(
            diagramType,
            diagramId,
            diagramSubjectKey,
            nodeIdMap,
            persistedNodeIdMap,
            subjectBoundaryId);
    }

    /// <summary>
    /// Does nothing without a layout service, for any type other than Component or Container, or
    /// when the diagram has no nodes.
    /// </summary>
    private async Task ApplyServerLayoutAsync(int diagramId, C4DiagramType diagramType)
    {
        if (_layoutService == null || diagramType is not (C4DiagramType.Component or C4DiagramType.Container))
        {
            return;
        }

        var layoutNodes = await _nodeRepository.GetByC4DiagramIdAsync(diagramId);
        if (layoutNodes.Count == 0)
        {
            return;
        }

        // Ordering by BoundaryOrder and then by id gives the layout service the same boundary
        // sequence for the same data.
        var boundaries = await _boundaryRepository.GetByC4DiagramIdAsync(diagramId);
        var layoutBoundaries = boundaries
            .OrderBy(boundary => boundary.BoundaryOrder)
            .ThenBy(boundary => boundary.C4DiagramBoundaryId)
            .ToList();

        // AssignLayout changes the node and boundary objects in place, and the loops below save
        // each one separately.
        _layoutService.AssignLayout(layoutNodes, layoutBoundaries, diagramType);

        foreach (var node in layoutNodes)
        {
            await _nodeRepository.UpdateAsync(node, _generationCorrelationId);
        }

        foreach (var boundary in layoutBoundaries)
        {
            await _boundaryRepository.UpdateAsync(boundary, _generationCorrelationId);
        }
    }

    /// <summary>
    /// Clears the scope and then computes it again, returning whether either scope field changed.
    /// For example, a stored scope of (1, 42) with repository artifacts disabled becomes (null,
    /// null) and returns true. Landscape diagrams never get a scope.
    /// </summary>
    private bool ApplyDiagramScope(
        C4DiagramModel diagram,
        C4DiagramType diagramType,
        BizTalkTopologyGraphDto topology,
        bool generateGallerelRepositoryArtifacts)
    {
        int? previousScopeType = diagram.ScopeEntityType;
        int? previousScopeId = diagram.ScopeEntityId;
        diagram.ScopeEntityType = null;
        diagram.ScopeEntityId = null;

        if (!generateGallerelRepositoryArtifacts)
        {
            return previousScopeType != diagram.ScopeEntityType || previousScopeId != diagram.ScopeEntityId;
        }

        // C4 diagrams are grounded in System repository artifacts. When no repository System can be
        // resolved, generation still succeeds but leaves the diagram unassigned.
        if (diagramType is C4DiagramType.Context or C4DiagramType.Container or C4DiagramType.Component or C4DiagramType.DynamicDiagram)
        {
            var resolvedSystemId = ResolveOrCreateSystemScopeIdForTopology(topology);
            if (resolvedSystemId.HasValue)
            {
                // Scope type 1 is paired with the System id resolved from the topology.
                diagram.ScopeEntityType = 1;
                diagram.ScopeEntityId = resolvedSystemId.Value;
            }
        }

        return previousScopeType != diagram.ScopeEntityType || previousScopeId != diagram.ScopeEntityId;
    }

    /// <summary>
    /// Blocks on the async version until it completes.
    /// </summary>
    private int? ResolveSubjectServiceIdForTopology(BizTalkTopologyGraphDto topology)
        => ResolveSubjectServiceIdForTopologyAsync(topology).GetAwaiter().GetResult();

    private async Task<int?> ResolveSubjectServiceIdForTopologyAsync(BizTalkTopologyGraphDto topology)
    {
        // A node of type BizTalkServer is preferred. Otherwise the first node whose type qualifies
        // for a BizTalk service and whose label or ApplicationName property matches the topology's
        // application name, ignoring case, is used.
        var subjectSourceNode = topology.Nodes.FirstOrDefault(node => node.NodeType == "BizTalkServer")
                                ?? topology.Nodes.FirstOrDefault(n => ShouldCreateBizTalkServiceForNodeType(n.NodeType)
                                                                      && (string.Equals(n.Label, topology.ApplicationName, StringComparison.OrdinalIgnoreCase)
                                                                          || (n.Properties?.TryGetValue("ApplicationName", out var appName) ?? false) && string.Equals(appName, topology.ApplicationName, StringComparison.OrdinalIgnoreCase)));

        if (subjectSourceNode == null)
        {
            return null;
        }

        var ensursubjectIdModel = await ResolveOrCreateBizTalkServiceIdAsync(subjectSourceNode, null, true);
        return ensursubjectIdModel;
    }

    /// <summary>
    /// A positive integer in the explicit scope-id property wins outright. Values such as "0", "-3"
    /// or "abc" fall through to lookup by name.
    /// </summary>
    private int? ResolveOrCreateSystemScopeIdForTopology(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(GroundingScopeEntityIdPropertyKey, out var scopeEntityIdText) == true
            && int.TryParse(scopeEntityIdText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var explicitScopeEntityId)
            && explicitScopeEntityId > 0)
        {
            return explicitScopeEntityId;
        }

        // The name property is used unless it is blank, in which case the application name is
        // used. Either value is trimmed before the lookup.
        var scopeEntityName = topology.Properties?.GetValueOrDefault(GroundingScopeEntityNamePropertyKey);
        if (string.IsNullOrWhiteSpace(scopeEntityName))
        {
            scopeEntityName = topology.ApplicationName;
        }

        return ResolveOrCreateSystemIdByName(scopeEntityName.Trim(), IsGroundingCreateIfMissingEnabled(topology));
    }

    /// <summary>
    /// Like the two flag readers below, this returns true unless the property parses as a boolean.
    /// bool.TryParse ignores case, so "False" disables the option, but "no" or "0" fail to parse
    /// and leave it enabled.
    /// </summary>
    private static bool IsGroundingCreateIfMissingEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(GroundingCreateIfMissingPropertyKey, out var createIfMissingText) == true
            && bool.TryParse(createIfMissingText, out var createIfMissing))
        {
            return createIfMissing;
        }

        return true;
    }

    private static bool IsRepositoryArtifactGenerationEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(RepositoryArtifactsEnabledPropertyKey, out var repositoryArtifactsEnabled) == true
            && bool.TryParse(repositoryArtifactsEnabled, out var enabled))
        {
            return enabled;
        }

        return true;
    }

    private static bool IsSnapshotProvenanceCustomMetadataEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(SnapshotProvenanceCustomMetadataEnabledPropertyKey, out var customMetadataEnabled) == true
            && bool.TryParse(customMetadataEnabled, out var enabled))
        {
            return enabled;
        }

        return true;
    }

    private async Task<Dictionary<string, int>> GenerateDynamicDiagramContentAsync(
        int diagramId,
        int setId,
        BizTalkTopologyGraphDto topology,
        bool generateGallerelRepositoryArtifacts)
    {
        // The node id map ignores case, matching how edge endpoints are compared below.
        var nodeIdMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var runtimeResult = AggregateDynamicRuntimeEdges(topology);
        var runtimeEdges = runtimeResult.Edges;

        // Runtime steps that were dropped during aggregation are only logged and never stop
        // generation.
        if (runtimeResult.Issues.Count > 0)
        {
            _logger.LogInformation(
                "Collapsed BizTalk runtime evidence for '{Application}' with {IssueCount} omitted runtime step(s): {Issues}",
                topology.ApplicationName,
                runtimeResult.Issues.Count,
                string.Join(" | ", runtimeResult.Issues));
        }

        // With no usable runtime edges, the diagram is left without nodes or connectors and an
        // empty map is returned.
        if (runtimeEdges.Count == 0)
        {
            return nodeIdMap;
        }

        // Endpoints are collected in first-appearance order without case-sensitive duplicates. For
        // example, edges A→B and then B→C give A, B, C, which are inserted with order 0, 1 and 2.
        var participatingServiceIds = new List<string>();
        // Grouping by id tolerates duplicate node ids in the topology by keeping the first node
        // for each id.
        var topologyNodesById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        foreach (var runtimeEdge in runtimeEdges)
        {
            if (!participatingServiceIds.Contains(runtimeEdge.SourceId, StringComparer.OrdinalIgnoreCase))
            {
                participatingServiceIds.Add(runtimeEdge.SourceId);
            }

            if (!participatingServiceIds.Contains(runtimeEdge.TargetId, StringComparer.OrdinalIgnoreCase))
            {
                participatingServiceIds.Add(runtimeEdge.TargetId);
            }
        }

        var order = 0;
        foreach (var serviceId in participatingServiceIds)
        {
            // Every edge endpoint must be a node in the topology, otherwise this indexer throws
            // KeyNotFoundException.
            var topologyNode = topologyNodesById[serviceId];
            var nodeId = await InsertNodeAsync(
                diagramId,
                setId,
                topologyNode,
                null,
                MapNodeTypeToDynamicElement(topologyNode.NodeType),
                order++,
                generateGallerelRepositoryArtifacts);
            nodeIdMap[topologyNode.Id] = nodeId;
        }

        // Steps start at 1 and grow only when a connector is actually inserted, so the numbers
        // stay contiguous even when an edge is skipped.
        var step = 1;
        foreach (var runtimeEdge in runtimeEdges)
        {
            if (!nodeIdMap.TryGetValue(runtimeEdge.SourceId, out var sourceNodeId)
                || !nodeIdMap.TryGetValue(runtimeEdge.TargetId, out var targetNodeId))
            {
                continue;
            }

            // The connector label falls back to the edge type when the edge has no label, and the
            // edge technology is stored as the protocol.
            var connector = new C4DiagramConnectorModel
            {
                C4DiagramId = diagramId,
                SourceC4DiagramNodeId = sourceNodeId,
                TargetC4DiagramNodeId = targetNodeId,
                Label = runtimeEdge.Label ?? runtimeEdge.EdgeType,
                Protocol = runtimeEdge.Technology,
                RelOrder = step++,
                GenerationSource = GenerationSourceBizTalk,
            };

            await _diagramService.InsertConnectorAsync(connector, _generationCorrelationId);
        }

        return nodeIdMap;
    }
}
