/*
 * Turns an integration's services, their outbound relations and the transport contracts between
 * them into stored C4 diagrams. It also answers read-only queries for system-to-system flows and
 * BPM step sequences. Each private generator loads data through the managers and derives directed
 * pairs of systems or services, then passes them to a public core method. That core method upserts
 * the diagram, its boundaries, nodes and connectors by generation key. Connectors are only
 * inserted where at least one end node is new in the run, and layout is only assigned to a newly
 * created diagram. A diagram the user made in a planned diagram's place stops generation for that
 * slot, and one correlation id accompanies every repository write of a run.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Generates the C4 IL diagrams for one integration — the system landscape (L0), the context diagrams (L1, one per
/// system), the container diagrams (L2, one per system), the component diagrams (L3, one per service) and the dynamic
/// flow diagram. Generated diagrams are regenerated idempotently: an existing diagram for the same set and generation key
/// is updated in place, keeping its node and boundary identity and the user's placement.
/// </summary>
public class C4ILGeneratorService : Interfaces.IC4ILGeneratorService
{
    /// <summary>
    /// The lifecycle state generated nodes are given.
    /// </summary>
    private const int GeneratedNodeLifecycleState = 2;

    /// <summary>
    /// The three repositories persist diagrams, nodes and boundaries; the managers below only read
    /// the configuration data that generation works from.
    /// </summary>
    private readonly C4DiagramRepository _diagramRepository;
    private readonly C4DiagramNodeRepository _nodeRepository;
    private readonly C4DiagramBoundaryRepository _boundaryRepository;
    private readonly SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly IntegrationManager _integrationManager;
    private readonly RepositoryManager _repositoryManager;
    private readonly Interfaces.IC4LayoutService _layoutService;
    /// <summary>
    /// May be null; LoadMatcherAsync then falls back to the empty matcher, so connectors are still
    /// drawn, only without message types.
    /// </summary>
    private readonly TransportContractManager _transportContractManager;
    /// <summary>
    /// May be null; the BPM methods then behave as if the requested BPM did not exist.
    /// </summary>
    private readonly BPMManager _bpmManager;
    /// <summary>
    /// May be null; GetBpmSequenceAsync then passes an empty name lookup to the sequence builder.
    /// </summary>
    private readonly MessageTypeManager _messageTypeManager;

    /// <summary>
    /// Only stores its dependencies. The last three are optional, and every place that uses them
    /// checks for null first.
    /// </summary>
    public C4ILGeneratorService(
        C4DiagramRepository diagramRepository,
        C4DiagramNodeRepository nodeRepository,
        C4DiagramBoundaryRepository boundaryRepository,
        SystemManager systemManager,
        ServiceManager serviceManager,
        IntegrationManager integrationManager,
        RepositoryManager repositoryManager,
        Interfaces.IC4LayoutService layoutService,
        TransportContractManager transportContractManager = null,
        BPMManager bpmManager = null,
        MessageTypeManager messageTypeManager = null)
    {
        this._diagramRepository = diagramRepository;
        this._nodeRepository = nodeRepository;
        this._boundaryRepository = boundaryRepository;
        this._systemManager = systemManager;
        this._serviceManager = serviceManager;
        this._integrationManager = integrationManager;
        this._repositoryManager = repositoryManager;
        this._layoutService = layoutService;
        this._transportContractManager = transportContractManager;
        this._bpmManager = bpmManager;
        this._messageTypeManager = messageTypeManager;
    }

    /// <summary>
    /// Builds the transport-contract matcher for flows between the given entities — empty when the transport-contract
    /// feature is not wired, so generation still connects nodes without any message types on them.
    /// </summary>
    private async Task<C4TransportContractMatcher> LoadMatcherAsync(C4NodeEntityType entityType, IEnumerable<int> entityIds)
    {
        // Without a transport-contract manager every flow yields no message types. Each relation
        // is then drawn as one unlabelled connector.
        if (this._transportContractManager == null)
            return C4TransportContractMatcher.Empty;

        // Ids are de-duplicated before the references are built, so an entity that is listed
        // several times is only asked for once.
        var references = entityIds.Distinct().Select(id => new C4EntityReference(entityType, id));
        return await this._transportContractManager.GetC4MatcherAsync(references);
    }

    /// <summary>
    /// Runs generation for the requested levels.
    /// Step failures are caught here, collected into the result's error message, and returned as a normal result.
    /// </summary>
    public async Task<C4ILGenerationResult> GenerateAsync(C4ILGenerationRequest request, CancellationToken ct = default)
    {
        // Success starts true. It is cleared when a step throws, or when L0 finds no integration;
        // the counters and the list are filled by the step methods as they go.
        var result = new C4ILGenerationResult { Success = true, DiagramsCreated = 0, DiagramsUpdated = 0, GeneratedDiagrams = new List<C4ILGeneratedDiagramSummary>() };
        var stepErrors = new List<string>();
        // One sequential id for the whole run, handed to every repository write of every step, so
        // all changes of this run share it.
        var correlationId = SequentialGuid.NewSequentialGuid();

        // The steps run one after another in the fixed order L0, L1, L2, L3, Dynamic, each only
        // when requested. A step that throws does not stop the later ones.
        if (request.GenerateSystemLandscape)
        {
            await RunStepAsync("L0", () => this.GenerateL0Async(request, result, ct, correlationId), stepErrors);
        }

        if (request.GenerateContext)
        {
            await RunStepAsync("L1", () => this.GenerateL1Async(request, result, correlationId), stepErrors);
        }

        if (request.GenerateContainer)
        {
            await RunStepAsync("L2", () => this.GenerateL2Async(request, result, ct, correlationId), stepErrors);
        }

        if (request.GenerateComponent)
        {
            await RunStepAsync("L3", () => this.GenerateL3Async(request, result, ct, correlationId), stepErrors);
        }

        if (request.GenerateDynamic)
        {
            await RunStepAsync("Dynamic", () => this.GenerateDynamicAsync(request, result, ct, correlationId), stepErrors);
        }

        // Each thrown step is recorded as "level: message", and all such entries are joined with
        // "; ", e.g. "L1: x; L3: y". When that happens, this text replaces any message a step set
        // on the result directly.
        if (stepErrors.Count > 0)
        {
            result.Success = false;
            result.ErrorMessage = string.Join("; ", stepErrors);
        }

        return result;
    }

    /// <summary>
    /// Awaits one step and turns any exception into an entry in errors, prefixed with the level
    /// name. GenerateAsync can then go on with the next step instead of failing the whole request.
    /// </summary>
    private static async Task RunStepAsync(string level, Func<Task> step, List<string> errors)
    {
        try
        {
            await step();
        }
        catch (Exception ex)
        {
            errors.Add($"{level}: {ex.Message}");
        }
    }

    /// <summary>
    /// Generates the system landscape diagram (L0) for the integration — the systems its services belong to and the
    /// flows between them.
    /// </summary>
    private async Task GenerateL0Async(C4ILGenerationRequest request, C4ILGenerationResult result, CancellationToken ct, System.Guid correlationId)
    {
        // Unlike the other levels, L0 records a missing integration on the result rather than
        // returning without a note.
        var integration = this._integrationManager.GetById(request.IntegrationId);
        if (integration == null)
        {
            result.Success = false;
            result.ErrorMessage = $"Integration {request.IntegrationId} not found.";
            return;
        }

        // A missing name falls back to the id, e.g. "Integration 42", which then prefixes the
        // diagram name.
        var integrationName = integration.Name ?? $"Integration {request.IntegrationId}";
        // The systems and the flows come from the same load of services. Every flow therefore
        // joins systems that services of this integration belong to.
        var (services, systems) = this.LoadIntegrationSystems(request.IntegrationId);
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.System, systems.Select(s => s.SystemId.Value));
        // The service relations per system pair are passed along. Each arrow's message types are
        // then taken from the service pairs that actually carry that system flow.
        await this.GenerateL0CoreAsync(request, integrationName, systems, DeriveSystemFlows(services), result, correlationId, contracts, DeriveSystemFlowServiceRelations(services));
    }

    /// <summary>
    /// Loads an integration's services with their outbound relations, and the integration's systems that at least one
    /// of those services belongs to, one entry per system.
    /// </summary>
    private (IList<Service> Services, List<Model.Config.System> Systems) LoadIntegrationSystems(int integrationId)
    {
        var services = this.LoadServicesWithRelations(integrationId);
        // Only systems that some service of the integration belongs to are collected here. A
        // system associated with the integration but holding none of its services gets no node.
        var systemIdsFromServices = new HashSet<int>(services.Where(s => s.System?.SystemId != null).Select(s => s.System.SystemId.Value));
        // GroupBy keeps the first row per system id, and systems without an id are dropped before
        // grouping.
        var systems = this._systemManager.GetSystemByIntegrationId(integrationId)
            .Where(s => s.SystemId.HasValue && systemIdsFromServices.Contains(s.SystemId.Value))
            .GroupBy(s => s.SystemId.Value)  // Guard against duplicate rows from the system-to-integration association.
            .Select(g => g.First())
            .ToList();

        return (services, systems);
    }

    /// <summary>
    /// Generates the context diagrams (L1) for the integration — one per system.
    /// </summary>
    private async Task GenerateL1Async(C4ILGenerationRequest request, C4ILGenerationResult result, System.Guid correlationId)
    {
        var integration = this._integrationManager.GetById(request.IntegrationId);
        if (integration == null)
        {
            // A missing integration ends L1 without any note on the result.
            return;
        }

        var (services, systems) = this.LoadIntegrationSystems(request.IntegrationId);
        // Contracts are loaded once for all systems of the integration and shared by every context
        // diagram below.
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.System, systems.Select(s => s.SystemId.Value));
        await this.GenerateL1CoreAsync(request, systems, DeriveSystemFlows(services), result, correlationId, contracts, DeriveSystemFlowServiceRelations(services));
    }

    /// <summary>
    /// Generates the system context diagrams (L1) — one per given system, holding that system and the systems it sends
    /// to or receives from. The pure core, directly testable; callers decide the system set and the flows.
    /// </summary>
    public async Task GenerateL1CoreAsync(C4ILGenerationRequest request, IReadOnlyList<Model.Config.System> systems,
        HashSet<(int From, int To)> systemFlows, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null, IReadOnlyDictionary<(int From, int To), List<(int From, int To)>> serviceRelationsBySystemPair = null)
    {
        // A null matcher becomes the empty one, so callers and tests may leave it out.
        contracts ??= C4TransportContractMatcher.Empty;
        // Systems without an id are dropped, duplicates keep the first row's name, and a null name
        // becomes e.g. "System 7". This dictionary also decides which neighbours may appear.
        var nameBySystemId = systems.Where(s => s.SystemId.HasValue)
            .GroupBy(s => s.SystemId.Value)
            .ToDictionary(group => group.Key, group => group.First().Name ?? $"System {group.Key}");

        // Ordering by system id fixes the order in which diagrams are upserted and reported,
        // whatever the input order.
        foreach (var (systemId, systemName) in nameBySystemId.OrderBy(entry => entry.Key))
        {
            // The key holds the set and the system id, e.g. "gen:l1:5:7" for set 5 and system 7.
            // Each system thus has one generated context diagram per set, and a rerun finds the
            // same row.
            var diagram = new C4DiagramModel
            {
                C4DiagramSetId = request.DiagramSetId,
                DiagramType = C4DiagramType.SystemContext,
                DiagramState = C4DiagramState.Draft,
                Name = systemName + " — System Context",
                GenerationKey = $"gen:l1:{request.DiagramSetId}:{systemId}",
                IsGenerated = true,
                IsShared = true,
                ScopeEntityType = (int)C4NodeEntityType.System,
                ScopeEntityId = systemId
            };

            // A diagram the user made in the planned one's place is kept as it is.
            if (await this.KeepUsersDiagramAsync(diagram, "L1", result))
                continue;

            // The stored connectors are not needed here; only the dynamic diagram continues
            // numbering from them.
            var (diagramId, wasCreated, _) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);

            if (wasCreated)
                result.DiagramsCreated++;
            else
                result.DiagramsUpdated++;

            // The node key is unique within its diagram, which is what UpsertNodeAsync matches on
            // to reuse the node and its placement on a rerun.
            var subjectNode = BuildGeneratedNode(diagramId, null, alias: $"sys_{systemId}", displayName: systemName,
                elementKind: C4ElementKind.System, entityType: C4NodeEntityType.System, entityId: systemId,
                generationKey: $"gen:node:l1:{request.DiagramSetId}:{systemId}");
            var (subjectNodeId, subjectCreated) = await UpsertNodeAsync(subjectNode, correlationId);
            subjectNode.C4DiagramNodeId = subjectNodeId;

            // Maps every system drawn on this diagram to its node and to whether that node was
            // created in this run. The relation loop looks up both ends here.
            var nodeBySystemId = new Dictionary<int, GeneratedNodeRef> { [systemId] = new(subjectNodeId, subjectCreated) };
            var allNodes = new List<C4DiagramNodeModel> { subjectNode };

            // Only flows touching the subject count. With flows (7,3), (3,7) and (3,9) and subject
            // 7, the pairs are (7,3) and (3,7); neighbour 3 is drawn and system 9 is not.
            var pairsOfThisSystem = systemFlows.Where(pair => pair.From == systemId || pair.To == systemId).ToList();
            // A neighbour missing from the given systems has no name here and gets no node. Its
            // relation is then dropped by the lookup in the loop below.
            var neighbourIds = pairsOfThisSystem.Select(pair => pair.From == systemId ? pair.To : pair.From)
                .Distinct().Where(nameBySystemId.ContainsKey).OrderBy(id => id);
            foreach (var neighbourId in neighbourIds)
            {
                // The key holds both the subject and the neighbour id. The same neighbour system
                // therefore gets an independent node on every context diagram it appears in.
                var neighbourNode = BuildGeneratedNode(diagramId, null, alias: $"sys_{neighbourId}", displayName: nameBySystemId[neighbourId],
                    elementKind: C4ElementKind.ExternalSystem, entityType: C4NodeEntityType.System, entityId: neighbourId,
                    generationKey: $"gen:node:l1:{request.DiagramSetId}:{systemId}:sys:{neighbourId}");
                var (neighbourNodeId, neighbourCreated) = await UpsertNodeAsync(neighbourNode, correlationId);
                neighbourNode.C4DiagramNodeId = neighbourNodeId;
                nodeBySystemId[neighbourId] = new GeneratedNodeRef(neighbourNodeId, neighbourCreated);
                allNodes.Add(neighbourNode);
            }

            // Drawn from the actual service-level flows: between two systems one arrow per direction that some service
            // pair carries, the named transports it uses as its labels.
            foreach (var relation in UndirectedRelations(pairsOfThisSystem))
            {
                // Relations whose other end received no node, because that system was filtered out
                // above, are skipped.
                if (!nodeBySystemId.TryGetValue(relation.SourceId, out var source) || !nodeBySystemId.TryGetValue(relation.TargetId, out var target))
                    continue;

                // On a rerun where both nodes were found by key, nothing is inserted. This
                // relation therefore adds no further connectors next to those already stored on
                // the diagram.
                if (!source.Created && !target.Created)
                    continue; // Both sides user-placed — their drawing is whatever the user made of it.

                // The callback receives the relation's two system ids in sending order. For a
                // two-way relation, InsertSenderFlowsAsync calls it once per direction.
                await InsertSenderFlowsAsync(diagramId, relation, source.NodeId, target.NodeId,
                    (senderSystemId, receiverSystemId) => SystemPairMessageTypes(contracts, senderSystemId, receiverSystemId, serviceRelationsBySystemPair), correlationId);
            }

            // Layout only runs for a newly created diagram. On an update the found nodes already
            // carry their stored placement, copied in UpsertNodeAsync.
            if (wasCreated)
            {
                // The layout service works on the in-memory models, and each node is then written
                // back by the id set on it after its upsert.
                this._layoutService.AssignLayout(allNodes, new List<C4DiagramBoundaryModel>(), C4DiagramType.SystemContext);
                foreach (var node in allNodes)
                {
                    await this._nodeRepository.UpdateAsync(node, correlationId);
                }
            }

            // Kept diagrams never reach this point; KeepUsersDiagramAsync adds their summary
            // instead.
            result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
            {
                DiagramId = diagramId,
                Name = diagram.Name,
                Level = "L1",
                DiagramType = (int)C4DiagramType.SystemContext,
                WasCreated = wasCreated
            });
        }
    }

    /// <summary>
    /// Derives, per ordered system pair, the service relations of an integration that carry the flow from one system
    /// to the other. Relations to services outside the integration and within a single system are ignored.
    /// </summary>
    public static Dictionary<(int From, int To), List<(int From, int To)>> DeriveSystemFlowServiceRelations(IList<Service> integrationServices)
    {
        // Only services in this list can be relation targets, so relations leading out of the
        // integration are filtered by this set.
        var serviceIds = new HashSet<int>(integrationServices.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.Value));
        var result = new Dictionary<(int From, int To), List<(int From, int To)>>();

        // A service without an id or without a system cannot be a sender of a system-to-system
        // flow.
        foreach (var service in integrationServices.Where(s => s.ServiceId.HasValue && s.System?.SystemId != null))
        {
            // A null outbound list counts as no relations.
            foreach (var relation in service.ServiceRelationsOutbound ?? new List<Service>())
            {
                if (relation.ServiceId is not int relationId || !serviceIds.Contains(relationId))
                    continue;
                // A relation whose target has no system, or whose two ends share a system, is not
                // a flow between systems.
                if (relation.System?.SystemId is not int relationSystemId || service.System.SystemId.Value == relationSystemId)
                    continue;

                // E.g. service 10 in system 1 relating to service 20 in system 2 files the service
                // pair (10,20) under the system pair (1,2).
                var systemPair = (From: service.System.SystemId.Value, To: relationSystemId);
                if (!result.TryGetValue(systemPair, out var relations))
                    result[systemPair] = relations = new List<(int, int)>();

                var servicePair = (From: service.ServiceId.Value, To: relationId);
                // Duplicate service rows would repeat the same pair, so each service pair is only
                // listed once per system pair.
                if (!relations.Contains(servicePair))
                    relations.Add(servicePair);
            }
        }

        return result;
    }

    /// <summary>
    /// The message types a system-level flow shows — drawn from the service relations between the two systems; without
    /// such relations, from the system-level contracts directly.
    /// </summary>
    private static IReadOnlyList<int> SystemPairMessageTypes(C4TransportContractMatcher contracts, int senderSystemId,
        int receiverSystemId, IReadOnlyDictionary<(int From, int To), List<(int From, int To)>> serviceRelationsBySystemPair)
    {
        // Without a map, or when the map has no entry for this directed pair, the types are looked
        // up between the two systems themselves.
        if (serviceRelationsBySystemPair == null || !serviceRelationsBySystemPair.TryGetValue((senderSystemId, receiverSystemId), out var serviceRelations))
            return contracts.FlowMessageTypes(new C4EntityReference(C4NodeEntityType.System, senderSystemId), new C4EntityReference(C4NodeEntityType.System, receiverSystemId));

        var result = new List<int>();
        // Otherwise the result is the union of the types of every service pair under this system
        // pair, de-duplicated and sorted ascending. E.g. pairs yielding [4,2] and [2,9] give
        // [2,4,9].
        result.AddRange(serviceRelations
            .SelectMany(relation => contracts.FlowMessageTypes(new C4EntityReference(C4NodeEntityType.Service, relation.From), new C4EntityReference(C4NodeEntityType.Service, relation.To)))
            .Distinct()
            .Order());
        return result;
    }

    /// <summary>
    /// The system-to-system flows the given integrations show — one entry per system pair with the message types that
    /// flow between them, derived from the services' relations and transport contracts. Optionally narrowed to one system
    /// and/or one message type.
    /// </summary>
    public async Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsAsync(IEnumerable<int> integrationIds, int? systemId = null, int? messageTypeId = null)
    {
        // Collects each integration's services, systems and matcher first, so that merging can run
        // as a pure static step.
        var perIntegration = new List<(IList<Service> services, IReadOnlyList<Model.Config.System> systems, C4TransportContractMatcher contracts)>();
        // A null list is treated as no integrations, and a repeated id is only loaded once.
        foreach (var integrationId in (integrationIds ?? Array.Empty<int>()).Distinct())
        {
            var (services, systems) = this.LoadIntegrationSystems(integrationId);
            // Each integration gets its own matcher, built for that integration's systems only.
            perIntegration.Add((services, systems, await this.LoadMatcherAsync(C4NodeEntityType.System, systems.Select(s => s.SystemId.Value))));
        }

        return MergeSystemFlows(perIntegration, systemId, messageTypeId);
    }

    /// <summary>
    /// Merges per-integration flows (services + systems + their transport contracts) into one flow per sender-receiver
    /// system pair, in the same direction arrows are drawn in L1; the pure core, directly testable. With a system filter
    /// only pairs touching that system are kept; with a message type filter only pairs carrying it, showing just that type.
    /// </summary>
    public static IReadOnlyList<C4SystemFlow> MergeSystemFlows(IEnumerable<(IList<Service> Services, IReadOnlyList<Model.Config.System> Systems, C4TransportContractMatcher Contracts)> perIntegration,
        int? systemId, int? messageTypeId = null)
    {
        // When several integrations name the same system, the later integration's name wins.
        var names = new Dictionary<int, string>();
        // A sorted set per directed pair keeps each pair's types ascending and free of duplicates,
        // even across integrations.
        var messageTypesByPair = new Dictionary<(int From, int To), SortedSet<int>>();

        foreach (var (integrationServices, integrationSystems, integrationContracts) in perIntegration)
        {
            foreach (var system in integrationSystems.Where(s => s.SystemId.HasValue))
            {
                names[system.SystemId.Value] = system.Name ?? $"System {system.SystemId}";
            }

            var serviceRelationsBySystemPair = DeriveSystemFlowServiceRelations(integrationServices);
            foreach (var (sourceSystemId, targetSystemId) in DeriveSystemFlows(integrationServices))
            {
                // With a system filter, a pair is kept when either end matches. Filter 3 keeps
                // (3,5) and (5,3) but not (5,6).
                if (systemId.HasValue && sourceSystemId != systemId && targetSystemId != systemId)
                    continue;

                // The same directed pair coming from several integrations is merged into one entry
                // whose types are the union.
                if (!messageTypesByPair.TryGetValue((sourceSystemId, targetSystemId), out var messageTypes))
                    messageTypesByPair[(sourceSystemId, targetSystemId)] = messageTypes = new SortedSet<int>();

                messageTypes.UnionWith(SystemPairMessageTypes(integrationContracts, sourceSystemId, targetSystemId, serviceRelationsBySystemPair));
            }
        }

        // Pairs carrying the type are cut down to just it, e.g. {4,12,30} becomes {12} for type
        // 12; pairs without it are removed. The keys are copied first because the loop changes the
        // dictionary.
        if (messageTypeId.HasValue)
        {
            foreach (var pair in messageTypesByPair.Keys.ToList())
            {
                if (messageTypesByPair[pair].Contains(messageTypeId.Value))
                    messageTypesByPair[pair] = new SortedSet<int> { messageTypeId.Value };
                else
                    messageTypesByPair.Remove(pair);
            }
        }

        // Falls back to "System {id}" for a flow end that appears in no integration's system list.
        static string NameOf(int id, IReadOnlyDictionary<int, string> nameBySystemId) => nameBySystemId.TryGetValue(id, out var name) ? name : $"System {id}";

        // Flows are sorted case-insensitively by sender name, then by receiver name.
        return messageTypesByPair
            .Select(entry => new C4SystemFlow(
                entry.Key.From, NameOf(entry.Key.From, names), entry.Key.To, NameOf(entry.Key.To, names), entry.Value.ToArray()))
            .OrderBy(flow => flow.SenderSystemName, StringComparer.OrdinalIgnoreCase)
            .ThenBy(flow => flow.ReceiverSystemName, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The system-to-system flows around one system, from all integrations that system belongs to.
    /// </summary>
    public Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsForSystemAsync(int systemId)
    {
        // Only integrations with an id are passed on. The system filter then keeps just the pairs
        // touching this system.
        var integrationIds = this._integrationManager.GetLightBySystemId(systemId)
            .Where(integration => integration.IntegrationId.HasValue)
            .Select(integration => integration.IntegrationId.Value);
        return this.GetSystemFlowsAsync(integrationIds, systemId);
    }

    /// <summary>
    /// The system-to-system flows of all integrations holding a service that uses one transport (message type),
    /// narrowed to that message type.
    /// </summary>
    public Task<IReadOnlyList<C4SystemFlow>> GetSystemFlowsForMessageTypeAsync(int messageTypeId)
    {
        // Goes from the services using the message type to their integrations, skipping deleted
        // services and deleted integrations; an integration reached through several services is
        // only counted once.
        var integrationIds = this._serviceManager.GetLightByMessageTypeId(messageTypeId)
            .Where(service => service.ServiceId.HasValue && !service.IsDeleted)
            .SelectMany(service => this._integrationManager.GetAllByServiceId(service.ServiceId.Value))
            .Where(integration => integration.IntegrationId.HasValue && !integration.IsDeleted)
            .Select(integration => integration.IntegrationId.Value)
            .Distinct();

        // No system filter here; the message-type filter narrows both the pairs and the types
        // shown on them.
        return this.GetSystemFlowsAsync(integrationIds, null, messageTypeId);
    }

    /// <summary>
    /// Derives the system-to-system connections of an integration from its services' relations: directed pairs
    /// (from, to) for each relation from a service in one system to a service in another system that belongs to the
    /// integration. Relations to services outside the integration and within a single system are ignored.
    /// </summary>
    public static HashSet<(int From, int To)> DeriveSystemFlows(IList<Service> integrationServices)
    {
        // Only services of the integration can be relation targets.
        var serviceIds = new HashSet<int>(integrationServices.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.Value));
        var flows = new HashSet<(int From, int To)>();

        foreach (var service in integrationServices)
        {
            // A service without a system or without loaded relations adds no flow.
            if (service.System?.SystemId is not int fromSystemId || service.ServiceRelationsOutbound == null)
                continue;

            foreach (var relation in service.ServiceRelationsOutbound)
            {
                if (relation.ServiceId is not int toServiceId || !serviceIds.Contains(toServiceId))
                    continue;
                if (relation.System?.SystemId is not int toSystemId || fromSystemId == toSystemId)
                    continue;

                // The set collapses many service relations between the same two systems into one
                // pair. Direction is kept, so (1,2) and (2,1) stay separate entries.
                flows.Add((fromSystemId, toSystemId));
            }
        }

        return flows;
    }


    /// <summary>
    /// Derives the service-level connections of an integration from its services' relations, keyed by
    /// (source service id, target service id) — the service-level counterpart of DeriveSystemFlows used for L2 and L3
    /// connectors. Ignores relations to services outside the integration.
    /// </summary>
    public static HashSet<(int From, int To)> DeriveServiceFlowPairs(IList<Service> integrationServices)
    {
        // Only relations to services in this set are kept.
        var serviceIds = new HashSet<int>(integrationServices.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.Value));
        var flows = new HashSet<(int From, int To)>();

        foreach (var service in integrationServices)
        {
            // Unlike DeriveSystemFlows, no system is required and pairs within one system are
            // kept. A service relating to itself yields (n,n), which UndirectedRelations later
            // drops.
            if (!service.ServiceId.HasValue || service.ServiceRelationsOutbound == null)
                continue;

            var fromServiceId = service.ServiceId.Value;
            foreach (var relation in service.ServiceRelationsOutbound)
            {
                if (relation.ServiceId.HasValue && serviceIds.Contains(relation.ServiceId.Value))
                    flows.Add((fromServiceId, relation.ServiceId.Value));
            }
        }

        return flows;
    }
    /// <summary>
    /// Generates the component diagrams (L3) for the integration — one per service, holding the service's transport
    /// endpoints inside its boundary and every related service of the integration, with arrows per direction carrying
    /// the endpoints' named transports.
    /// </summary>
    private async Task GenerateL3Async(C4ILGenerationRequest request, C4ILGenerationResult result, CancellationToken ct, System.Guid correlationId)
    {
        var integration = this._integrationManager.GetById(request.IntegrationId);
        if (integration == null)
        {
            // A missing integration ends L3 without any note on the result.
            return;
        }

        var services = this.LoadServicesWithRelations(request.IntegrationId);
        var subjects = BuildL3Subjects(services);
        // With no service that has an id there is nothing to draw, and no diagrams are upserted.
        if (subjects.Count == 0)
        {
            return;
        }

        // The matcher is built for service references, which is what EndPointsOf and
        // ComponentFlows are asked with below.
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.Service, subjects.Select(subject => subject.ServiceId));
        await this.GenerateL3CoreAsync(request, subjects, DeriveServiceFlowPairs(services), result, correlationId, contracts);
    }

    /// <summary>
    /// The services of an integration's diagram — ordered by service id, duplicate rows from the
    /// service-to-integration association collapsed.
    /// </summary>
    public static List<C4ILServiceSubject> BuildL3Subjects(IList<Service> integrationServices)
    {
        // A null name falls back to e.g. "Service 12". The system id may stay null, which decides
        // the diagram scope and the neighbour kinds.
        return integrationServices.Where(svc => svc.ServiceId.HasValue)
            .GroupBy(svc => svc.ServiceId.Value) // Guard against duplicate rows from the service-to-integration association.
            .OrderBy(group => group.Key)
            .Select(group => group.First())
            .Select(svc => new C4ILServiceSubject(svc.ServiceId.Value, svc.Name ?? $"Service {svc.ServiceId}", svc.System?.SystemId))
            .ToList();
    }

    /// <summary>
    /// Generates one component diagram (L3) per given service — its transport endpoints inside the service boundary,
    /// every related service of the set as a container (external when it belongs to another system), one arrow per
    /// flow between an endpoint and the neighbour, and the diagram's own subject marked via SubjectEntityType/SubjectEntityId.
    /// </summary>
    public async Task GenerateL3CoreAsync(C4ILGenerationRequest request,
        IReadOnlyList<C4ILServiceSubject> subjects, HashSet<(int From, int To)> serviceFlows, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null)
    {
        contracts ??= C4TransportContractMatcher.Empty;
        // The lookup for neighbours' names and systems; on a duplicate id the first subject wins.
        var subjectById = subjects.GroupBy(subject => subject.ServiceId).ToDictionary(group => group.Key, group => group.First());

        foreach (var subject in subjects.OrderBy(subject => subject.ServiceId))
        {
            var serviceId = subject.ServiceId;

            // Scope is the service's system when it has one and null otherwise. The subject is
            // always the service, and FindUsersDiagramAsync compares both.
            var diagram = new C4DiagramModel
            {
                C4DiagramSetId = request.DiagramSetId,
                DiagramType = C4DiagramType.Component,
                DiagramState = C4DiagramState.Draft,
                Name = subject.Name + " — Components",
                GenerationKey = $"gen:l3:{request.DiagramSetId}:{serviceId}",
                IsGenerated = true,
                IsShared = true,
                ScopeEntityType = subject.SystemId.HasValue ? (int?)C4NodeEntityType.System : null,
                ScopeEntityId = subject.SystemId,
                SubjectEntityType = C4NodeEntityType.Service,
                SubjectEntityId = serviceId
            };

            // A diagram the user made in the planned one's place is kept as it is.
            if (await this.KeepUsersDiagramAsync(diagram, "L3", result))
                continue;

            var (diagramId, wasCreated, _) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);

            if (wasCreated)
                result.DiagramsCreated++;
            else
                result.DiagramsUpdated++;

            // The service boundary is flagged as the subject boundary and keyed per set and
            // service, so a rerun reuses it along with its placement.
            var boundary = new C4DiagramBoundaryModel
            {
                C4DiagramId = diagramId,
                Alias = $"svc_{serviceId}",
                DisplayName = subject.Name,
                BoundaryType = (int)C4BoundaryType.Service,
                GenerationKey = $"gen:boundary:l3:{request.DiagramSetId}:{serviceId}",
                BoundaryOrder = 0,
                IsSubjectBoundary = true,
                RepositoryEntityType = (int)C4NodeEntityType.Service,
                RepositoryEntityId = serviceId
            };

            var boundaryId = await this.UpsertBoundaryAsync(boundary, correlationId);
            // The id is set on the model so that the later layout write updates this same row.
            boundary.C4DiagramBoundaryId = boundaryId;

            var allNodes = new List<C4DiagramNodeModel>();

            var subjectReference = new C4EntityReference(C4NodeEntityType.Service, serviceId);
            // The subject's endpoint nodes by endpoint id. Connectors can only be attached to
            // endpoints listed here.
            var nodeByEndPointId = new Dictionary<int, GeneratedNodeRef>();
            // When the matcher yields no endpoints, this dictionary stays empty. Every flow below
            // is then skipped, while neighbour nodes are still drawn.
            foreach (var endPoint in contracts.EndPointsOf(subjectReference))
            {
                var node = BuildGeneratedNode(diagramId, boundaryId, alias: $"ep_{endPoint.EndPointId}", displayName: endPoint.Name,
                    elementKind: C4ElementKind.ApiEndpoint, entityType: C4NodeEntityType.EndPoint, entityId: endPoint.EndPointId,
                    generationKey: $"gen:node:l3:{request.DiagramSetId}:{serviceId}:ep:{endPoint.EndPointId}");
                var (nodeId, created) = await UpsertNodeAsync(node, correlationId);
                node.C4DiagramNodeId = nodeId;
                nodeByEndPointId[endPoint.EndPointId] = new GeneratedNodeRef(nodeId, created);
                allNodes.Add(node);
            }

            // Derived from the actual service-level flows rather than a dependency graph: one arrow per direction that
            // some flow of this service carries, labelled with the named transports on the matching endpoints.
            var neighbourRelations = UndirectedRelations(serviceFlows.Where(flow => flow.From == serviceId || flow.To == serviceId));
            // Every relation here has the subject as one end, because the flows were filtered to
            // those touching it.
            foreach (var relation in neighbourRelations)
            {
                var neighbourId = relation.SourceId == serviceId ? relation.TargetId : relation.SourceId;
                // A self-relation, or a neighbour not among the subjects, gets no node.
                if (neighbourId == serviceId || !subjectById.TryGetValue(neighbourId, out var neighbour))
                    continue;

                // The neighbour is a Container only when both it and the subject have the same
                // non-null system. A neighbour without a system, or in another system, becomes an
                // ExternalContainer.
                var neighbourNode = BuildGeneratedNode(diagramId, null, alias: $"svc_{neighbourId}", displayName: neighbour.Name,
                    elementKind: neighbour.SystemId.HasValue && neighbour.SystemId == subject.SystemId ? C4ElementKind.Container : C4ElementKind.ExternalContainer,
                    entityType: C4NodeEntityType.Service, entityId: neighbourId, generationKey: $"gen:node:l3:{request.DiagramSetId}:{serviceId}:svc:{neighbourId}");
                var (neighbourNodeId, neighbourCreated) = await UpsertNodeAsync(neighbourNode, correlationId);
                neighbourNode.C4DiagramNodeId = neighbourNodeId;
                allNodes.Add(neighbourNode);

                var neighbourReference = new C4EntityReference(C4NodeEntityType.Service, neighbourId);
                // A two-way relation yields both directions. Otherwise there is one direction,
                // true when the subject is the relation's source; e.g. relation (4,9) for subject
                // 9 yields only false, so the subject receives.
                var directions = relation.BothWays ? new[] { true, false } : new[] { relation.SourceId == serviceId };
                foreach (var subjectSends in directions)
                {
                    foreach (var flow in contracts.ComponentFlows(subjectReference, neighbourReference, subjectSends))
                    {
                        // A flow is skipped when its endpoint is not drawn on this diagram, or
                        // when both the endpoint and the neighbour node already existed before
                        // this run.
                        if (!nodeByEndPointId.TryGetValue(flow.EndPointId, out var endPoint) || (!endPoint.Created && !neighbourCreated))
                            continue;

                        // When the subject sends, the connector runs from its endpoint to the
                        // neighbour; otherwise it is reversed. Each flow item gives one connector
                        // with its message type.
                        await this._diagramRepository.InsertConnectorAsync(new C4DiagramConnectorModel
                        {
                            C4DiagramId = diagramId,
                            SourceC4DiagramNodeId = subjectSends ? endPoint.NodeId : neighbourNodeId,
                            TargetC4DiagramNodeId = subjectSends ? neighbourNodeId : endPoint.NodeId,
                            MessageTypeId = flow.MessageTypeId
                        }, correlationId);
                    }
                }
            }

            // On a new diagram the layout places the endpoints inside the boundary and the
            // neighbours around it. Nodes and boundary are then written back.
            if (wasCreated)
            {
                var boundaries = new List<C4DiagramBoundaryModel> { boundary };
                this._layoutService.AssignLayout(allNodes, boundaries, C4DiagramType.Component);
                foreach (var node in allNodes)
                    await this._nodeRepository.UpdateAsync(node, correlationId);
                await this._boundaryRepository.UpdateAsync(boundary, correlationId);
            }

            result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
            {
                DiagramId = diagramId,
                Name = diagram.Name,
                Level = "L3",
                DiagramType = (int)C4DiagramType.Component,
                WasCreated = wasCreated
            });
        }
    }

    /// <summary>
    /// Generates one dynamic flow diagram for the integration — the hops between the services of the integration,
    /// participants boundaried by their system, connectors in hop order as steps.
    /// </summary>
    private async Task GenerateDynamicAsync(C4ILGenerationRequest request, C4ILGenerationResult result, CancellationToken ct, System.Guid correlationId)
    {
        var integration = this._integrationManager.GetById(request.IntegrationId);
        if (integration == null)
        {
            // A missing integration ends the dynamic step without any note on the result.
            return;
        }

        var integrationName = integration.Name ?? $"Integration {request.IntegrationId}";
        var services = this.LoadServicesWithRelations(request.IntegrationId);
        // The hops come in breadth-first order, and that order becomes the numbering of the steps.
        var serviceHops = DeriveServiceHops(services);
        // Contracts are loaded only for services that take part in some hop; services without hops
        // are still drawn as participants.
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.Service, serviceHops.SelectMany(hop => new[] { hop.From, hop.To }));
        await this.GenerateDynamicCoreAsync(request, integrationName, services, serviceHops, result, correlationId, contracts);
    }

    /// <summary>
    /// Generates a dynamic flow diagram from one BPM group's sequence table.
    /// </summary>
    public async Task<C4ILGenerationResult> GenerateFromBpmAsync(C4BpmDynamicGenerationRequest request, CancellationToken ct = default)
    {
        // Counters start at their defaults, since only one diagram is upserted here.
        var result = new C4ILGenerationResult { Success = true, GeneratedDiagrams = new() };

        // Without a BPM manager, the BPM is reported as not found, like a missing or deleted one.
        var bpm = this._bpmManager?.GetById(request.BpmId);
        if (bpm == null || bpm.IsDeleted)
        {
            result.Success = false;
            result.ErrorMessage = $"BPM {request.BpmId} was not found.";
            return result;
        }

        var servicesById = this.LoadBpmServicesWithRelations(bpm);
        // The plan provides the participants and the ordered, labelled steps; both are drawn from
        // the loaded services.
        var plan = C4BpmDynamicPlanner.Build(bpm, servicesById);
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.Service, plan.ParticipantServiceIds);
        // This runs with its own new correlation id, separate from any GenerateAsync run.
        await this.GenerateBpmDynamicCoreAsync(request, bpm.Name ?? $"BPM {request.BpmId}", plan, servicesById, result, SequentialGuid.NewSequentialGuid(), contracts);
        return result;
    }

    /// <summary>
    /// The step-by-step flow of one BPM group's sequence table. The BPM's services are loaded the same way generation
    /// loads them. Null when the BPM does not exist.
    /// </summary>
    public async Task<C4Sequence> GetBpmSequenceAsync(int bpmId)
    {
        var bpm = this._bpmManager?.GetById(bpmId);
        if (bpm == null || bpm.IsDeleted)
        {
            return null;
        }

        var servicesById = this.LoadBpmServicesWithRelations(bpm);
        var plan = C4BpmDynamicPlanner.Build(bpm, servicesById);
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.Service, plan.ParticipantServiceIds);
        // The message types of a step are those the matcher finds between its sender and receiver
        // services.
        IReadOnlyList<int> StepTypes(int senderId, int receiverId) => contracts.FlowMessageTypes(
            new C4EntityReference(C4NodeEntityType.Service, senderId), new C4EntityReference(C4NodeEntityType.Service, receiverId));

        // Names of the message types the steps carry.
        var namesByMessageTypeId = plan.Steps.SelectMany(step => StepTypes(step.SourceServiceId, step.TargetServiceId)).Distinct().ToList() is { Count: > 0 } typeIds && this._messageTypeManager != null
            ? this._messageTypeManager.GetLightByMessageTypeIds(typeIds).Where(mt => mt.MessageTypeId.HasValue).GroupBy(mt => mt.MessageTypeId.Value).ToDictionary(g => g.Key, g => g.First().Name)
            : new Dictionary<int, string>();

        return C4SequenceBuilder.FromBpmPlan(plan, servicesById, StepTypes, namesByMessageTypeId);
    }

    /// <summary>
    /// Plans one dynamic diagram per set and BPM, keyed "gen:dynamic:bpm:{set}:{bpm}", and passes
    /// the plan's participants and labelled steps to the shared dynamic upsert.
    /// </summary>
    public async Task GenerateBpmDynamicCoreAsync(C4BpmDynamicGenerationRequest request,
        string bpmName, C4BpmDynamicPlan plan, IReadOnlyDictionary<int, Service> servicesById, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null)
    {
        var diagram = new C4DiagramModel
        {
            C4DiagramSetId = request.DiagramSetId,
            DiagramType = C4DiagramType.Dynamic,
            DiagramState = C4DiagramState.Draft,
            Name = bpmName + " — Dynamic",
            GenerationKey = $"gen:dynamic:bpm:{request.DiagramSetId}:{request.BpmId}",
            IsGenerated = true,
            IsShared = true
        };

        // Participants keep the plan's order. Each participant id must be a key of servicesById,
        // or the indexer throws.
        var participants = plan.ParticipantServiceIds.Select(id => servicesById[id]).ToList();
        // Each step keeps its own label from the plan, unlike integration flows, whose steps all
        // carry the integration name.
        var steps = plan.Steps
            .Select(step => new DynamicStepSpec(step.SourceServiceId, step.TargetServiceId, step.Label))
            .ToList();
        await this.UpsertDynamicAsync(request.DiagramSetId, diagram, participants, steps, contracts, result, correlationId);
    }

    /// <summary>
    /// Loads the services a BPM group travels between — the services of all of its lanes — with their system and
    /// outbound relations, for the dynamic plan.
    /// </summary>
    private Dictionary<int, Service> LoadBpmServicesWithRelations(BPM bpm)
    {
        var servicesById = new Dictionary<int, Service>();
        // Null lanes or null service lists count as empty. A service used in several lanes is only
        // loaded once.
        var serviceIds = (bpm.Lanes ?? new List<BPMLane>()).SelectMany(lane => lane.Services ?? new List<BPMService>())
            .Select(cell => cell.ServiceId).Distinct();
        foreach (var serviceId in serviceIds)
        {
            var service = this._serviceManager.GetById(serviceId);
            // Missing or deleted services are left out, so the dictionary can hold fewer services
            // than the lanes refer to.
            if (service?.ServiceId == null || service.IsDeleted)
            {
                continue;
            }

            // The relations are loaded the same way as in LoadServicesWithRelations, so BPM and
            // integration generation see the same relations.
            service.ServiceRelationsOutbound = this._serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem).ToList();
            servicesById[serviceId] = service;
        }

        return servicesById;
    }

    /// <summary>
    /// Derives the dynamic flow of one integration from the relations between its services, in breadth-first order from
    /// the services nothing flows into (each relation once).
    /// </summary>
    public static List<(int From, int To)> DeriveServiceHops(IList<Service> integrationServices)
    {
        // Only relations between services of this list become edges. Duplicate rows can add the
        // same edge twice; the traversal below emits it once.
        var inIntegration = new HashSet<int>(integrationServices.Where(s => s.ServiceId.HasValue).Select(s => s.ServiceId.Value));
        var edges = new List<(int From, int To)>();
        foreach (var service in integrationServices)
        {
            if (service.ServiceId.HasValue && service.ServiceRelationsOutbound != null)
            {
                foreach (var relation in service.ServiceRelationsOutbound)
                {
                    if (relation.ServiceId.HasValue && inIntegration.Contains(relation.ServiceId.Value))
                    {
                        edges.Add((service.ServiceId.Value, relation.ServiceId.Value));
                    }
                }
            }
        }

        // Without edges there are no hops, and the dynamic diagram gets participant nodes only.
        if (edges.Count == 0)
        {
            return new List<(int From, int To)>();
        }

        // Roots are senders that nothing flows into. E.g. edges (1,2), (2,3) and (1,3) give root
        // 1.
        var hasIncoming = new HashSet<int>(edges.Select(e => e.To));
        var targets = new HashSet<int>(edges.Select(e => e.From));
        var roots = targets.Except(hasIncoming).OrderBy(id => id).ToList();
        if (roots.Count == 0)
        {
            // With edges (4,5) and (5,4) there is no root, so the traversal starts at 4.
            roots = new List<int> { targets.Min() }; // A cycle (recirculation) — start at the lowest id.
        }

        // Successors are sorted ascending so that hop order does not depend on the order the
        // relations were loaded in.
        var successors = edges.GroupBy(e => e.From).ToDictionary(g => g.Key, g => g.Select(e => e.To).OrderBy(id => id).ToList());
        var ordered = new List<(int From, int To)>();
        var traversed = new HashSet<(int From, int To)>();
        // Roots count as visited from the start, so an edge leading back to a root does not queue
        // it again.
        var visited = new HashSet<int>(roots);
        var queue = new Queue<int>(roots);
        while (queue.Count > 0)
        {
            var node = queue.Dequeue();
            if (!successors.TryGetValue(node, out var nextIds)) continue;
            foreach (var nextId in nextIds)
            {
                // Each edge is emitted once even if the edge list held it twice.
                if (!traversed.Add((node, nextId))) continue;
                ordered.Add((node, nextId));
                // Each service is queued once, and all its outgoing hops are emitted when it is
                // dequeued.
                if (visited.Add(nextId)) queue.Enqueue(nextId);
            }
        }

        // For edges (1,2), (2,3) and (1,3) the result is (1,2), (1,3), (2,3). Only hops reachable
        // from the roots are returned.
        return ordered;
    }

    /// <summary>
    /// The system owners of a dynamic flow's boundaries — one per distinct system, in participant order.
    /// </summary>
    public static IReadOnlyList<C4DynamicParticipantOwner> DynamicParticipantOwners(IEnumerable<Service> participants)
    {
        // Participants without a system get no boundary. The first participant's system name is
        // used, falling back to "System {id}".
        return participants
            .Where(p => p.System?.SystemId != null)
            .GroupBy(p => p.System.SystemId.Value)
            .Select(g => new C4DynamicParticipantOwner(g.Key, g.First().System.Name ?? $"System {g.Key}"))
            .ToList();
    }

    /// <summary>
    /// The participants of a dynamic flow in the order the steps first reach them; those no step reaches follow in
    /// their given order.
    /// </summary>
    public static IReadOnlyList<Service> DynamicParticipantsInStepOrder(IEnumerable<Service> services, IEnumerable<(int From, int To)> steps)
    {
        // The first row per service id wins, and the given order is kept for the tie-break below.
        var participants = services
            .Where(s => s.ServiceId.HasValue)
            .GroupBy(s => s.ServiceId.Value) // Guard against duplicate rows from the service-to-integration association.
            .Select(g => g.First())
            .ToList();

        var firstReached = new Dictionary<int, int>();
        foreach (var serviceId in steps.SelectMany(step => new[] { step.From, step.To }))
        {
            // TryAdd keeps a service's first position only. Steps (7,3) and (3,9) give 7→0, 3→1,
            // 9→2.
            firstReached.TryAdd(serviceId, firstReached.Count);
        }

        // With those steps, participants [3,9,7,11] become [7,3,9,11]: unreached services sort
        // last and keep their given order.
        return participants
            .Select((service, index) => (Service: service, Index: index))
            .OrderBy(x => firstReached.TryGetValue(x.Service.ServiceId.Value, out var reachedIndex) ? reachedIndex : int.MaxValue)
            .ThenBy(x => x.Index)
            .Select(x => x.Service)
            .ToList();
    }

    /// <summary>
    /// Plans one dynamic diagram per set and integration, keyed "gen:dynamic:{set}:{integration}".
    /// Every hop becomes a step labelled with the integration name.
    /// </summary>
    public async Task GenerateDynamicCoreAsync(C4ILGenerationRequest request, string integrationName,
        IList<Service> services, List<(int From, int To)> serviceHops, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null)
    {
        var generationKey = $"gen:dynamic:{request.DiagramSetId}:{request.IntegrationId}";
        var diagram = new C4DiagramModel
        {
            C4DiagramSetId = request.DiagramSetId,
            DiagramType = C4DiagramType.Dynamic,
            DiagramState = C4DiagramState.Draft,
            Name = integrationName + " — Flow",
            GenerationKey = generationKey,
            IsGenerated = true,
            IsShared = true
        };

        var steps = serviceHops.Select(hop => new DynamicStepSpec(hop.From, hop.To, integrationName)).ToList();
        await this.UpsertDynamicAsync(request.DiagramSetId, diagram, services, steps, contracts, result, correlationId);
    }

    /// <summary>
    /// Upserts a dynamic flow diagram with service nodes grouped into system boundaries and the steps as numbered
    /// connectors — one per message type the two services' transport contracts have in common, or one unlabelled.
    /// </summary>
    private async Task UpsertDynamicAsync(int setId, C4DiagramModel diagram, IList<Service> services, IReadOnlyList<DynamicStepSpec> steps,
        C4TransportContractMatcher contracts, C4ILGenerationResult result, System.Guid correlationId)
    {
        contracts ??= C4TransportContractMatcher.Empty;

        // The stored connectors are used only to continue the step numbering.
        var (diagramId, wasCreated, storedFlows) = await this.UpsertDiagramAsync(setId, diagram, correlationId);

        if (wasCreated)
            result.DiagramsCreated++;
        else
            result.DiagramsUpdated++;

        // The distinct services as participants, reordered by the actual hop order, grouped into system boundaries in
        // first-appearance order.
        var distinctServices = DynamicParticipantsInStepOrder(services, steps.Select(step => (step.SourceServiceId, step.TargetServiceId)));

        // BoundaryOrder follows first-appearance order: 0, 1, 2 and so on for each new system.
        var allBoundaries = new List<C4DiagramBoundaryModel>();
        var boundaryIdBySystemId = new Dictionary<int, int>();
        foreach (var owner in DynamicParticipantOwners(distinctServices))
        {
            var boundary = new C4DiagramBoundaryModel
            {
                C4DiagramId = diagramId,
                Alias = $"sys_{owner.SystemId}",
                DisplayName = owner.Name,
                BoundaryType = (int)C4BoundaryType.System,
                GenerationKey = $"gen:boundary:dynamic:{setId}:{owner.SystemId}",
                BoundaryOrder = allBoundaries.Count,
                RepositoryEntityType = (int)C4NodeEntityType.System,
                RepositoryEntityId = owner.SystemId
            };
            // The id is set on the model so that the layout write after creation updates this row.
            boundary.C4DiagramBoundaryId = await this.UpsertBoundaryAsync(boundary, correlationId);
            boundaryIdBySystemId[owner.SystemId] = boundary.C4DiagramBoundaryId;
            allBoundaries.Add(boundary);
        }

        var nodeByServiceId = new Dictionary<int, GeneratedNodeRef>();
        var allNodes = new List<C4DiagramNodeModel>();
        // Every participant gets a node, even one that no step touches.
        foreach (var service in distinctServices)
        {
            var serviceId = service.ServiceId.Value;
            // A service without a system sits outside any boundary. One with a system always finds
            // its boundary, because the owners were built from the same participant list.
            var node = BuildGeneratedNode(diagramId, service.System?.SystemId is int sid ? boundaryIdBySystemId[sid] : null,
                alias: $"svc_{serviceId}", displayName: service.Name,
                elementKind: C4ElementKind.Container, entityType: C4NodeEntityType.Service, entityId: serviceId,
                generationKey: $"gen:node:dynamic:{setId}:{serviceId}");
            var (nodeId, created) = await this.UpsertNodeAsync(node, correlationId);
            node.C4DiagramNodeId = nodeId;
            nodeByServiceId[serviceId] = new GeneratedNodeRef(nodeId, created);
            allNodes.Add(node);
        }

        // The step connectors, in hop order, continuing the order of any connectors already stored on the diagram.
        var stepIndex = NextStepOrder(storedFlows);
        // Steps are drawn in the order given, which for integrations is the breadth-first hop
        // order.
        foreach (var step in steps)
        {
            // A step naming a service that is not a participant, such as a deleted BPM service, is
            // skipped.
            if (!nodeByServiceId.TryGetValue(step.SourceServiceId, out var sourceNode) || !nodeByServiceId.TryGetValue(step.TargetServiceId, out var targetNode))
                continue;

            // On a rerun where both services' nodes already existed, the hop adds no connector and
            // uses no step number.
            if (!sourceNode.Created && !targetNode.Created)
                continue; // Both services user-placed — their hop drawing is whatever the user made of it.

            var hopTypes = contracts.FlowMessageTypes(
                new C4EntityReference(C4NodeEntityType.Service, step.SourceServiceId),
                new C4EntityReference(C4NodeEntityType.Service, step.TargetServiceId));
            // One connector per hop and message type, each a step of its own.
            foreach (int? messageTypeId in hopTypes.Count > 0 ? hopTypes.Select(id => (int?)id) : new int?[] { null })
            {
                // Every connector takes its own RelOrder. If the stored maximum is 4, a step with
                // types [2,6] gets 5 and 6, and a following unlabelled step gets 7.
                await this._diagramRepository.InsertConnectorAsync(new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = sourceNode.NodeId,
                    TargetC4DiagramNodeId = targetNode.NodeId,
                    RelOrder = stepIndex,
                    Label = step.Label,
                    MessageTypeId = messageTypeId
                }, correlationId);
                stepIndex++;
            }
        }

        // Boundaries are laid out together with the nodes, and both are written back only for a
        // new diagram.
        if (wasCreated)
        {
            this._layoutService.AssignLayout(allNodes, allBoundaries, C4DiagramType.Dynamic);
            foreach (var node in allNodes)
                await this._nodeRepository.UpdateAsync(node, correlationId);
            foreach (var boundary in allBoundaries)
                await this._boundaryRepository.UpdateAsync(boundary, correlationId);
        }

        result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
        {
            DiagramId = diagramId,
            Name = diagram.Name,
            Level = "Dynamic",
            DiagramType = (int)C4DiagramType.Dynamic,
            WasCreated = wasCreated
        });
    }

    /// <summary>
    /// Generates the system landscape diagram (L0) for an integration — the given systems and one arrow per direction
    /// of each system flow, labelled with the named transports it carries.
    /// </summary>
    public async Task GenerateL0CoreAsync(C4ILGenerationRequest request, string integrationName,
        List<Model.Config.System> systems, HashSet<(int From, int To)> systemFlows, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null, IReadOnlyDictionary<(int From, int To), List<(int From, int To)>> serviceRelationsBySystemPair = null)
    {
        contracts ??= C4TransportContractMatcher.Empty;
        // One landscape diagram per set and integration. A second integration in the same set gets
        // its own key and its own diagram.
        var generationKey = $"gen:l0:{request.DiagramSetId}:{request.IntegrationId}";
        var diagram = new C4DiagramModel
        {
            C4DiagramSetId = request.DiagramSetId,
            DiagramType = C4DiagramType.SystemLandscape,
            DiagramState = C4DiagramState.Draft,
            Name = integrationName + " — System Landscape",
            GenerationKey = generationKey,
            IsGenerated = true,
            IsShared = true
        };

        // A diagram the user made in the planned one's place is kept as it is.
        if (await this.KeepUsersDiagramAsync(diagram, "L0", result))
            return;

        var (diagramId, wasCreated, _) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);

        if (wasCreated)
            result.DiagramsCreated++;
        else
            result.DiagramsUpdated++;

        var nodeBySystemId = new Dictionary<int, GeneratedNodeRef>();
        var allNodes = new List<C4DiagramNodeModel>();
        // Every system passed in must have an id, which LoadIntegrationSystems ensures.
        foreach (var system in systems)
        {
            var systemId = system.SystemId.Value;
            var node = BuildGeneratedNode(diagramId, null,
                alias: $"sys_{systemId}", displayName: system.Name,
                elementKind: C4ElementKind.System, entityType: C4NodeEntityType.System, entityId: systemId,
                generationKey: $"gen:node:l0:{request.DiagramSetId}:{systemId}");
            var (nodeId, created) = await UpsertNodeAsync(node, correlationId);
            node.C4DiagramNodeId = nodeId;
            nodeBySystemId[systemId] = new GeneratedNodeRef(nodeId, created);
            allNodes.Add(node);
        }

        // Drawn from the actual service-level flows: between two systems one arrow per direction that some service
        // pair carries, the named transports it uses as its labels.
        foreach (var relation in UndirectedRelations(systemFlows))
        {
            // A flow whose system is not in the given list has no node and draws nothing.
            if (!nodeBySystemId.TryGetValue(relation.SourceId, out var source) || !nodeBySystemId.TryGetValue(relation.TargetId, out var target))
                continue;

            if (!source.Created && !target.Created)
                continue; // Both sides user-placed — their drawing is whatever the user made of it.

            await InsertSenderFlowsAsync(diagramId, relation, source.NodeId, target.NodeId,
                (senderSystemId, receiverSystemId) => SystemPairMessageTypes(contracts, senderSystemId, receiverSystemId, serviceRelationsBySystemPair), correlationId);
        }

        if (wasCreated)
        {
            this._layoutService.AssignLayout(allNodes, new List<C4DiagramBoundaryModel>(), C4DiagramType.SystemLandscape);
            foreach (var node in allNodes)
            {
                await this._nodeRepository.UpdateAsync(node, correlationId);
            }
        }

        result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
        {
            DiagramId = diagramId,
            Name = diagram.Name,
            Level = "L0",
            DiagramType = (int)C4DiagramType.SystemLandscape,
            WasCreated = wasCreated
        });
    }

    /// <summary>
    /// Generates the container diagrams (L2) for the integration — one per system, holding its services and one
    /// external node per neighbour system its services exchange data with.
    /// </summary>
    private async Task GenerateL2Async(C4ILGenerationRequest request, C4ILGenerationResult result, CancellationToken ct, System.Guid correlationId)
    {
        var integration = this._integrationManager.GetById(request.IntegrationId);
        if (integration == null)
        {
            // A missing integration ends L2 without any note on the result.
            return;
        }

        var services = this.LoadServicesWithRelations(request.IntegrationId);
        var serviceFlows = DeriveServiceFlowPairs(services);
        // Groups the integration's services by their system, together with the system's display
        // name taken from the first service seen.
        var servicesBySystem = new Dictionary<int, (string Name, List<Service> Services)>();
        foreach (var svc in services)
        {
            // A service without an id or without a system has no container diagram to appear on.
            if (!svc.ServiceId.HasValue || svc.System?.SystemId == null)
            {
                continue;
            }

            var systemId = svc.System.SystemId.Value;
            var systemName = svc.System.Name ?? $"System {systemId}";
            if (!servicesBySystem.TryGetValue(systemId, out var entry))
            {
                entry = (systemName, new List<Service>());
                servicesBySystem[systemId] = entry;
            }

            // Duplicate service rows are only added once per system.
            if (!entry.Services.Any(s => s.ServiceId == svc.ServiceId))
            {
                entry.Services.Add(svc);
            }
        }

        // Contracts are loaded for every service that appears on some container diagram.
        var contracts = await this.LoadMatcherAsync(C4NodeEntityType.Service,
            servicesBySystem.Values.SelectMany(entry => entry.Services).Select(s => s.ServiceId.Value));

        await this.GenerateL2CoreAsync(request, servicesBySystem, serviceFlows, result, correlationId, contracts);
    }

    /// <summary>
    /// Generates the container diagrams (L2) — one per system in <paramref name="servicesBySystem"/>, holding that
    /// system's services inside its boundary and one external node per other system reached by the given service flows
    /// (a flow whose other end belongs to no system in the request is ignored).
    /// </summary>
    public async Task GenerateL2CoreAsync(C4ILGenerationRequest request,
        Dictionary<int, (string Name, List<Service> Services)> servicesBySystem,
        HashSet<(int From, int To)> serviceFlows, C4ILGenerationResult result, System.Guid correlationId,
        C4TransportContractMatcher contracts = null)
    {
        contracts ??= C4TransportContractMatcher.Empty;
        // Ordering by system id fixes the order in which diagrams are upserted and reported.
        foreach (var (systemId, (systemName, systemServices)) in servicesBySystem.OrderBy(kvp => kvp.Key))
        {
            var generationKey = $"gen:l2:{request.DiagramSetId}:{systemId}";
            var diagram = new C4DiagramModel
            {
                C4DiagramSetId = request.DiagramSetId,
                DiagramType = C4DiagramType.Container,
                DiagramState = C4DiagramState.Draft,
                Name = systemName + " — Containers",
                GenerationKey = generationKey,
                IsGenerated = true,
                IsShared = true,
                ScopeEntityType = (int)C4NodeEntityType.System,
                ScopeEntityId = systemId
            };

            // A diagram the user made in the planned one's place is kept as it is.
            if (await this.KeepUsersDiagramAsync(diagram, "L2", result))
                continue;

            var (diagramId, wasCreated, _) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);

            if (wasCreated)
            {
                result.DiagramsCreated++;
            }
            else
            {
                result.DiagramsUpdated++;
            }

            // The system boundary is the subject boundary; its key holds set and system, so a
            // rerun reuses it.
            var boundary = new C4DiagramBoundaryModel
            {
                C4DiagramId = diagramId,
                Alias = $"sys_{systemId}",
                DisplayName = systemName,
                BoundaryType = (int)C4BoundaryType.System,
                GenerationKey = $"gen:boundary:l2:{request.DiagramSetId}:{systemId}",
                BoundaryOrder = 0,
                IsSubjectBoundary = true,
                RepositoryEntityType = (int)C4NodeEntityType.System,
                RepositoryEntityId = systemId
            };

            var boundaryId = await this.UpsertBoundaryAsync(boundary, correlationId);
            // The id is set on the model so that the layout write after creation updates this row.
            boundary.C4DiagramBoundaryId = boundaryId;

            var nodeByServiceId = new Dictionary<int, GeneratedNodeRef>();
            var allNodes = new List<C4DiagramNodeModel>();

            // Each service node is keyed by set and service only, and is unique within this
            // system's diagram.
            foreach (var svc in systemServices)
            {
                var serviceId = svc.ServiceId.Value;
                var node = BuildGeneratedNode(diagramId, boundaryId,
                    alias: $"svc_{serviceId}", displayName: svc.Name,
                    elementKind: C4ElementKind.Container, entityType: C4NodeEntityType.Service, entityId: serviceId,
                    generationKey: $"gen:node:l2:{request.DiagramSetId}:{serviceId}");
                var (nodeId, created) = await UpsertNodeAsync(node, correlationId);
                node.C4DiagramNodeId = nodeId;
                nodeByServiceId[serviceId] = new GeneratedNodeRef(nodeId, created);
                allNodes.Add(node);
            }

            // The ids of the subject system's services; they sort each flow into internal or
            // outward.
            var systemServiceIds = new HashSet<int>(systemServices.Select(s => s.ServiceId.Value));
            // Only flows with both ends inside the subject system are drawn as service-to-service
            // arrows here.
            var flowsWithinSystem = serviceFlows.Where(flow => systemServiceIds.Contains(flow.From) && systemServiceIds.Contains(flow.To));
            foreach (var relation in UndirectedRelations(flowsWithinSystem))
            {
                if (nodeByServiceId.TryGetValue(relation.SourceId, out var source) && nodeByServiceId.TryGetValue(relation.TargetId, out var target))
                {
                    // When both nodes already existed before this run, no connectors are added for
                    // this relation.
                    if (!source.Created && !target.Created) continue;
                    await InsertSenderFlowsAsync(diagramId, relation, source.NodeId, target.NodeId,
                        (senderId, receiverId) => contracts.FlowMessageTypes(
                            new C4EntityReference(C4NodeEntityType.Service, senderId), new C4EntityReference(C4NodeEntityType.Service, receiverId)), correlationId);
                }
            }

            // One node per neighbour system, arrows per direction with the named transports on them.
            foreach (var neighbour in NeighbourSystemFlows(systemId, systemServiceIds, serviceFlows, servicesBySystem))
            {
                // The neighbour node's key holds both the subject and the neighbour system, so
                // each container diagram has its own node for that neighbour.
                var systemNode = BuildGeneratedNode(diagramId, null, alias: $"sys_{neighbour.SystemId}",
                    displayName: neighbour.SystemName, elementKind: C4ElementKind.ExternalSystem,
                    entityType: C4NodeEntityType.System, entityId: neighbour.SystemId,
                    generationKey: $"gen:node:l2:{request.DiagramSetId}:{systemId}:sys:{neighbour.SystemId}");
                var (systemNodeId, systemNodeCreated) = await UpsertNodeAsync(systemNode, correlationId);
                systemNode.C4DiagramNodeId = systemNodeId;
                allNodes.Add(systemNode);

                foreach (var flow in neighbour.Flows)
                {
                    // A flow is skipped when its inside service has no node here, or when both
                    // that node and the neighbour node already existed before this run.
                    if (!nodeByServiceId.TryGetValue(flow.InsideServiceId, out var inside) || (!inside.Created && !systemNodeCreated))
                        continue;

                    // The union of the types of every service pair behind this flow, de-duplicated
                    // and ascending; with none, one unlabelled connector is drawn.
                    var messageTypes = flow.Relations.SelectMany(relation => contracts.FlowMessageTypes(
                        new C4EntityReference(C4NodeEntityType.Service, relation.From),
                        new C4EntityReference(C4NodeEntityType.Service, relation.To))).Distinct().Order().ToList();

                    // Each direction arrives as its own flow entry, so a two-way exchange becomes
                    // two sets of one-way connectors rather than a bidirectional one.
                    await this.InsertContractFlowsAsync(diagramId,
                        flow.InsideSends ? inside.NodeId : systemNodeId,
                        flow.InsideSends ? systemNodeId : inside.NodeId,
                        bothWays: false, messageTypes, correlationId);
                }
            }

            if (wasCreated)
            {
                var boundaries = new List<C4DiagramBoundaryModel> { boundary };
                this._layoutService.AssignLayout(allNodes, boundaries, C4DiagramType.Container);
                foreach (var node in allNodes)
                    await this._nodeRepository.UpdateAsync(node, correlationId);
                await this._boundaryRepository.UpdateAsync(boundary, correlationId);
            }

            result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
            {
                DiagramId = diagramId,
                Name = diagram.Name,
                Level = "L2",
                DiagramType = (int)C4DiagramType.Container,
                WasCreated = wasCreated
            });
        }
    }

    /// <summary>
    /// Upserts a diagram keyed by (set, generation key) and reports the connectors already stored on it —
    /// empty for a newly created diagram.
    /// </summary>
    private async Task<(int DiagramId, bool WasCreated, IReadOnlyList<C4DiagramConnectorModel> StoredFlows)> UpsertDiagramAsync(int setId, C4DiagramModel newDiagram, System.Guid correlationId)
    {
        // The generation key is unique within a set, and it is the only thing used to find the
        // earlier version of this diagram.
        C4DiagramModel existing = await this._diagramRepository.GetByGenerationKeyAsync(setId, newDiagram.GenerationKey);

        if (existing != null)
        {
            // Name, type, flags and scope are refreshed. Scope is only overwritten when the
            // planned diagram has one, so a scope set on an unscoped L0 or dynamic diagram stays.
            existing.Name = newDiagram.Name;
            existing.DiagramType = newDiagram.DiagramType;
            existing.IsGenerated = newDiagram.IsGenerated;
            existing.IsShared = newDiagram.IsShared;
            if (newDiagram.ScopeEntityType.HasValue)
            {
                existing.ScopeEntityType = newDiagram.ScopeEntityType;
                existing.ScopeEntityId = newDiagram.ScopeEntityId;
            }

            var updated = await this._diagramRepository.UpdateAsync(existing, correlationId);
            // Prefers the connectors returned by the update, then those loaded with the existing
            // diagram, then an empty list.
            return (existing.C4DiagramId, false, updated?.Connectors ?? existing.Connectors ?? new List<C4DiagramConnectorModel>());
        }

        var created = await this._diagramRepository.InsertAsync(newDiagram, correlationId);
        // A new diagram has no connectors yet, so numbering starts at 1.
        return (created.C4DiagramId, true, Array.Empty<C4DiagramConnectorModel>());
    }

    /// <summary>
    /// Keeps an existing diagram the user made in the planned diagram's place: nothing is generated for it, and the
    /// result reports it as kept.
    /// </summary>
    private async Task<bool> KeepUsersDiagramAsync(C4DiagramModel planned, string level, C4ILGenerationResult result)
    {
        // A null result means there is no user diagram in the way, and the caller generates
        // normally.
        var users = await FindUsersDiagramAsync(planned);
        if (users == null)
            return false;

        // A kept diagram counts neither as created nor as updated; it is reported with the user's
        // own name and type.
        result.DiagramsKept++;
        result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
        {
            DiagramId = users.C4DiagramId,
            Name = users.Name ?? string.Empty,
            Level = level,
            DiagramType = (int)users.DiagramType,
            WasKept = true
        });
        return true;
    }

    /// <summary>
    /// The user's own diagram that takes a planned diagram's place — none if a diagram of the set already carries the
    /// planned generation key, otherwise the first (by id) active diagram of the set with the same type, scope and
    /// subject but another generation key.
    /// </summary>
    public async Task<C4DiagramModel> FindUsersDiagramAsync(C4DiagramModel planned)
    {
        // A diagram already holding the generation key is the generated one itself, so
        // regeneration goes ahead.
        if (await this._diagramRepository.GetByGenerationKeyAsync(planned.C4DiagramSetId, planned.GenerationKey) != null)
            return null;

        // The repository query fetches the set's active diagrams of the planned type. The match on
        // scope and subject happens in memory below.
        var diagrams = await this._diagramRepository.GetAllInSetsAsync(new[] { planned.C4DiagramSetId },
            null, -1, -1, "", "Name", (int)C4DiagramState.Active, (int)planned.DiagramType, null, null,
            null, null, planned.C4DiagramSetId, null);

        // Every condition is checked again in memory, and nulls compare equal. An unscoped planned
        // diagram therefore only matches other unscoped diagrams; the lowest id wins.
        return diagrams.Where(diagram =>
            diagram.C4DiagramSetId == planned.C4DiagramSetId && diagram.DiagramState == C4DiagramState.Active
            && diagram.DiagramType == planned.DiagramType && diagram.ScopeEntityType == planned.ScopeEntityType
            && diagram.ScopeEntityId == planned.ScopeEntityId && diagram.SubjectEntityType == planned.SubjectEntityType
            && diagram.SubjectEntityId == planned.SubjectEntityId && !string.Equals(diagram.GenerationKey, planned.GenerationKey, StringComparison.Ordinal))
            .OrderBy(diagram => diagram.C4DiagramId)
            .FirstOrDefault();
    }

    /// <summary>
    /// The sequence number the next connector of a diagram continues from, given its stored connectors.
    /// </summary>
    public static int NextStepOrder(IEnumerable<C4DiagramConnectorModel> storedFlows)
    {
        // Missing RelOrder counts as 0. Stored orders 1, 2 and 5 give 6, and no stored connectors
        // give 1.
        return storedFlows.Select(flow => flow.RelOrder ?? 0).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>
    /// The neighbour systems of a container diagram's subject system, one entry per system, arrows from service flows.
    /// </summary>
    public static List<C4ILNeighbourSystem> NeighbourSystemFlows(int systemId,
        IReadOnlySet<int> systemServiceIds, IEnumerable<(int From, int To)> serviceFlows,
        IReadOnlyDictionary<int, (string Name, List<Service> Services)> servicesBySystem)
    {
        // Maps each service to the system it is listed under; a service listed under two systems
        // keeps the first.
        var systemIdByServiceId = servicesBySystem
            .SelectMany(entry => entry.Value.Services.Where(s => s.ServiceId.HasValue).Select(s => (serviceId: s.ServiceId.Value, systemId: entry.Key)))
            .GroupBy(pair => pair.serviceId)
            .ToDictionary(group => group.Key, group => group.First().systemId);
        // Key: (neighbour system, inside service, whether the inside service sends).
        var byKey = new Dictionary<(int Neighbour, int Inside, bool Out), List<(int From, int To)>>();
        // For system 1 with services {10,11} and flows (10,20), (20,10) and (11,20), where 20 is
        // in system 2, the keys are (2,10,true), (2,10,false) and (2,11,true).
        foreach (var flow in serviceFlows.Distinct())
        {
            var (from, to) = flow;
            var fromInside = systemServiceIds.Contains(from);
            // A flow with both ends inside, or both ends outside, is no neighbour flow.
            if (fromInside == systemServiceIds.Contains(to)) continue;
            var otherId = fromInside ? to : from;
            // The other end must belong to a known system other than the subject; otherwise the
            // flow is dropped.
            if (!systemIdByServiceId.TryGetValue(otherId, out var otherSystemId) || otherSystemId == systemId) continue;
            var key = (otherSystemId, fromInside ? from : to, fromInside);
            if (!byKey.TryGetValue(key, out var relations)) byKey[key] = relations = new List<(int From, int To)>();
            relations.Add((from, to));
        }
        // Neighbours come in ascending system id. Within each, entries are ordered by inside
        // service, with sending before receiving because true sorts after false.
        return byKey.GroupBy(entry => entry.Key.Neighbour).OrderBy(group => group.Key).Select(group =>
        {
            // The name always exists here, since every neighbour id was taken from
            // servicesBySystem.
            var systemName = servicesBySystem[group.Key].Name;
            var flows = new List<C4ILNeighbourFlow>();
            flows.AddRange(group.OrderBy(entry => entry.Key.Inside).ThenByDescending(entry => entry.Key.Out).Select(entry =>
            {
                var (_, insideServiceId, out_) = entry.Key;
                var serviceRelations = new List<(int From, int To)>();
                // The service pairs behind each flow are sorted so that the message-type lookup
                // sees them in a fixed order.
                serviceRelations.AddRange(entry.Value.OrderBy(r => r.From).ThenBy(r => r.To));
                return new C4ILNeighbourFlow(insideServiceId, out_, serviceRelations);
            }));
            return new C4ILNeighbourSystem(group.Key, systemName, flows);
        }).ToList();
    }

    /// <summary>
    /// Collapses directed flow pairs to one entry per unordered pair — A→B and B→A are one edge marked both ways,
    /// a single direction stays directed.
    /// </summary>
    public static List<C4ILRelation> UndirectedRelations(IEnumerable<(int From, int To)> relations)
    {
        // Self-loops are removed, and the set collapses duplicate pairs.
        var pairs = new HashSet<(int From, int To)>(relations.Where(relation => relation.From != relation.To));
        var result = new List<C4ILRelation>();
        var seen = new HashSet<(int Low, int High)>();
        foreach (var (from, to) in pairs.OrderBy(relation => relation.From).ThenBy(relation => relation.To))
        {
            var key = (Math.Min(from, to), Math.Max(from, to));
            if (!seen.Add(key)) continue;
            // E.g. {(3,1),(1,3),(2,5)} yields (1,3,both ways) and (2,5,one way). A lone (5,2)
            // stays (5,2), because one-way relations keep their direction.
            var bothWays = pairs.Contains((to, from));
            // A two-way pair is always stored with the lower id as its source.
            result.Add(bothWays && from > to ? new C4ILRelation(to, from, true) : new C4ILRelation(from, to, bothWays)); // Wire order low → high.
        }
        return result;
    }

    /// <summary>
    /// Inserts one connector per message type of the hop — facing source to target, plus target to source when the two
    /// ends relate both ways; no named contract in common still draws the hop, unlabelled.
    /// </summary>
    private async Task InsertSenderFlowsAsync(int diagramId, C4ILRelation relation, int sourceNodeId, int targetNodeId, Func<int, int, IReadOnlyList<int>> messageTypesOf, System.Guid correlationId)
    {
        // The forward direction always gets connectors, unlabelled when no types are found.
        await InsertContractFlowsAsync(diagramId, sourceNodeId, targetNodeId, false, messageTypesOf(relation.SourceId, relation.TargetId), correlationId);
        // For a two-way relation the reverse gets its own connectors and its own message types;
        // each connector stays one-way.
        if (relation.BothWays)
            await InsertContractFlowsAsync(diagramId, targetNodeId, sourceNodeId, false, messageTypesOf(relation.TargetId, relation.SourceId), correlationId);
    }

    /// <summary>
    /// Inserts one connector per message type, every connector carrying one named transport; no named contract in
    /// common still draws the relation, unlabelled.
    /// </summary>
    private async Task InsertContractFlowsAsync(int diagramId, int sourceNodeId, int targetNodeId, bool bothWays, IReadOnlyList<int> messageTypeIds, System.Guid correlationId)
    {
        // Types [3,8] give two connectors; an empty list gives a single connector with no message
        // type.
        foreach (int? messageTypeId in messageTypeIds.Count > 0 ? messageTypeIds.Select(id => (int?)id) : new int?[] { null })
        {
            await this._diagramRepository.InsertConnectorAsync(new C4DiagramConnectorModel
            {
                C4DiagramId = diagramId,
                SourceC4DiagramNodeId = sourceNodeId,
                TargetC4DiagramNodeId = targetNodeId,
                IsBidirectional = bothWays,
                MessageTypeId = messageTypeId
            }, correlationId);
        }
    }

    /// <summary>
    /// Upserts a node inside a diagram keyed by (diagram, generation key).
    /// </summary>
    private async Task<(int NodeId, bool Created)> UpsertNodeAsync(C4DiagramNodeModel newNode, System.Guid correlationId)
    {
        // The lookup is scoped to one diagram, so the same key on another diagram is a different
        // node.
        C4DiagramNodeModel existing = await this._nodeRepository.GetByGenerationKeyAsync(newNode.C4DiagramId, newNode.GenerationKey);

        if (existing != null)
        {
            // Preserve the user's placement and size on regeneration.
            newNode.X = existing.X;
            newNode.Y = existing.Y;
            newNode.Width = existing.Width;
            newNode.Height = existing.Height;
            // The existing id makes UpdateAsync overwrite that row with the freshly built name,
            // kind and entity link.
            newNode.C4DiagramNodeId = existing.C4DiagramNodeId;
            // The stored node order is kept as well, alongside the placement and size.
            newNode.NodeOrder = existing.NodeOrder;
            await this._nodeRepository.UpdateAsync(newNode, correlationId);
            return (existing.C4DiagramNodeId, false);
        }

        // A new node carries no placement yet; on a new diagram the layout fills it in afterwards.
        var nodeId = await this._nodeRepository.InsertAsync(newNode, correlationId);
        return (nodeId, true);
    }

    /// <summary>
    /// Upserts a boundary inside a diagram keyed by (diagram, generation key), preserving user placement on update.
    /// </summary>
    private async Task<int> UpsertBoundaryAsync(C4DiagramBoundaryModel newBoundary, System.Guid correlationId)
    {
        C4DiagramBoundaryModel existing = await this._boundaryRepository.GetByGenerationKeyAsync(newBoundary.C4DiagramId, newBoundary.GenerationKey);

        if (existing != null)
        {
            // Placement and size come from the stored boundary, while name, type and subject flag
            // come from the newly built one.
            newBoundary.X = existing.X;
            newBoundary.Y = existing.Y;
            newBoundary.Width = existing.Width;
            newBoundary.Height = existing.Height;
            newBoundary.C4DiagramBoundaryId = existing.C4DiagramBoundaryId;
            await this._boundaryRepository.UpdateAsync(newBoundary, correlationId);
            return existing.C4DiagramBoundaryId;
        }

        return await this._boundaryRepository.InsertAsync(newBoundary, correlationId);
    }

    /// <summary>
    /// Loads an integration's services with their outbound relations.
    /// </summary>
    private IList<Service> LoadServicesWithRelations(int integrationId)
    {
        // Relations are loaded per service and stored on the service object, which the Derive
        // methods read through ServiceRelationsOutbound.
        var services = this._serviceManager.GetAllByIntegrationId(integrationId);
        foreach (var service in services)
        {
            service.ServiceRelationsOutbound = this._serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem).ToList();
        }

        return services;
    }

    /// <summary>
    /// Builds a node with its diagram, boundary, entity link and key but no placement;
    /// UpsertNodeAsync or the layout service supplies that.
    /// </summary>
    private static C4DiagramNodeModel BuildGeneratedNode(int diagramId, int? boundaryId, string alias, string displayName,
        C4ElementKind elementKind, C4NodeEntityType entityType, int entityId, string generationKey)
    {
        return new C4DiagramNodeModel
        {
            C4DiagramId = diagramId,
            C4DiagramBoundaryId = boundaryId,
            Alias = alias,
            DisplayName = displayName,
            C4ElementKind = elementKind,
            RepositoryEntityType = entityType,
            RepositoryEntityId = entityId,
            GenerationKey = generationKey,
            LifecycleState = GeneratedNodeLifecycleState
        };
    }

    /// <summary>
    /// One planned dynamic step: sender, receiver and the label every connector of that step
    /// carries.
    /// </summary>
    private sealed record DynamicStepSpec(int SourceServiceId, int TargetServiceId, string Label);

    /// <summary>
    /// A generated node's id, and whether this run created it.
    /// </summary>
    private readonly record struct GeneratedNodeRef(int NodeId, bool Created);
}
