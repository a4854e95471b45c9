/*
 * Persists a BizTalk topology as repository services and systems during C4 generation, and builds
 * the JSON provenance record stored with a snapshot. For each node that warrants a service,
 * ResolveOrCreateBizTalkServiceIdAsync resolves the matching monitoring resource, the technology
 * and component type, the owning system and the direction. It then either reuses a service with
 * the same name, topping up its associations, or saves a new one. Outcomes are memoised per node
 * key and per system name in dictionaries shared across calls, so each node and each name is
 * resolved at most once per run. Every save carries the same generation correlation id. The extern
 * alias lets the repository System type be named without clashing with the System namespace.
 */
extern alias GallerelCore;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Combines the generation provenance with the diagram's type and subject and the topology's
    /// application scope; the diagram type is stored by its enum name rather than its number.
    /// </summary>
    private static string BuildSnapshotProvenancePayload(
        C4DiagramType diagramType,
        string? diagramSubjectName,
        string? diagramSubjectKey,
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
            topology.IncludesReferencedApplications,
            CollectExternalPartyGroundings(topology));

        // No serializer options are passed, so the default System.Text.Json settings decide naming
        // and formatting.
        return JsonSerializer.Serialize(payload);
    }

    /// <summary>
    /// Gathers the grounding mode recorded per configured external party, in deterministic order.
    /// </summary>
    private static List<BizTalkExternalPartyGroundingProvenance> CollectExternalPartyGroundings(BizTalkTopologyGraphDto topology)
    {
        List<BizTalkExternalPartyGroundingProvenance> groundings = [];

        // Only nodes typed "ExternalEndpoint" (case-insensitive) count; other node types never
        // appear in the grounding list.
        foreach (BizTalkTopologyNodeDto externalParty in topology.Nodes.Where(node => string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase)))
        {
            string? partyKey = externalParty.Properties?.GetValueOrDefault("BizTalk.ExternalParty.Key");
            // A party without a key is skipped entirely, because the key is what identifies and
            // orders each entry.
            if (string.IsNullOrWhiteSpace(partyKey))
            {
                continue;
            }

            // A missing mode falls back to the unbound constant, so every keyed party is still
            // recorded even if it was never grounded.
            string mode = externalParty.Properties?.GetValueOrDefault(ExternalPartyGroundingModePropertyKey) ?? ExternalPartyGroundingModeUnbound;

            string? systemIdValue = externalParty.Properties?.GetValueOrDefault(ExternalPartyGroundingSystemIdPropertyKey);
            // Only a positive integer parsed with the invariant culture is kept; "42" gives 42,
            // while "0", "-3", "abc" or a missing value give null.
            int? systemId = int.TryParse(systemIdValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedSystemId) && parsedSystemId > 0
                ? parsedSystemId
                : null;

            string? systemName = externalParty.Properties?.GetValueOrDefault(ExternalPartyGroundingSystemNamePropertyKey);

            groundings.Add(new BizTalkExternalPartyGroundingProvenance(
                partyKey,
                externalParty.Label ?? string.Empty,
                mode,
                systemId,
                string.IsNullOrWhiteSpace(systemName) ? null : systemName));
        }

        // Sorting by key, ignoring case, makes the same topology always produce the same JSON;
        // OrderBy is stable, so keys differing only in case keep their node order.
        return groundings
            .OrderBy(grounding => grounding.PartyKey, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Returns null when artifact generation is off, when the node type gets no service, or on any
    /// failure; every outcome, including null, is cached under the node key so the node is not
    /// retried within this run.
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

        string topologyNodeKey = BuildTopologyNodeBindingKey(topologyNode);
        // The cache stores nulls too, so an earlier failure for this node is returned as a hit
        // here.
        if (_serviceIdByTopologyNodeKey.TryGetValue(topologyNodeKey, out int? existingServiceId))
        {
            return existingServiceId;
        }

        if (_serviceManager == null)
        {
            _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
            return null;
        }

        try
        {
            // The resource is looked up first because the service name can be built from the
            // matched resource.
            Resource? matchedResource = TryResolveMonitoringResource(topologyNode);

            // An explicit technology override wins; otherwise the technology is derived from the
            // node.
            string? resolvedTechnology = technologyOverride ?? BuildNodeTechnology(topologyNode);
            int? resolvedComponentTypeId = await ResolveComponentTypeIdAsync(resolvedTechnology);

            int? serviceSystemId = await ResolveOrCreateSystemIdForTopologyNodeAsync(topologyNode, resolvedComponentTypeId);
            Direction resolvedDirection = ResolveServiceDirection(topologyNode);
            string serviceName = BuildBizTalkServiceName(topologyNode, matchedResource);

            if (string.IsNullOrWhiteSpace(serviceName))
            {
                _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
                return null;
            }

            Service? existing = _serviceManager.GetByName(serviceName);
            // A name match whose id no longer has a row is treated as absent, so a fresh service
            // is saved under the same name.
            if (existing?.ServiceId is int existingServiceIdValue && !ServiceRowExists(existingServiceIdValue))
            {
                _logger.LogInformation(
                    "Service '{ServiceName}' ({ServiceId}) is cached but no longer exists; creating it again.",
                    serviceName,
                    existing.ServiceId);
                existing = null;
            }

            // Reuse path: associations are brought up to date first, then the id is cached and
            // added to the generated set so it counts as produced by this run.
            if (existing?.ServiceId is int reusableServiceId)
            {
                EnsureServiceAssociations(existing, matchedResource, serviceSystemId, resolvedDirection, resolvedTechnology, resolvedComponentTypeId);
                _serviceIdByTopologyNodeKey[topologyNodeKey] = existing.ServiceId;
                _generatedServiceIds.Add(reusableServiceId);
                return existing.ServiceId;
            }

            // A new service defaults its technology to "BizTalk Service", references its system by
            // id only through a stub object, and holds the matched resource or an empty list.
            Service createdService = _serviceManager.Save(new Service
            {
                Name = serviceName,
                Description = BuildNodeDescription(topologyNode),
                Direction = resolvedDirection,
                C4Technology = resolvedTechnology ?? "BizTalk Service",
                ComponentTypeId = resolvedComponentTypeId,
                Resources = matchedResource != null ? [matchedResource] : [],
                System = serviceSystemId.HasValue ? new GallerelCore::Gallerel.Libraries.Model.Config.System { SystemId = serviceSystemId.Value } : null,
            }, _generationCorrelationId);

            _serviceIdByTopologyNodeKey[topologyNodeKey] = createdService.ServiceId;
            _generatedServiceIds.Add(createdService.ServiceId.Value);
            return createdService.ServiceId;
        }
        catch (Exception exception)
        {
            // The name is rebuilt here because the exception may have been thrown before
            // serviceName was assigned; a service found by that name is still reused even though
            // resolving or updating it failed.
            Resource? matchedResourceForRetry = TryResolveMonitoringResource(topologyNode);
            string attemptedServiceName = BuildBizTalkServiceName(topologyNode, matchedResourceForRetry);

            if (_serviceManager != null && !string.IsNullOrWhiteSpace(attemptedServiceName))
            {
                try
                {
                    Service? existing = _serviceManager.GetByName(attemptedServiceName);

                    if (existing?.ServiceId is int reusedServiceId)
                    {
                        _logger.LogWarning(
                            exception,
                            "Service '{ServiceName}' ({ServiceId}) is reused, but resolving or updating it failed.",
                            attemptedServiceName,
                            existing.ServiceId);

                        _serviceIdByTopologyNodeKey[topologyNodeKey] = existing.ServiceId;
                        _generatedServiceIds.Add(reusedServiceId);
                        return existing.ServiceId;
                    }
                }
                catch
                {
                    // Fall through to warning log and null outcome.
                }
            }

            // The logged name is the normalised node label with an "UnknownResource" fallback, not
            // the computed service name.
            string serviceNameSegment = NormalizeServiceNameSegment(topologyNode.Label, "UnknownResource");
            _logger.LogWarning(exception, "Unable to resolve or create Service '{ServiceName}' for BizTalk node type '{NodeType}' ({NodeId}).", serviceNameSegment, topologyNode.NodeType, topologyNode.Id);
            // Caching null stops later lookups for this node in the same run from repeating the
            // failing work.
            _serviceIdByTopologyNodeKey[topologyNodeKey] = null;
            return null;
        }
    }

    /// <summary>
    /// Works on a freshly loaded copy rather than the passed instance and only adds or replaces
    /// values: a resource is added if missing, and the system, component type and technology are
    /// replaced only when a resolved value exists and differs. Nothing is removed.
    /// </summary>
    private void EnsureServiceAssociations(Service existing, Resource? matchedResource, int? resolvedSystemId, Direction resolvedDirection, string? resolvedTechnology, int? resolvedComponentTypeId)
    {
        if (_serviceManager == null || existing.ServiceId == null)
        {
            return;
        }

        Service? persisted = LoadServiceForUpdate(existing.ServiceId.Value);
        if (persisted == null)
        {
            return;
        }

        bool changed = false;

        persisted.Resources ??= new List<Resource>();

        // Resources are matched by ResourceId, so a matched resource without an id is never
        // attached.
        if (matchedResource?.ResourceId != null
            && !persisted.Resources.Any(resource => resource.ResourceId == matchedResource.ResourceId))
        {
            persisted.Resources.Add(matchedResource);
            changed = true;
        }

        // The system is replaced when it differs, which includes a persisted service that has no
        // system yet.
        if (resolvedSystemId.HasValue && persisted.System?.SystemId != resolvedSystemId.Value)
        {
            persisted.System = new GallerelCore::Gallerel.Libraries.Model.Config.System { SystemId = resolvedSystemId.Value };
            changed = true;
        }

        if (resolvedComponentTypeId.HasValue && persisted.ComponentTypeId != resolvedComponentTypeId.Value)
        {
            persisted.ComponentTypeId = resolvedComponentTypeId.Value;
            changed = true;
        }

        // The case-insensitive comparison means a technology that differs only in casing does not
        // trigger a save.
        if (!string.IsNullOrWhiteSpace(resolvedTechnology) && !string.Equals(persisted.C4Technology, resolvedTechnology, StringComparison.OrdinalIgnoreCase))
        {
            persisted.C4Technology = resolvedTechnology;
            changed = true;
        }

        if (persisted.Direction != resolvedDirection)
        {
            // The direction changes only if doing so leaves existing relations with the same
            // meaning; otherwise the persisted direction stays and a warning is logged.
            if (WouldReinterpretRelations(persisted, resolvedDirection))
            {
                _logger.LogWarning(
                    "Service '{ServiceName}' ({ServiceId}) keeps its direction {Direction}: it has relations, and the BizTalk direction {ResolvedDirection} would change what they mean.",
                    persisted.Name,
                    persisted.ServiceId,
                    persisted.Direction,
                    resolvedDirection);
            }
            else
            {
                persisted.Direction = resolvedDirection;
                changed = true;
            }
        }

        // At most one save happens, and only when at least one field actually changed.
        if (!changed)
        {
            return;
        }

        try
        {
            _serviceManager.Save(persisted, _generationCorrelationId);
        }
        catch (Exception exception)
        {
            // A failed save invalidates the manager's cache and is logged rather than thrown, so
            // the caller still goes on using the existing service id.
            _serviceManager.InvalidateCache();
            _logger.LogWarning(
                exception,
                "Service '{ServiceName}' ({ServiceId}) could not be updated from BizTalk and is used as it is.",
                persisted.Name,
                persisted.ServiceId);
        }
    }

    /// <summary>
    /// Loads the persisted Service with its integrations and relations.
    /// </summary>
    private Service? LoadServiceForUpdate(int serviceId)
    {
        Service? service = _serviceManager?.GetById(serviceId);
        // Returns null when there is no manager or the row has no id.
        if (service?.ServiceId == null)
        {
            return null;
        }

        // Integrations are loaded only when not already present, but both relation lists are
        // always reloaded, each passing the service's own side flag.
        service.Integrations ??= _integrationManager?.GetAllByServiceId(serviceId)?.ToList() ?? [];
        service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem) ?? [];
        service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem) ?? [];

        return service;
    }

    /// <summary>
    /// Whether applying the resolved direction would move the Service to the other inbound/outbound side
    /// while relations are already persisted for it on either side.
    /// </summary>
    private bool WouldReinterpretRelations(Service persisted, Direction resolvedDirection)
    {
        // A throwaway Service carries the resolved direction so the same IsInboundWithinSystem
        // rule classifies both values; if both land on the same side, no relation can be
        // reinterpreted and no query is made.
        Service incoming = new Service { Direction = resolvedDirection };
        if (persisted.IsInboundWithinSystem == incoming.IsInboundWithinSystem)
        {
            return false;
        }

        // The two probes share the service id but sit on opposite sides, and each is queried with
        // both flag values, so relations stored under either reading are found. A null result
        // counts as none, and any nonzero count returns true.
        Service[] sideProbes =
        [
            new Service { ServiceId = persisted.ServiceId, Direction = Direction.ReceiveSystem },
            new Service { ServiceId = persisted.ServiceId, Direction = Direction.SendSystem },
        ];

        return sideProbes.Any(probe =>
            _serviceManager.GetAllServiceRelations(probe, false)?.Count > 0
            || _serviceManager.GetAllServiceRelations(probe, true)?.Count > 0);
    }

    private static Direction ResolveServiceDirection(BizTalkTopologyNodeDto topologyNode)
    {
        // An explicit direction property always takes precedence over inference from the node
        // type.
        if (TryParseServiceDirection(topologyNode.Properties, out Direction explicitDirection))
        {
            return explicitDirection;
        }

        bool isTwoWay = IsTopologyNodeTwoWay(topologyNode.Properties);

        // For example, a SendPort whose IsTwoWay holds gives TwoWaySend, and a plain ReceivePort
        // gives ReceiveSystem; orchestrations are treated like receive nodes, and unlisted node
        // types give Unknown.
        return topologyNode.NodeType switch
        {
            "SendPort" or "SendPortGroup" => isTwoWay ? Direction.TwoWaySend : Direction.SendSystem,
            "ReceiveLocation" or "ReceivePort" => isTwoWay ? Direction.TwoWayReceive : Direction.ReceiveSystem,
            "Orchestration" => isTwoWay ? Direction.TwoWayReceive : Direction.ReceiveSystem,
            _ => Direction.Unknown
        };
    }

    private static bool IsTopologyNodeTwoWay(IReadOnlyDictionary<string, string>? properties)
    {
        // Any one of the three flags is enough to make the node two-way.
        return IsTrue(properties, "IsTwoWay") || IsTrue(properties, "TwoWay") || IsTrue(properties, "IsRequestResponse");
    }

    private static bool TryParseServiceDirection(
        IReadOnlyDictionary<string, string>? properties,
        out Direction direction)
    {
        direction = Direction.Unknown;

        if (properties == null)
        {
            return false;
        }

        // The first non-blank value among the four keys is used, checked in this order.
        string? value = BizTalkTopologyLabelHelper.FirstNonBlank(
            properties.GetValueOrDefault("Direction"),
            properties.GetValueOrDefault("ServiceDirection"),
            properties.GetValueOrDefault("EndpointDirection"),
            properties.GetValueOrDefault("EndPointDirection"));

        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Trimming and lowercasing make "  Outbound " map to SendSystem; the numeric strings are
        // accepted as aliases alongside the words.
        string normalized = value.Trim().ToLowerInvariant();

        direction = normalized switch
        {
            "send" or "outbound" or "1" => Direction.SendSystem,
            "receive" or "inbound" or "0" => Direction.ReceiveSystem,
            "twowaysend" or "two-way-send" or "two way send" or "11" => Direction.TwoWaySend,
            "twowayreceive" or "two-way-receive" or "two way receive" or "10" => Direction.TwoWayReceive,
            "unknown" or "-1" => Direction.Unknown,
            "none" or "-2" => Direction.None,
            _ => Direction.Unknown
        };

        // Both "unknown" and unrecognised text return false so the caller falls back to node-type
        // inference, while "none" returns true with Direction.None.
        return direction != Direction.Unknown;
    }

    private async Task<int?> ResolveOrCreateSystemIdForTopologyNodeAsync(BizTalkTopologyNodeDto topologyNode, int? componentTypeId = null)
    {
        // Without a binding name there is no system, and the service is saved without one.
        string? systemName = ResolveSystemBindingName(topologyNode);
        if (string.IsNullOrWhiteSpace(systemName))
        {
            return null;
        }

        // Application-bound nodes always get the "Systems Integration Platform" component type,
        // ignoring the passed id; other nodes use the passed id, or else resolve one from the
        // node's technology.
        int? resolvedComponentTypeId = ShouldBindAsBizTalkApplicationSystem(topologyNode)
            ? await ResolveComponentTypeIdAsync("Systems Integration Platform")
            : componentTypeId ?? await ResolveComponentTypeIdAsync(BuildNodeTechnology(topologyNode));

        return ResolveOrCreateSystemIdByName(systemName, allowCreate: true, componentTypeId: resolvedComponentTypeId);
    }

    private static string? ResolveSystemBindingName(BizTalkTopologyNodeDto topologyNode)
    {
        // An ApplicationName property takes precedence over the node type; BizTalkServer nodes
        // fall back from the environment display name to the label.
        string? applicationName = topologyNode.Properties?.GetValueOrDefault("ApplicationName")?.Trim();
        if (!string.IsNullOrWhiteSpace(applicationName))
        {
            return applicationName;
        }

        return topologyNode.NodeType switch
        {
            "ExternalSystem" or "ReferencedApplication" or "Application" => topologyNode.Label?.Trim(),
            "BizTalkServer" => BizTalkTopologyLabelHelper.FirstNonBlank(
                topologyNode.Properties?.GetValueOrDefault(EnvironmentDisplayNamePropertyKey),
                topologyNode.Label),
            _ => null
        };
    }

    private static bool ShouldBindAsBizTalkApplicationSystem(BizTalkTopologyNodeDto topologyNode)
    {
        // Matches the nodes that ResolveSystemBindingName binds by application name or as an
        // application node.
        return !string.IsNullOrWhiteSpace(topologyNode.Properties?.GetValueOrDefault("ApplicationName"))
            || string.Equals(topologyNode.NodeType, "Application", StringComparison.OrdinalIgnoreCase)
            || string.Equals(topologyNode.NodeType, "ReferencedApplication", StringComparison.OrdinalIgnoreCase);
    }

    private int? ResolveOrCreateSystemIdByApplicationName(string? applicationName)
    {
        return ResolveOrCreateSystemIdByName(applicationName, allowCreate: true);
    }

    private int? ResolveOrCreateSystemIdByName(string? systemName, bool allowCreate)
    {
        return ResolveOrCreateSystemIdByName(systemName, allowCreate, componentTypeId: null);
    }

    private int? ResolveOrCreateSystemIdByName(string? systemName, bool allowCreate, int? componentTypeId)
    {
        if (_systemManager == null || string.IsNullOrWhiteSpace(systemName))
        {
            return null;
        }

        // The cache is checked before the store, and it holds nulls too: a null cached by a
        // non-creating lookup is returned even when a later call for the same name allows
        // creation.
        if (_systemIdByApplicationName.TryGetValue(systemName, out int? cachedSystemId))
        {
            return cachedSystemId;
        }

        var existing = _systemManager.GetByName(systemName);
        if (existing?.SystemId is int existingSystemId)
        {
            // A component type is filled in only when the existing system has none, so a value
            // that is already set is never overwritten.
            if (componentTypeId.HasValue && existing.ComponentTypeId == null)
            {
                existing.ComponentTypeId = componentTypeId.Value;
                _systemManager.Save(existing, _generationCorrelationId);
            }

            _systemIdByApplicationName[systemName] = existingSystemId;
            return existingSystemId;
        }

        if (!allowCreate)
        {
            _systemIdByApplicationName[systemName] = null;
            return null;
        }

        // A missing system is created with a description recording its origin, and it is cached so
        // later nodes naming the same system reuse its id.
        var createdSystem = _systemManager.Save(new GallerelCore::Gallerel.Libraries.Model.Config.System
        {
            Name = systemName,
            Description = $"Auto-created from BizTalk application '{systemName}' during C4 generation.",
            C4Type = 1,
            ComponentTypeId = componentTypeId
        }, _generationCorrelationId);

        _systemIdByApplicationName[systemName] = createdSystem.SystemId;
        return createdSystem.SystemId;
    }

    private async Task EnsureExternalPartyServicesAsync(BizTalkTopologyNodeDto partyNode)
    {
        // The comparison ignores case: an "Inbound" party gets a SendSystem service, an "Outbound"
        // party gets a ReceiveSystem service, "Both" gets one of each, and any other value gets
        // none.
        string direction = partyNode.Properties?.GetValueOrDefault("Direction") ?? string.Empty;

        if (direction.Equals("Inbound", StringComparison.OrdinalIgnoreCase)
            || direction.Equals("Both", StringComparison.OrdinalIgnoreCase))
        {
            await ResolveExternalPartyServiceIdAsync(partyNode, Direction.SendSystem);
        }

        if (direction.Equals("Outbound", StringComparison.OrdinalIgnoreCase)
            || direction.Equals("Both", StringComparison.OrdinalIgnoreCase))
        {
            await ResolveExternalPartyServiceIdAsync(partyNode, Direction.ReceiveSystem);
        }
    }
}
