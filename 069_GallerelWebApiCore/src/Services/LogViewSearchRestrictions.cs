/*
 * Builds the log-view parts of a log search: its restriction filter groups and the lists of
 * message types, endpoints, log agents and transport contracts the view allows.
 * TryApplyRepositoryItems runs the four selections, and it writes them into SearchParameters only
 * when all four are valid. Transport contracts are collected through services, integrations and
 * systems, and directly from contracts for system-property views. Contracts reached through
 * integrations and systems are added only when the UseContracts system parameter is true. That
 * flag is read once through the shared cache when the object is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.WebAPICore.Helpers;

using Contract = Gallerel.Libraries.Model.Config.Contract;
using System = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.WebAPICore.Services
{
    public class LogViewSearchRestrictions
    {
        private readonly FilterGroupManager _filterGroupManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly TransportContractManager _transportContractManager;
        private readonly IntegrationManager _integrationManager;
        private readonly SystemManager _systemManager;
        private readonly ContractManager _contractManager;
        /// <summary>
        /// Cached under a fixed key, so every instance shares the first parsed value for as long as
        /// the cache keeps it; bool.Parse throws FormatException if the parameter text is not true
        /// or false.
        /// </summary>
        private readonly bool _useContracts;

        public LogViewSearchRestrictions(
            FilterGroupManager filterGroupManager,
            LogAgentManager logAgentManager,
            TransportContractManager transportContractManager,
            IntegrationManager integrationManager,
            SystemManager systemManager,
            ContractManager contractManager,
            SystemParameterManager systemParameterManager,
            IAppCache cache)
        {
            _filterGroupManager = filterGroupManager;
            _logAgentManager = logAgentManager;
            _transportContractManager = transportContractManager;
            _integrationManager = integrationManager;
            _systemManager = systemManager;
            _contractManager = contractManager;
            _useContracts = cache.GetOrAdd(
                "BaseApiController_UseContracts",
                () => bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
        }

        /// <summary>
        /// LogViewId must be set, because .Value on a null id throws. Post groups and groups of
        /// other restriction types are dropped.
        /// </summary>
        public List<FilterGroup> GetRestrictions(LogView logView)
        {
            return _filterGroupManager.GetByLogViewId(logView.LogViewId.Value).Where(fg => fg.RestrictionType == RestrictionType.LogViewRestriction && !fg.IsPostGroup).ToList();
        }

        /// <summary>
        /// With no restrictions the request groups come back as the same list instance. Otherwise
        /// the restriction filters get their FilterType set in place, and both lists become
        /// children of one outer group, restrictions at DisplayOrder 0 ahead of the request at 1.
        /// </summary>
        public static List<FilterGroup> CombineWithRestrictions(List<FilterGroup> restrictions, List<FilterGroup> requestFilterGroups)
        {
            if (restrictions == null || restrictions.Count == 0)
            {
                return requestFilterGroups;
            }

            UpdateType(restrictions);

            return new List<FilterGroup>
            {
                new()
                {
                    LogicalOperatorId = 1,
                    FilterGroups =
                        new List<FilterGroup>
                        {
                            new()
                            {
                                LogicalOperatorId = 1,
                                FilterGroups = restrictions,
                                DisplayOrder = 0
                            },
                            new()
                            {
                                LogicalOperatorId = 1,
                                FilterGroups = requestFilterGroups,
                                DisplayOrder = 1
                            }
                        },
                    DisplayOrder = 1
                }
            };
        }

        /// <summary>
        /// All four Try methods run even when an earlier one fails, because they are evaluated as
        /// constructor arguments. Only the all-valid case writes to searchParameters, so a failed
        /// call leaves it unchanged.
        /// </summary>
        public RepositoryItems TryApplyRepositoryItems(LogView logView, FlowSearchJson flowSearchJson, SearchParameters searchParameters)
        {
            // A missing data source is replaced by an empty one, so each selection then rests on
            // the view's own configuration.
            var dataSource = flowSearchJson.DataSource ?? new FlowSeachDataSource();
            var repositoryItems = new RepositoryItems(
                TryGetMessageTypesForSearch(dataSource, logView, out var messageTypes),
                TryGetEndPointsForSearch(dataSource, logView, out var endPoints),
                TryGetLogAgentsForSearch(dataSource, logView, out var logAgents),
                TryGetTransportContractsForSearch(dataSource, logView, out var transportContracts));

            if (repositoryItems.IsValid)
            {
                searchParameters.MessageTypes = messageTypes;
                searchParameters.EndPoints = endPoints;
                searchParameters.LogAgents = logAgents;
                searchParameters.TransportContracts = transportContracts;
            }

            return repositoryItems;
        }

        private static bool TryGetMessageTypesForSearch(FlowSeachDataSource dataSource, LogView logView, out List<MessageType> messageTypesOut)
        {
            var selection = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.MessageTypes.Select(m => m.MessageTypeId!.Value),
                logView.ShowMessageTypes,
                dataSource.LoadMessageTypeIds,
                dataSource.MessageTypeIds);

            // Only the id is filled in on each MessageType; no other properties are loaded.
            messageTypesOut = selection.Ids.Select(id => new MessageType { MessageTypeId = id }).ToList();

            return selection.IsValid;
        }

        private static bool TryGetEndPointsForSearch(FlowSeachDataSource dataSource, LogView logView, out List<EndPoint> endPointsOut)
        {
            var selection = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.EndPoints.Select(e => e.EndPointId!.Value),
                logView.ShowEndPoints,
                dataSource.LoadEndPointIds,
                dataSource.EndPointIds);

            // EndPoint objects likewise carry only their id.
            endPointsOut = selection.Ids.Select(id => new EndPoint { EndPointId = id }).ToList();

            return selection.IsValid;
        }

        private bool TryGetLogAgentsForSearch(FlowSeachDataSource dataSource, LogView logView, out List<LogAgent> logAgentSourcesOut)
        {
            var selection = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.LogAgents.Select(l => l.LogAgentId!.Value),
                logView.ShowLogAgents,
                dataSource.LoadLogAgentIds,
                dataSource.LogAgentIds);

            // Unlike the other dimensions, each selected agent costs one manager lookup to copy
            // its LogAgentValueId into the search.
            logAgentSourcesOut = selection.Ids
                .Select(id => new LogAgent { LogAgentId = id, LogAgentValueId = _logAgentManager.GetById(id).LogAgentValueId })
                .ToList();

            return selection.IsValid;
        }

        private bool TryGetTransportContractsForSearch(FlowSeachDataSource dataSource, LogView logView, out List<TransportContract> transportContractsOut)
        {
            // One dictionary is keyed by service id and the other by contract id. A service or
            // contract reached through several integrations or systems is therefore fetched only
            // once.
            var transportContractsInServices = new Dictionary<int, List<TransportContract>>();
            var transportContractsInContracts = new Dictionary<int, List<TransportContract>>();

            var services = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.Services.Select(s => s.ServiceId!.Value),
                logView.ShowServices,
                dataSource.LoadServiceIds,
                dataSource.ServiceIds);

            foreach (var id in services.Ids)
            {
                if (!transportContractsInServices.ContainsKey(id))
                {
                    transportContractsInServices.Add(id, _transportContractManager.GetByServiceId(id));
                }
            }

            // For views that are not system properties this stays default, so contracts.Selected
            // is false and contracts never affect validity. Its Ids are never read in that case.
            LogViewSearchSelection.Dimension contracts = default;
            if (logView.IsSystemProperty)
            {
                contracts = LogViewSearchSelection.Select(
                    true,
                    Array.Empty<int>(),
                    true,
                    dataSource.LoadContractIds,
                    dataSource.ContractIds);

                foreach (var id in contracts.Ids)
                {
                    AddTransportContractOfContract(transportContractsInContracts, id);
                }
            }

            var integrations = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.Integrations.Select(i => i.IntegrationId!.Value),
                logView.ShowIntegrations,
                dataSource.LoadIntegrationIds,
                dataSource.IntegrationIds);

            foreach (var id in integrations.Ids)
            {
                GetTransportContractsByIntegrationId(transportContractsInServices, transportContractsInContracts, id);
            }

            var systems = LogViewSearchSelection.Select(
                logView.IsSystemProperty,
                logView.Systems.Select(s => s.SystemId!.Value),
                logView.ShowSystems,
                dataSource.LoadSystemIds,
                dataSource.SystemIds);

            foreach (var id in systems.Ids)
            {
                GetTransportContractsBySystemId(transportContractsInServices, transportContractsInContracts, id);
            }

            var uniqueTransportContractDictionary = new Dictionary<int, TransportContract>();

            GetUniqueTransportContracts(uniqueTransportContractDictionary, transportContractsInServices);
            GetUniqueTransportContracts(uniqueTransportContractDictionary, transportContractsInContracts);

            transportContractsOut = uniqueTransportContractDictionary.Select(tc => tc.Value).ToList();

            // Any restricted dimension, or any selection on a system-property view, means the
            // search must not fall back to all contracts, so an empty result is then invalid. For
            // example, a view limited to one integration whose services have no transport
            // contracts and UseContracts false yields an empty list and Restricted true. isValid
            // is false, and BuildSearch returns null.
            bool selectionRestricted = services.Restricted
                || integrations.Restricted
                || systems.Restricted
                || (logView.IsSystemProperty && (services.Selected || integrations.Selected || systems.Selected || contracts.Selected));
            bool isValid = !selectionRestricted || transportContractsOut.Count > 0;
            return isValid;
        }

        /// <summary>
        /// The first instance seen for a transport contract id wins. Services are merged before
        /// contracts, so a contract reached both ways keeps the service-side object.
        /// </summary>
        private static void GetUniqueTransportContracts(
            Dictionary<int, TransportContract> transportContractsOut,
            Dictionary<int, List<TransportContract>> transportContractIn)
        {
            foreach (var item in transportContractIn)
            {
                foreach (var tc in item.Value)
                {
                    if (!transportContractsOut.ContainsKey(tc.TransportContractId!.Value))
                    {
                        transportContractsOut.Add(tc.TransportContractId.Value, tc);
                    }
                }
            }
        }

        private void GetTransportContractsByIntegrationId(
            Dictionary<int, List<TransportContract>> transportContractInServices,
            Dictionary<int, List<TransportContract>> transportContractInContracts,
            int integrationId)
        {
            // The integration's Services are expanded into per-service contract lists. The lists
            // are shared with direct service selections through the same dictionary, so no service
            // is fetched twice.
            var selectedIntegration = _integrationManager.GetById(integrationId, false);

            foreach (var service in selectedIntegration.Services)
            {
                if (!transportContractInServices.ContainsKey(service.ServiceId!.Value))
                {
                    transportContractInServices.Add(service.ServiceId.Value, _transportContractManager.GetByServiceId(service.ServiceId.Value));
                }
            }

            if (_useContracts)
            {
                // This overwrites Contracts on the fetched integration object with the light list
                // before iterating it.
                selectedIntegration.Contracts = _contractManager.GetLightByIntegration(selectedIntegration.IntegrationId!.Value);

                foreach (var contract in selectedIntegration.Contracts)
                {
                    AddTransportContractOfContract(transportContractInContracts, contract.ContractId!.Value);
                }
            }
        }

        /// <summary>
        /// A contract with no transport contract is not recorded, so it is looked up again each
        /// time it is reached. Each stored entry holds exactly one transport contract.
        /// </summary>
        private void AddTransportContractOfContract(Dictionary<int, List<TransportContract>> transportContractInContracts, int contractId)
        {
            if (transportContractInContracts.ContainsKey(contractId))
            {
                return;
            }

            var tc = _transportContractManager.GetByContractId(contractId);
            if (tc != null)
            {
                transportContractInContracts.Add(contractId, [tc]);
            }
        }

        private void GetTransportContractsBySystemId(
            Dictionary<int, List<TransportContract>> transportContractInServices,
            Dictionary<int, List<TransportContract>> transportContractInContracts,
            int systemId)
        {
            // Mirrors the integration path, but goes through the system's services and
            // GetLightBySystem.
            var selectedSystem = _systemManager.GetById(systemId);

            foreach (var service in selectedSystem.Services)
            {
                if (!transportContractInServices.ContainsKey(service.ServiceId!.Value))
                {
                    transportContractInServices.Add(service.ServiceId.Value, _transportContractManager.GetByServiceId(service.ServiceId.Value));
                }
            }

            if (_useContracts)
            {
                selectedSystem.Contracts = _contractManager.GetLightBySystem(selectedSystem.SystemId!.Value);

                foreach (var contract in selectedSystem.Contracts)
                {
                    AddTransportContractOfContract(transportContractInContracts, contract.ContractId!.Value);
                }
            }
        }

        /// <summary>
        /// Recursively stamps FilterType from whichever id a filter carries, in the order search
        /// field, event detail, event comment. A filter with none of the three throws. Null lists
        /// at any depth are skipped.
        /// </summary>
        private static void UpdateType(List<FilterGroup> restrictions)
        {
            if (restrictions != null)
            {
                foreach (var restriction in restrictions)
                {
                    if (restriction.Filters != null)
                    {
                        foreach (var filter in restriction.Filters)
                        {
                            if (filter.SearchFieldId != null)
                            {
                                filter.FilterType = FilterType.SearchField;
                            }
                            else if (filter.EventDetailId != null)
                            {
                                filter.FilterType = FilterType.EventDetail;
                            }
                            else if (filter.EventCommentId != null)
                            {
                                filter.FilterType = FilterType.EventComment;
                            }
                            else
                            {
                                throw new Exception("Invalid filter type");
                            }
                        }
                    }

                    UpdateType(restriction.FilterGroups);
                }
            }
        }

        /// <summary>
        /// Holds the validity of each dimension separately. The whole set is usable only when all
        /// four are true.
        /// </summary>
        public readonly record struct RepositoryItems(
            bool MessageTypes,
            bool EndPoints,
            bool LogAgents,
            bool TransportContracts)
        {
            public bool IsValid => MessageTypes
                && EndPoints
                && LogAgents
                && TransportContracts;
        }
    }
}
