/*
 * Generates a new version of a C4 diagram set from one or more topology graphs and persists each
 * diagram with its nodes, scope, tag and provenance. A version name is chosen first from the names
 * of existing sets. Diagrams are then generated into that set: an optional landscape diagram
 * across all graphs, followed by per-application diagrams. Each diagram passes through one
 * pipeline: insert, tag, scope, content, layout, scope update and provenance. That pipeline relies
 * on instance state shared across calls: the reserved-name set, the per-diagram boundary maps and
 * the per-node generation keys. Topology properties act as per-graph switches for repository
 * artifacts, grounding creation and provenance metadata; each switch is on unless its property
 * parses as false.
 */
using System.Data.Common;
using System.Globalization;
using Dapper;
using LazyCache;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Single-graph overload that wraps the graph in a one-element list and passes the graph's
    /// application name as the context diagram name.
    /// </summary>
    public async Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
    {
        return await this.CreateNewVersionAsync(diagramSetName, diagramTypes, [topologyGraph], topologyGraph.ApplicationName, domainUser, integrationOptions);
    }

    public async Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
    {
        // The name is computed from the sets that exist at call time, before any diagram is
        // generated.
        var resolvedName = await this.FindNextVersionNameAsync(diagramSetName);
        return await this.GenerateAsync(resolvedName, diagramTypes, topologyGraphs, contextDiagramName, domainUser, integrationOptions);
    }

    /// <summary>
    /// Compares set names ignoring case and returns the id of the first match, or null when no set
    /// has that name.
    /// </summary>
    public async Task<int?> FindConflictingSetAsync(string name)
    {
        var sets = await this._setRepository.GetAllAsync();
        var conflict = sets.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        return conflict?.C4DiagramSetId;
    }

    /// <summary>
    /// Returns only the number of diagrams actually persisted. Types that produce null, such as a
    /// dynamic diagram without runtime evidence, are not counted.
    /// </summary>
    private async Task<int> GenerateDiagramsIntoSetAsync(
        int setId,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        Guid correlationId,
        BizTalkSnapshotProvenance provenance)
    {
        var existingDiagrams = await this._diagramService.GetAllAsync(c4DiagramSetId: setId, diagramType: null);
        // Names already used in the target set are added to the instance-wide reserved set, so
        // ReserveUniqueDiagramName will not reuse them. The set only grows and carries over to
        // later calls on the same instance.
        this._reservedDiagramNames.UnionWith(existingDiagrams.Select(d => d.Name));

        var tagId = await this.EnsureSourceBizTalkTagAsync(domainUser, correlationId);
        var persistedDiagrams = new List<PersistedBizTalkDiagram>();
        // ToDictionary throws if two graphs share an application name ignoring case, so callers
        // must pass graphs with distinct names.
        var topologyGraphBySubjectKey = topologyGraphs.ToDictionary(topology => topology.ApplicationName, StringComparer.OrdinalIgnoreCase);

        // The landscape diagram is generated before any per-application diagram, and the graph
        // count is one input to this decision.
        if (ShouldGenerateLandscapeDiagram(diagramTypes, topologyGraphs.Count))
        {
            var landscapeTopology = BuildLandscapeTopology(topologyGraphs, contextDiagramName);
            var landscapeSubject = BuildLandscapeSubjectKey(topologyGraphs);
            // The indexer assignment replaces any existing entry whose application name equals the
            // landscape subject key.
            topologyGraphBySubjectKey[landscapeSubject] = landscapeTopology;
            var landscapeDiagram = await this.GenerateDiagramAsync(setId, C4DiagramType.Landscape, landscapeTopology, tagId, contextDiagramName, landscapeSubject, domainUser, correlationId, provenance);
            if (landscapeDiagram != null)
            {
                persistedDiagrams.Add(landscapeDiagram);
            }
        }

        foreach (var topologyGraph in topologyGraphs)
        {
            foreach (var diagramType in ResolveApplicationDiagramTypes(diagramTypes, topologyGraph))
            {
                // A component diagram is produced once per component subject rather than once per
                // application; the continue skips the single per-application call below.
                if (diagramType == C4DiagramType.ServiceComponent)
                {
                    var componentSubjects = GetComponentDiagramSubjects(topologyGraph);
                    foreach (var subject in componentSubjects)
                    {
                        var subjectKey = BuildComponentSubjectKey(topologyGraph, subject);
                        var componentDiagram = await this.GenerateDiagramAsync(setId, diagramType, topologyGraph, tagId, subject.Label, subjectKey, domainUser, correlationId, provenance, subject);
                        if (componentDiagram != null)
                        {
                            persistedDiagrams.Add(componentDiagram);
                        }
                    }

                    continue;
                }

                // For non-component types, the application name serves as both the display subject
                // and the subject key.
                var diagram = await this.GenerateDiagramAsync(setId, diagramType, topologyGraph, tagId, topologyGraph.ApplicationName, topologyGraph.ApplicationName, domainUser, correlationId, provenance);
                if (diagram != null)
                {
                    persistedDiagrams.Add(diagram);
                }
            }
        }

        return persistedDiagrams.Count;
    }

    /// <summary>
    /// Version numbering starts at v2 and the bare base name is never checked. For example, with
    /// base "Orders" and existing sets "Orders (v2)" and "orders (V3)", the loop rejects v2 and v3
    /// (matched ignoring case) and returns "Orders (v4)".
    /// </summary>
    internal virtual async Task<string> FindNextVersionNameAsync(string baseName)
    {
        var allSets = await this._setRepository.GetAllAsync();
        var existingNames = allSets.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var version = 2;
        string candidateName;

        do
        {
            candidateName = $"{baseName} (v{version})";
            version++;
        } while (existingNames.Contains(candidateName));

        return candidateName;
    }

    private async Task<PersistedBizTalkDiagram?> GenerateDiagramAsync(
        int setId,
        C4DiagramType diagramType,
        BizTalkTopologyGraphDto topology,
        int tagId,
        string? diagramSubjectName,
        string diagramSubjectKey,
        string domainUser,
        Guid correlationId,
        BizTalkSnapshotProvenance provenance,
        BizTalkTopologyNodeDto? componentSubject = null)
    {
        // Both guards return null before anything is inserted, so a skipped diagram leaves no rows
        // behind. The component guard also makes the componentSubject! use in the switch below
        // valid.
        if (diagramType == C4DiagramType.Dynamic && !HasRuntimeEvidence(topology))
        {
            return null;
        }

        if (diagramType == C4DiagramType.ServiceComponent && componentSubject == null)
        {
            return null;
        }

        // Both switches are read per graph, so different graphs in one set can differ.
        var generateGallerelRepositoryArtifacts = IsRepositoryArtifactGenerationEnabled(topology);
        var generateSnapshotProvenanceCustomMetadata = IsSnapshotProvenanceCustomMetadataEnabled(topology);

        var generationKey = BuildDiagramGenerationKey(diagramType, diagramSubjectKey);

        // Generated diagrams always start as shared, generated, sandbox drafts. The name is built
        // from the subject, the type and the generation time, then made unique against the
        // reserved names.
        var diagram = new C4DiagramModel
        {
            C4DiagramSetId = setId,
            DiagramType = diagramType,
            DiagramState = C4DiagramState.Draft,
            DiagramMode = C4DiagramMode.Sandbox,
            Name = this.ReserveUniqueDiagramName(BuildDiagramName(diagramSubjectName, diagramType, provenance.GeneratedAtUtc)),
            Description = BuildDiagramDescription(diagramSubjectName, diagramType, provenance),
            GenerationKey = generationKey,
            IsGenerated = true,
            IsShared = true
        };

        // Only component diagrams get a subject entity, and only when repository artifacts are
        // enabled. The service is created if it is missing, and the subject stays unset if no id
        // comes back.
        if (componentSubject != null && generateGallerelRepositoryArtifacts)
        {
            var subjectServiceId = await this.ResolveOrCreateBizTalkServiceIdAsync(componentSubject, null, true);
            if (subjectServiceId.HasValue)
            {
                diagram.SubjectEntityType = C4NodeEntityType.SoftwareSystem;
                diagram.SubjectEntityId = subjectServiceId.Value;
            }
        }

        // The insert is stamped with the instance correlation id, while the tag link uses the
        // correlationId parameter.
        var inserted = await this._diagramService.InsertAsync(diagram, this._generationCorrelationId);
        var diagramId = inserted.C4DiagramId;
        await this._diagramService.InsertTagInC4DiagramAsync(tagId, diagramId, correlationId);

        // Scope is changed only on the in-memory model here. It is written back later, and only if
        // it actually changed.
        var scopeUpdated = ApplyDiagramScope(inserted, diagramType, topology, generateGallerelRepositoryArtifacts);
        var subjectBoundaryBinding = C4ModelRules.SubjectBoundaryBinding(
            diagramType,
            inserted.ScopeEntityType,
            inserted.ScopeEntityId,
            inserted.SubjectEntityType,
            inserted.SubjectEntityId);
        // A binding is recorded in the instance map only when C4ModelRules returns one for this
        // type, scope and subject combination.
        if (subjectBoundaryBinding != null)
        {
            this._subjectBoundaryBindingByDiagramId[diagramId] = subjectBoundaryBinding;
        }

        // Deployment and any unknown type produce no content.
        var nodeIdMap = diagramType switch
        {
            C4DiagramType.Landscape => await this.GenerateLandscapeDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts),
            C4DiagramType.Context => await this.GenerateContextDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts),
            C4DiagramType.Container => await this.GenerateContainerDiagramContentAsync(diagramId, setId, topology, diagramSubjectKey, generateGallerelRepositoryArtifacts),
            C4DiagramType.ServiceComponent => await this.GenerateServiceComponentDiagramContentAsync(
                diagramId,
                setId,
                topology,
                BuildServiceComponentPlan(topology, componentSubject!),
                diagramSubjectKey,
                generateGallerelRepositoryArtifacts),
            C4DiagramType.Dynamic => await this.GenerateDynamicDiagramContentAsync(diagramId, setId, topology, generateGallerelRepositoryArtifacts),
            C4DiagramType.Deployment => null,
            _ => null
        };

        // At this point the diagram row and its tag link are already inserted, so returning null
        // leaves an inserted diagram that is not counted.
        if (nodeIdMap == null)
        {
            return null;
        }

        // Layout runs after the content generators have stored nodes and boundaries, because it
        // reads them back from the repositories.
        await this.ApplyServerLayoutAsync(diagramId, diagramType);
        if (scopeUpdated)
        {
            await this._diagramService.UpdateAsync(inserted, this._generationCorrelationId);
        }

        if (generateSnapshotProvenanceCustomMetadata)
        {
            await this.PersistSnapshotProvenanceAsync(
                inserted,
                diagramType,
                diagramSubjectName,
                diagramSubjectKey,
                topology,
                provenance,
                correlationId);
        }

        // If node ids collide ignoring case, the first node wins.
        var topologyNodesById = topology.Nodes
            .GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        var generationKeyByTopologyNodeId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        // A key recorded during generation for this diagram and node takes precedence. Otherwise
        // the key is built from the topology node. Ids that exist in neither source get no entry.
        foreach (var topologyNodeId in nodeIdMap.Keys)
        {
            if (this._nodeGenerationKeyByDiagramTopologyId.TryGetValue((diagramId, topologyNodeId), out var generationScopedNodeKey))
            {
                generationKeyByTopologyNodeId[topologyNodeId] = generationScopedNodeKey;
                continue;
            }

            if (topologyNodesById.TryGetValue(topologyNodeId, out var topologyNode))
            {
                generationKeyByTopologyNodeId[topologyNodeId] = BuildNodeGenerationKey(topologyNode);
            }
        }

        // When no subject boundary was recorded for this diagram, this yields the default value of
        // the map's value type.
        var persistedSubjectBoundaryId = this._subjectBoundaryIdByDiagramId.GetValueOrDefault(diagramId);

        return new PersistedBizTalkDiagram(
            diagramType,
            diagramId,
            diagramSubjectKey,
            nodeIdMap,
            generationKeyByTopologyNodeId,
            persistedSubjectBoundaryId);
    }

    /// <summary>
    /// Layout applies only to component and container diagrams, only when a layout service is
    /// configured, and only when the diagram has nodes.
    /// </summary>
    private async Task ApplyServerLayoutAsync(int diagramId, C4DiagramType diagramType)
    {
        if (this._layoutService == null || diagramType is not (C4DiagramType.ServiceComponent or C4DiagramType.Container))
        {
            return;
        }

        var layoutNodes = await this._nodeRepository.GetByC4DiagramIdAsync(diagramId);
        if (layoutNodes.Count == 0)
        {
            return;
        }

        var persistedBoundaries = await this._boundaryRepository.GetByC4DiagramIdAsync(diagramId);
        // Boundaries are sorted by BoundaryOrder and then by id, so ties are broken by id and the
        // layout input has a stable order.
        var layoutBoundaries = persistedBoundaries
            .OrderBy(boundary => boundary.BoundaryOrder)
            .ThenBy(boundary => boundary.C4DiagramBoundaryId)
            .ToList();

        this._layoutService.AssignLayout(layoutNodes, layoutBoundaries, diagramType);

        // AssignLayout changes the loaded nodes and boundaries in place, and each one is then
        // saved individually.
        foreach (var node in layoutNodes)
        {
            await this._nodeRepository.UpdateAsync(node, this._generationCorrelationId);
        }

        foreach (var boundary in layoutBoundaries)
        {
            await this._boundaryRepository.UpdateAsync(boundary, this._generationCorrelationId);
        }
    }

    /// <summary>
    /// Clears the scope and then sets it again only for context, container, component and dynamic
    /// diagrams with repository artifacts enabled, so a landscape diagram always ends with no
    /// scope. Returns true when either scope field differs from its value before the call.
    /// </summary>
    private bool ApplyDiagramScope(
        C4DiagramModel diagram,
        C4DiagramType diagramType,
        BizTalkTopologyGraphDto topology,
        bool generateGallerelRepositoryArtifacts)
    {
        var originalScopeEntityType = diagram.ScopeEntityType;
        var originalScopeEntityId = diagram.ScopeEntityId;

        diagram.ScopeEntityType = null;
        diagram.ScopeEntityId = null;

        if (generateGallerelRepositoryArtifacts && diagramType is C4DiagramType.Context or C4DiagramType.Container or C4DiagramType.ServiceComponent or C4DiagramType.Dynamic)
        {
            var scopeServiceId = this.ResolveOrCreateSystemScopeIdForTopology(topology);
            if (scopeServiceId.HasValue)
            {
                diagram.ScopeEntityType = 1;
                diagram.ScopeEntityId = scopeServiceId.Value;
            }
        }

        return originalScopeEntityType != diagram.ScopeEntityType || originalScopeEntityId != diagram.ScopeEntityId;
    }

    private int? ResolveSubjectServiceIdForTopology(BizTalkTopologyGraphDto topology)
    {
        // Synchronous form of the method below; the calling thread waits until the lookup, and any
        // service creation, finishes.
        return this.ResolveSubjectServiceIdForTopologyAsync(topology).GetAwaiter().GetResult();
    }

    private async Task<int?> ResolveSubjectServiceIdForTopologyAsync(BizTalkTopologyGraphDto topology)
    {
        // A BizTalkServer node always wins. Otherwise the first eligible node whose label, or
        // whose ApplicationName property, matches the application name ignoring case is used. When
        // neither exists the result is null and nothing is created.
        var subjectNode = topology.Nodes.FirstOrDefault(node => node.NodeType == "BizTalkServer")
            ?? topology.Nodes.FirstOrDefault(node =>
                ShouldCreateBizTalkServiceForNodeType(node.NodeType)
                && (string.Equals(node.Label, topology.ApplicationName, StringComparison.OrdinalIgnoreCase)
                    || (node.Properties?.TryGetValue("ApplicationName", out var appName) == true
                        && string.Equals(appName, topology.ApplicationName, StringComparison.OrdinalIgnoreCase))));

        if (subjectNode == null)
        {
            return null;
        }

        return await this.ResolveOrCreateBizTalkServiceIdAsync(subjectNode, null, true);
    }

    private int? ResolveOrCreateSystemScopeIdForTopology(BizTalkTopologyGraphDto topology)
    {
        // An explicit positive integer scope id is returned without any lookup. A value such as
        // "0" or "abc" falls through to resolution by name.
        if (topology.Properties?.TryGetValue(GroundingScopeEntityIdPropertyKey, out var explicitScopeIdRaw) == true
            && int.TryParse(explicitScopeIdRaw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var explicitScopeId)
            && explicitScopeId > 0)
        {
            return explicitScopeId;
        }

        // The name comes from the scope name property, or from the application name when that
        // property is blank. It is trimmed before lookup, and creation follows the grounding
        // switch.
        var scopeSystemName = topology.Properties?.GetValueOrDefault(GroundingScopeEntityNamePropertyKey);
        if (string.IsNullOrWhiteSpace(scopeSystemName))
        {
            scopeSystemName = topology.ApplicationName;
        }

        return this.ResolveOrCreateSystemIdByName(scopeSystemName.Trim(), IsGroundingCreateIfMissingEnabled(topology));
    }

    /// <summary>
    /// This switch and the two below default to true: only a property that bool.TryParse reads as
    /// false turns them off, and missing or unparsable values leave them on.
    /// </summary>
    private static bool IsGroundingCreateIfMissingEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(GroundingCreateIfMissingPropertyKey, out var raw) == true
            && bool.TryParse(raw, out var parsed))
        {
            return parsed;
        }

        return true;
    }

    private static bool IsRepositoryArtifactGenerationEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(RepositoryArtifactsEnabledPropertyKey, out var repositoryArtifactsEnabledRaw) == true
            && bool.TryParse(repositoryArtifactsEnabledRaw, out var repositoryArtifactsEnabled))
        {
            return repositoryArtifactsEnabled;
        }

        return true;
    }

    private static bool IsSnapshotProvenanceCustomMetadataEnabled(BizTalkTopologyGraphDto topology)
    {
        if (topology.Properties?.TryGetValue(SnapshotProvenanceCustomMetadataEnabledPropertyKey, out var provenanceMetadataEnabledRaw) == true
            && bool.TryParse(provenanceMetadataEnabledRaw, out var provenanceMetadataEnabled))
        {
            return provenanceMetadataEnabled;
        }

        return true;
    }
}
