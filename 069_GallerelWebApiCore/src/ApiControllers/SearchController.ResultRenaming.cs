/*
 * Enriches one flow-search result event with its log status code, endpoint, message type and the
 * services, integrations, systems and contracts reached through its transport contracts. Along the
 * way it copies artifact-renaming settings from the matching log view summaries onto those
 * objects. The four dictionaries are caches owned by the caller and shared across calls, so an id
 * or message-type/endpoint pair already cached is not fetched from its manager again. Each of the
 * four stages has its own try/catch, so a failure is logged and the remaining stages still run.
 * The endpoint and message-type stages can rewrite the event's ids to 0, which changes the key
 * used by the transport-contract stage.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class SearchController : ControllerBase
{
    /// <summary>
    /// Works by mutating e in place and adding to the caches; nothing is returned, and logView's
    /// summary collections must be non-null for the lookups below.
    /// </summary>
    private void PopulateRepositoryAndArtifactRename(LogView logView, Libraries.Model.Api.v4.FlowSearchResult.FlowSearchResultEvent e, Dictionary<string, List<TransportContract>> transportContracts, Dictionary<int, EndPoint> endPoints, Dictionary<int, MessageType> messageTypes, Dictionary<long, LogAgent> logAgentSources)
    {
        try
        {
            // A cached null marks an agent source that was missing or had no active status codes,
            // so the event keeps its existing status code.
            if (logAgentSources.ContainsKey(e.AgentSourceId))
            {
                if (logAgentSources[e.AgentSourceId] != null)
                {
                    // Find in log agent source
                    e.LogStatusCode = logAgentSources[e.AgentSourceId].LogStatusCodes.SingleOrDefault(lsc => lsc.IsDeleted == false && lsc.LogStatus == e.LogStatusId);
                }
            }
            else
            {
                // Fetch all log status codes for the log agent source
                
                var logAgentSource = _logAgentManager.GetByLogAgentValueId(e.AgentSourceId);

                if (logAgentSource != null)
                {
                    // Only a source with at least one non-deleted status code is used; otherwise
                    // the event keeps its current code.
                    if (logAgentSource.LogStatusCodes.Count(lsc => lsc.IsDeleted == false) > 0)
                    {
                        // Replace log status code with the one from the log agent source
                        e.LogStatusCode = logAgentSource.LogStatusCodes.SingleOrDefault(lsc => lsc.IsDeleted == false && lsc.LogStatus == e.LogStatusId);
                    }
                    else
                    {
                        // Remember no log agent source if it has no log status codes
                        logAgentSource = null;
                    }
                }

                // The result is cached even when null, so a later event with the same agent source
                // id skips the manager call.
                logAgentSources.Add(e.AgentSourceId, logAgentSource);
            }
        }
        catch (Exception ex)
        {
            // A failure here leaves the status code as it was and does not stop the endpoint
            // stage.
            _logger.LogError(ex, $"PopulateRepositoryAndArtifactRename: Could not set Log Agent {e.AgentSourceId}");
        }

        try
        {
            if (endPoints.ContainsKey(e.EndpointId))
            {
                e.EndPoint = endPoints[e.EndpointId];
            }
            else
            {
                var endPoint = _endPointManager.GetById(e.EndpointId);

                if (endPoint != null)
                {
                    // These collections are cleared so the endpoint attached to the event, which
                    // the cache shares with later events, carries none of them.
                    endPoint.Services = null;
                    endPoint.CustomMetaDatas = null;
                    endPoint.CustomFields = null;

                    // Without a matching summary the endpoint keeps whatever ArtifactRenaming the
                    // manager returned.
                    var endPointSummary = logView.EndPoints.SingleOrDefault(ep => ep.EndPointId.Value == e.EndpointId);

                    if (endPointSummary != null)
                    {
                        endPoint.ArtifactRenaming = endPointSummary.ArtifactRenaming;
                    }

                    e.EndPoint = endPoint;
                    // Cached under the endpoint's own id, so later events with that id take the
                    // branch above.
                    endPoints.Add(endPoint.EndPointId.Value, endPoint);

                }
                else
                {
                    _logger.LogWarning("PopulateRepositoryAndArtifactRename: Missing End Point with id {0}", e.EndpointId);
                    // A missing endpoint is replaced by the one with id 0 and nothing is cached,
                    // so each event with the same missing id repeats both lookups; the rewritten
                    // id also feeds the transport-contract key below.
                    e.EndpointId = 0;
                    e.EndPoint = _endPointManager.GetById(e.EndpointId);
                }

            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"PopulateRepositoryAndArtifactRename: Could not set End Point {e.EndpointId}");
        }

        try
        {
            if (messageTypes.ContainsKey(e.MessageTypeId))
            {
                e.MessageType = messageTypes[e.MessageTypeId];
            }
            else
            {
                var messageType = _messageTypeManager.GetById(e.MessageTypeId).CacheSafeCopy();

                if (messageType != null)
                {
                    // As in the endpoint stage, related collections are dropped, and only this
                    // message type's stylesheets are loaded onto it.
                    messageType.Services = null;
                    messageType.CustomMetaDatas = null;
                    messageType.CustomFields = null;
                    
                    messageType.Stylesheets = this._stylesheetManager.GetLightByMessageType(messageType.MessageTypeId.Value, true);

                    // Renaming from the log view's message type summary replaces the value loaded
                    // from the manager; with no summary the loaded value stays.
                    var messageTypeSummary = logView.MessageTypes.SingleOrDefault(ep => ep.MessageTypeId.Value == e.MessageTypeId);

                    if (messageTypeSummary != null)
                    {
                        messageType.ArtifactRenaming = messageTypeSummary.ArtifactRenaming;
                    }

                    e.MessageType = messageType;
                    messageTypes.Add(messageType.MessageTypeId.Value, messageType);

                }
                else
                {
                    _logger.LogWarning("PopulateRepositoryAndArtifactRename: Missing Message Type with id {0}", e.MessageTypeId);
                    // Like the endpoint fallback, an unknown message type becomes id 0 and is not
                    // cached; for example, missing message type 9 with endpoint 4 gives the key
                    // "0_4" below.
                    e.MessageTypeId = 0;
                    e.MessageType = _messageTypeManager.GetById(e.MessageTypeId);
                }

            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"PopulateRepositoryAndArtifactRename: Could not set MessageTypeId: {e.MessageTypeId}");
        }

        try
        {
            // Transport contracts depend on both ids, so message type 12 on endpoint 7 is cached
            // under "12_7".
            var key = $"{e.MessageTypeId}_{e.EndpointId}";

            if (!transportContracts.ContainsKey(key))
            {
                // Fetch TC
                var tc = _transportContractManager.GetByMessageTypeIdAndEndPointId(e.MessageTypeId, e.EndpointId);

                // Integrations are attached only when the pair is first fetched, so every event
                // reusing the cached list sees the same integration objects.
                foreach (var transportContract in tc)
                {
                    if (transportContract.Service != null)
                    {
                        transportContract.Service.Integrations = this._integrationManager.GetAllByServiceId(transportContract.Service.ServiceId!.Value);
                    }

                    // Contract integrations are loaded only when contracts are enabled, matching
                    // the contract handling further down.
                    if (_useContracts && transportContract.Contract != null)
                    {
                        transportContract.Contract.Integrations = this._integrationManager.GetByContract(transportContract.Contract.ContractId!.Value);
                    }
                }

                transportContracts.Add(key, tc);
            }

            if (transportContracts.ContainsKey(key))
            {
                // New lists per event make the deduplication below per event, while the objects
                // added come from the cache and are shared, so ArtifactRenaming set on them is
                // seen by every event that holds them.
                e.Services = new List<Service>();
                e.Integrations = new List<Integration>();
                e.Systems = new List<Libraries.Model.Config.System>();
                if (_useContracts) e.Contracts = new List<Contract>();

                foreach (var transportContract in transportContracts[key])
                {
                    if (transportContract.Service != null)
                    {
                        // A service already added for this event is skipped together with its
                        // integrations and system, which were handled the first time.
                        if (e.Services.Any(es => es.ServiceId!.Value == transportContract.Service.ServiceId!.Value) == false)
                        {
                            var serviceSummary = logView.Services.SingleOrDefault(ep => ep.ServiceId.Value == transportContract.Service.ServiceId!.Value);

                            if (serviceSummary != null)
                            {
                                transportContract.Service.ArtifactRenaming = serviceSummary.ArtifactRenaming;
                            }

                            e.Services.Add(transportContract.Service);

                            if (transportContract.Service.Integrations != null)
                            {
                                foreach (var integration in transportContract.Service.Integrations)
                                {
                                    // Integrations are deduplicated by id across services and
                                    // contracts, so one reached through two services is listed
                                    // once.
                                    if (e.Integrations.Any(ei => ei.IntegrationId!.Value == integration.IntegrationId!.Value) == false)
                                    {
                                        var integrationSummary = logView.Integrations.SingleOrDefault(ep => ep.IntegrationId!.Value == integration.IntegrationId!.Value);

                                        if (integrationSummary != null)
                                        {
                                            integration.ArtifactRenaming = integrationSummary.ArtifactRenaming;
                                        }

                                        e.Integrations.Add(integration);
                                    }
                                }
                            }

                            if (transportContract.Service.System != null)
                            {
                                if (e.Systems.Any(es => es.SystemId!.Value == transportContract.Service.System.SystemId!.Value) == false)
                                {
                                    var systemSummary = logView.Systems.SingleOrDefault(ep => ep.SystemId.Value == transportContract.Service.System.SystemId!.Value);

                                    if (systemSummary != null)
                                    {
                                        transportContract.Service.System.ArtifactRenaming = systemSummary.ArtifactRenaming;
                                    }

                                    e.Systems.Add(transportContract.Service.System);
                                }
                            }
                        }

                    }

                    // Check Contract as well
                    if (_useContracts && transportContract.Contract != null)
                    {
                        // Runs even when the transport contract has no service; e.Contracts exists
                        // here because it was created under the same _useContracts flag.
                        if (e.Contracts.Any(ec => ec.ContractId!.Value == transportContract.Contract.ContractId!.Value) == false)
                        {
                            e.Contracts.Add(transportContract.Contract);

                            if (transportContract.Contract.Integrations != null)
                            {
                                foreach (var contractIntegration in transportContract.Contract.Integrations)
                                {
                                    if (e.Integrations.Any(ei => ei.IntegrationId!.Value == contractIntegration.IntegrationId!.Value) == false)
                                    {
                                        // Contract integrations take renaming from the same
                                        // integration summaries as service integrations.
                                        var integrationSummary = logView.Integrations.SingleOrDefault(ep => ep.IntegrationId!.Value == contractIntegration.IntegrationId!.Value);

                                        if (integrationSummary != null)
                                        {
                                            contractIntegration.ArtifactRenaming = integrationSummary.ArtifactRenaming;
                                        }

                                        e.Integrations.Add(contractIntegration);
                                    }
                                }
                            }
                        }

                        // The contract's system is checked even when the contract was already
                        // added, and the system id check keeps it from being listed twice.
                        if (transportContract.Contract.System != null)
                        {
                            if (e.Systems.Any(es => es.SystemId!.Value == transportContract.Contract.System.SystemId!.Value) == false)
                            {
                                var systemSummary = logView.Systems.SingleOrDefault(ep => ep.SystemId.Value == transportContract.Contract.System.SystemId!.Value);

                                if (systemSummary != null)
                                {
                                    transportContract.Contract.System.ArtifactRenaming = systemSummary.ArtifactRenaming;
                                }

                                e.Systems.Add(transportContract.Contract.System);
                            }
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            // Logged with both ids, which may already be the rewritten 0 values from the stages
            // above.
            _logger.LogError(ex, $"PopulateRepositoryAndArtifactRename: Could not set Transport Contract for Message Type: {e.MessageTypeId} and End Point: {e.EndpointId}");
        }
    }
}
