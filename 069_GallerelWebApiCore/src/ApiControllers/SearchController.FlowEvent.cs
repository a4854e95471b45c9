using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore;
using Swashbuckle.AspNetCore.Filters;
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.WebAPICore.Helper;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// SearchController
    /// </summary>
    public partial class SearchController : ControllerBase
    {
        #region Search
        /// <summary>
        /// v4.0 Parameter numberOfSearchFieldValues added to get SearchField.Values.
        /// Get the Flow View model of the event that matches the parameter eventId.
        /// Returns a REST v3.x compatible Event Details (now v4) model object if the calling user have access to
        /// the MessageView parameter logViewId and the event exists.
        /// Note: Parameter logDatabaseId is required if the flow view contains event from multiple log databases - Avoid
        /// specific event call to be much slower than it needs to be.
        /// </summary>
        /// <param name="logViewId"></param>
        /// <param name="eventId"></param>
        /// <param name="logDatabaseId"></param>
        /// <param name="numberOfSearchFieldValues">Number of SearchField values to get. Value 10 returns the first ten. Value -1 returns all.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("FlowEvent")]
        [Route("FlowEvent")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Authenticated")]
        [ProducesResponseType(typeof(FlowEventDetailsEvent), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        public ActionResult<ApiCollection> FlowEvent(int logViewId, Guid eventId, int logDatabaseId, int numberOfSearchFieldValues = 0)
        {
            try
            {
                #region Must have a LogView
                // A null log view means either not found or no access. The status code and message
                // from the service are passed straight back to the caller, so the two cases stay
                // distinct.
                var (logViewIfUserHaveAccessStatusCode, logViewIfUserHaveAccessMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

                // Not found or no access
                if (logView == null)
                    return StatusCode(logViewIfUserHaveAccessStatusCode, logViewIfUserHaveAccessMessage);

                #endregion

                // Must set the log database  (do a repository call here for fully populated properties)
                var logDataBase = _logDatabasesManager.GetById(logDatabaseId);

                // We must have a log database object.
                if (logDataBase == null)
                {
                    // This is caught by the outer catch, so an unknown logDatabaseId is answered
                    // with 500 and an error collection, not 404.
                    throw new Exception($"Log Database with ID '{logDatabaseId}' not found");
                }

                #region Flowview

                // Get the event (headers and SearchFields Name+Values)
                var flowEvent = _logSearchManager.FlowEvent(eventId, logDataBase, numberOfSearchFieldValues);
                PopulateRepositoryAndArtifactRename(logView, flowEvent);

                // NEW In v5.8 Add links to each FlowEventDetailsSearchField, the NEW way links are defined
                // using SearchFieldLinkId:s instead of a comma separeted list in SearchFieldExpression.Links
                // - Reason for change is Search Rules actions
                foreach (var searchField in flowEvent.EventDetailsSearchFields)
                {
                    // NEW v5.8.2 - Ensure that only active SearchFieldLink:s exists
                    var searchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId(searchField.SearchFieldId);

                    // Replaces whatever list the event came with, so it holds only the active
                    // links fetched above. Without the reset, the Add below would append to the
                    // existing list or fail on a null one.
                    searchField.SearchFieldLinks = [];

                    // Add the links to the search field from data
                    foreach (var searchFieldLink in searchFieldLinks)
                    {
                        // Only these five fields are copied into the response link.
                        searchField.SearchFieldLinks.Add(new FlowEventDetailsSearchFieldLink()
                        {
                            SearchFieldLinkId = searchFieldLink.SearchFieldLinkId,
                            SearchFieldId = searchFieldLink.SearchFieldId,
                            Name = searchFieldLink.Name,
                            Description = searchFieldLink.Description,
                            WebSite = searchFieldLink.WebSite
                        });

                    }
                }

                // #REF1 We have one log connection that is System Properties, No access to Log View.
                if (logView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.XMLEventView))
                {
                    if (flowEvent != null)
                    {
                        if (flowEvent.MessageGuid != null)
                        {
                            // Message context is added only when the view grants XMLEventView and
                            // the event has a message guid. Otherwise Context stays as the search
                            // manager returned it.
                            flowEvent.Context = _messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDataBase);
                        }
                    }
                }

                // Add additional fields, has to be done in the WebAPI
                if (flowEvent.MessageType != null)
                {
                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();
                    // MessageTypeId.Value throws when the id is null. The outer catch turns that
                    // into a 500. Each block below starts its own audit helper with a fresh
                    // correlation id, and the timer starts just before plugin extraction.
                    flowEvent.MessageType.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByMessageTypeId(flowEvent.MessageType.MessageTypeId.Value), flowEvent, _auditManager, auditHelper);

                    // Custom MetaData
                    flowEvent.MessageType.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByMessageTypeId(flowEvent.MessageType.MessageTypeId.Value);

                    // Artifact renamings
                    var messageTypes = _messageTypeManager.GetAllActiveByMessageViewId(logViewId).ToList();

                    // We know this message type in company with the search result
                    if (messageTypes != null && messageTypes.Count > 0)
                    {
                        // FirstOrDefault yields null when the event's message type is not among
                        // the view's active message types. That null is what gets passed to the
                        // renaming helper.
                        flowEvent.MessageType.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_Repository(messageTypes.FirstOrDefault(ar => ar.MessageTypeId.Value == flowEvent.MessageType.MessageTypeId.Value));
                    }

                    // Get all search fields
                    flowEvent.MessageType.SearchFields = _searchFieldManager.GetAllByMessageType(flowEvent.MessageType.MessageTypeId.Value);
                    if (flowEvent.MessageType.SearchFields != null)
                    {
                        // Renaming is resolved against the search fields configured for this log
                        // view, not against the message type's own list.
                        List<SearchField> artifactRenamingSearchFields = _searchFieldManager.GetSearchFieldsByMessageViewId(logViewId);
                        // ToList copies only the list. The lambda sets properties on the same
                        // SearchField objects that flowEvent holds.
                        flowEvent.MessageType.SearchFields.ToList().ForEach(sf =>
                        {
                            sf.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_SearchField(sf, artifactRenamingSearchFields);
                        });

                        flowEvent.MessageType.SearchFields.ToList().ForEach(sf =>
                        {
                            // Each expression is cut down to these four properties, and everything
                            // else is dropped from the response. A null SearchFieldExpressions
                            // throws here and ends as a 500.
                            sf.SearchFieldExpressions = sf.SearchFieldExpressions.Select(sfe =>
                            new Libraries.Model.Config.SearchFieldExpression
                            {
                                SearchFieldExpressionId = sfe.SearchFieldExpressionId,
                                SearchFieldId = sfe.SearchFieldId,
                                SuppressWarnings = sfe.SuppressWarnings,

                                IsGlobal = sfe.IsGlobal
                            }).ToList();
                        });

                        // Stays null for system property views, so UpdateSearchFieldsForEvent gets
                        // no display/filter fields for them.
                        List<SearchField> additionalSearchFields = null;
                        if (logView.IsSystemProperty == false)
                        {
                            additionalSearchFields = Gallerel.WebAPICore.Helpers.Other.GetSearchFieldsByLogView(_displayFieldManager, _filterGroupManager, _displayFieldConfigurationManager, logView);
                        }

                        // Falls back to true when the parameter is missing or not a valid bool. A
                        // missing key throws on .Value and is caught below like a parse error.
                        var setSearchFieldToEmptyStringValue = true;
                        try
                        {
                            setSearchFieldToEmptyStringValue = (bool)bool.Parse((_systemParameterManager.GetByKey(SystemParameterKeys.HideSearchFieldValuesInLogViews)).Value);
                        }
                        catch (Exception exc)
                        {
                            _logger.LogError(exc, "System parameter " + SystemParameterKeys.HideSearchFieldValuesInLogViews + " parse error");
                        }
                        // Must run after renaming and expression trimming so it works on the final
                        // search field objects.
                        LogEventHelper.UpdateSearchFieldsForEvent(flowEvent, additionalSearchFields, logView.IsSystemProperty, setSearchFieldToEmptyStringValue);
                    }

                    // Stylesheets
                    flowEvent.MessageType.Stylesheets = _stylesheetManager.GetLightByMessageType(flowEvent.MessageType.MessageTypeId.Value, true);
                }

                // We have an end point we have more to do with repository renaming
                if (flowEvent.EndPoint != null)
                {
                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();
                    flowEvent.EndPoint.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByEndPointId(flowEvent.EndPoint.EndPointId.Value), flowEvent, _auditManager, auditHelper);

                    // Custom MetaData
                    flowEvent.EndPoint.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByEndPointId(flowEvent.EndPoint.EndPointId.Value);

                    // Artifact renamings
                    var endPoints = _endPointManager.GetAllActiveByMessageViewId(logViewId).ToList();

                    // We know this endpoint in company with the search result
                    if (endPoints != null && endPoints.Count > 0)
                    {
                        flowEvent.EndPoint.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_Repository(endPoints.FirstOrDefault(ar => ar.EndPointId.Value == flowEvent.EndPoint.EndPointId.Value));
                    }
                }

                // We have one or more services, this means it can be mapping by Integration
                if (flowEvent.Services != null && flowEvent.Services.Count > 0)
                {
                    // Filter - Only active, not deleted repository objects
                    flowEvent.Services = flowEvent.Services.Where(s => !s.IsDeleted).ToList();
                    // Deleted services are removed first, so no custom fields, metadata or
                    // renaming are fetched for them. Deleted integrations under each remaining
                    // service are removed too.
                    flowEvent.Services.ToList().ForEach(s =>
                    {
                        s.Integrations = s.Integrations.Where(i => !i.IsDeleted).ToList();
                    });

                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();
                    // One custom field lookup and plugin extraction per service. All services
                    // share this audit helper.
                    flowEvent.Services.ToList().ForEach(s => s.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByServiceId(s.ServiceId.Value), flowEvent, _auditManager, auditHelper));

                    // Custom MetaData
                    flowEvent.Services.ToList().ForEach(s => s.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(s.ServiceId.Value));

                    // Artifact renamings
                    var artifactRenamingServices = _serviceManager.GetAllActiveByMessageViewId(logViewId).ToList();
                    if (artifactRenamingServices != null && artifactRenamingServices.Count > 0)
                    {
                        // A service missing from the view's active services gets the helper's
                        // result for null.
                        flowEvent.Services.ToList().ForEach(s => s.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_Repository(artifactRenamingServices.FirstOrDefault(ar => ar.ServiceId.Value == s.ServiceId.Value)));
                    }
                }

                // We have one or more contracts, this means it can be mapping by Integration
                if (_useContracts && flowEvent.Contracts != null && flowEvent.Contracts.Count > 0)
                {
                    // Filter - Only active, not deleted repository objects
                    flowEvent.Contracts = flowEvent.Contracts.Where(c => !c.IsDeleted).ToList();
                    // Contracts are handled only when _useContracts is set. No artifact renaming
                    // is applied to contracts here.
                    flowEvent.Contracts.ToList().ForEach(c =>
                    {
                        c.Integrations = c.Integrations.Where(i => !i.IsDeleted).ToList();
                    });

                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();
                    flowEvent.Contracts.ToList().ForEach(c => c.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByContractId(c.ContractId.Value), flowEvent, _auditManager, auditHelper));

                    // Custom MetaData
                    flowEvent.Contracts.ToList().ForEach(c => c.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByContractId(c.ContractId.Value));
                }

                // We have one or more systems
                if (flowEvent.Systems != null && flowEvent.Systems.Count > 0)
                {
                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();

                    flowEvent.Systems.ToList().ForEach(s =>
                        s.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsBySystemId(s.SystemId.Value), flowEvent, _auditManager, auditHelper));

                    // Custom MetaData
                    flowEvent.Systems.ToList().ForEach(s => s.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasBySystemId(s.SystemId.Value));

                    // Artifact renamings
                    var artifactRenamingSystems = _systemManager.GetAllActiveByMessageViewId(logViewId).ToList();
                    if (artifactRenamingSystems != null && artifactRenamingSystems.Count > 0)
                    {
                        // Same first-match lookup as the other blocks, written as Where plus
                        // FirstOrDefault.
                        flowEvent.Systems.ToList().ForEach(s => s.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_Repository(artifactRenamingSystems.Where(ar => ar.SystemId.Value == s.SystemId.Value).FirstOrDefault()));
                    }
                }

                // We have one or more integrations
                if (flowEvent.Integrations != null && flowEvent.Integrations.Count > 0)
                {
                    // Filter - Only active, not deleted repository objects
                    flowEvent.Integrations = flowEvent.Integrations.Where(i => !i.IsDeleted).ToList();

                    // Custom fields
                    var auditHelper = new LogAuditHelper(nameof(SearchController), nameof(FlowEvent))
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    auditHelper.StartTimer();
                    flowEvent.Integrations.ToList().ForEach(i => i.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByIntegrationId(i.IntegrationId.Value), flowEvent, _auditManager, auditHelper));

                    // Custom MetaData
                    flowEvent.Integrations.ToList().ForEach(i => i.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(i.IntegrationId.Value));

                    // Artifact renamings
                    var artifactRenamingIntegrations = _integrationManager.GetAllActiveByMessageViewId(logViewId).ToList();
                    if (artifactRenamingIntegrations != null && artifactRenamingIntegrations.Count > 0)
                    {
                        // An integration missing from the view's active integrations gets the
                        // helper's result for null.
                        flowEvent.Integrations.ToList().ForEach(i => i.ArtifactRenaming = ArtifactRenamingHelper.ArtifactRenaming_Repository(artifactRenamingIntegrations.FirstOrDefault(ar => ar.IntegrationId.Value == i.IntegrationId.Value)));
                    }
                }

                // Must have Service/Integration OR Contract/Integration to be able to look up transport contracts.
                if ((flowEvent.Services != null && flowEvent.Services.Count > 0) || (_useContracts && flowEvent.Contracts != null && flowEvent.Contracts.Count > 0))
                {
                    // Transport contracts are keyed by message type and endpoint, so both ids must
                    // be present.
                    if (flowEvent.EndPoint != null && flowEvent.EndPoint.EndPointId != null)
                    {
                        if (flowEvent.MessageType != null && flowEvent.MessageType.MessageTypeId != null)
                        {
                            // Add transport contracts, Mapping between Service and Endpoint - now also contract
                            flowEvent.TransportContracts = _transportContractManager.GetByMessageTypeIdAndEndPointId(flowEvent.MessageType.MessageTypeId.Value, flowEvent.EndPoint.EndPointId.Value);

                            // Remove unneccesary API calls to get all MessageType:s and EndPoint:s.
                            flowEvent.TransportContracts.ToList().ForEach(tc => tc.MessageTypes = null);
                            // Clearing these keeps every message type and endpoint of each
                            // contract out of the response.
                            flowEvent.TransportContracts.ToList().ForEach(tc => tc.EndPoints = null);

                            // Complete Integration logic, Add fully populated transport contract m. Integration
                            if (flowEvent.Integrations != null && flowEvent.Integrations.Count > 0)
                            {
                                // Read from DB.
                                List<Integration> allIntegrations = new List<Integration>();
                                // Each integration is read again by id to get its Services, which
                                // the matching below depends on. This makes one repository call
                                // per integration.
                                foreach (var integration in flowEvent.Integrations)
                                {
                                    allIntegrations.Add(_integrationManager.GetById(integration.IntegrationId.Value));
                                }

                                // Reference consistency - One and the same Integration from Repository
                                var comparer = new Service_Id_Comparer();   // Only ServiceId matters
                                // Each service gets integrations from allIntegrations, so
                                // transport contracts sharing a service point at the same
                                // Integration objects.
                                foreach (var tc in flowEvent.TransportContracts)
                                {
                                    if (tc.Service != null)
                                    {
                                        // Services are compared by ServiceId only. Two service
                                        // objects with equal ids match even if other properties
                                        // differ.
                                        tc.Service.Integrations =
                                            allIntegrations.Where(i => i.Services != null && i.Services.Any(s => comparer.Equals(s, tc.Service))).ToList();
                                    }
                                    else if (tc.Contract != null)
                                    {
                                        // The Contract has no service, get the service from the contract (from DB)
                                        var contract = _contractManager.GetById(tc.Contract.ContractId.Value);
                                        // The contract is read from the repository because the
                                        // transport contract's contract carries no service. If the
                                        // lookup or its service is null, this transport contract
                                        // gets no integrations.
                                        if (contract != null && contract.Service != null)
                                        {
                                            // The repository service object is attached directly.
                                            // The Integrations assignment below sets it on that
                                            // same object.
                                            tc.Contract.Service = contract.Service;

                                            tc.Contract.Service.Integrations = allIntegrations.Where(i => i.Services != null && i.Services.Any(s => comparer.Equals(s, tc.Contract.Service))).ToList();
                                        }
                                    }
                                }

                                // This must come after the matching loop, because the loop reads
                                // i.Services. Clearing it keeps services from being nested again
                                // inside each integration in the response.
                                allIntegrations.ForEach(i => { i.Services = null; });
                            }

                            LogEventHelper.Repository_CleanServiceAndContractInTransportContracts(flowEvent.TransportContracts);
                        }
                    }
                }

                // Success is always wrapped in an ApiCollection built from the current
                // HttpContext.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, flowEvent);
                return Ok(apiCollection);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in this action ends here, including null .Value accesses and the
                // missing log database case, and is answered with 500 plus an error collection.
                var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, nameof(FlowEvent), ex);
                // Logs the request URI together with the collection's error message, so the entry
                // can be matched to the failing call.
                _logger.LogError(ex, "Uri: '{SearchController_FlowEvent_RequestUri}', {SearchController_FlowEvent_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionError);
            }
        }
        #endregion
    }
}
