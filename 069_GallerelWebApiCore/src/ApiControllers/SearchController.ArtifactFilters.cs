using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using GallerelConfig = Gallerel.Libraries.Model.Config;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class SearchController : ControllerBase
    {
        #region "Search Views Methods"

        /// <summary>
        ///     Get all EndPoints in the list or if EndPoint01-n
        /// </summary>
        /// <returns>EndPoints</returns>
        private bool TryGetEndPointsForSearch(FlowSearchJson flowSearchJson, LogView logView, out List<EndPoint> endPointsOut)
        {
            var hasFilter = false;
            var endPoints = new Dictionary<int, EndPoint>();

            // Specified? If empty or not specified in LogView, exclude from filter.
            if (logView.EndPoints.Count > 0 || logView.IsSystemProperty)
            {
                // We have endpoints in the view...
                var rawEndPoints = new List<GallerelConfig.EndPoint>();

                // A system-property view does not restrict by itself, so hasFilter stays false and
                // an empty result still lets the search go ahead.
                if (!logView.IsSystemProperty)
                {
                    hasFilter = true;
                    rawEndPoints = logView.EndPoints;
                }

                // When the caller does not ask to load all endpoint IDs and the view shows
                // endpoints, the request's EndPointIds narrow the list. For a normal view with no
                // request IDs the list becomes empty, and with hasFilter set the method returns
                // false.
                if (!flowSearchJson.DataSource.LoadEndPointIds && logView.ShowEndPoints)
                {
                    // Get endpoints where search has specified endpoint IDs. 
                    //  - If it's a system property, only include IDs from search parameters, otherwise..
                    //  - Only include if search endpoints is specified and exists in logView.EndPoints
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.EndPointIds != null)
                    {
                        // A system-property view takes the request IDs as given, unchecked against
                        // the view, because such a view holds no endpoint list of its own.
                        rawEndPoints = flowSearchJson.DataSource.EndPointIds.Select(id => new GallerelConfig.EndPoint { EndPointId = id }).ToList();
                    }
                    else
                    {
                        // Only endpoints present in both the view and the request survive. For
                        // example, a view with {1, 2, 3} and a request with {2, 5} gives {2}.
                        if (flowSearchJson.DataSource.EndPointIds != null)
                            rawEndPoints = logView.EndPoints.Where(s => flowSearchJson.DataSource.EndPointIds.Any(id => s.EndPointId == id)).ToList();
                        else
                        {
                            rawEndPoints = new List<EndPoint>();
                        }
                    }
                }

                // Loop endpoints and add to list
                foreach (var endPoint in rawEndPoints)
                {
                    // The dictionary is keyed by EndPointId, so an ID listed twice in the view or
                    // the request yields one endpoint. EndPointId is dereferenced with .Value, so
                    // a null ID throws here.
                    if (!endPoints.ContainsKey(endPoint.EndPointId.Value))
                    {
                        // Get real Endpoint from DB to only have unique Ids here!
                        var ep = _endPointManager.GetById(endPoint.EndPointId.Value);

                        // Only the ID is copied into the new entry. The fetched endpoint is not
                        // used in the result.
                        endPoints.Add(endPoint.EndPointId.Value, new EndPoint { EndPointId = endPoint.EndPointId.Value });
                    }
                }
            }

            // The return value means "the search may proceed". It is false only when the view
            // restricts endpoints and nothing survived the narrowing, so the caller can return no
            // results instead of an unfiltered search.
            endPointsOut = endPoints.Select(l => l.Value).ToList();

            // Include endpoints to search if we have any.
            return (!hasFilter || endPointsOut.Count() > 0);
        }

        /// <summary>
        ///     Get all LogAgents in the list or if LogAgent01-n
        /// </summary>
        /// <returns>LogAgents</returns>
        private bool TryGetLogAgentsForSearch(FlowSearchJson flowSearchJson, LogView logView, out List<LogAgent> logAgentSourcesOut)
        {
            var hasFilter = false;
            var logAgents = new Dictionary<int, LogAgent>();

            // Specified? If empty or not specified in LogView, exclude from filter.
            if (logView.LogAgents.Count > 0 || logView.IsSystemProperty)
            {
                var rawLogAgents = new List<LogAgent>();

                // We have logagents in the view...
                if (!logView.IsSystemProperty)
                {
                    hasFilter = true;
                    rawLogAgents = logView.LogAgents;
                }

                // This follows the same narrowing rules as endpoints: system-property views take
                // the request IDs, other views keep the intersection, and missing request IDs give
                // an empty list.
                if (!flowSearchJson.DataSource.LoadLogAgentIds && logView.ShowLogAgents)
                {
                    // Get log agents where search has specified log agent IDs.
                    // - If it's a system property, only include IDs from search parameters, otherwise..
                    // - Only include if search log agents is specified and exists in logView.LogAgents
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.LogAgentIds != null)
                    {
                        rawLogAgents = flowSearchJson.DataSource.LogAgentIds.Select(id => new LogAgent { LogAgentId = id }).ToList();
                    }
                    else
                    {
                        if (flowSearchJson.DataSource.LogAgentIds != null)
                            rawLogAgents = logView.LogAgents.Where(s => flowSearchJson.DataSource.LogAgentIds.Any(id => s.LogAgentId == id)).ToList();
                        else
                        {
                            rawLogAgents = new List<LogAgent>();
                        }
                    }
                }

                // Loop logAgents and add getting the internal ID
                foreach (var logagent in rawLogAgents)
                {
                    // Duplicate log agent IDs collapse to one entry. A null LogAgentId throws on
                    // .Value.
                    if (!logAgents.ContainsKey(logagent.LogAgentId.Value))
                    {
                        // Get real LogAgent from DB to only have unique Ids here!
                        var la = _logAgentManager.GetById(logagent.LogAgentId.Value);

                        // LogAgentValueId comes from the stored log agent, so an ID unknown to the
                        // manager fails here if GetById returns null.
                        logAgents.Add(logagent.LogAgentId.Value, new LogAgent { LogAgentId = logagent.LogAgentId.Value, LogAgentValueId = la.LogAgentValueId });
                    }
                }
            }

            // This returns false only when the view restricts log agents and none remained.
            logAgentSourcesOut = logAgents.Select(l => l.Value).ToList();

            // Include log agents to search if we have any.
            return (!hasFilter || logAgentSourcesOut.Count() > 0);
        }

        /// <summary>
        ///     Get all TransportContracts used in LogView, including Services and Services from contract based integrations.
        /// </summary>
        /// <returns>List of TransportContracts</returns>
        private bool TryGetTransportContractsForSearch(FlowSearchJson flowSearchJson, LogView logView, out List<TransportContract> transportContractsOut)
        {
            var hasFilter = false;
            // Transport contracts are gathered per owning service and per contract, keyed by those
            // IDs. A service or contract reached through several paths (a direct service, an
            // integration or a system) is looked up only once.
            var transportContractInServices = new Dictionary<int, List<TransportContract>>(); 
            var transportContractInContracts = new Dictionary<int, List<TransportContract>>();

            // Specified? If empty or not specified in LogView, exclude from filter.
            if (logView.Services.Count > 0 || logView.IsSystemProperty)
            {
                var rawServices = new List<Service>();

                // We have services in the view...
                if (!logView.IsSystemProperty)
                {
                    hasFilter = true;
                    rawServices = logView.Services;
                }

                // The service narrowing follows the endpoint rules. The services that remain
                // contribute their transport contracts below.
                if (!flowSearchJson.DataSource.LoadServiceIds && logView.ShowServices)
                {
                    // Get services where search has specified service IDs.
                    // - If it's a system property, only include IDs from search parameters, otherwise..
                    // - Only include if search services is specified and exists in logView.Services
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.ServiceIds != null)
                    {
                        rawServices = flowSearchJson.DataSource.ServiceIds.Select(id => new Service { ServiceId = id }).ToList();
                    }
                    else
                    {
                        if (flowSearchJson.DataSource.ServiceIds != null)
                            rawServices = logView.Services.Where(s => flowSearchJson.DataSource.ServiceIds.Any(id => s.ServiceId == id)).ToList();
                        else
                        {
                            rawServices = new List<Service>();
                        }
                    }
                }

                // Loop services and add to back to get the transport contracts involved!
                // We need them to be able to do extended validations on Identity keys based on Message Type & XML Namespace in MessageIntegrityEngine.
                foreach (var service in rawServices)
                {
                    if (!transportContractInServices.ContainsKey(service.ServiceId.Value))
                    {
                        transportContractInServices.Add(service.ServiceId.Value, _transportContractManager.GetByServiceId(service.ServiceId.Value));
                    }
                }
            }

            // Contracts are only taken from the search parameters when the view is a system property.
            if (logView.IsSystemProperty)
            {
                var rawContracts = new List<GallerelConfig.Contract>();

                if (!flowSearchJson.DataSource.LoadContractIds)
                {
                    // Get contracts where search has specified contract IDs.
                    // - If it's a system property, only include IDs from search parameters
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.ContractIds != null)
                    {
                        rawContracts = flowSearchJson.DataSource.ContractIds.Select(id => new GallerelConfig.Contract { ContractId = id }).ToList();
                    }
                    else
                    {
                        rawContracts = new List<GallerelConfig.Contract>();
                    }
                }

                // Loop contracts and add to back to get the transport contracts involved!
                // We need them to be able to do extended validations on Identity keys based on Message Type & XML Namespace in MessageIntegrityEngine.
                foreach (var contract in rawContracts)
                {
                    if (!transportContractInContracts.ContainsKey(contract.ContractId.Value))
                    {
                        // GetByContractId returns a single contract that is wrapped in a list.
                        // As in the integration and system paths, a null result is skipped
                        // here.
                        var tc = _transportContractManager.GetByContractId(contract.ContractId.Value);

                        if (tc != null)
                        {
                            transportContractInContracts.Add(contract.ContractId.Value, new List<TransportContract> { tc });
                        }
                    }
                }
            }


            // Specified? If empty or not specified in LogView, exclude from filter.
            if (((MessageView)logView).Integrations.Count > 0 || logView.IsSystemProperty)
            {
                var rawIntegrations = new List<Integration>();

                // We have integrations in the view...
                if (!logView.IsSystemProperty)
                {
                    hasFilter = true;
                    rawIntegrations = ((MessageView)logView).Integrations;
                }

                if (!flowSearchJson.DataSource.LoadIntegrationIds && logView.ShowIntegrations)
                {
                    // Get Integrations where search has specified Integration IDs.
                    // - If it's a system property, only include IDs from search parameters, otherwise..
                    // - Only include if search Integrations is specified and exists in logView.Integrations
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.IntegrationIds != null)
                    {
                        rawIntegrations = flowSearchJson.DataSource.IntegrationIds.Select(id => new Integration { IntegrationId = id }).ToList();
                    }
                    else
                    {
                        if (flowSearchJson.DataSource.IntegrationIds != null)
                            rawIntegrations = ((MessageView)logView).Integrations.Where(i => flowSearchJson.DataSource.IntegrationIds.Any(id => i.IntegrationId == id)).ToList();
                        else
                        {
                            rawIntegrations = new List<Integration>();
                        }

                    }
                }

                // Loop integrations and add to back to get the transport contracts involved!
                // We need them to be able to do extended validations on Identity keys based on Message Type & XML Namespace in MessageIntegrityEngine.
                foreach (var integration in rawIntegrations)
                { 
                    // Each integration adds its services' and contracts' transport contracts to
                    // the two shared dictionaries. The returned count is not used.
                    GetTransportContractsByIntegrationId(transportContractInServices, transportContractInContracts, integration.IntegrationId.Value);
                }
            }

            // Specified? If empty or not specified in LogView, exclude from filter.
            if (logView.Systems.Count > 0 || logView.IsSystemProperty)
            {
                // Any view reaching this block sets hasFilter, system-property views included. The
                // return line still passes system-property views through regardless.
                hasFilter = true;
                var rawSystems = new List<GallerelConfig.System>();
                
                // We have systems in the view...
                if (!logView.IsSystemProperty)
                {
                    hasFilter = true;
                    rawSystems = logView.Systems;
                }

                if (!flowSearchJson.DataSource.LoadSystemIds && logView.ShowSystems)
                {
                    // Get Systems where search has specified System IDs.
                    // - If it's a system property, only include IDs from search parameters, otherwise..
                    // - Only include if search Systems is specified and exists in logView.Systems
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.SystemIds != null)
                    {
                        rawSystems = flowSearchJson.DataSource.SystemIds.Select(id => new GallerelConfig.System { SystemId = id }).ToList();
                    }
                    else
                    {
                        if (flowSearchJson.DataSource.SystemIds != null)
                            rawSystems = logView.Systems.Where(s => flowSearchJson.DataSource.SystemIds.Any(id => s.SystemId == id)).ToList();
                        else
                        {
                            rawSystems = new List<GallerelConfig.System>();
                        }

                    }
                }

                // Loop systems and add to back to get the transport contracts involved!
                // We need them to be able to do extended validations on Identity keys based on Message Type & XML Namespace in MessageIntegrityEngine.
                foreach (var system in rawSystems)
                {
                    // Each system adds its services' and contracts' transport contracts to the
                    // same shared dictionaries as integrations.
                    GetTransportContractsBySystemId(transportContractInServices, transportContractInContracts, system.SystemId.Value);
                }
            }

            // We gather all TransportContracts within the LogView. No use for TransportContracts bound to requests only
            // If no Endpoint, systems and/or services have been specified...TransportContract filter should not be included.
            // This will search all TransportContracts in list.
            var uniqueTransportContracts = new Dictionary<int, TransportContract>();

            // Get all contracts in respective Services-bound transport contracts.
            GetUniqueTransportContracts(uniqueTransportContracts, transportContractInServices);

            // Get all contracts in respective Contract-bound transport contracts.
            GetUniqueTransportContracts(uniqueTransportContracts, transportContractInContracts);

            // The result is one transport contract per TransportContractId, from every path
            // combined.
            transportContractsOut = uniqueTransportContracts.Select(tc => tc.Value).ToList();

            // Include transport contracts to search if we have any.
            return (logView.IsSystemProperty) || !hasFilter || transportContractsOut.Count() > 0;
        }

        /// <summary>
        /// Reads all unique TransportContracts from the given lists.
        /// </summary>
        /// <param name="transportContractsOut"></param>
        /// <param name="transportContractIn"></param>
        private void GetUniqueTransportContracts(Dictionary<int, TransportContract> transportContractsOut, Dictionary<int, List<TransportContract>> transportContractIn)
        {
            // Get all contracts...
            foreach (var tcService in transportContractIn)
            {
                foreach (var tc in tcService.Value)
                {
                    // A null TransportContractId throws on .Value. A null list in
                    // transportContractIn throws on enumeration, which can happen if
                    // GetByServiceId returns null.
                    if (!transportContractsOut.ContainsKey(tc.TransportContractId.Value))
                    {
                        transportContractsOut.Add(tc.TransportContractId.Value, tc);
                    }
                }
            }
        }

        /// <summary>
        /// Reads all TransportContracts bound to integration.
        /// </summary>
        /// <param name="transportContractInServices"></param>
        /// <param name="transportContractInContracts"></param>
        /// <param name="integrationId"></param>
        /// <returns></returns>
        private int GetTransportContractsByIntegrationId(Dictionary<int, List<TransportContract>> transportContractInServices, Dictionary<int, List<TransportContract>> transportContractInContracts, int integrationId)
        {
            var cnt = 0;
            var integration = _integrationManager.GetById(integrationId, false);

            // Services come from the stored integration, not from the view, so every service bound
            // to the integration is included.
            foreach (var rawService in integration.Services)
            {
                if (!transportContractInServices.ContainsKey(rawService.ServiceId.Value))
                {
                    // Get Transport Contract for Service in Integration #1
                    transportContractInServices.Add(rawService.ServiceId.Value, _transportContractManager.GetByServiceId(rawService.ServiceId.Value));
                }

                // The count covers every service and contract visited, duplicates included, not
                // only the newly added ones.
                cnt++;
            }

            // Contract based integrations? If so, get the service bound to every Contract.
            if (_useContracts)
            {
                // The integration's Contracts are overwritten with the light list from the
                // contract manager before they are enumerated.
                integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);

                foreach (var contract in integration.Contracts)
                {
                    // Multiple contracts may be bound to the same service.
                    if (!transportContractInContracts.ContainsKey(contract.ContractId.Value))
                    {
                        // Get Transport Contract for Service in Integration #1
                        var tc = _transportContractManager.GetByContractId(contract.ContractId.Value);

                        // Contracts without a transport contract are skipped, so they add nothing
                        // and can be looked up again on a later call.
                        if (tc != null)
                        {
                            transportContractInContracts.Add(contract.ContractId.Value, new List<TransportContract> { tc });
                        }
                    }

                    cnt++;
                }
            }

            return cnt;
        }


        /// <summary>
        /// Reads all TransportContracts bound to System.
        /// </summary>
        /// <param name="transportContractInServices"></param>
        /// <param name="transportContractInContracts"></param>
        /// <param name="systemId"></param>
        private void GetTransportContractsBySystemId(Dictionary<int, List<TransportContract>> transportContractInServices, Dictionary<int, List<TransportContract>> transportContractInContracts, int systemId)
        {
            var bizSystem = _systemManager.GetById(systemId);

            // Get the Services bound to the System..
            foreach (var rawService in bizSystem.Services)
            {
                if (!transportContractInServices.ContainsKey(rawService.ServiceId.Value))
                {
                    // Get Transport Contract for Service in Integration #1
                    transportContractInServices.Add(rawService.ServiceId.Value, _transportContractManager.GetByServiceId(rawService.ServiceId.Value));
                }
            }

            // Contract based integrations? If so, get the service bound to every Contract.
            if (_useContracts)
            {
                // The system's Contracts are replaced with the light list from the contract
                // manager, just as for integrations.
                bizSystem.Contracts = _contractManager.GetLightBySystem(bizSystem.SystemId.Value);

                foreach (var contract in bizSystem.Contracts)
                {
                    
                    if (!transportContractInContracts.ContainsKey(contract.ContractId.Value))
                    {
                        // Get Transport Contract for Contract in System
                        var tc = _transportContractManager.GetByContractId(contract.ContractId.Value);

                        // A contract with no transport contract is left out of the dictionary.
                        if (tc != null)
                        {
                            transportContractInContracts.Add(contract.ContractId.Value, new List<TransportContract> { tc });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a list of FlowSearchFilterGroup to FilterGroup
        /// </summary>
        /// <param name="filterGroups"></param>
        /// <param name="isPostGroup">Indicates if filter group is a post group</param>
        /// <returns>List of FilterGroups</returns>
        private List<GallerelConfig.FilterGroup> ConvertToFilterGroups(List<FlowSearchFilterGroup> filterGroups, bool isPostGroup = false) 
        {
            if(filterGroups != null) 
            {
                var rawFilterGroups = new List<GallerelConfig.FilterGroup>(); 

                foreach (var filterGroup in filterGroups)
                {
                    rawFilterGroups.Add(new GallerelConfig.FilterGroup
                    {
                        DisplayOrder = filterGroup.Order,
                        LogicalOperatorId = (int)filterGroup.Operator,
                        Filters = ConvertToFilters(filterGroup.Filters),
                        FilterGroups = ConvertToFilterGroups(filterGroup.FilterGroups, isPostGroup),
                        IsPostGroup = isPostGroup,
                    });
                }

                return rawFilterGroups;
            }

            // A null input gives null, not an empty list, and nested groups without children keep
            // null FilterGroups.
            return null;
        }

        /// <summary>
        /// Converts a list of FlowSearchFilter to Filter
        /// </summary>
        /// <param name="filters"></param>
        /// <returns>List of Filters</returns>
        private List<Filter> ConvertToFilters(List<FlowSearchFilter> filters) 
        {
            if(filters != null) 
            {
                var rawFilters = new List<Filter>();

                foreach (var filter in filters)
                {
                    var nFilter = new Filter
                    {
                        FilterType = filter.Type,
                        DisplayOrder = filter.Order,
                        LogicalOperatorId = (int)filter.Operator,
                        MathematicalOperatorId = filter.MathematicalOperatorId,
                        PostGroupOperatorId = filter.PostGroupOperatorId,
                        Value = filter.Value,
                    };

                    // Id goes to the field that matches the filter type. Other types leave all
                    // three ID fields unset, and filter.Id is dropped.
                    if (filter.Type == FilterType.EventDetail) {
                        nFilter.EventDetailId = filter.Id;
                    }
                    else if(filter.Type == FilterType.SearchField) {
                        nFilter.SearchFieldId = filter.Id;
                    }
                    else if(filter.Type == FilterType.EventComment) {
                        nFilter.EventCommentId = filter.Id;
                    }

                    rawFilters.Add(nFilter);
                }

                return rawFilters;
            }

            // A null input returns null, so a group without filters stores null Filters.
            return null;
        }

        #endregion
    }
}
