/*
 * Resolves, creates and links the configuration rows behind BizTalk-generated C4 diagrams, and
 * plans the component view for each BizTalk subject. The lookup methods turn a topology node, name
 * or id into a service, System, message type, monitoring resource, node or endpoint id; most check
 * their manager and input first and return null or an empty list instead of throwing.
 * EnsureIntegration finds or creates an integration by trimmed name, adds existing services to it,
 * then persists outbound service relations one source service at a time. The create paths store
 * the caller's correlation id in a shared instance field before writing. Component planning is
 * static: receive locations are ordered before send ports, and each subject is passed to a plan
 * builder that shares one topology index.
 */
using System.Runtime.InteropServices;
using System.Text.Json;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// BizTalk-specific C4 persistence asset used by the dedicated import pipeline.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Stable subject-style boundary key used for BizTalk component views.
    /// </summary>
    public const string ServiceComponentSubjectBoundaryKey = "subject";

    /// <summary>
    /// Stable boundary key used for component-view receive ports.
    /// </summary>
    public const string ServiceComponentReceivePortBoundaryKey = "receive-port";

    /// <summary>
    /// Stable boundary key used for component-view pipelines.
    /// </summary>
    public const string ServiceComponentPipelineBoundaryKey = "pipeline";

    /// <summary>
    /// Diagram boundary that represents one BizTalk pipeline container.
    /// </summary>
    internal const string PipelineBoundaryTypeLabel = "Pipeline";

    /// <summary>
    /// Stable create-time publishing-order property that lets layout sweeps preserve service-ingress order.
    /// </summary>
    private const string RelOrderEdgePropertyKey = "RelOrder";

    /// <summary>
    /// Generic C4 edge type used for asynchronous service-to-service flow connectors.
    /// </summary>
    private const string ServiceComponentFlowEdgeType = "message-flow";

    /// <summary>
    /// Internal edge property that carries the BizTalk message-type node used to source a service-flow connector.
    /// </summary>
    private const string MessageTypeNodeEdgePropertyKey = "MessageTypeNodeId";

    /// <summary>
    /// Internal edge property for component connector flow type (default/inbound/outbound).
    /// </summary>
    private const string ConnectorDirectionPropertyKey = "ConnectorDirection";

    /// <summary>
    /// Internal C4 edge property value for generic component connector edges.
    /// </summary>
    private const int ComponentConnectorDefaultDirection = 1;

    /// <summary>
    /// Internal C4 edge property value for inbound component connector edges.
    /// </summary>
    private const int ComponentInboundFlowDirection = 2;

    /// <summary>
    /// Internal C4 edge property value for outbound component connector edges.
    /// </summary>
    private const int ComponentOutboundFlowDirection = 3;

    /// <summary>
    /// Diagram boundary that represents one existing Gallerel container layer.
    /// </summary>
    internal const string ContainerLayerBoundaryTypeLabel = "Layer";

    /// <summary>
    /// Diagram boundary that represents one BizTalk receive port container.
    /// </summary>
    internal const string ReceivePortBoundaryTypeLabel = "Receive Port";

    /// <summary>
    /// Source marker used on BizTalk-generated diagram sets so refresh and cleanup decisions are query-first and do not rely on hashed set-name alone.
    /// </summary>
    internal const string SourceBizTalkTagName = "Source: BizTalk";

    /// <summary>
    /// Generation source stamped onto BizTalk-created diagram sets so standard Gallerel UI logic cannot accidentally remove them through generic system cleanup passes.
    /// </summary>
    internal const string GenerationSourceBizTalk = "BizTalk";

    /// <summary>
    /// Canonical custom metadata blueprint used to temporarily preserve a source snapshot for BizTalk refresh comparison.
    /// </summary>
    /// <remarks>
    /// Refresh uses this metadata only as an ephemeral transport across workflow runs. Once the planner has consumed it,
    /// the service deletes the metadata value again so no parallel long-lived keyed store remains.
    /// </remarks>
    public const string SnapshotProvenanceCustomMetaDataName = "BizTalk Snapshot Provenance";

    /// <summary>
    /// Diagram property key that records whether BizTalk activity/runtime evidence sampling was available when the import narrative was generated.
    /// </summary>
    internal const string RuntimeEvidenceAvailablePropertyKey = "BizTalk.RuntimeEvidence.Available";

    /// <summary>
    /// Diagram property key that records the additive runtime evidence sampling status.
    /// </summary>
    internal const string RuntimeEvidenceStatusPropertyKey = "BizTalk.RuntimeEvidence.Status";

    /// <summary>
    /// Diagram property key that records the inclusive UTC lower bound used during runtime evidence sampling.
    /// </summary>
    internal const string RuntimeEvidenceFromDatePropertyKey = "BizTalk.RuntimeEvidence.FromDateUtc";

    /// <summary>
    /// Diagram property key that records the inclusive UTC upper bound used during runtime evidence sampling.
    /// </summary>
    internal const string RuntimeEvidenceToDatePropertyKey = "BizTalk.RuntimeEvidence.ToDateUtc";

    /// <summary>
    /// Diagram property key that records the configured runtime evidence entry cap.
    /// </summary>
    internal const string RuntimeEvidenceMaxEntriesPropertyKey = "BizTalk.RuntimeEvidence.MaxEntries";

    /// <summary>
    /// Diagram property key that records how many matching activity/runtime rows were sampled.
    /// </summary>
    internal const string RuntimeEvidenceSampledEntryCountPropertyKey = "BizTalk.RuntimeEvidence.SampledEntryCount";

    /// <summary>
    /// Diagram property key that records whether runtime evidence sampling stopped because the configured cap was reached.
    /// </summary>
    internal const string RuntimeEvidenceHitEntryLimitPropertyKey = "BizTalk.RuntimeEvidence.HitEntryLimit";

    /// <summary>
    /// Diagram property key that records the optional human-readable reason runtime evidence sampling was skipped.
    /// </summary>
    internal const string RuntimeEvidenceSkipReasonPropertyKey = "BizTalk.RuntimeEvidence.SkipReason";

    /// <summary>
    /// Additive service runtime-flow property key that records the run-level BizTalk action value.
    /// </summary>
    internal const string RuntimeFlowActionPropertyKey = "BizTalk.RuntimeFlow.Action";

    /// <summary>
    /// Additive service runtime-flow property key that records the run-level BizTalk business segment.
    /// </summary>
    internal const string RuntimeFlowSegmentPropertyKey = "BizTalk.RuntimeFlow.Segment";

    /// <summary>
    /// Additive service runtime-flow property key that records the run-level BizTalk technology value.
    /// </summary>
    internal const string RuntimeFlowTechnologyPropertyKey = "BizTalk.RuntimeFlow.Technology";

    /// <summary>
    /// Additive service runtime-flow property key that records how many instances were observed for the run-level flow.
    /// </summary>
    internal const string RuntimeFlowInstanceCountPropertyKey = "BizTalk.RuntimeFlow.InstanceCount";

    /// <summary>
    /// Additive service runtime-flow property key that records how many observed instances completed successfully.
    /// </summary>
    internal const string RuntimeFlowCompletedCountPropertyKey = "BizTalk.RuntimeFlow.CompletedCount";

    /// <summary>
    /// Additive service runtime-flow property key that records how many observed instances failed.
    /// </summary>
    internal const string RuntimeFlowFailedCountPropertyKey = "BizTalk.RuntimeFlow.FailedCount";

    /// <summary>
    /// Additive service runtime-flow property key that records the total observed instance count.
    /// </summary>
    internal const string RuntimeFlowObservedCountPropertyKey = "BizTalk.RuntimeFlow.ObservedCount";

    /// <summary>
    /// Additive service runtime-flow property key that records the representative sampled message type.
    /// </summary>
    internal const string RuntimeFlowMessageTypePropertyKey = "BizTalk.RuntimeFlow.MessageType";

    /// <summary>
    /// Additive service runtime-flow property key that records the human-readable representative message type display label.
    /// </summary>
    internal const string RuntimeFlowMessageTypeDisplayPropertyKey = "BizTalk.RuntimeFlow.MessageTypeDisplay";

    /// <summary>
    /// Additive service runtime-flow property key that records how many distinct message types were observed for the run-level flow.
    /// </summary>
    internal const string RuntimeFlowMessageTypeCountPropertyKey = "BizTalk.RuntimeFlow.MessageTypeCount";

    /// <summary>
    /// Additive service runtime-flow property key that records the earliest observed UTC timestamp.
    /// </summary>
    internal const string RuntimeFlowFirstSeenPropertyKey = "BizTalk.RuntimeFlow.FirstSeenUtc";

    /// <summary>
    /// Additive service runtime-flow property key that records the latest observed UTC timestamp.
    /// </summary>
    internal const string RuntimeFlowLastSeenPropertyKey = "BizTalk.RuntimeFlow.LastSeenUtc";

    /// <summary>
    /// Additive service runtime-flow property key that records the observed duration in seconds.
    /// </summary>
    internal const string RuntimeFlowDurationSecondsPropertyKey = "BizTalk.RuntimeFlow.DurationSeconds";

    /// <summary>
    /// Additive service runtime-flow property key that records the optional display-ready observed duration summary.
    /// </summary>
    internal const string RuntimeFlowDurationSummaryPropertyKey = "BizTalk.RuntimeFlow.DurationSummary";

    /// <summary>
    /// Additive service runtime-flow property key that records the optional human-readable reason the observation period was skipped.
    /// </summary>
    internal const string RuntimeFlowSkipReasonPropertyKey = "BizTalk.RuntimeFlow.SkipReason";

    /// <summary>
    /// Standard Gallerel connector property that preserves the original BizTalk filter expression for troubleshooting.
    /// </summary>
    internal const string FilterExpressionPropertyKey = "FilterExpression";

    /// <summary>
    /// Internal code-only provenance flag recording whether the selected source agent had a saved Monitoring agent.
    /// </summary>
    internal const string MonitoringEnabledPropertyKey = "BizTalk.Monitoring.Enabled";

    /// <summary>
    /// Internal code-only provenance recording the selected source agent's monitor id.
    /// </summary>
    internal const string MonitoringAgentIdPropertyKey = "BizTalk.Monitoring.MonitorAgentId";

    /// <summary>
    /// Internal code-only provenance flag recording whether repository artifact import was enabled.
    /// </summary>
    internal const string RepositoryArtifactsEnabledPropertyKey = "BizTalk.RepositoryArtifacts.Enabled";

    /// <summary>
    /// Internal code-only provenance recording the selected source agent's environment display name.
    /// </summary>
    internal const string EnvironmentDisplayNamePropertyKey = "BizTalk.Environment.DisplayName";

    /// <summary>
    /// Internal code-only provenance recording the selected source agent's LogAgentValueId.
    /// </summary>
    internal const string EnvironmentLogAgentValueIdPropertyKey = "BizTalk.Environment.LogAgentValueId";

    /// <summary>
    /// Internal code-only provenance recording the selected source agent's LogAgentSourceId.
    /// </summary>
    internal const string EnvironmentLogAgentSourceIdPropertyKey = "BizTalk.Environment.LogAgentSourceId";

    /// <summary>
    /// Internal code-only grounding scope selected during import.
    /// </summary>
    internal const string GroundingScopeEntityTypePropertyKey = "BizTalk.Grounding.ScopeEntityType";

    /// <summary>
    /// Internal code-only grounding scope selected during import.
    /// </summary>
    internal const string GroundingScopeEntityIdPropertyKey = "BizTalk.Grounding.ScopeEntityId";

    /// <summary>
    /// Internal code-only grounding scope display name selected during import.
    /// </summary>
    internal const string GroundingScopeEntityNamePropertyKey = "BizTalk.Grounding.ScopeEntityName";

    /// <summary>
    /// Internal code-only grounding create flag selected during import.
    /// </summary>
    internal const string GroundingCreateIfMissingPropertyKey = "BizTalk.Grounding.CreateIfMissing";

    /// <summary>
    /// Internal code-only external-party grounding mode selected during import.
    /// </summary>
    internal const string ExternalPartyGroundingModePropertyKey = "BizTalk.Grounding.ExternalParty.Mode";

    /// <summary>
    /// Internal code-only selected external-party System id.
    /// </summary>
    internal const string ExternalPartyGroundingSystemIdPropertyKey = "BizTalk.Grounding.ExternalParty.SystemId";

    /// <summary>
    /// Internal code-only selected external-party System name.
    /// </summary>
    internal const string ExternalPartyGroundingSystemNamePropertyKey = "BizTalk.Grounding.ExternalParty.SystemName";

    /// <summary>
    /// Internal code-only default mode when no external party is selected.
    /// </summary>
    internal const string ExternalPartyGroundingModeUnbound = "Unbound";

    /// <summary>
    /// Internal code-only mode when an existing External Party System is selected.
    /// </summary>
    internal const string ExternalPartyGroundingModeExisting = "Existing";

    /// <summary>
    /// Internal code-only mode when a new External Party is created for the requested name.
    /// </summary>
    internal const string ExternalPartyGroundingModeCreate = "Create";

    /// <summary>
    /// Diagram property key that records the selected environment identifier for the saved diagram set.
    /// </summary>
    private const string ProvenanceEnvironmentIdentifierPropertyKey = "BizTalk.Provenance.EnvironmentIdentifier";

    /// <summary>
    /// Diagram property key that records whether future generated-node metadata capture should include source snapshot provenance.
    /// </summary>
    private const string SnapshotProvenanceCustomMetadataEnabledPropertyKey = "BizTalk.Provenance.CustomMetadata.Enabled";

    /// <summary>
    /// Diagram edge type for inferred message-to-filter matching connectors.
    /// </summary>
    private const string FilterConnectorEdgeType = "filter-match";

    /// <summary>
    /// Human-readable edge label for inferred message-to-filter matching connectors.
    /// </summary>
    private const string FilterConnectorLabel = "Filter match";

    /// <summary>
    /// Collaborators for diagram, configuration and layout access; the lookup and write methods
    /// below check the manager they need for null and return an empty result, except the node read
    /// in ResolveNodeIdsAsync, which uses the node repository directly.
    /// </summary>
    private readonly IC4DiagramService _diagramService;
    private readonly C4DiagramSetRepository _setRepository;
    private readonly C4DiagramNodeRepository _nodeRepository;
    private readonly C4DiagramBoundaryRepository _boundaryRepository;
    private readonly TagManager _tagManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly ServiceManager _serviceManager;
    private readonly MessageTypeManager _messageTypeManager;
    private readonly EndPointManager _endPointManager;
    private readonly TransportContractManager _transportContractManager;
    private readonly IC4LayoutService _layoutService;
    private readonly C4ComponentTypeRepository _componentTypeRepository;
    private readonly ResourceManager _resourceManager;
    private readonly SystemManager _systemManager;
    private readonly IntegrationManager _integrationManager;
    private readonly IC4DiagramSetSecurityService _c4DiagramSetSecurityService;
    /// <summary>
    /// Nullable component-type id slots held per service instance, so any value stored in them
    /// lives as long as this object does.
    /// </summary>
    private int? _fileStorageComponentTypeId;
    private int? _ftpComponentTypeId;
    private int? _sftpComponentTypeId;
    private int? _ftpsComponentTypeId;
    private int? _databaseComponentTypeId;
    private int? _systemsIntegrationPlatformComponentTypeId;
    private readonly ILogger<BizTalkC4PersistenceService> _logger;


    /// <summary>
    /// Resolves or creates the BizTalk/C4 service row used by configuration-only diagram refresh/remove flows.
    /// </summary>
    /// <param name="topologyNode">Normalized BizTalk topology node to resolve to a service row.</param>
    /// <param name="createIfMissing">Whether a missing service should be created.</param>
    /// <param name="correlationId">Correlation identifier for configuration persistence.</param>
    /// <returns>The existing or created service id, or null when no service can be resolved.</returns>
    public async Task<int?> ResolveServiceIdAsync(BizTalkTopologyNodeDto topologyNode, bool createIfMissing, Guid correlationId)
    {
        ArgumentNullException.ThrowIfNull(topologyNode);

        // Returns null without any lookup when no service manager is available or the node type is
        // not one that gets a BizTalk service, so callers must read null as "no service" rather
        // than as an error.
        if (_serviceManager is null || !ShouldCreateBizTalkServiceForNodeType(topologyNode.NodeType))
        {
            return null;
        }

        // With createIfMissing the resolve-or-create path does its own naming and persistence and
        // receives no monitoring resource, while the read-only path below looks one up first
        // because it feeds the service name.
        if (createIfMissing)
        {
            // Stores the caller's correlation id in the shared instance field before the create
            // path runs; the value stays on the instance after this call returns and is
            // overwritten by the next create call.
            _generationCorrelationId = correlationId;
            return await ResolveOrCreateBizTalkServiceIdAsync(topologyNode, null, true);
        }

        // On the read-only path the resolved monitoring resource is an input to the service name,
        // so the same node can produce a different name if its resource resolves differently.
        Resource? resource = TryResolveMonitoringResource(topologyNode);
        var serviceName = BuildBizTalkServiceName(topologyNode, resource);
        // A blank name means the node cannot be identified, so no service lookup is attempted.
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            return null;
        }

        // A name match is not enough: the id must be non-null and also pass ServiceRowExists, so a
        // hit whose row no longer exists yields null.
        var existingService = _serviceManager.GetByName(serviceName);
        return existingService?.ServiceId is int existingServiceId && ServiceRowExists(existingServiceId)
            ? existingServiceId
            : null;
    }

    /// <summary>
    /// Returns active monitor-agent resource ids already linked to a service.
    /// </summary>
    /// <remarks>
    /// Reads every service-linked resource directly without granting access-control context.
    /// The BizTalk grounding and publish-time planners call this package-internal read as their C# replacement for
    /// the removed monitor-resource SQL lookup.
    /// </remarks>
    /// <param name="serviceId">Service identifier to inspect.</param>
    /// <returns>Distinct monitor resource ids linked to the requested service, or an empty list when none are found.</returns>
    public List<int> ResourceIdsOfService(int serviceId)
    {
        // Non-positive ids cannot name a saved service and return an empty list without a read.
        if (_resourceManager is null || serviceId <= 0)
        {
            return [];
        }

        // ResourceAccess.All reads every active linked resource with no access context; rows
        // without an id are dropped, duplicates removed and ids sorted, so linked ids 7, 3, 7 and
        // one null id give [3, 7].
        return _resourceManager
            .GetActiveResourcesByServiceId(ResourceAccess.All, serviceId)
            .Where(resource => resource.ResourceId.HasValue)
            .Select(resource => resource.ResourceId!.Value)
            .Distinct()
            .OrderBy(id => id)
            .ToList();
    }

    /// <summary>
    /// Resolves an existing System id by exact name.
    /// </summary>
    /// <remarks>
    /// Reads the System row by exact name without granting access-control context.
    /// The BizTalk grounding and publish-time planners call this package-internal read as their C# replacement for
    /// the removed External Party SQL lookup.
    /// </remarks>
    /// <param name="applicationName">Application name to look up.</param>
    /// <returns>The System id when found; otherwise <see langword="null"/>.</returns>
    public int? FindSystemId(string applicationName)
    {
        // A missing manager or blank name returns null rather than throwing.
        if (_systemManager is null || string.IsNullOrWhiteSpace(applicationName))
        {
            return null;
        }

        // The name is trimmed before the exact-name lookup, so "  Orders " and "Orders" find the
        // same row; the type is fully qualified to avoid ambiguity with the System namespace.
        Gallerel.Libraries.Model.Config.System? system = _systemManager.GetByName(applicationName.Trim());
        return system?.SystemId;
    }

    /// <summary>
    /// Returns the persisted name of a System row.
    /// </summary>
    /// <remarks>
    /// Reads the System row by id without granting access-control context.
    /// The BizTalk grounding flow calls this package-internal read as its C# replacement for the removed External
    /// Party existence SQL lookup before binding an existing external party.
    /// </remarks>
    /// <param name="systemId">System id to look up.</param>
    /// <returns>The persisted System name when found; otherwise <see langword="null"/>.</returns>
    public string? SystemNameOf(int systemId)
    {
        // Non-positive ids return null without a read.
        if (_systemManager is null || systemId <= 0)
        {
            return null;
        }

        Gallerel.Libraries.Model.Config.System? system = _systemManager.GetById(systemId);
        // A row with a null SystemId counts as not found, so a name is returned only for a
        // persisted row.
        return system?.SystemId is not null ? system.Name : null;
    }

    /// <summary>
    /// Resolves or creates an external party/System row for BizTalk import grounding.
    /// </summary>
    /// <remarks>
    /// Reads/saves the System row by exact name without granting access-control context, and uses the same
    /// Systems Integration Platform component-type name as BizTalk service factories.
    /// The BizTalk grounding flow calls this package-internal read/write as its C# replacement for the removed
    /// External Party existence/create SQL DML before installing an unmatched-CEL External Party source.
    /// </remarks>
    /// <param name="systemName">External party system name selected in the BizTalk import grounding step.</param>
    /// <param name="createIfMissing">Whether a missing explicitly-named external party should be created. Missing
    /// names must remain unbound when this is false.</param>
    /// <param name="correlationId">Correlation identifier used for service persistence.</param>
    /// <returns>The external party System id when resolved/created; otherwise <see langword="null"/>.</returns>
    public async Task<int?> ResolveGroundingSystemIdAsync(string systemName, bool createIfMissing, Guid correlationId)
    {
        // A blank name never resolves or creates anything.
        if (_systemManager is null || string.IsNullOrWhiteSpace(systemName))
        {
            return null;
        }

        // Without createIfMissing this is a pure trimmed-name lookup, so an unknown name stays
        // unbound as null and nothing is written.
        if (!createIfMissing)
        {
            Gallerel.Libraries.Model.Config.System? existingSystem = _systemManager.GetByName(systemName.Trim());
            return existingSystem?.SystemId;
        }

        // Stores the correlation id in the shared instance field before the component-type lookup
        // and the System write below.
        _generationCorrelationId = correlationId;
        // Uses the same literal component-type name as the BizTalk service factories; the id may
        // be null and is passed on unchanged to the create call.
        int? systemsIntegrationPlatformTypeId = await ResolveComponentTypeIdAsync("Systems Integration Platform");
        // The name is trimmed here as well, so a System created now is found again by the trimmed
        // lookup in the non-create branch.
        return ResolveOrCreateSystemIdByName(systemName.Trim(), allowCreate: true, systemsIntegrationPlatformTypeId);
    }

    /// <summary>
    /// Resolves the monitoring resource for a BizTalk topology node.
    /// </summary>
    /// <remarks>
    /// Uses the C# resource/host lookup path so refresh can recompute the same generated service identity
    /// without relying on SQL-side JOIN-SELECT for host or receive-location mapping.
    /// </remarks>
    /// <param name="topologyNode">Topology node that may belong to a receive pipeline.</param>
    /// <returns>The resource id and name, or null when no monitoring resource can be resolved.</returns>
    public (int ResourceId, string ResourceName)? ResolveMonitoringResource(BizTalkTopologyNodeDto topologyNode)
    {
        // Null input throws, unlike most lookups here, because a node is required to compute the
        // resource.
        ArgumentNullException.ThrowIfNull(topologyNode);

        // Shares resolution with the read-only path of ResolveServiceIdAsync, so refresh sees the
        // same resource that fed the service name; a resource without an id gives null, and a
        // missing name becomes empty, e.g. id 12 with no name returns (12, "").
        Resource? resource = TryResolveMonitoringResource(topologyNode);
        return resource?.ResourceId is int resourceId
            ? (resourceId, resource.Name ?? string.Empty)
            : null;
    }

    /// <summary>
    /// Resolves an existing message type id by exact name.
    /// </summary>
    /// <remarks>
    /// Reads the MessageType row by exact name through a typed C# Dapper query rather than direct EF tracking or SQL JOIN-SELECT.
    /// Refresh/remove flows use this helper as their data-access replacement for the removed message-type lookup.
    /// </remarks>
    /// <param name="messageTypeName">Message type name to look up.</param>
    /// <returns>The message type id when found; otherwise null.</returns>
    public int? FindMessageTypeId(string messageTypeName)
    {
        // A missing manager or blank name short-circuits to null; otherwise the trimmed name must
        // match exactly.
        if (_messageTypeManager is null || string.IsNullOrWhiteSpace(messageTypeName))
        {
            return null;
        }

        var messageType = _messageTypeManager.GetByName(messageTypeName.Trim());
        return messageType?.MessageTypeId;
    }

    /// <summary>
    /// Ensures an integration exists and contains the requested services.
    /// </summary>
    /// <param name="name">Integration name.</param>
    /// <param name="description">Integration description.</param>
    /// <param name="serviceIds">Service ids that should be members of the integration.</param>
    /// <param name="relations">Generated source/target service id pairs.</param>
    /// <param name="createIfMissing">Whether a missing integration should be created.</param>
    /// <param name="correlationId">Correlation identifier for configuration persistence.</param>
    /// <returns>The integration id when successful; otherwise null.</returns>
    public int? EnsureIntegration(string name, string description, IReadOnlyCollection<int> serviceIds, IReadOnlyCollection<(int SourceServiceId, int TargetServiceId)> relations, bool createIfMissing, Guid correlationId)
    {
        // Both managers are needed because membership and relations are written below; if either
        // is missing or the name is blank, null is returned and nothing is written.
        if (_integrationManager is null || _serviceManager is null || string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // Trimming makes lookup and creation use the same name, so a repeated call finds the row
        // the first call created.
        var normalizedName = name.Trim();
        Integration? integration = _integrationManager.GetByName(normalizedName);

        // Creation happens only when the lookup found nothing or a row without an id, and only
        // when allowed; the new integration starts with an empty service list that is filled
        // below.
        if (integration?.IntegrationId == null && createIfMissing)
        {
            integration = _integrationManager.Save(new Integration
            {
                Name = normalizedName,
                Description = description,
                Services = []
            }, correlationId);
        }

        // Covers both a missing integration with createIfMissing false and a save that returned no
        // id; in either case membership and relations are left untouched.
        if (integration?.IntegrationId == null)
        {
            return null;
        }

        // Membership runs before relations; both helpers skip ids that do not resolve, so a partly
        // stale id list still returns the integration id.
        AddServicesToIntegration(integration, serviceIds, correlationId);
        // Tuple pairs are turned into ServiceRelationPair values for the relation helper, which
        // groups them by source service; relations are written on the source services even when no
        // member was added above.
        EnsureServiceRelations(relations.Select(pair => new ServiceRelationPair(pair.SourceServiceId, pair.TargetServiceId)), correlationId);

        return integration.IntegrationId;
    }

    /// <summary>
    /// Resolves saved node ids for topology nodes in a diagram set.
    /// </summary>
    /// <param name="diagramSetId">Diagram set id.</param>
    /// <param name="topologyNodes">Topology nodes that may already have saved node rows.</param>
    /// <returns>Existing node ids only.</returns>
    public async Task<List<int>> ResolveNodeIdsAsync(int diagramSetId, IReadOnlyCollection<BizTalkTopologyNodeDto> topologyNodes)
    {
        // A non-positive set id or a null or empty node list returns an empty list without a
        // database read.
        if (diagramSetId <= 0 || topologyNodes is null || topologyNodes.Count == 0)
        {
            return [];
        }

        // Nodes are matched by generation key, not by id; null nodes and nodes with a blank id are
        // skipped, and ordinal comparison makes keys case-sensitive.
        var wantedKeys = topologyNodes
            .Where(node => node is not null && !string.IsNullOrWhiteSpace(node.Id))
            .Select(BuildNodeGenerationKey)
            .ToHashSet(StringComparer.Ordinal);
        // Loads every node of the set once and filters in memory, so cost grows with the size of
        // the set, not with the number of requested nodes.
        var nodes = await _nodeRepository.GetBySetAsync(diagramSetId);

        // Nodes with a null key never match; only ids of rows that already exist come back,
        // deduplicated and ascending, so topology nodes with no saved row are silently absent.
        return nodes
            .Where(node => node.GenerationKey is not null && wantedKeys.Contains(node.GenerationKey))
            .Select(node => node.C4DiagramNodeId)
            .Distinct()
            .OrderBy(id => id)
            .ToList();
    }

    /// <summary>
    /// Returns the active endpoints that belong to a generated source agent.
    /// </summary>
    /// <remarks>
    /// Config endpoint reads bypass MediatR and rely on dedicated service query overloads instead of SQL.
    /// The refresh reconciler uses this as its C# replacement for the removed source-agent endpoint SQL lookup.
    /// </remarks>
    /// <param name="logAgentSourceId">Generated source agent id.</param>
    /// <returns>Active endpoint rows owned by the supplied agent.</returns>
    public IReadOnlyList<EndPoint> ActiveEndPointsOfSource(int logAgentSourceId)
    {
        // A missing manager or non-positive agent id returns an empty list.
        if (_endPointManager is null || logAgentSourceId <= 0)
        {
            return [];
        }

        // The query receives a LogAgent holding only the id, and the result is filtered again by
        // that id, so endpoints with no LogAgent or another agent's id are dropped whatever the
        // query returns.
        return _endPointManager
            .GetAllActive(-1, -1, "", null, null, new LogAgent { LogAgentId = logAgentSourceId }, null, "")
            .Where(endPoint => endPoint.LogAgent?.LogAgentId == logAgentSourceId)
            .ToList();
    }

    /// <summary>
    /// Adds each existing, not-yet-included service and saves the integration once if anything
    /// changed; returns the number added, which EnsureIntegration ignores.
    /// </summary>
    private int AddServicesToIntegration(Integration integration, IReadOnlyCollection<int> serviceIds, Guid correlationId)
    {
        if (_integrationManager is null || _serviceManager is null || serviceIds.Count == 0)
        {
            return 0;
        }

        // Deduplicating and sorting keep the existence check and the logged list stable across
        // runs.
        var distinctServiceIds = serviceIds.Distinct().OrderBy(id => id).ToList();

        // includeDeleted: true makes deleted services count as existing here; only ids with no row
        // at all are treated as missing.
        var existingServiceIds = _serviceManager
            .GetLightByServiceIds(distinctServiceIds, includeDeleted: true)
            .Where(service => service.ServiceId is not null)
            .Select(service => service.ServiceId!.Value)
            .ToHashSet();

        var missingServiceIds = distinctServiceIds
            .Where(id => !existingServiceIds.Contains(id))
            .ToList();

        // Missing ids are logged and skipped rather than failing the import; for input 5, 9, 5
        // where 9 has no row, 9 is logged and only 5 can be added.
        if (missingServiceIds.Count > 0)
        {
            _logger.LogWarning(
                "Skipped {MissingCount} BizTalk-generated ServiceId value(s) that do not exist in Services table: {MissingServiceIds}.",
                missingServiceIds.Count,
                string.Join(", ", missingServiceIds));
        }

        // A null Services collection becomes an empty list so the membership check below cannot
        // throw.
        integration.Services ??= [];
        var addedCount = 0;

        // Ascending order appends services deterministically, and each id is checked against
        // current membership, so a rerun with the same ids adds nothing.
        foreach (var serviceId in existingServiceIds.OrderBy(id => id))
        {
            var serviceAlreadyInIntegration = integration.Services.Any(service => service.ServiceId == serviceId);
            if (!serviceAlreadyInIntegration)
            {
                // The full service is reloaded because the light read only proved existence; a
                // reload without an id is skipped and not counted.
                var service = _serviceManager.GetById(serviceId);
                if (service?.ServiceId is not null)
                {
                    integration.Services.Add(service);
                    addedCount++;
                }
            }
        }

        // Saving only when something was added keeps an unchanged integration from being written.
        if (addedCount > 0)
        {
            _integrationManager.Save(integration, correlationId);
        }

        return addedCount;
    }

    /// <summary>
    /// Adds requested outbound relations to each source service and saves each changed source once;
    /// the result counts saved source services, not relations.
    /// </summary>
    private int EnsureServiceRelations(IEnumerable<ServiceRelationPair> relationPairs, Guid correlationId)
    {
        if (_serviceManager is null)
        {
            return 0;
        }

        var addedCount = 0;

        // Persist one source service update at a time to avoid loading the entire service catalog.
        var groupedPairs = relationPairs
            .Distinct()
            .GroupBy(pair => pair.SourceServiceId)
            .OrderBy(group => group.Key);

        // Groups run in ascending source id order; for pairs (4→9), (4→2), (1→9), service 1 is
        // handled first, then service 4 with targets 2 then 9, and service 4 is saved once for
        // both.
        foreach (var pairGroup in groupedPairs)
        {
            var sourceService = LoadServiceForUpdate(pairGroup.Key);
            // When no source service loads, every pair in its group is skipped.
            if (sourceService is null)
            {
                continue;
            }

            var changed = false;

            foreach (var pair in pairGroup.OrderBy(pair => pair.TargetServiceId))
            {
                // Targets are loaded one at a time; an unknown target id skips only that pair.
                var targetService = _serviceManager.GetById(pair.TargetServiceId);
                if (targetService?.ServiceId is null)
                {
                    continue;
                }

                // CanConnectTo on the source decides direction compatibility; refused pairs are
                // logged at debug level and dropped, not treated as errors.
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

                // A relation already present for the target id is not added again, so repeated
                // imports leave the list unchanged and cause no save.
                var relationAlreadyExists = sourceService.ServiceRelationsOutbound.Any(relatedService => relatedService.ServiceId == targetService.ServiceId);
                if (!relationAlreadyExists)
                {
                    sourceService.ServiceRelationsOutbound.Add(targetService);
                    changed = true;
                }
            }

            // A source with no new relation is not saved.
            if (!changed)
            {
                continue;
            }

            // A failed save is logged and the loop moves on, so one failing source does not stop
            // the other groups and is not counted.
            try
            {
                _serviceManager.Save(sourceService, correlationId);
                addedCount++;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Skipped persisting one or more BizTalk-generated service relations for source ServiceId {SourceServiceId}.", sourceService.ServiceId);
            }
        }

        return addedCount;
    }

    /// <summary>
    /// Returns BizTalk subjects that should be represented on a component diagram.
    /// </summary>
    /// <param name="topology">Normalized BizTalk topology graph.</param>
    /// <returns>Receive-location and send-port nodes in deterministic diagram order.</returns>
    public static List<BizTalkTopologyNodeDto> GetComponentDiagramSubjects(BizTalkTopologyGraphDto topology)
    {
        // Receive locations always come first, then send ports, each in the order GetOrderedNodes
        // returns.
        var receiveLocations = GetOrderedNodes(topology, "ReceiveLocation");
        var sendPorts = GetOrderedNodes(topology, "SendPort");
        // The list is pre-sized and its count set directly so both groups can be block-copied into
        // its backing span; until the copies run it holds default elements, so the two copy
        // lengths must add up to the count.
        List<BizTalkTopologyNodeDto> result = new(receiveLocations.Count + sendPorts.Count);
        CollectionsMarshal.SetCount(result, receiveLocations.Count + sendPorts.Count);
        Span<BizTalkTopologyNodeDto> resultSpan = CollectionsMarshal.AsSpan(result);
        var index = 0;

        Span<BizTalkTopologyNodeDto> receiveLocationSpan = CollectionsMarshal.AsSpan(receiveLocations);
        // Copies start at the running index, so 3 receive locations fill slots 0 to 2 and 2 send
        // ports then fill slots 3 and 4.
        receiveLocationSpan.CopyTo(resultSpan.Slice(index, receiveLocationSpan.Length));
        index += receiveLocationSpan.Length;

        Span<BizTalkTopologyNodeDto> sendPortSpan = CollectionsMarshal.AsSpan(sendPorts);
        sendPortSpan.CopyTo(resultSpan.Slice(index, sendPortSpan.Length));
        index += sendPortSpan.Length;

        return result;
    }

    /// <summary>
    /// Builds the stable C4 boundary key for the selected BizTalk subject.
    /// </summary>
    internal static string BuildComponentSubjectKey(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto subject)
    {
        // Node types with a known kind prefix and a non-empty label get an alias built from prefix
        // and label; any other node falls back to its sanitized id.
        var aliasPrefix = BizTalkArticleNodeInference.NodeKindPrefix(subject.NodeType);
        var subjectAlias = aliasPrefix is not null && !string.IsNullOrEmpty(subject.Label)
            ? BizTalkArticleNodeInference.NodeAlias(aliasPrefix, subject.Label)
            : SanitizeAlias(subject.Id);

        // The application name prefixes the alias, so the same alias in two applications yields
        // two distinct keys, such as AppA:alias and AppB:alias.
        return $"{topology.ApplicationName}:{subjectAlias}";
    }

    /// <summary>
    /// Builds the deterministic container and member plan for one BizTalk subject component view.
    /// </summary>
    /// <param name="topology">Normalized BizTalk topology graph.</param>
    /// <param name="subject">BizTalk receive-location or send-port subject.</param>
    /// <returns>Component-view boundaries and node/member records.</returns>
    public static ServiceComponentPlan BuildServiceComponentPlan(
        BizTalkTopologyGraphDto topology,
        BizTalkTopologyNodeDto subject)
    {
        // The topology index is built once per plan and shared with the builder.
        var topologyIndex = new ServiceComponentTopologyIndex(topology);
        var builder = new ServiceComponentPlanBuilder(topology, subject, topologyIndex);

        // Node type is compared case-insensitively, and every subject that is not a receive
        // location goes through the send-port path, so only subjects from
        // GetComponentDiagramSubjects fit both branches.
        if (string.Equals(subject.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase))
        {
            builder.PlanReceiveLocation();
        }
        else
        {
            builder.PlanSendPort();
        }

        // Build runs after exactly one planning pass on this builder and returns its boundaries
        // and members.
        return builder.Build();
    }
}
