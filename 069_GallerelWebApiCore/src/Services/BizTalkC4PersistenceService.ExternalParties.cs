/*
 * Finds or creates the catalogue Service for an external party node in one direction, and caches
 * the result per party key and direction, failures included. The flow is: check the cache, then
 * resolve the party's system id, then build a slash-joined name from the environment display name,
 * environment name, transport and party label. An existing Service with that name is reused only
 * if its database row still exists; otherwise a new one is saved. Every id returned after the
 * system is resolved is also added to _generatedServiceIds. The file also declares private enums
 * and a public role enum.
 */
#nullable enable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
    {
        /// <summary>
        /// Returns null when there is no service manager, when no system resolves, or when lookup
        /// or save throws. All of these except the first are cached, so repeat calls for the same
        /// key and direction return at once.
        /// </summary>
        async Task<int?> ResolveExternalPartyServiceIdAsync(BizTalkTopologyNodeDto partyNode, Direction direction)
        {
            if (_serviceManager is null)
            {
                return null;
            }

            // The key falls back to the node id when the ExternalParty.Key property is missing.
            // For example, key "P1" with Sender gives "P1|Sender", so one party gets a separate
            // entry for each direction.
            var cacheKey = string.Create(CultureInfo.InvariantCulture, $"{partyNode.Properties?.GetValueOrDefault("BizTalk.ExternalParty.Key") ?? partyNode.Id}|{direction}");
            if (_externalPartyServiceIdByKey.TryGetValue(cacheKey, out var cachedId))
            {
                return cachedId;
            }

            var environmentId = await ResolveExternalPartySystemIdAsync(partyNode);
            if (environmentId is null)
            {
                // Caching null means a later call for this key returns null without resolving the
                // system again.
                _externalPartyServiceIdByKey[cacheKey] = null;
                return null;
            }

            var environmentName = _systemManager?.GetById(environmentId.Value)?.Name;
            var environmentDisplayName = partyNode.Properties?.GetValueOrDefault(EnvironmentDisplayNamePropertyKey);
            // When the node has no display name property, the group name of the node's monitoring
            // agent is used, if an agent id is found.
            if (string.IsNullOrWhiteSpace(environmentDisplayName))
            {
                var agentId = TryGetMonitoringAgentId(partyNode);
                environmentDisplayName = agentId.HasValue ? TryGetGroupNameForMonitorAgent(agentId.Value) : null;
            }

            var transportType = NormalizeServiceNameSegment(partyNode.Properties?.GetValueOrDefault("TransportType"), "endpoint");
            // The short name is tried first, then the node label. Slashes and backslashes in the
            // label become spaces because they would otherwise add extra segments to the
            // slash-joined Service name.
            var partyLabel = Gallerel.Libraries.Core.BizTalkTopologyLabelHelper.FirstNonBlank(new[]
            {
                partyNode.Properties?.GetValueOrDefault("BizTalk.ExternalParty.ShortName"),
                partyNode.Label?.Replace('\\', ' ').Replace('/', ' '),
                "External party"
            });
            var directionLabel = direction == Gallerel.Libraries.Model.Config.Direction.Send ? "sends to BizTalk" : "receives from BizTalk";

            // Four segments joined with '/' produce names such as "Prod/EnvA/External file/Acme
            // (sends to BizTalk)". The whole string is the lookup key for an existing Service.
            var serviceName = string.Join('/', new[]
            {
                NormalizeServiceNameSegment(environmentDisplayName, GenerationSourceBizTalk),
                NormalizeServiceNameSegment(environmentName, "External"),
                $"External {transportType}",
                $"{NormalizeServiceNameSegment(partyLabel, "External party")} ({directionLabel})"
            });

            try
            {
                var existingService = _serviceManager.GetByName(serviceName);
                var existingServiceId = existingService?.ServiceId;
                if (existingServiceId is not null && !ServiceRowExists(existingServiceId.Value))
                {
                    // The manager's cache can still hold a Service that no longer exists in the database,
                    // so never hand back a dangling id.
                    _logger.LogInformation("External party Service '{ServiceName}' ({ServiceId}) is cached but no longer exists; creating it again.", serviceName, existingService!.ServiceId);
                    existingService = null;
                }

                // A reused id is recorded in _generatedServiceIds just as a newly saved one is.
                if (existingService?.ServiceId is not null)
                {
                    _externalPartyServiceIdByKey[cacheKey] = existingService!.ServiceId;
                    _generatedServiceIds.Add(existingService.ServiceId.Value);
                    return existingService.ServiceId;
                }

                // When technology is null, C4Technology becomes "External", while
                // ResolveComponentTypeIdAsync still receives the null.
                var technology = BuildNodeTechnology(partyNode);
                var service = new Gallerel.Libraries.Model.Config.Service
                {
                    Name = serviceName,
                    Description = direction == Gallerel.Libraries.Model.Config.Direction.Send
                        ? $"External party '{partyNode.Label}' sends messages to BizTalk ({partyNode.Description})."
                        : $"External party '{partyNode.Label}' receives messages from BizTalk ({partyNode.Description}).",
                    Direction = direction,
                    C4Technology = technology ?? "External",
                    ComponentTypeId = await ResolveComponentTypeIdAsync(technology),
                    Resources = [],
                    System = new Gallerel.Libraries.Model.Config.System { SystemId = environmentId.Value }
                };
                var savedService = _serviceManager.Save(service, _generationCorrelationId);
                _externalPartyServiceIdByKey[cacheKey] = savedService.ServiceId;
                _generatedServiceIds.Add(savedService.ServiceId.Value);
                return savedService.ServiceId;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unable to resolve or create the external party Service '{ServiceName}'.", serviceName);
                // Failures are cached as null, so the same key and direction are not retried.
                _externalPartyServiceIdByKey[cacheKey] = null;
                return null;
            }
        }

        /// <summary>
        /// Unknown is 0, so a default-initialised value reads as an unknown direction.
        /// </summary>
        private enum BizTalkExternalEndpointDirection
        {
            Unknown = 0,
            Inbound = 1,
            Outbound = 2,
            Bidirectional = 3
        }

        private enum ContextLayoutLane
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        private enum FilterCriterionKind
        {
            Name = 0,
            Type = 1
        }

        private enum FilterSourceKind
        {
            ReceivePort = 0,
            Orchestration = 1
        }

        public enum ServiceComponentRole
        {
            Neighbour = 0,
            Address = 1,
            Pipeline = 2,
            PipelineStage = 3,
            Map = 4,
            Filter = 5
        }
    }
}
