/*
 * Turns BizTalk topology graphs into snapshot provenance metadata and into repository records
 * (services, systems and message types) for C4 diagram generation. Provenance comes from a list of
 * graphs, and a per-diagram payload adds the diagram subject to it and serializes the result as
 * JSON. ResolveOrCreateBizTalkServiceIdAsync drives the repository side for one node. It resolves
 * the monitoring resource, technology, component type, system, direction and name in turn. It then
 * reuses a service with the same name, updating its associations, or saves a new one. The node,
 * system and monitor-agent caches are shared instance state, and null results are cached too, so a
 * failed lookup is not retried by later calls on the same instance.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Builds the provenance shared by all diagrams of one generation run; for an empty list it
    /// yields no applications, a null environment and no runtime evidence.
    /// </summary>
    private static BizTalkSnapshotProvenance BuildSnapshotProvenance(
        IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs) {
        // Application names are de-duplicated and sorted case-insensitively, keeping the first
        // spelling seen: "Orders", "orders", "Billing" gives ["Billing", "Orders"].
        var selectedApplications = topologyGraphs
            .Select(topology => topology.ApplicationName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(applicationName => applicationName, StringComparer.OrdinalIgnoreCase)
            .ToList();
        string? environmentIdentifier = null;
        foreach (var topology in topologyGraphs)
        {
            // Only the first graph with a non-blank environment identifier counts, and later
            // graphs are not inspected; the == true comparison also covers graphs whose Properties
            // is null.
            if (topology.Properties?.TryGetValue(ProvenanceEnvironmentIdentifierPropertyKey, out var candidateEnvironmentIdentifier) == true &&
                !string.IsNullOrWhiteSpace(candidateEnvironmentIdentifier))
            {
                environmentIdentifier = candidateEnvironmentIdentifier.Trim();
                break;
            }
        }

        // The timestamp is taken at call time, and runtime evidence is reported when at least one
        // graph passes HasRuntimeEvidence.
        return new BizTalkSnapshotProvenance(
            GenerationSourceBizTalk,
            environmentIdentifier,
            selectedApplications,
            DateTimeOffset.UtcNow,
            topologyGraphs.Any(HasRuntimeEvidence));
    }

    /// <summary>
    /// Copies every provenance field and adds the diagram type (as its enum name), the subject name
    /// and key, and the topology's application and referenced-application flag, then serializes
    /// with default JsonSerializer options.
    /// </summary>
    private static string BuildSnapshotProvenancePayload(
        C4DiagramType diagramType,
        string diagramSubjectName,
        string diagramSubjectKey,
        BizTalkTopologyGraphDto topology,
        BizTalkSnapshotProvenance provenance)
    {
        var payload = new BizTalkSnapshotProvenancePayload(
            provenance.Source,
            provenance.EnvironmentIdentifier,
            provenance.SelectedApplications,
            provenance.GeneratedAtUtc,
            provenance.RuntimeEvidenceContributed,
            diagramType.ToString(),
            diagramSubjectName,
            diagramSubjectKey,
            topology.ApplicationName,
            topology.IncludesReferencedApplications);

        return JsonSerializer.Serialize(payload);
    }

    /// <summary>
    /// Returns null when repository generation is off, the node type is not eligible, no service
    /// manager exists, the name is blank, or resolution fails; otherwise it returns the id of a
    /// reused or newly saved service.
    /// </summary>
    private async Task<int?> ResolveOrCreateBizTalkServiceIdAsync(
        BizTalkTopologyNodeDto topologyNode,
        string? technologyOverride,
        bool generateGallerelRepositoryArtifacts)
    {
        if (!generateGallerelRepositoryArtifacts)
        {
            return null;
        }

        if (!ShouldCreateBizTalkServiceForNodeType(topologyNode.NodeType))
        {
            return null;
        }

        // Nodes are cached by application name, node type and id, so the same node id under
        // different applications resolves separately.
        var topologyNodeKey = BuildTopologyNodeBindingKey(topologyNode);
        // A cached null also hits here, so a node that failed once returns null without another
        // attempt.
        if (_serviceIdByTopologyNodeKey.TryGetValue(topologyNodeKey, out var cachedServiceId))
        {
            return cachedServiceId;
        }

        if (_serviceManager == null)
        {
            _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
            return null;
        }

        try
        {
            var matchedResource = TryResolveMonitoringResource(topologyNode);
            // An explicit technology override wins over the node-derived one, and the resulting
            // technology drives the component type, which is then passed on to system resolution;
            // this order is why the steps run sequentially.
            var resolvedTechnology = technologyOverride ?? BuildNodeTechnology(topologyNode);
            var resolvedComponentTypeId = await ResolveComponentTypeIdAsync(resolvedTechnology);
            var resolvedSystemId = await ResolveOrCreateSystemIdForTopologyNodeAsync(topologyNode, resolvedComponentTypeId);
            var resolvedDirection = ResolveServiceDirection(topologyNode);
            var serviceName = BuildBizTalkServiceName(topologyNode, matchedResource);
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
                return null;
            }

            // Services are matched by their composed name, so two nodes producing the same name
            // share one service record.
            var existingService = _serviceManager.GetByName(serviceName);
            if (existingService?.ServiceId.HasValue == true)
            {
                // A reused service has its resource, system, component type, technology and
                // direction brought in line with what was just resolved.
                EnsureServiceAssociations(
                    existingService,
                    matchedResource,
                    resolvedSystemId,
                    resolvedDirection,
                    resolvedTechnology,
                    resolvedComponentTypeId);

                _serviceIdByTopologyNodeKey[topologyNodeKey] = existingService.ServiceId;
                // Reused and newly created services are both recorded as generated ids for this
                // run.
                _ = _generatedServiceIds.Add(existingService.ServiceId.Value);
                return existingService.ServiceId;
            }

            // A new service falls back to the technology "BizTalk Service" when none was resolved,
            // and it links a system only when one was resolved.
            var service = _serviceManager.Save(new Service
            {
                Name = serviceName,
                Description = BuildNodeDescription(topologyNode),
                Direction = resolvedDirection,
                C4Technology = resolvedTechnology ?? "BizTalk Service",
                ComponentTypeId = resolvedComponentTypeId,
                Resources = matchedResource == null
                    ? []
                    : [matchedResource],
                System = resolvedSystemId == null
                    ? null
                    : new Gallerel.Libraries.Model.Config.System { SystemId = resolvedSystemId.Value },
            }, _generationCorrelationId);

            _serviceIdByTopologyNodeKey[topologyNodeKey] = service.ServiceId;
            _ = _generatedServiceIds.Add(service.ServiceId.Value);
            return service.ServiceId;
        }
        catch (Exception ex)
        {
            // On any failure the name is rebuilt and looked up once more; if a service with that
            // name now exists, its id is cached and returned instead of null.
            var serviceName = BuildBizTalkServiceName(topologyNode, TryResolveMonitoringResource(topologyNode));
            if (_serviceManager != null && !string.IsNullOrWhiteSpace(serviceName))
            {
                try
                {
                    var existingService = _serviceManager.GetByName(serviceName);
                    if (existingService?.ServiceId.HasValue == true)
                    {
                        _serviceIdByTopologyNodeKey[topologyNodeKey] = existingService.ServiceId;
                        _ = _generatedServiceIds.Add(existingService.ServiceId.Value);
                        return existingService.ServiceId;
                    }
                }
                catch
                {
                    // Ignore secondary lookup failures.
                }
            }

            // The warning logs the normalized node label rather than the composed service name.
            var safeTraceName = NormalizeServiceNameSegment(topologyNode.Label, "UnknownResource");
            _logger.LogWarning(ex, "Unable to resolve or create Service '{ServiceName}' for BizTalk node type '{NodeType}' ({NodeId}).", safeTraceName, topologyNode.NodeType, topologyNode.Id);
            _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
            return null;
        }
    }

    /// <summary>
    /// Reloads the service by id and merges in the resolved values, saving only when at least one
    /// field actually changed.
    /// </summary>
    private void EnsureServiceAssociations(
        Service existing,
        Resource? matchedResource,
        int? resolvedSystemId,
        Direction resolvedDirection,
        string? resolvedTechnology,
        int? resolvedComponentTypeId)
    {
        if (_serviceManager == null || existing.ServiceId == null)
        {
            return;
        }

        var service = _serviceManager.GetById(existing.ServiceId.Value);
        var updated = false;

        service.Resources ??= [];

        // A resource is added only when it has an id not already linked; a matched resource with a
        // null id is never added.
        if (matchedResource?.ResourceId != null &&
            !service.Resources.Any(resource => resource.ResourceId == matchedResource.ResourceId))
        {
            service.Resources.Add(matchedResource);
            updated = true;
        }

        // System, component type and technology overwrite stored values only when a non-null or
        // non-blank replacement is available, and technology is compared case-insensitively.
        if (resolvedSystemId != null && service.System?.SystemId != resolvedSystemId.Value)
        {
            service.System = new Gallerel.Libraries.Model.Config.System { SystemId = resolvedSystemId.Value };
            updated = true;
        }

        if (resolvedComponentTypeId != null && service.ComponentTypeId != resolvedComponentTypeId.Value)
        {
            service.ComponentTypeId = resolvedComponentTypeId.Value;
            updated = true;
        }

        if (!string.IsNullOrWhiteSpace(resolvedTechnology) &&
            !string.Equals(service.C4Technology, resolvedTechnology, StringComparison.OrdinalIgnoreCase))
        {
            service.C4Technology = resolvedTechnology;
            updated = true;
        }

        // Direction is always overwritten when it differs, including when the resolved direction
        // is Unknown.
        if (service.Direction != resolvedDirection)
        {
            service.Direction = resolvedDirection;
            updated = true;
        }

        if (updated)
        {
            _serviceManager.Save(service, _generationCorrelationId);
        }
    }

    /// <summary>
    /// An explicit direction property wins; otherwise the node type and two-way flag decide, for
    /// example a SendPort flagged IsTwoWay becomes TwoWaySend and an Orchestration without the flag
    /// becomes Receive.
    /// </summary>
    private static Direction ResolveServiceDirection(BizTalkTopologyNodeDto topologyNode)
    {
        if (TryParseServiceDirection(topologyNode.Properties, out var parsedDirection))
        {
            return parsedDirection;
        }

        var isTwoWay = IsTopologyNodeTwoWay(topologyNode.Properties);

        return topologyNode.NodeType switch
        {
            "SendPort" or "SendPortGroup" => isTwoWay ? Direction.TwoWaySend : Direction.Send,
            "ReceiveLocation" or "ReceivePort" => isTwoWay ? Direction.TwoWayReceive : Direction.Receive,
            "Orchestration" => isTwoWay ? Direction.TwoWayReceive : Direction.Receive,
            _ => Direction.Unknown,
        };
    }

    private static bool IsTopologyNodeTwoWay(IReadOnlyDictionary<string, string>? properties)
    {
        // Any one of the three keys passing IsTrue marks the node as two-way.
        return IsTrue(properties, "IsTwoWay") || IsTrue(properties, "TwoWay") || IsTrue(properties, "IsRequestResponse");
    }

    private static bool TryParseServiceDirection(IReadOnlyDictionary<string, string>? properties, out Direction direction)
    {
        direction = Direction.Unknown;

        if (properties == null)
        {
            return false;
        }

        // The first non-blank value among four direction keys, in this order, is used.
        var value = BizTalkTopologyLabelHelper.FirstNonBlank(
            properties.GetValueOrDefault("Direction"),
            properties.GetValueOrDefault("ServiceDirection"),
            properties.GetValueOrDefault("EndpointDirection"),
            properties.GetValueOrDefault("EndPointDirection"));

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Matching is on trimmed lower-case text or numeric codes, so " Outbound " gives Send and
        // "11" gives TwoWaySend.
        direction = value.Trim().ToLowerInvariant() switch
        {
            "send" or "outbound" or "1" => Direction.Send,
            "receive" or "inbound" or "0" => Direction.Receive,
            "twowaysend" or "two-way-send" or "two way send" or "11" => Direction.TwoWaySend,
            "twowayreceive" or "two-way-receive" or "two way receive" or "10" => Direction.TwoWayReceive,
            "unknown" or "-1" => Direction.Unknown,
            "none" or "-2" => Direction.None,
            _ => Direction.Unknown,
        };

        // Unknown counts as not parsed, whether it was spelled out or unrecognized, so the caller
        // falls back to node-type inference; None is accepted as a parsed value.
        return direction != Direction.Unknown;
    }

    private async Task<int?> ResolveOrCreateSystemIdForTopologyNodeAsync(BizTalkTopologyNodeDto topologyNode, int? componentTypeId = null)
    {
        var systemName = ResolveSystemBindingName(topologyNode);
        if (string.IsNullOrWhiteSpace(systemName))
        {
            return null;
        }

        // A supplied component type wins; otherwise nodes carrying an ApplicationName use "Systems
        // Integration Platform" and the rest use the node's technology.
        var bindingComponentTypeId = componentTypeId
            ?? (ShouldBindAsBizTalkApplicationSystem(topologyNode)
                ? await ResolveComponentTypeIdAsync("Systems Integration Platform")
                : await ResolveComponentTypeIdAsync(BuildNodeTechnology(topologyNode)));

        return ResolveOrCreateSystemIdByName(systemName, allowCreate: true, componentTypeId: bindingComponentTypeId);
    }

    /// <summary>
    /// The ApplicationName property wins for any node type; without it only external, application
    /// and BizTalkServer nodes get a system name, and every other type gets none.
    /// </summary>
    private static string? ResolveSystemBindingName(BizTalkTopologyNodeDto topologyNode)
    {
        var explicitApplicationName = topologyNode.Properties?.GetValueOrDefault("ApplicationName")?.Trim();
        if (!string.IsNullOrWhiteSpace(explicitApplicationName))
        {
            return explicitApplicationName;
        }

        return topologyNode.NodeType switch
        {
            "ExternalEndpoint" or "ExternalSystem" or "ReferencedApplication" or "Application" => topologyNode.Label?.Trim(),
            "BizTalkServer" => Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(
                topologyNode.Properties?.GetValueOrDefault(EnvironmentDisplayNamePropertyKey),
                topologyNode.Label),
            _ => null,
        };
    }

    private static bool ShouldBindAsBizTalkApplicationSystem(BizTalkTopologyNodeDto topologyNode)
    {
        return !string.IsNullOrWhiteSpace(topologyNode.Properties?.GetValueOrDefault("ApplicationName"));
    }

    /// <summary>
    /// Both wrappers allow creation; only the three-argument overload also passes a component type.
    /// </summary>
    private int? ResolveOrCreateSystemIdByApplicationName(string applicationName)
    {
        return ResolveOrCreateSystemIdByName(applicationName, allowCreate: true);
    }

    private int? ResolveOrCreateSystemIdByName(string systemName, bool allowCreate)
    {
        return ResolveOrCreateSystemIdByName(systemName, allowCreate, componentTypeId: null);
    }

    private int? ResolveOrCreateSystemIdByName(string systemName, bool allowCreate, int? componentTypeId)
    {
        if (_systemManager == null || string.IsNullOrWhiteSpace(systemName))
        {
            return null;
        }

        // A cache hit returns before the component type check, so a later call with a different
        // component type for the same name does not update the system.
        if (_systemIdByApplicationName.TryGetValue(systemName, out var cachedSystemId))
        {
            return cachedSystemId;
        }

        var existingSystem = _systemManager.GetByName(systemName);
        if (existingSystem?.SystemId != null)
        {
            var shouldUpdateComponentType = false;
            // An existing system is saved only when a component type was supplied and differs from
            // the stored one.
            if (componentTypeId != null && existingSystem.ComponentTypeId != componentTypeId.Value)
            {
                existingSystem.ComponentTypeId = componentTypeId.Value;
                shouldUpdateComponentType = true;
            }

            if (shouldUpdateComponentType)
            {
                _systemManager.Save(existingSystem, _generationCorrelationId);
            }

            _systemIdByApplicationName[systemName] = existingSystem.SystemId;
            return existingSystem.SystemId;
        }

        if (!allowCreate)
        {
            // Caching null here means a later call for this name returns null from the cache even
            // if it allows creation.
            _systemIdByApplicationName[systemName] = null;
            return null;
        }

        var createdSystem = _systemManager.Save(new Gallerel.Libraries.Model.Config.System
        {
            Name = systemName,
            Description = $"Auto-created from BizTalk application '{systemName}' during C4 generation.",
            C4Type = 1,
            ComponentTypeId = componentTypeId,
        }, _generationCorrelationId);

        _systemIdByApplicationName[systemName] = createdSystem.SystemId;
        return createdSystem.SystemId;
    }

    private static string BuildTopologyNodeBindingKey(BizTalkTopologyNodeDto topologyNode)
    {
        // For example, ApplicationName "Orders", type "SendPort" and id "42" give
        // "Orders|SendPort|42", and without an ApplicationName the key is "|SendPort|42".
        return FormattableString.Invariant($"{topologyNode.Properties?.GetValueOrDefault("ApplicationName")?.Trim() ?? string.Empty}|{topologyNode.NodeType}|{topologyNode.Id}");
    }

    /// <summary>
    /// Composes "environment/application/category/resource"; with environment "PROD", application
    /// "Orders", no matched resource, type SendPort and label "SP/Out", the result is
    /// "PROD/Orders/Send Port/SP-Out".
    /// </summary>
    private string BuildBizTalkServiceName(BizTalkTopologyNodeDto topologyNode, Resource? matchedResource)
    {
        // The node's own agent id is preferred over the matched resource's agent.
        var agentId = TryGetMonitoringAgentId(topologyNode) ?? matchedResource?.MonitorAgent?.MonitorAgentId;

        var environmentDisplayName = topologyNode.Properties?.GetValueOrDefault(EnvironmentDisplayNamePropertyKey)
                                 ?? (agentId == null
                                     ? null
                                     : TryGetGroupNameForMonitorAgent(agentId.Value));
        var applicationName = matchedResource?.Application?.Name
                              ?? topologyNode.Properties?.GetValueOrDefault("ApplicationName");
        var categoryName = matchedResource?.Category?.Name ?? ResolveExpectedCategoryName(topologyNode.NodeType);
        var resourceName = matchedResource?.Name ?? topologyNode.Label;

        // A blank environment falls back to the application name, then the label, then the BizTalk
        // source name.
        if (string.IsNullOrWhiteSpace(environmentDisplayName))
        {
            environmentDisplayName = applicationName ?? topologyNode.Label ?? GenerationSourceBizTalk;
        }

        var safeEnvironmentDisplayName = NormalizeServiceNameSegment(environmentDisplayName, GenerationSourceBizTalk);
        var safeApplicationName = NormalizeServiceNameSegment(applicationName, "UnknownApplication");
        var safeCategoryName = NormalizeServiceNameSegment(categoryName, "UnknownCategory");
        var safeResourceName = NormalizeServiceNameSegment(resourceName, "UnknownResource");

        return $"{safeEnvironmentDisplayName}/{safeApplicationName}/{safeCategoryName}/{safeResourceName}";
    }

    /// <summary>
    /// Finds the group name for a monitor agent by scanning up to 500 of its resources for the
    /// first one in category "Group"; a null result is cached as well, while ids of zero or below
    /// return null uncached.
    /// </summary>
    private string? TryGetGroupNameForMonitorAgent(int monitorAgentId)
    {
        if (_resourceManager == null || monitorAgentId <= 0)
        {
            return null;
        }

        if (_groupNameByMonitorAgentId.TryGetValue(monitorAgentId, out var cachedGroupName))
        {
            return cachedGroupName;
        }

        var groupResource = _resourceManager
            .GetAll(
                withoutMonitorStatus: false,
                numberOfRows: 500,
                currentPage: 1,
                globalFilterText: string.Empty,
                statuses: null,
                monitorAgentIds: [monitorAgentId],
                monitorGroups: null,
                monitorPresentations: null,
                autoHealingStates: null,
                customMetaDataKeyValues: null,
                expectedConnectivityIntervals: null,
                applicationNames: null,
                environmentLabels: null,
                categoryIds: null,
                sortOrder: "",
                onlyCount: false)
            .FirstOrDefault(resource => string.Equals(resource.Category?.Name, "Group", StringComparison.OrdinalIgnoreCase));

        // The group resource's application name is preferred, and its own name is used only when
        // that is blank.
        var resolvedGroupName = groupResource?.Application?.Name;
        if (string.IsNullOrWhiteSpace(resolvedGroupName))
        {
            resolvedGroupName = groupResource?.Name;
        }

        _groupNameByMonitorAgentId[monitorAgentId] = resolvedGroupName;
        return resolvedGroupName;
    }

    /// <summary>
    /// Category names for unmatched nodes; any other type yields empty text, which later normalizes
    /// to "UnknownCategory".
    /// </summary>
    private static string ResolveExpectedCategoryName(string nodeType)
    {
        return nodeType switch
        {
            "ReceiveLocation" => "Receive Location",
            "SendPort" => "Send Port",
            "SendPortGroup" => "Send Port Group",
            "Orchestration" => "Orchestration",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Blank input gives the fallback; otherwise slashes become hyphens, so every segment stays one
    /// part of the slash-separated service name.
    /// </summary>
    private static string NormalizeServiceNameSegment(string value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        return value.Trim().Replace('/', '-');
    }

    /// <summary>
    /// Only these four node types, matched case-insensitively, are eligible to get a service.
    /// </summary>
    private static bool ShouldCreateBizTalkServiceForNodeType(string nodeType)
    {
        return string.Equals(nodeType, "Orchestration", StringComparison.OrdinalIgnoreCase)
               || string.Equals(nodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)
               || string.Equals(nodeType, "SendPort", StringComparison.OrdinalIgnoreCase)
               || string.Equals(nodeType, "SendPortGroup", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An existing message type is returned even when generation is off, but a new one is created
    /// only when repository generation is enabled; no result is cached.
    /// </summary>
    private int? ResolveOrCreateMessageTypeId(BizTalkTopologyNodeDto topologyNode, bool generateGallerelRepositoryArtifacts)
    {
        if (_messageTypeManager == null)
        {
            return null;
        }

        var messageType = topologyNode.Properties?.GetValueOrDefault("MessageType");
        if (string.IsNullOrWhiteSpace(messageType))
        {
            return null;
        }

        var existingType = _messageTypeManager.GetByName(messageType);
        if (existingType?.MessageTypeId != null)
        {
            return existingType.MessageTypeId;
        }

        if (!generateGallerelRepositoryArtifacts)
        {
            return null;
        }

        var createdType = _messageTypeManager.CreateIfNotExists(messageType, _generationCorrelationId);
        return createdType?.MessageTypeId;
    }
}
