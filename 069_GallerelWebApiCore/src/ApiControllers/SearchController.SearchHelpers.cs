/*
 * Helpers for the search controller's flow event and search endpoints. They count search field
 * values with the filter removed, and they enrich one flow event in place with its log agent, end
 * point, message type, services, integrations, systems and contracts. Artifact renames from the
 * caller's LogView are copied onto those items. Other helpers turn a time interval into a start
 * date, set the type of every filter in a nested filter tree and flatten such trees, and pick the
 * message types a search may use. They rely on the controller's injected managers, `_logger`,
 * `HttpContext` and the `_useContracts` flag.
 */
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.Json;
using System.Linq;
using Gallerel.Libraries.Common;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Utils;
using Gallerel.Libraries.DAL;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;
using LazyCache;
using System.Net;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class SearchController : ControllerBase
    {
        /// <summary>
        /// Returns the count of values that ignores the caller's filter. When there is no filter,
        /// the count the caller already has is that number, so no second query is run.
        /// </summary>
        private int UnfilteredCount(FlowEventDetailsSearchFieldValueQueryParameters queryParameters, int totalNumberOfSearchFieldValues)
        {
            // Null and empty strings both count as "no filter" here.
            if (string.IsNullOrEmpty(queryParameters.Filter))
                return totalNumberOfSearchFieldValues;

            // There is a filter - so we need to get the unfiltered count
            var filter = queryParameters.Filter;
            // The same parameters object the caller holds is changed and then given back its
            // filter, so a filter "abc" is still "abc" after a normal return. If the count call
            // throws, the restore line is not reached.
            queryParameters.Filter = null;
            var totalNoneFilteredNumberOfSearchFieldValues = _logSearchManager.FlowSearchFieldValuesCount(queryParameters);
            queryParameters.Filter = filter;

            return totalNoneFilteredNumberOfSearchFieldValues;
        }

        /// <summary>
        /// Fills `flowEvent` in place from the repository managers and applies renames from
        /// `logView`. Each region has its own try/catch that only logs, so a failure in one region
        /// leaves earlier regions' results in place and later regions still run. The method never
        /// throws to its caller.
        /// </summary>
        private void PopulateRepositoryAndArtifactRename(LogView logView, FlowEventDetailsEvent flowEvent)
        {
            
            #region Populate Log Agent Repository Item

            try
            {
                // Add Log Agent info
                flowEvent.LogAgent = _logAgentManager.GetByLogAgentValueId(flowEvent.AgentSourceId);
                if (flowEvent.LogAgent != null)
                {
                    // SingleOrDefault throws when more than one non-deleted status code matches
                    // the event's status, and the catch below then logs it. After the pick, the
                    // agent's status code list is set to null so it is not sent back inside the
                    // event.
                    flowEvent.LogStatusCode = flowEvent.LogAgent.LogStatusCodes.SingleOrDefault(lsc => !lsc.IsDeleted && lsc.LogStatus == flowEvent.LogStatusId);
                    flowEvent.LogAgent.LogStatusCodes = null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Uri: '{SearchController_FlowEvent_RequestUri}', {SearchController_FlowEvent_ErrorMessage}", HttpContext.GetRequestUriString(), $"PopulateRepositoryAndArtifactRename: Could not set Log Agent {flowEvent.AgentSourceId}");
            }


            #endregion

            #region Populate EndPoint Repository Item

            try
            {

                // A null result takes the else branch, which clears the id. Otherwise the end
                // point's Services, CustomMetaDatas and CustomFields are emptied before it is
                // attached.
                var endPoint = _endPointManager.GetById(flowEvent.EndpointId);

                if (endPoint != null)
                {
                    endPoint.Services = null; // To avoid any confusion in the UI. We do not use this data since we always use the LogView to populate the artifact renaming.

                    endPoint.CustomMetaDatas = null;
                    endPoint.CustomFields = null;

                    // SingleOrDefault throws if the log view lists the same end point id twice,
                    // and `.Value` throws if an entry has no id. Both are caught and logged below,
                    // and `flowEvent.EndPoint` then stays unset.
                    var matchingEndpointRename = logView.EndPoints.SingleOrDefault(ep => ep.EndPointId.Value == flowEvent.EndpointId);
                    if (matchingEndpointRename != null)
                        endPoint.ArtifactRenaming = matchingEndpointRename.ArtifactRenaming;

                    // Update the Flow Event.
                    flowEvent.EndPoint = endPoint;
                }
                else
                {
                    _logger.LogWarning("PopulateRepositoryAndArtifactRename: Missing End Point with id {0}", flowEvent.EndpointId);
                    // After the id is reset, `EndPoint` receives whatever the manager returns for
                    // id 0, which may be null.
                    flowEvent.EndpointId = 0; // Reset to 0 to avoid any confusion in the UI. We do not use this id to as FK to Repository Tables.
                    flowEvent.EndPoint = _endPointManager.GetById(flowEvent.EndpointId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Uri: '{SearchController_PopulateRepositoryAndArtifactRename_RequestUri}', {SearchController_PopulateRepositoryAndArtifactRename_ErrorMessage}", HttpContext.GetRequestUriString(), $"PopulateRepositoryAndArtifactRename: Could not set End Point {flowEvent.EndpointId}");
            }


            #endregion

            #region Populate Message Type Repository Item

            try
            {
                // The nulling of Services, CustomMetaDatas and CustomFields below is done on the
                // value returned by CacheSafeCopy, not on the manager's result itself.
                var messageType = _messageTypeManager.GetById(flowEvent.MessageTypeId).CacheSafeCopy();

                if (messageType != null)
                {
                    messageType.Services = null; // To avoid any confusion in the UI. We do not use this data since we always use the LogView to populate the artifact renaming.

                    messageType.CustomMetaDatas = null;
                    messageType.CustomFields = null;

                    // Same matching rule as for end points. A duplicate id in
                    // `logView.MessageTypes`, or an entry with a null id, throws and is logged by
                    // the catch below.
                    var matchingMessageTypeRename = logView.MessageTypes.SingleOrDefault(ep => ep.MessageTypeId.Value == flowEvent.MessageTypeId);
                    if (matchingMessageTypeRename != null)
                        messageType.ArtifactRenaming = matchingMessageTypeRename.ArtifactRenaming;

                    // Update the Flow Event.
                    flowEvent.MessageType = messageType;
                }
                else
                {
                    _logger.LogWarning("PopulateRepositoryAndArtifactRename: Missing Message Type with id {0}", flowEvent.MessageTypeId);
                    flowEvent.MessageTypeId = 0; // Reset to 0 to avoid any confusion in the UI. We do not use this id to as FK to Repository Tables.
                    // As with end points, `MessageType` receives whatever the manager returns for
                    // id 0.
                    flowEvent.MessageType = _messageTypeManager.GetById(flowEvent.MessageTypeId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PopulateRepositoryAndArtifactRename: Could not set Message Type {MessageTypeId}", flowEvent.MessageTypeId);
            }


            #endregion
            
            #region Populate Transports, Services, Systems & Contracts with rename info from Log View
            
            try
            {
                // The dictionary is created anew on each call, so it only ever holds this event's
                // key. The ContainsKey check below is therefore always false, and the one after
                // the Add always true.
                var transportContractLookup = new Dictionary<string, List<TransportContract>>();

                // Key joins the two ids, e.g. MessageTypeId 12 and EndpointId 5 give "12_5".
                var key = $"{flowEvent.MessageTypeId}_{flowEvent.EndpointId}";
                if (!transportContractLookup.ContainsKey(key))
                {
                    // Each transport contract's Service gets its integrations loaded, and its
                    // Contract does too when contracts are enabled. The second loop relies on
                    // these loaded lists.
                    var transportContracts = _transportContractManager.GetByMessageTypeIdAndEndPointId(flowEvent.MessageTypeId, flowEvent.EndpointId);

                    // Now populate the Service for each TransportContract with the matching service id. Then add all integrations to the service.
                    foreach (var transportContract in transportContracts)
                    {
                        if (transportContract.Service != null)
                        {
                            // `ServiceId.Value` throws when a service has no id, and this aborts
                            // the whole region into the catch below.
                            transportContract.Service.Integrations = _integrationManager.GetAllByServiceId(transportContract.Service.ServiceId.Value);
                        }

                        // Populate the Contract with the matching contract id. Then add all integrations to the contract.
                        if (_useContracts && transportContract.Contract != null)
                        {
                            transportContract.Contract.Integrations = _integrationManager.GetByContract(transportContract.Contract.ContractId.Value);
                        }
                    }

                    transportContractLookup.Add(key, transportContracts);
                }

                if (transportContractLookup.ContainsKey(key))
                {
                    // Get Transport Contracts filtered by Message Type Id and End Point Id
                    flowEvent.Services = new List<Service>();
                    // These lists are replaced on every call, so earlier contents on the event are
                    // dropped. Contracts is only created when `_useContracts` is set, which is why
                    // every later use of it checks that flag first.
                    flowEvent.Integrations = new List<Integration>();
                    flowEvent.Systems = new List<Gallerel.Libraries.Model.Config.System>();
                    if (_useContracts)
                        flowEvent.Contracts = new List<Contract>();

                    // Services, systems, contracts and integrations are deduplicated by id across
                    // all transport contracts. Only the first occurrence of an id is renamed and
                    // added, and later transport contracts carrying the same service add none of
                    // their integrations or system.
                    foreach (var transportContract in transportContractLookup[key])
                    {
                        // Handle Service and Integrations

                        if (transportContract.Service != null && !flowEvent.Services.Any(es => es.ServiceId.Value == transportContract.Service.ServiceId.Value))
                        {
                            // Add Service Data
                            var matchingServiceRename = logView.Services.SingleOrDefault(ep => ep.ServiceId.Value == transportContract.Service.ServiceId.Value);
                            if (matchingServiceRename != null)
                                transportContract.Service.ArtifactRenaming = matchingServiceRename.ArtifactRenaming;

                            flowEvent.Services.Add(transportContract.Service);

                            // Add Integrations from Service
                            if (transportContract.Service.Integrations != null)
                            {
                                foreach (var integration in transportContract.Service.Integrations)
                                {
                                    // Integrations share one list with those added from contracts,
                                    // so an integration reachable through both a service and a
                                    // contract appears once.
                                    if (!flowEvent.Integrations.Any(ei => ei.IntegrationId.Value == integration.IntegrationId.Value))
                                    {
                                        var matchingIntegrationRename = logView.Integrations.SingleOrDefault(ep => ep.IntegrationId.Value == integration.IntegrationId.Value);
                                        if (matchingIntegrationRename != null)
                                            integration.ArtifactRenaming = matchingIntegrationRename.ArtifactRenaming;

                                        flowEvent.Integrations.Add(integration);
                                    }
                                }
                            }

                            // Add System Data
                            if (transportContract.Service.System != null && !flowEvent.Systems.Any(es => es.SystemId.Value == transportContract.Service.System.SystemId.Value))
                            {
                                // The system is taken from the service, and it is only looked at
                                // when the service itself was newly added in this pass.
                                var matchingSystemRename = logView.Systems.SingleOrDefault(ep => ep.SystemId.Value == transportContract.Service.System.SystemId.Value);
                                if (matchingSystemRename != null)
                                    transportContract.Service.System.ArtifactRenaming = matchingSystemRename.ArtifactRenaming;

                                flowEvent.Systems.Add(transportContract.Service.System);
                            }
                        }

                        // Contract handling runs for every transport contract, not just for ones
                        // whose service was skipped.
                        if (_useContracts && transportContract.Contract != null)
                        {
                            // Handle Contract and Integrations

                            // Check if we have already added the Contract
                            if (!flowEvent.Contracts.Any(ec => ec.ContractId.Value == transportContract.Contract.ContractId.Value))
                            {
                                // Integrations from a contract are only added the first time that
                                // contract id is seen.
                                flowEvent.Contracts.Add(transportContract.Contract);

                                // Add Integrations from Contract
                                if (transportContract.Contract.Integrations != null)
                                {
                                    foreach (var integration in transportContract.Contract.Integrations)
                                    {
                                        if (!flowEvent.Integrations.Any(ei => ei.IntegrationId.Value == integration.IntegrationId.Value))
                                        {
                                            var matchingIntegrationRename = logView.Integrations.SingleOrDefault(ep => ep.IntegrationId.Value == integration.IntegrationId.Value);
                                            if (matchingIntegrationRename != null)
                                                integration.ArtifactRenaming = matchingIntegrationRename.ArtifactRenaming;

                                            flowEvent.Integrations.Add(integration);
                                        }
                                    }
                                }
                            }

                            // Get Service from Contract.
                            var contract = _contractManager.GetById(transportContract.Contract.ContractId.Value);
                            // The contract is fetched again by id, and its Service replaces the
                            // one on the transport contract's Contract. If the fetch returns null,
                            // the existing Service stays.
                            if (contract != null)
                            {
                                // Update Contract with Service
                                transportContract.Contract.Service = contract.Service;
                            }

                            // Only the rename is applied here. The contract's service is not added
                            // to `flowEvent.Services`, and a service already in that list keeps
                            // the rename it got earlier.
                            if (transportContract.Contract.Service != null && !flowEvent.Services.Any(es => es.ServiceId.Value == transportContract.Contract.Service.ServiceId.Value))
                            {
                                // Rename Service Data
                                var matchingServiceRename = logView.Services.SingleOrDefault(ep => ep.ServiceId.Value == transportContract.Contract.Service.ServiceId.Value);
                                if (matchingServiceRename != null)
                                    transportContract.Contract.Service.ArtifactRenaming = matchingServiceRename.ArtifactRenaming;
                            }

                            // Systems reached through a contract are checked against the same list
                            // as those reached through services, so one system is added once
                            // whichever path reaches it first.
                            if (transportContract.Contract.System != null && !flowEvent.Systems.Any(es => es.SystemId.Value == transportContract.Contract.System.SystemId.Value))
                            {
                                // Add System Data
                                var matchingSystemRename = logView.Systems.SingleOrDefault(ep => ep.SystemId.Value == transportContract.Contract.System.SystemId.Value);
                                if (matchingSystemRename != null)
                                    transportContract.Contract.System.ArtifactRenaming = matchingSystemRename.ArtifactRenaming;

                                flowEvent.Systems.Add(transportContract.Contract.System);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the lists created above may be partly filled, and the event is still
                // returned that way by the caller.
                var msg = $"PopulateRepositoryAndArtifactRename: Could not set Transport Contract for Message Type: {flowEvent.MessageTypeId} and End Point: {flowEvent.EndpointId}";

                // The ApiCollection with status 500 is built only to format the log message.
                // Nothing is returned or thrown to the caller.
                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, msg, ex);

                _logger.LogError(ex, "Uri: '{SearchController_PopulateRepositoryAndArtifactRename_RequestUri}', {SearchController_PopulateRepositoryAndArtifactRename_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            }

            #endregion
        }

        /// <summary>
        /// Walks back from `toDate` by the interval. For example, 2 Weeks gives `toDate` minus 14
        /// days, and 3 Hours gives `toDate` minus 3 hours. A unit that matches none of the checks
        /// returns `toDate` unchanged, and a negative Quantity moves the date forward.
        /// </summary>
        private DateTime GetFromDateTimeInterval(TimeInterval timeInterval, DateTime toDate)
        {
            // The sign flip lets every branch use the Add* methods. The multiplication is
            // unchecked, and for the weeks branch so is the times 7.
            int negativeQuantity = timeInterval.Quantity * -1;
            DateTime fromdate = toDate;

            if (timeInterval.Unit == TimeUnit.Seconds)
                fromdate = toDate.AddSeconds(negativeQuantity);

            if (timeInterval.Unit == TimeUnit.Minutes)
                fromdate = toDate.AddMinutes(negativeQuantity);

            if (timeInterval.Unit == TimeUnit.Hours)
                fromdate = toDate.AddHours(negativeQuantity);

            if (timeInterval.Unit == TimeUnit.Days)
                fromdate = toDate.AddDays(negativeQuantity);

            if (timeInterval.Unit == TimeUnit.Weeks)
                fromdate = toDate.AddDays(negativeQuantity * 7);

            if (timeInterval.Unit == TimeUnit.Months)
                fromdate = toDate.AddMonths(negativeQuantity);

            if (timeInterval.Unit == TimeUnit.Years)
                fromdate = toDate.AddYears(negativeQuantity);

            return fromdate;
        }

        /// <summary>
        /// Sets each filter's FilterType from which id it carries, at every depth of the tree. The
        /// order of checks sets the priority: a filter with both a SearchFieldId and an
        /// EventDetailId becomes SearchField. A null list or a null Filters list is skipped.
        /// </summary>
        private void UpdateType(List<FilterGroup> restrictions)
        {
            if (restrictions != null)
            {
                foreach (var filterGroup in restrictions)
                {
                    if (filterGroup.Filters != null)
                    {
                        foreach (var filter in filterGroup.Filters)
                        {
                            if (filter.SearchFieldId != null)
                            {
                                filter.FilterType = FilterType.SearchField; //3
                            }
                            else if (filter.EventDetailId != null)
                            {
                                filter.FilterType = FilterType.EventDetail; //1
                            }
                            else if (filter.EventCommentId != null)
                            {
                                filter.FilterType = FilterType.Comment; //4
                            }
                            else
                            {
                                // A filter with none of the three ids stops the whole pass.
                                // Filters already visited keep the types set so far.
                                throw new Exception("Invalid filter type");
                            }
                        }
                    }

                    // The recursion runs even when this group had no Filters, and a null child
                    // list ends it at the null check above.
                    UpdateType(filterGroup.FilterGroups);
                }
            }
        }

        /// <summary>
        /// Flattens a filter tree depth-first: each group's own filters come first, then those of
        /// its nested groups, before the next sibling group. For example, group A with [f1] and
        /// child B with [f2], followed by group C with [f3], gives [f1, f2, f3]. A null input gives
        /// an empty list, never null.
        /// </summary>
        private List<Filter> FilterRecursive(List<FilterGroup> filterGroups)
        {
            var filters = new List<Filter>();

            if (filterGroups != null)
            {
                // Iterate through each object in the array
                foreach (var fg in filterGroups)
                {
                    // Check if the object has a 'filters' array
                    if (fg.Filters != null)
                    {
                        filters.AddRange(fg.Filters);
                    }

                    // If the object has a 'filterGroups' array, add its filters recursively
                    if (fg.FilterGroups != null)
                    {
                        filters.AddRange(FilterRecursive(fg.FilterGroups));

                    }
                }
            }

            return filters;
        }

        /// <summary>
        /// Same flattening as the overload above, for flow search filter groups.
        /// </summary>
        private List<FlowSearchFilter> FilterRecursive(List<FlowSearchFilterGroup> filterGroups)
        {
            var filters = new List<FlowSearchFilter>();

            if (filterGroups != null)
            {
                // Iterate through each object in the array
                foreach (var fg in filterGroups)
                {
                    // Check if the object has a 'filters' array
                    if (fg.Filters != null)
                    {
                        filters.AddRange(fg.Filters);
                    }

                    // If the object has a 'filterGroups' array, add its filters recursively
                    if (fg.FilterGroups != null)
                    {
                        filters.AddRange(FilterRecursive(fg.FilterGroups));
                    }
                }
            }

            return filters;
        }
        

        /// <summary>
        /// Picks the message types a flow search may use and returns them as new objects that carry
        /// only the id, one per distinct id. It returns false only when a log view that is not a
        /// system property has message types and the data source's id list leaves none of them.
        /// Otherwise it returns true, even with an empty output.
        /// </summary>
        private bool TryGetMessageTypesForSearch(FlowSearchJson flowSearchJson,  LogView logView, out List<MessageType> messageTypesOut)
        {
            var atLeastOneValidMessageTypeWasFound = false;

            // Ensure we have a list of unique MessageTypes.
            var mtsLookup = new Dictionary<int, MessageType>();

            // Populate filtered list of MessageTypes
            if (logView.MessageTypes.Count > 0 || logView.IsSystemProperty)
            {
                var messageTypes = new List<MessageType>();

                // A system property view starts from an empty list, and can only gain message
                // types from the ids in the data source below.
                if (!logView.IsSystemProperty)
                {
                    atLeastOneValidMessageTypeWasFound = true;

                    messageTypes = logView.MessageTypes;
                }
                
                // Narrowing by ids only happens when ids are not being loaded and the view shows
                // message types. Otherwise a normal view keeps all its own message types.
                if (!flowSearchJson.DataSource.LoadMessageTypeIds && logView.ShowMessageTypes)
                {
                    // Filter the LogView's MessageTypes by the id's specified.
                    if (logView.IsSystemProperty && flowSearchJson.DataSource.MessageTypeIds != null)
                    {
                        // For a system property view the requested ids are taken as given, without
                        // checking them against the view.
                        messageTypes = flowSearchJson.DataSource.MessageTypeIds.Select(id => new MessageType { MessageTypeId = id }).ToList();
                    }
                    else if (flowSearchJson.DataSource.MessageTypeIds != null)
                    {
                        // Keeps only the view's own types whose id was requested. For example,
                        // view types {1, 2, 3} and ids [2, 2, 5] give [2], and ids [7] give an
                        // empty list, which makes the method return false.
                        messageTypes = logView.MessageTypes.Where(s => flowSearchJson.DataSource.MessageTypeIds.Any(id => s.MessageTypeId == id)).ToList();
                    }
                    else
                    {
                        // No MessageTypes was found. We need to return an empty list.
                        messageTypes = new List<MessageType>();
                    }
                }

                foreach (var messageType in messageTypes)
                {
                    // Lets make sure we have a list of unique MessageTypes.
                    if (!mtsLookup.ContainsKey(messageType.MessageTypeId.Value))
                    {
                        // Duplicates are dropped by id, and `.Value` throws if a message type has
                        // no id.
                        mtsLookup.Add(messageType.MessageTypeId.Value,
                            new MessageType { MessageTypeId = messageType.MessageTypeId.Value });
                    }
                }
            }

            messageTypesOut = mtsLookup.Select(l => l.Value).ToList();

            // Validation
            if (atLeastOneValidMessageTypeWasFound)
            {
                // We have at least one valid MessageType. Lets use it.
                return messageTypesOut.Count() > 0;
            }

            // Reached when the view is a system property or has no message types, so an empty list
            // still counts as success.
            return true; 
        }
    }
}
