/*
 * Links persisted C4 diagrams to one another and adds the generated services and their relations
 * to a target Integration. CreateCrossDiagramLinksAsync walks each subject's topology in key
 * order. It joins that subject's Context, Container, Component and Dynamic diagrams with
 * drill-through and drill-up links, then links the Landscape diagram to each application's
 * diagrams. Every link helper it calls gets the same createdKeys set, so a generation key is acted
 * on once per call. UpsertIntegrationLandscapeAsync resolves or creates the Integration and
 * attaches services listed in _generatedServiceIds that still exist. It then adds outbound
 * relations between those services and saves each changed source service on its own.
 */
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Persists discovered BizTalk topology graphs as generated C4 diagrams.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Runs in two phases. First, per subject, it links context, container, component and dynamic
    /// diagrams. Then it links the Landscape diagram to per-application diagrams found by
    /// application name.
    /// </summary>
    private async Task CreateCrossDiagramLinksAsync(
        int setId,
        IReadOnlyDictionary<string, BizTalkTopologyGraphDto> topologiesBySubject,
        IReadOnlyList<PersistedBizTalkDiagram> diagrams)
    {
        // With zero or one diagram there is no pair to link, so nothing is created.
        if (diagrams.Count <= 1)
        {
            return;
        }

        // Shared by every link helper in this call. Keys that differ only in case count as the
        // same link.
        var createdKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var componentDiagrams = diagrams
            .Where(diagram => diagram.DiagramType == C4DiagramType.Component)
            .ToList();

        // Looked up once here but only used after the subject loop, in the landscape phase.
        var landscapeDiagram = diagrams.FirstOrDefault(diagram => diagram.DiagramType == C4DiagramType.Landscape);
        // Sorting subjects by key keeps the order in which links are created the same from run to
        // run.
        foreach (var (subjectKey, topology) in topologiesBySubject.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase))
        {
            // Node ids that differ only in case collapse to their first node.
            var nodeById = topology.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            // The anchor is the first Application node, or else the first BizTalkServer node. If
            // neither exists, the three context/container links below are skipped.
            var contextAnchorNodeId = topology.Nodes
                .Where(node => string.Equals(node.NodeType, "Application", StringComparison.OrdinalIgnoreCase))
                .Select(node => node.Id)
                .FirstOrDefault();

            if (contextAnchorNodeId is null)
            {
                contextAnchorNodeId = topology.Nodes
                    .Where(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase))
                    .Select(node => node.Id)
                    .FirstOrDefault();
            }

            var contextDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Context
                && diagram.SubjectKey.Equals(subjectKey, StringComparison.OrdinalIgnoreCase));
            var containerDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Container
                && diagram.SubjectKey.Equals(subjectKey, StringComparison.OrdinalIgnoreCase));

            // Context and container are linked both ways through the anchor node. The container's
            // subject boundary also gets a drill-up to the context diagram, provided that boundary
            // exists.
            if (contextAnchorNodeId is not null && contextDiagram is not null && containerDiagram is not null)
            {
                await CreateDiagramLinkIfMissingAsync(setId, createdKeys, contextDiagram, containerDiagram, C4DiagramLinkType.DrillThrough, contextAnchorNodeId);
                await CreateDiagramLinkIfMissingAsync(setId, createdKeys, containerDiagram, contextDiagram, C4DiagramLinkType.DrillUp, contextAnchorNodeId);
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, containerDiagram, contextDiagram, C4DiagramLinkType.DrillUp, "subject");
            }

            // Only the first Component diagram whose subject key matches is used for the boundary
            // links below.
            var subjectComponentDiagram = componentDiagrams.FirstOrDefault(diagram => diagram.SubjectKey.Equals(subjectKey, StringComparison.OrdinalIgnoreCase));
            if (containerDiagram is not null && subjectComponentDiagram is not null)
            {
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, containerDiagram, subjectComponentDiagram, C4DiagramLinkType.DrillThrough, "subject");
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, subjectComponentDiagram, containerDiagram, C4DiagramLinkType.DrillUp, "subject");
            }

            // A component diagram can end up with two drill-up links, one to the container and one
            // to the context. Their generation keys differ by target diagram type, so both are
            // created.
            if (contextDiagram is not null && subjectComponentDiagram is not null)
            {
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, subjectComponentDiagram, contextDiagram, C4DiagramLinkType.DrillUp, "subject");
            }

            // With no component diagrams, no drill-through target can resolve, so this subject's
            // container and dynamic node links are skipped.
            if (componentDiagrams.Count == 0)
            {
                continue;
            }
            if (containerDiagram is not null)
            {
                // Only nodes placed on the container diagram that also exist in this topology and
                // pass the filter are considered. They are sorted for a stable order, and the
                // final argument is true here but false in the dynamic pass.
                foreach (var nodeId in containerDiagram.NodeIdsByTopologyId.Keys
                    .Where(nodeById.ContainsKey)
                    .Where(nodeId => ShouldCreateComponentDrillThroughLink(nodeById[nodeId]))
                    .OrderBy(nodeId => nodeId, StringComparer.OrdinalIgnoreCase))
                {
                    await CreateComponentDrillThroughLinkIfResolvedAsync(
                        setId,
                        createdKeys,
                        containerDiagram,
                        topology,
                        nodeById[nodeId],
                        componentDiagrams,
                        true);
                }
            }

            // The Dynamic diagram for this subject gets its own node-level drill-through pass,
            // filtered by a separate predicate.
            var dynamicDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Dynamic
                && diagram.SubjectKey.Equals(subjectKey, StringComparison.OrdinalIgnoreCase));
            if (dynamicDiagram is not null)
            {
                foreach (var nodeId in dynamicDiagram.NodeIdsByTopologyId.Keys
                    .Where(nodeById.ContainsKey)
                    .Where(nodeId => ShouldCreateDynamicComponentDrillThroughLink(nodeById[nodeId]))
                    .OrderBy(nodeId => nodeId, StringComparer.OrdinalIgnoreCase))
                {
                    await CreateComponentDrillThroughLinkIfResolvedAsync(
                        setId,
                        createdKeys,
                        dynamicDiagram,
                        topology,
                        nodeById[nodeId],
                        componentDiagrams,
                        false);
                }
            }
        }

        // The landscape phase needs a topology stored under the Landscape diagram's own subject
        // key. Without one, the method ends here.
        if (landscapeDiagram is null || !topologiesBySubject.TryGetValue(landscapeDiagram.SubjectKey, out var landscapeTopology))
        {
            return;
        }

        // Application nodes are visited in label order so links are created in a stable sequence.
        foreach (var applicationNode in landscapeTopology.Nodes
            .Where(node => string.Equals(node.NodeType, "Application", StringComparison.OrdinalIgnoreCase))
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase))
        {
            // The ApplicationName property wins over the label when matching diagram subject keys.
            // For example, a node labelled "Orders App" with ApplicationName "Orders" matches
            // diagrams whose SubjectKey is "orders".
            var applicationName = applicationNode.Properties?.GetValueOrDefault("ApplicationName")
                                  ?? applicationNode.Label;

            var applicationDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Context
                && diagram.SubjectKey.Equals(applicationName, StringComparison.OrdinalIgnoreCase));
            // This lookup matches the application's Container diagram, not a Component one.
            var applicationComponentDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Container
                && diagram.SubjectKey.Equals(applicationName, StringComparison.OrdinalIgnoreCase));

            if (applicationDiagram is not null)
            {
                await CreateDiagramLinkIfMissingAsync(setId, createdKeys, landscapeDiagram, applicationDiagram, C4DiagramLinkType.DrillThrough, applicationNode.Id);
                await CreateDiagramLinkIfMissingAsync(setId, createdKeys, applicationDiagram, landscapeDiagram, C4DiagramLinkType.DrillUp, applicationNode.Id);
            }

            if (applicationComponentDiagram is not null)
            {
                // The landscape drills through to the container from the application node. The
                // container drills up from its subject boundary rather than from a node.
                await CreateDiagramLinkIfMissingAsync(setId, createdKeys, landscapeDiagram, applicationComponentDiagram, C4DiagramLinkType.DrillThrough, applicationNode.Id);
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, applicationComponentDiagram, landscapeDiagram, C4DiagramLinkType.DrillUp, "subject");
            }

            var applicationComponentLevelDiagram = diagrams.FirstOrDefault(diagram =>
                diagram.DiagramType == C4DiagramType.Component
                && diagram.SubjectKey.Equals(applicationName, StringComparison.OrdinalIgnoreCase));
            if (applicationComponentLevelDiagram is not null)
            {
                await CreateBoundaryLinkIfMissingAsync(setId, createdKeys, applicationComponentLevelDiagram, landscapeDiagram, C4DiagramLinkType.DrillUp, "subject");
            }
        }
    }

    /// <summary>
    /// Creates an auto-created link that starts from the source diagram's subject boundary instead
    /// of a node. It is created at most once per generation key within the shared createdKeys set.
    /// </summary>
    private async Task CreateBoundaryLinkIfMissingAsync(
        int setId,
        HashSet<string> createdKeys,
        PersistedBizTalkDiagram sourceDiagram,
        PersistedBizTalkDiagram targetDiagram,
        C4DiagramLinkType linkType,
        string boundarySemanticKey)
    {
        // A diagram without a subject boundary has nothing to anchor the link. The method returns
        // before createdKeys is touched.
        if (sourceDiagram.SubjectBoundaryId is null)
        {
            return;
        }

        // The key combines source type and subject, the semantic key, target type and subject, and
        // link type. For example, Container/"orders" to Component/"orders" as DrillThrough differs
        // from the reverse DrillUp.
        var generationKey = BuildBoundaryLinkGenerationKey(
            sourceDiagram.DiagramType,
            sourceDiagram.SubjectKey,
            boundarySemanticKey,
            targetDiagram.DiagramType,
            targetDiagram.SubjectKey,
            linkType);

        // HashSet.Add returns false for a key already present, which stops duplicates. The key is
        // recorded before CreateLinkAsync runs, so it stays marked even if that call throws.
        if (!createdKeys.Add(generationKey))
        {
            return;
        }

        // Non-null here, as checked at the top of the method.
        var sourceBoundaryId = sourceDiagram.SubjectBoundaryId!.Value;

        var link = new C4DiagramLinkModel
        {
            SourceC4DiagramId = sourceDiagram.DiagramId,
            SourceC4DiagramBoundaryId = sourceBoundaryId,
            TargetC4DiagramId = targetDiagram.DiagramId,
            LinkType = linkType,
            IsAutoCreated = true,
            GenerationKey = generationKey
        };

        // Uses the instance-wide _generationCorrelationId, not a value passed in.
        await _diagramService.CreateLinkAsync(link, _generationCorrelationId);
    }

    /// <summary>
    /// Runs only when the options ask for it and both managers are present. Attaching services
    /// comes first and relations second, and both steps use only service ids that exist in the
    /// store.
    /// </summary>
    private async Task UpsertIntegrationLandscapeAsync(
        BizTalkC4IntegrationOptions integrationOptions,
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
        Guid correlationId)
    {
        // Null options or a disabled flag make this a silent no-op.
        if (integrationOptions is null || !integrationOptions.UpdateIntegrationLandscape)
        {
            return;
        }

        if (_integrationManager is null || _serviceManager is null)
        {
            _logger.LogWarning("Skipped BizTalk Integration landscape upsert because required managers were not available.");
            return;
        }

        // This returns null when neither a positive id nor a non-blank name is given, and then
        // nothing is upserted. It throws if the given id is unknown.
        var integration = ResolveOrCreateTargetIntegration(integrationOptions, correlationId);
        if (integration?.IntegrationId is null)
        {
            return;
        }

        // Sorted so the lookup and the missing-id log list read in ascending order.
        var generatedServiceIds = _generatedServiceIds.OrderBy(id => id).ToList();
        // Only services the manager returns with a ServiceId count as existing. This set is the
        // filter for both services and relations below.
        var existingGeneratedServiceIds = _serviceManager
            .GetLightByServiceIds(generatedServiceIds, true)
            .Where(service => service.ServiceId.HasValue)
            .Select(service => service.ServiceId!.Value)
            .ToHashSet();

        // Ids recorded during generation but absent from the store are logged and left out of
        // everything that follows.
        var missingGeneratedServiceIds = generatedServiceIds
            .Where(id => !existingGeneratedServiceIds.Contains(id))
            .ToList();

        if (missingGeneratedServiceIds.Count > 0)
        {
            _logger.LogWarning(
                "Skipped {MissingCount} BizTalk-generated ServiceId value(s) that do not exist in Services table: {MissingServiceIds}.",
                missingGeneratedServiceIds.Count,
                string.Join(", ", missingGeneratedServiceIds));
        }

        // Guarantees a list to check and add to even when the loaded integration had none.
        integration.Services ??= new List<Service>();

        var addedServices = 0;
        // Services already on the integration are skipped. Each new one is loaded in full by id,
        // and any that comes back without an id is skipped.
        foreach (var serviceId in existingGeneratedServiceIds.OrderBy(id => id))
        {
            if (integration.Services.Any(service => service.ServiceId == serviceId))
            {
                continue;
            }

            var serviceToAdd = _serviceManager.GetById(serviceId);
            if (serviceToAdd?.ServiceId is null)
            {
                continue;
            }

            integration.Services.Add(serviceToAdd);
            addedServices++;
        }

        // Saved only when something was added. The returned integration replaces the local one
        // used in the final log.
        if (addedServices > 0)
        {
            integration = _integrationManager.Save(integration, correlationId);
        }

        var serviceRelationPairs = await CollectGeneratedServiceRelationPairsAsync(topologyGraphs);

        // A relation is kept only when both endpoints exist. For example, pair 5 to 9 is dropped
        // if 9 is missing from the store.
        var validPairs = serviceRelationPairs
            .Where(pair => existingGeneratedServiceIds.Contains(pair.SourceServiceId)
                           && existingGeneratedServiceIds.Contains(pair.TargetServiceId))
            .ToList();

        var updatedSources = 0;
        // Grouping by source means each source service is loaded once and saved at most once,
        // however many targets it has.
        foreach (var sourceGroup in validPairs.GroupBy(pair => pair.SourceServiceId).OrderBy(group => group.Key))
        {
            var sourceService = _serviceManager.GetById(sourceGroup.Key);
            // Existing outbound relations are loaded first so the duplicate check below compares
            // against what is already stored.
            sourceService.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(sourceService, sourceService.IsOutboundWithinSystem);
            sourceService.ServiceRelationsOutbound ??= new List<Service>();

            var hasRelationChanged = false;

            foreach (var relationPair in sourceGroup)
            {
                var targetService = _serviceManager.GetById(relationPair.TargetServiceId);

                // Pairs whose direction mapping CanConnectTo rejects are logged at debug level and
                // skipped, not raised.
                if (!sourceService.CanConnectTo(targetService))
                {
                    _logger.LogDebug(
                        "Skipped BizTalk-generated relation {SourceServiceId} -> {TargetServiceId} due to incompatible service direction mapping ({SourceDirection} -> {TargetDirection}).",
                        sourceService.ServiceId,
                        targetService.ServiceId,
                        sourceService.Direction,
                        targetService.Direction);
                    continue;
                }

                // This also drops repeated targets within the same group, because each accepted
                // target is added to the list this check reads.
                if (sourceService.ServiceRelationsOutbound.Any(relatedService => relatedService.ServiceId == targetService.ServiceId))
                {
                    continue;
                }

                sourceService.ServiceRelationsOutbound.Add(targetService);
                hasRelationChanged = true;
            }

            // Sources with no new relation are not saved.
            if (!hasRelationChanged)
            {
                continue;
            }

            // A failed save for one source is logged and the loop continues. updatedSources counts
            // only the saves that succeeded.
            try
            {
                _serviceManager.Save(sourceService, correlationId);
                updatedSources++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Skipped persisting one or more BizTalk-generated service relations for source ServiceId {SourceServiceId}.", sourceService.ServiceId);
            }
        }

        _logger.LogInformation(
            "Upserted BizTalk Integration landscape for IntegrationId {IntegrationId}: added {AddedServices} service(s), updated {UpdatedSources} source relation set(s).",
            integration.IntegrationId,
            addedServices,
            updatedSources);
    }

    /// <summary>
    /// Resolution order is a positive TargetIntegrationId, then an existing integration with the
    /// trimmed name, then a newly saved integration with that name.
    /// </summary>
    private Integration? ResolveOrCreateTargetIntegration(
        BizTalkC4IntegrationOptions integrationOptions,
        Guid correlationId)
    {
        if (_integrationManager is null)
        {
            return null;
        }

        // A positive id is binding. If that integration is missing, this throws instead of falling
        // back to the name.
        if (integrationOptions.TargetIntegrationId is not null && integrationOptions.TargetIntegrationId.Value > 0)
        {
            var existing = _integrationManager.GetById(integrationOptions.TargetIntegrationId.Value, false);
            if (existing is null)
            {
                throw new KeyNotFoundException($"Integration {integrationOptions.TargetIntegrationId.Value} was not found.");
            }

            return existing;
        }

        // Blank or missing names give null, which the caller treats as nothing to update.
        var integrationName = integrationOptions.TargetIntegrationName?.Trim();
        if (string.IsNullOrWhiteSpace(integrationName))
        {
            return null;
        }

        var byName = _integrationManager.GetByName(integrationName);
        if (byName is not null)
        {
            return byName;
        }

        // The new integration starts with an empty service list, and the caller fills it.
        return _integrationManager.Save(new Integration
        {
            Name = integrationName,
            Description = $"Auto-created from BizTalk C4 generation for '{integrationName}'.",
            Services = new List<Service>()
        }, correlationId);
    }
}
