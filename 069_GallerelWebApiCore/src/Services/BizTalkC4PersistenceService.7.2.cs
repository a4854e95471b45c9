/*
 * Turns BizTalk topology graphs into persisted C4 diagram sets, diagrams and links. Each public
 * entry point (new set, existing set, next version) normalizes the topologies, builds provenance
 * and calls ResetGenerationCaches. It then generates every diagram into one set, syncs transport
 * contracts and upserts the integration landscape, in that order. The fields below are per-run
 * caches shared by the methods of this partial class, so an instance carries mutable state between
 * calls. Links are de-duplicated within a run by a generation key.
 */
#nullable enable
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Sequential GUID created when the instance is built; each run reads it after the cache reset
    /// and passes it to the set insert, tag, contract, landscape and link writes.
    /// </summary>
    private Guid _generationCorrelationId = SequentialGuid.NewSequentialGuid();
    /// <summary>
    /// Per-run lookup caches; they are filled during generation and cleared by
    /// ResetGenerationCaches.
    /// </summary>
    private readonly Dictionary<int, string> _groupNameByMonitorAgentId = new();
    /// <summary>
    /// The int? value type lets a lookup that found no service be cached as null, not only found
    /// ids.
    /// </summary>
    private readonly Dictionary<string, int?> _serviceIdByTopologyNodeKey = new();
    private readonly Dictionary<(int ServiceId, int CustomMetaDataItemId), int> _diagramNodeIdByServiceBinding = new();
    private readonly Dictionary<(int C4DiagramId, C4NodeEntityType EntityType, int EntityId), int> _diagramNodeIdByEntityBinding = new();
    private readonly Dictionary<int, int> _subjectBoundaryIdByDiagramId = new();
    /// <summary>
    /// Keyed case-insensitively, so "Orders" and "ORDERS" share one cached system id, which may be
    /// null.
    /// </summary>
    private readonly Dictionary<string, int?> _systemIdByApplicationName = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Diagram names already taken in the target set, compared case-insensitively; seeded from the
    /// set's existing diagrams before any new diagram is named.
    /// </summary>
    private readonly HashSet<string> _reservedDiagramNames = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<int> _generatedServiceIds = new();
    /// <summary>
    /// Source service, target service and message type triples, used to tell whether a transport
    /// contract was already handled in this run.
    /// </summary>
    private readonly HashSet<(int SourceServiceId, int TargetServiceId, int MessageTypeId)> _syncedTransportContractKeys = new();
    /// <summary>
    /// Outer key is a source id; the inner dictionary maps a string key to an end point under that
    /// source.
    /// </summary>
    private readonly Dictionary<int, Dictionary<string, EndPoint>> _endPointsBySourceId = new();

    /// <summary>
    /// The eight leading dependencies throw ArgumentNullException when null. The optional managers,
    /// repository and layout service default to null and are stored unchecked, so code that uses
    /// them must handle their absence.
    /// </summary>
    public BizTalkC4PersistenceService(
        IC4DiagramService diagramService,
        C4DiagramSetRepository setRepository,
        C4DiagramNodeRepository nodeRepository,
        C4DiagramBoundaryRepository boundaryRepository,
        ArticleTagManager articleTagManager,
        CustomMetaDataManager customMetaDataManager,
        Microsoft.Extensions.Logging.ILogger<BizTalkC4PersistenceService> logger,
        IC4DiagramSetSecurityService c4DiagramSetSecurityService,
        ServiceManager? serviceManager = null,
        C4ComponentTypeRepository? componentTypeRepository = null,
        ResourceManager? resourceManager = null,
        SystemManager? systemManager = null,
        IntegrationManager? integrationManager = null,
        MessageTypeManager? messageTypeManager = null,
        EndPointManager? endPointManager = null,
        TransportContractManager? transportContractManager = null,
        IC4LayoutService? layoutService = null)
    {
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        _setRepository = setRepository ?? throw new ArgumentNullException(nameof(setRepository));
        _nodeRepository = nodeRepository ?? throw new ArgumentNullException(nameof(nodeRepository));
        _boundaryRepository = boundaryRepository ?? throw new ArgumentNullException(nameof(boundaryRepository));
        _articleTagManager = articleTagManager ?? throw new ArgumentNullException(nameof(articleTagManager));
        _customMetaDataManager = customMetaDataManager ?? throw new ArgumentNullException(nameof(customMetaDataManager));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _c4DiagramSetSecurityService = c4DiagramSetSecurityService ?? throw new ArgumentNullException(nameof(c4DiagramSetSecurityService));
        _serviceManager = serviceManager;
        _componentTypeRepository = componentTypeRepository;
        _resourceManager = resourceManager;
        _systemManager = systemManager;
        _integrationManager = integrationManager;
        _messageTypeManager = messageTypeManager;
        _endPointManager = endPointManager;
        _transportContractManager = transportContractManager;
        _layoutService = layoutService;
    }

    /// <summary>
    /// Only new sets get these roles; AddToExistingSetAsync leaves the existing set's roles
    /// untouched.
    /// </summary>
    private List<Role> ResolveDefaultRolesForNewSet() => _c4DiagramSetSecurityService.GetDefaultRolesInViews();

    /// <summary>
    /// Single-topology overload: wraps the graph in a one-element array and uses its
    /// ApplicationName as the context diagram name.
    /// </summary>
    public async Task<BizTalkC4GenerateResponse> GenerateAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
        => await GenerateAsync(
            diagramSetName,
            diagramTypes,
            new[] { topologyGraph },
            topologyGraph.ApplicationName,
            domainUser,
            integrationOptions);

    public async Task<BizTalkC4GenerateResponse> GenerateAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
    {
        // Ordering happens first so provenance, the set description, the log line and diagram
        // generation all see the topologies in the same order.
        var orderedTopologies = NormalizeTopologies(topologyGraphs);
        var provenance = BuildSnapshotProvenance(orderedTopologies);
        // Must run before any lookup so cached ids and reserved names from an earlier run on this
        // instance are not reused.
        ResetGenerationCaches();

        var correlationId = _generationCorrelationId;

        // 1. Create diagram set
        var set = new C4DiagramSetModel
        {
            Name = diagramSetName,
            Description = BuildDiagramSetDescription(orderedTopologies, provenance),
            DiagramMode = C4DiagramMode.Automatic,
            Roles = ResolveDefaultRolesForNewSet()
        };

        // The set is inserted before any diagram because its generated id is the parent key for
        // everything created afterwards.
        var createdSet = await _setRepository.InsertAsync(set, _generationCorrelationId);
        var setId = createdSet.C4DiagramSetId;

        _logger.LogInformation(
            "Created C4 diagram set {SetId} '{SetName}' for BizTalk applications {Applications}",
            setId,
            diagramSetName,
            string.Join(", ", orderedTopologies.Select(topology => topology.ApplicationName)));

        var diagramsCreated = await GenerateDiagramsIntoSetAsync(
            setId,
            diagramTypes,
            orderedTopologies,
            contextDiagramName,
            domainUser,
            correlationId,
            provenance);

        // Runs only after all diagrams are generated; contracts and landscape share the run's
        // correlation id.
        await SyncTransportContractsAsync(orderedTopologies, correlationId);
        await UpsertIntegrationLandscapeAsync(integrationOptions, orderedTopologies, correlationId);

        // For set id 42 the redirect is "/Repository/C4DiagramSets/42"; DiagramsCreated counts
        // persisted diagrams, including any landscape diagram.
        return new BizTalkC4GenerateResponse
        {
            DiagramSetId = setId,
            RedirectUrl = $"/Repository/C4DiagramSets/{setId}",
            DiagramsCreated = diagramsCreated
        };
    }

    public async Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
        int existingSetId,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
        => await AddToExistingSetAsync(
            existingSetId,
            diagramTypes,
            new[] { topologyGraph },
            topologyGraph.ApplicationName,
            domainUser,
            integrationOptions);

    /// <summary>
    /// Adds diagrams to a set that already exists, creating no new set and leaving its name,
    /// description and roles as they are.
    /// </summary>
    public async Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
        int existingSetId,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
    {
        var existingSet = await _setRepository.GetByIdAsync(existingSetId);
        // The missing-set check comes before the cache reset, so a bad id throws
        // KeyNotFoundException without any write.
        if (existingSet is null)
            throw new KeyNotFoundException($"C4 diagram set {existingSetId} was not found.");

        var orderedTopologies = NormalizeTopologies(topologyGraphs);
        var provenance = BuildSnapshotProvenance(orderedTopologies);
        ResetGenerationCaches();

        var correlationId = _generationCorrelationId;

        _logger.LogInformation(
            "Adding BizTalk diagrams to existing set {SetId} for BizTalk selection {Applications}",
            existingSetId,
            string.Join(", ", orderedTopologies.Select(topology => topology.ApplicationName)));

        var diagramsCreated = await GenerateDiagramsIntoSetAsync(
            existingSetId,
            diagramTypes,
            orderedTopologies,
            contextDiagramName,
            domainUser,
            correlationId,
            provenance);

        await SyncTransportContractsAsync(orderedTopologies, correlationId);
        await UpsertIntegrationLandscapeAsync(integrationOptions, orderedTopologies, correlationId);

        return new BizTalkC4GenerateResponse
        {
            DiagramSetId = existingSetId,
            RedirectUrl = $"/Repository/C4DiagramSets/{existingSetId}",
            DiagramsCreated = diagramsCreated
        };
    }

    /// <summary>
    /// Creates a brand-new diagram set for the next version of the same application.
    /// Finds the lowest unused "v2", "v3", … suffix before generating.
    /// </summary>
    public async Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        BizTalkTopologyGraphDto topologyGraph,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
        => await CreateNewVersionAsync(
            diagramSetName,
            diagramTypes,
            new[] { topologyGraph },
            topologyGraph.ApplicationName,
            domainUser,
            integrationOptions);

    /// <summary>
    /// Creates a brand-new diagram set for the next version of the same BizTalk topology selection.
    /// </summary>
    public async Task<BizTalkC4GenerateResponse> CreateNewVersionAsync(
        string diagramSetName,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        BizTalkC4IntegrationOptions? integrationOptions = null)
    {
        // The versioned name is chosen first, then the normal new-set path runs with it; given
        // "Orders" with "Orders (v2)" taken, the set becomes "Orders (v3)".
        var versionedName = await FindNextVersionNameAsync(diagramSetName);
        return await GenerateAsync(versionedName, diagramTypes, topologyGraphs, contextDiagramName, domainUser, integrationOptions);
    }

    /// <summary>Returns the ID of any existing C4 diagram set whose name matches <paramref name="name"/>, or null.</summary>
    public async Task<int?> FindConflictingSetAsync(string name)
    {
        // Loads every set and compares names case-insensitively; the first match wins, and null is
        // returned when none matches.
        var all = await _setRepository.GetAllAsync();
        var existing = all.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        return existing?.C4DiagramSetId;
    }

    private async Task<int> GenerateDiagramsIntoSetAsync(
        int setId,
        List<C4DiagramType> diagramTypes,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        string? contextDiagramName,
        string domainUser,
        Guid correlationId,
        BizTalkSnapshotProvenance provenance)
    {
        var existingDiagrams = await _diagramService.GetAllAsync(
            filteredByC4DiagramSetId: setId);
        // Names of diagrams already in the set are reserved so new diagram names in this run avoid
        // them.
        _reservedDiagramNames.UnionWith(existingDiagrams.Select(diagram => diagram.Name));

        // 2. Ensure the "Source BizTalk" tag exists
        var tagId = await EnsureSourceBizTalkTagAsync(domainUser, correlationId);

        var persistedDiagrams = new List<PersistedBizTalkDiagram>();
        // Keyed by ApplicationName ignoring case; two topologies whose names differ only in case
        // would make ToDictionary throw.
        var topologiesBySubject = topologyGraphs.ToDictionary(
            topology => topology.ApplicationName,
            StringComparer.OrdinalIgnoreCase);

        // The landscape context diagram is stored under a synthetic subject key, so cross-diagram
        // linking can find it next to the per-application topologies.
        if (ShouldGenerateLandscapeDiagram(diagramTypes, topologyGraphs.Count))
        {
            var landscapeTopology = BuildLandscapeTopology(topologyGraphs, contextDiagramName);
            var landscapeSubjectKey = BuildLandscapeSubjectKey(topologyGraphs);
            topologiesBySubject[landscapeSubjectKey] = landscapeTopology;

            var landscapeDiagram = await GenerateDiagramAsync(
                setId,
                C4DiagramType.Context,
                landscapeTopology,
                tagId,
                contextDiagramName,
                landscapeSubjectKey,
                domainUser,
                correlationId,
                provenance);
            // A null result means no diagram was persisted; it is neither counted nor linked.
            if (landscapeDiagram is not null)
                persistedDiagrams.Add(landscapeDiagram);
        }

        foreach (var topologyGraph in topologyGraphs)
        {
            // Each topology gets every diagram type that ResolveApplicationDiagramTypes allows for
            // it, named and keyed by its application name.
            foreach (var generatedType in ResolveApplicationDiagramTypes(diagramTypes, topologyGraph))
            {
                var persisted = await GenerateDiagramAsync(
                    setId,
                    generatedType,
                    topologyGraph,
                    tagId,
                    topologyGraph.ApplicationName,
                    topologyGraph.ApplicationName,
                    domainUser,
                    correlationId,
                    provenance);
                if (persisted is not null)
                    persistedDiagrams.Add(persisted);
            }
        }

        // Links are created only after every diagram exists, because a link needs the persisted
        // ids of both its source and target diagrams.
        await CreateCrossDiagramLinksAsync(setId, topologiesBySubject, persistedDiagrams);

        return persistedDiagrams.Count;
    }

    /// <summary>
    /// Starts at v2 and counts up until the candidate name is unused (case-insensitive). With
    /// "Orders (v2)" and "Orders (v3)" taken, it returns "Orders (v4)". The base name itself is
    /// never returned. Virtual so the lookup can be overridden.
    /// </summary>
    internal virtual async Task<string> FindNextVersionNameAsync(string baseName)
    {
        var all = await _setRepository.GetAllAsync();
        var existingNames = all.Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        var version = 2;
        string candidate;
        do
        {
            candidate = $"{baseName} (v{version})";
            version++;
        }
        while (existingNames.Contains(candidate));

        return candidate;
    }

    /// <summary>
    /// Collects the distinct pairs of service ids joined by component connector edges across all
    /// topologies; resolving a node may create its service when repository artifact generation is
    /// enabled for that topology.
    /// </summary>
    private async Task<List<ServiceRelationPair>> CollectGeneratedServiceRelationPairsAsync(
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
    {
        var relationPairs = new HashSet<ServiceRelationPair>();

        foreach (var topology in topologyGraphs)
        {
            // Nodes are de-duplicated by id ignoring case, keeping the first, so repeated ids do
            // not make ToDictionary throw.
            var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var edge in BuildComponentConnectorEdges(topology))
            {
                // Edges whose source or target node is missing from the topology are skipped.
                if (!nodeById.TryGetValue(edge.SourceId, out var sourceNode) ||
                    !nodeById.TryGetValue(edge.TargetId, out var targetNode))
                {
                    continue;
                }

                var generateGallerelRepositoryArtifacts = IsRepositoryArtifactGenerationEnabled(topology);
                var sourceServiceId = await ResolveOrCreateBizTalkServiceIdAsync(sourceNode, null, generateGallerelRepositoryArtifacts);
                var targetServiceId = await ResolveOrCreateBizTalkServiceIdAsync(targetNode, null, generateGallerelRepositoryArtifacts);
                // Pairs are dropped when either side has no service id or both ends resolve to the
                // same service; the HashSet removes repeats by ServiceRelationPair equality.
                if (sourceServiceId is not null &&
                    targetServiceId is not null &&
                    sourceServiceId.Value != targetServiceId.Value)
                {
                    relationPairs.Add(new ServiceRelationPair(sourceServiceId.Value, targetServiceId.Value));
                }
            }
        }

        return relationPairs.ToList();
    }

    /// <summary>
    /// Links a node on a source diagram to the single component diagram matching its stable
    /// generation key, and optionally links back up.
    /// </summary>
    private async Task CreateComponentDrillThroughLinkIfResolvedAsync(
        int setId,
        HashSet<string> createdKeys,
        PersistedBizTalkDiagram sourceDiagram,
        BizTalkTopologyGraphDto sourceTopology,
        BizTalkTopologyNodeDto topologyNode,
        IReadOnlyList<PersistedBizTalkDiagram> componentDiagrams,
        bool createReverseLink)
    {
        // Nodes without a generation key on the source diagram get no drill-through.
        if (!sourceDiagram.NodeGenerationKeysByTopologyId.TryGetValue(topologyNode.Id, out var generationKey))
        {
            return;
        }

        var candidates = ResolveComponentDrillThroughCandidates(componentDiagrams, topologyNode, generationKey);
        if (candidates.Count == 0)
        {
            _logger.LogDebug(
                "Skipped BizTalk {SourceDiagramType} drill-through for node {NodeId} ('{NodeLabel}') in subject {SubjectKey}: no component diagram matched stable key {GenerationKey}.",
                sourceDiagram.DiagramType,
                topologyNode.Id,
                topologyNode.Label,
                sourceTopology.ApplicationName,
                generationKey);
            return;
        }

        // An ambiguous key produces no link at all, with candidate subjects listed in sorted order
        // in the warning.
        if (candidates.Count > 1)
        {
            _logger.LogWarning(
                "Skipped BizTalk {SourceDiagramType} drill-through for node {NodeId} ('{NodeLabel}') in subject {SubjectKey}: stable key {GenerationKey} matched multiple component diagrams ({CandidateSubjects}).",
                sourceDiagram.DiagramType,
                topologyNode.Id,
                topologyNode.Label,
                sourceTopology.ApplicationName,
                generationKey,
                string.Join(", ", candidates.Select(diagram => diagram.SubjectKey).OrderBy(subject => subject, StringComparer.OrdinalIgnoreCase)));
            return;
        }

        var componentDiagram = candidates[0];

        await CreateDiagramLinkIfMissingAsync(
            setId,
            createdKeys,
            sourceDiagram,
            componentDiagram,
            C4DiagramLinkType.DrillDown,
            topologyNode.Id);

        // The drill-up link back is made only when asked for and when the component diagram has
        // the same subject as the source, compared ignoring case.
        if (createReverseLink && componentDiagram.SubjectKey.Equals(sourceDiagram.SubjectKey, StringComparison.OrdinalIgnoreCase))
        {
            await CreateDiagramLinkIfMissingAsync(
                setId,
                createdKeys,
                componentDiagram,
                sourceDiagram,
                C4DiagramLinkType.DrillUp,
                topologyNode.Id);
        }
    }

    /// <summary>
    /// Creates one auto-created link unless its generation key was already used in this run.
    /// </summary>
    private async Task CreateDiagramLinkIfMissingAsync(
        int setId,
        HashSet<string> createdKeys,
        PersistedBizTalkDiagram sourceDiagram,
        PersistedBizTalkDiagram targetDiagram,
        C4DiagramLinkType linkType,
        string topologyNodeId)
    {
        // GetValueOrDefault yields 0 when the topology node has no diagram node; 0 is then stored
        // as a null source node, anchoring the link to the whole diagram.
        var sourceDiagramNodeId = sourceDiagram.NodeIdsByTopologyId.GetValueOrDefault(topologyNodeId);
        var generationKey = BuildLinkGenerationKey(
            sourceDiagram.DiagramType,
            sourceDiagram.SubjectKey,
            topologyNodeId,
            targetDiagram.DiagramType,
            targetDiagram.SubjectKey,
            linkType);

        // HashSet.Add returns false for a key already seen, so the same source, node, target and
        // link type is linked at most once per call chain sharing createdKeys.
        if (!createdKeys.Add(generationKey))
        {
            return;
        }

        var link = new C4DiagramLinkModel
        {
            SourceC4DiagramId = sourceDiagram.DiagramId,
            SourceC4DiagramNodeId = sourceDiagramNodeId == 0 ? null : sourceDiagramNodeId,
            TargetC4DiagramId = targetDiagram.DiagramId,
            LinkType = linkType,
            IsAutoCreated = true,
            GenerationKey = generationKey
        };

        await _diagramService.CreateLinkAsync(link, _generationCorrelationId);
    }
}
