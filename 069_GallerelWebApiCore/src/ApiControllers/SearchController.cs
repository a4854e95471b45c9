/*
 * Exposes two authenticated GET endpoints under api/Search: one searches configuration items, the
 * other searches the search-field values of a logged flow event. The controller gets its managers
 * and services by constructor injection. On each construction it reads the contract and
 * directory-group switches through the shared IAppCache, parsing the stored system parameters only
 * when the cache has no entry. GallerelSearch turns the caller's roles, the licensed product keys
 * and per-area view permissions into a list of configuration item type numbers, passes that list
 * with the filter to the repository search, and caches the wrapped result for ten seconds.
 * FlowSearchFieldValues resolves the log view with an access check, requires the search field to
 * belong to that view unless the view is a system property, and then counts and pages the matching
 * values. Both actions turn any exception into a logged 500 response that carries an error
 * collection.
 */
using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Plugins;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// API for Gallerel Search
    /// </summary>
    [ApiController]
    [Route("api/Search")]
    public partial class SearchController : ControllerBase
    {
        /// <summary>
        /// Used by both actions to record the request URI and the error text when an exception
        /// becomes a 500 response.
        /// </summary>
        private readonly ILogger<SearchController> _logger;
        /// <summary>
        /// Shared application cache, kept after construction so GallerelSearch can store per-filter
        /// results in it.
        /// </summary>
        private readonly IAppCache _cache;

        // Managers
        private readonly LogDatabasesManager _logDatabasesManager;
        /// <summary>
        /// Injected managers are stored as they arrive; only some of them are used by the two
        /// actions in this part of the controller.
        /// </summary>
        private readonly TimeIntervalConfigManager _timeIntervalConfigManager;
        private readonly DisplayFieldManager _displayFieldManager;
        private readonly FilterGroupManager _filterGroupManager;
        private readonly LogSearchManager _logSearchManager;
        private readonly RepositoryManager _repositoryManager;
        private readonly ContractManager _contractManager;
        private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
        private readonly SystemManager _systemManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly EventDetailManager _eventDetailManager;
        private readonly EventCommentManager _eventCommentManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly SearchFieldManager _searchFieldManager;
        private readonly MessageTypeManager _messageTypeManager;
        private readonly ServiceManager _serviceManager;
        private readonly StylesheetManager _stylesheetManager;
        private readonly EndPointManager _endPointManager;
        private readonly SystemParameterManager _systemParameterManager;
        private readonly SearchFieldLinkManager _searchFieldLinkManager;
        private readonly TransportContractManager _transportContractManager;
        private readonly IntegrationManager _integrationManager;
        private readonly MessageManager _messageManager;
        private readonly AuditManager _auditManager;
        private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;

        // Services
        private readonly LogViewService _logViewService;
        private readonly UserService _userService;

        /// <summary>
        /// Set once per controller instance from the cached UseContracts system parameter;
        /// GallerelSearch uses it to decide whether contracts can be searched at all.
        /// </summary>
        private readonly bool _useContracts;
        /// <summary>
        /// Set once per controller instance from the cached UseActiveDirectoryGroups parameter;
        /// only when it is true can administrators find User items through GallerelSearch.
        /// </summary>
        private readonly bool _useActiveDirectoryGroups;
        private const string REVIEW_DIAG = "Please review the diagnostics file for additional information.";


        /// <summary>
        /// Search controller
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="cache"></param>
        /// <param name="logDatabasesManager"></param>
        /// <param name="timeIntervalConfigManager"></param>
        /// <param name="displayFieldManager"></param>
        /// <param name="filterGroupManager"></param>
        /// <param name="logSearchManager"></param>
        /// <param name="contractManager"></param>
        /// <param name="mathematicalOperatorsManager"></param>
        /// <param name="systemManager"></param>
        /// <param name="logAgentManager"></param>
        /// <param name="eventDetailManager"></param>
        /// <param name="eventCommentManager"></param>
        /// <param name="customMetaDataManager"></param>
        /// <param name="customFieldManager"></param>
        /// <param name="searchFieldManager"></param>
        /// <param name="messageTypeManager"></param>
        /// <param name="serviceManager"></param>
        /// <param name="stylesheetManager"></param>
        /// <param name="endPointManager"></param>
        /// <param name="systemParameterManager"></param>
        /// <param name="searchFieldLinkManager"></param>
        /// <param name="transportContractManager"></param>
        /// <param name="integrationManager"></param>
        /// <param name="messageManager"></param>
        /// <param name="auditManager"></param>
        /// <param name="displayFieldConfigurationManager"></param>
        /// <param name="logViewService"></param>
        /// <param name="userService"></param>
        /// <param name="repositoryManager"></param>
        public SearchController(
            ILogger<SearchController> logger,
            IAppCache cache,
            LogDatabasesManager logDatabasesManager,
            TimeIntervalConfigManager timeIntervalConfigManager,
            DisplayFieldManager displayFieldManager,
            FilterGroupManager filterGroupManager,
            LogSearchManager logSearchManager,
            ContractManager contractManager,
            MathematicalOperatorsManager mathematicalOperatorsManager,
            SystemManager systemManager,
            LogAgentManager logAgentManager,
            EventDetailManager eventDetailManager,
            EventCommentManager eventCommentManager,
            CustomMetaDataManager customMetaDataManager,
            CustomFieldManager customFieldManager,
            SearchFieldManager searchFieldManager,
            MessageTypeManager messageTypeManager,
            ServiceManager serviceManager,
            StylesheetManager stylesheetManager,
            EndPointManager endPointManager,
            SystemParameterManager systemParameterManager,
            SearchFieldLinkManager searchFieldLinkManager,
            TransportContractManager transportContractManager,
            IntegrationManager integrationManager,
            MessageManager messageManager,
            AuditManager auditManager,
            DisplayFieldConfigurationManager displayFieldConfigurationManager,
            LogViewService logViewService,
            UserService userService,
            RepositoryManager repositoryManager)
        {
            _logger = logger;

            _logDatabasesManager = logDatabasesManager;
            _timeIntervalConfigManager = timeIntervalConfigManager;
            _displayFieldManager = displayFieldManager;
            _filterGroupManager = filterGroupManager;
            _logSearchManager = logSearchManager;
            _contractManager = contractManager;
            _mathematicalOperatorsManager = mathematicalOperatorsManager;
            _systemManager = systemManager;
            _logAgentManager = logAgentManager;
            _eventDetailManager = eventDetailManager;
            _eventCommentManager = eventCommentManager;
            _customMetaDataManager = customMetaDataManager;
            _customFieldManager = customFieldManager;
            _searchFieldManager = searchFieldManager;
            _messageTypeManager = messageTypeManager;
            _serviceManager = serviceManager;
            _stylesheetManager = stylesheetManager;
            _endPointManager = endPointManager;
            _systemParameterManager = systemParameterManager;
            _searchFieldLinkManager = searchFieldLinkManager;
            _transportContractManager = transportContractManager;
            _integrationManager = integrationManager;
            _messageManager = messageManager;
            _auditManager = auditManager;
            _displayFieldConfigurationManager = displayFieldConfigurationManager;



            _logViewService = logViewService;
            _userService = userService;

            _repositoryManager = repositoryManager;

            // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding whitespace
            // ignored) and throws otherwise, so a bad parameter value makes construction fail. The
            // cache key is shared across instances, so after the first success the parameter is
            // not read again while the entry lives.
            _useContracts = cache.GetOrAdd("BaseApiController_UseContracts", () => bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value));
            // Same cached-parse pattern as the contracts switch, with its own cache key so the two
            // values never overwrite each other.
            _useActiveDirectoryGroups = cache.GetOrAdd("BaseApiController_UseActiveDirectoryGroups", () => bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseActiveDirectoryGroups).Value));

            // Assigned after the two lookups above, which use the constructor parameter directly
            // rather than this field.
            _cache = cache;
        }

        /// <summary>
        /// Searches configuration items across products for the current user. The filter, page size
        /// (default 25) and page number (default 1) go to the repository search, which only sees
        /// the item types the user's licence, permissions and administrator status allow.
        /// </summary>
        [HttpGet]
        [ActionName("GallerelSearch")]
        [Route("GallerelSearch")]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<GallerelSearchResult>))]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GallerelSearch([FromServices] ProductKeyService productKeyService, [FromServices] PermissionManager permissionManager, string filter, int numberOfItems = 25, int page = 1)
        {
            try
            {
                // The current user is read outside the cache lambda because their roles are part
                // of the cache key.
                var user = _userService.GetCurrentUser();
                var roleList = Other.GetRoleIdList(user);
                // The key joins filter, role list, page size and page with underscores, so
                // requests that agree on all four within the expiry window share one result. For
                // example, filter "order", page size 25 and page 1 form a key that starts with
                // "order_" and ends with "_25_1".
                var cacheKey = string.Join("_", filter, roleList, numberOfItems.ToString(), page.ToString());
                // The factory runs only on a cache miss. The DateTimeOffset argument sets an
                // absolute expiry ten seconds from now, so results can be up to ten seconds old.
                var searchResult = _cache.GetOrAdd(@"GallerelSearch_" + cacheKey, () =>
                {
                    // Get current users PermissionObjectTypes
                    var list = user.Roles.Select(r => r.RoleId.Value).ToList();
                    // Permissions for all role ids are fetched together and then checked one flag
                    // at a time with Permission.IsPermitted below.
                    var permissions = permissionManager.GetByRoles(list);

                    // The product key's Data dictionary is used only for key presence: each
                    // licensed area ("Repository", "Log", "Monitor", "BPM", and "Mapify" inside
                    // Repository) adds its item types only when its key exists.
                    var productKeyDictionary = productKeyService.GetProductKey().Data;

                    // Allowed ConfigItemTypes
                    var allowedConfigItemTypes = new List<ConfigItemTypes> { };

                    // Repository

                    if (productKeyDictionary.ContainsKey("Repository"))
                    {
                        // Each repository view permission unlocks exactly one item type;
                        // permissions the user lacks add nothing.
                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryApplicationsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.RepositoryApplication);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryServicesView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.RepositoryService);
                        }


                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryIntegrationsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.Integration);
                        }

                        // Contracts need both the system-wide UseContracts switch and the
                        // contracts view permission.
                        if (_useContracts)
                        {
                            if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryContractsView))
                            {
                                allowedConfigItemTypes.Add(ConfigItemTypes.Contract);
                            }
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositorySearchFieldsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.SearchField);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryStylesheetsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.Stylesheet);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryEndpointsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.EndPoint);
                        }

                        // TransportContractLink and TransportContractFieldLink are gated by the
                        // same endpoints view permission as EndPoint, so a user with that
                        // permission gets all three types.
                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryEndpointsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.TransportContractLink);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryEndpointsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.TransportContractFieldLink);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.RepositoryMessageTypesView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.MessageType);
                        }

                        // Nested inside the Repository check, so Mapify items are searchable only
                        // when both the "Repository" and "Mapify" keys are present and the user
                        // has MapifyView. Three types are then added at once.
                        if (productKeyDictionary.ContainsKey("Mapify"))
                        {
                            if (Permission.IsPermitted(permissions, PermissionObjectTypes.MapifyView))
                            {
                                allowedConfigItemTypes.Add(ConfigItemTypes.MapifyMap);
                                allowedConfigItemTypes.Add(ConfigItemTypes.MapifyFunctoid);
                                allowedConfigItemTypes.Add(ConfigItemTypes.MapifyTemplate);
                            }

                        }
                    }

                    // Log
                    if (productKeyDictionary.ContainsKey("Log"))
                    {
                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.LogViewsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.LogView);
                        }


                        // Environment connections and log databases depend on administrator status
                        // rather than on a view permission.
                        if (_userService.CurrentUserIsAdministrator())
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.EnvironmentConnection);
                            allowedConfigItemTypes.Add(ConfigItemTypes.LogDatabase);
                        }
                    }

                    // Monitor
                    if (productKeyDictionary.ContainsKey("Monitor"))
                    {
                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.MonitorViewsView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.MonitorView);
                        }

                        if (_userService.CurrentUserIsAdministrator())
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.ResourceMetric);
                            allowedConfigItemTypes.Add(ConfigItemTypes.Server);
                            allowedConfigItemTypes.Add(ConfigItemTypes.MonitorDatabase);
                        }


                        // Added for any user once the "Monitor" key is present, with no permission
                        // check.
                        allowedConfigItemTypes.Add(ConfigItemTypes.ServicesAndApplication);
                    }

                    // BPM
                    if (productKeyDictionary.ContainsKey("BPM"))
                    {
                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.BpmView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.BpmView);
                        }

                        if (Permission.IsPermitted(permissions, PermissionObjectTypes.BpmTrackView))
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.BpmTrack);
                        }
                    }

                    // This administrator block is outside every product-key check, so these types
                    // are added even when no product key is present.
                    if (_userService.CurrentUserIsAdministrator())
                    {
                        allowedConfigItemTypes.Add(ConfigItemTypes.IntegrationConfiguration);
                        allowedConfigItemTypes.Add(ConfigItemTypes.ApiKey);

                        // Users are searchable only when directory groups are in use. Roles,
                        // instances and display fields are added for every administrator.
                        if (_useActiveDirectoryGroups)
                        {
                            allowedConfigItemTypes.Add(ConfigItemTypes.User);
                        }

                        allowedConfigItemTypes.Add(ConfigItemTypes.Role);
                        allowedConfigItemTypes.Add(ConfigItemTypes.Instance);
                        allowedConfigItemTypes.Add(ConfigItemTypes.DisplayFields);
                    }

                    // Enum values are converted to their integer codes before the search. The role
                    // id list, page size and page go along with the filter.
                    var items = _repositoryManager.GallerelSearch(filter, allowedConfigItemTypes.Select(i => (int)i).ToList(), list, numberOfItems, page);

                    // The HttpContext of the request that filled the cache is used to build the
                    // collection that is then cached.
                    return ApiCollectionHelper.GetOkApiCollection(HttpContext, items);
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // On a cache hit the stored collection is returned without rechecking permissions.
                return Ok(searchResult);
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the cache factory, ends here and becomes a 500
                // collection that wraps the exception.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "List Monitor Views", ex);

                _logger.LogError(ex, "Uri: '{MonitorViewsController_List_RequestUri}', {MonitorViewsController_List_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

                // The error collection is both logged and returned, so the client gets the same
                // message that was written to the log.
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Lists the distinct values of one search field for a given event in a log database, with
        /// an optional user-entered filter. Its response carries pagination data plus an unfiltered
        /// count.
        /// </summary>
        [HttpGet]
        [ActionName("FlowSearchFieldValues")]
        [Route("FlowSearchFieldValues")]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<FlowEventDetailsSearchFieldValue>))]
        [ProducesResponseType(401, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
        public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> FlowSearchFieldValues(int logViewId, Guid eventId, int searchFieldId, int logDatabaseId, int numberOfItems, int page, string filter = "")
        {


            try
            {
                // The service returns a status code, a message and the log view. A null view means
                // access was denied or the view was not found, and the service's own status and
                // message are passed back unchanged.
                var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

                if (logView == null)
                {
                    return StatusCode(statusCode, errorMessage);
                }



                // The log database is looked up before the authorization check, and the resulting
                // object goes into the query parameters unchanged.
                var logDatabase = _logDatabasesManager.GetById(logDatabaseId);
                int unfilteredCount = 0;


                // For non-system views the search field must belong to the view's configured
                // search fields. Any other id gets 403 even if the view itself is accessible.
                if (!logView.IsSystemProperty) // If it IS a System property we do not need to evaluate AD permissions 
                {
                    // Check if the user is authorized to access this logViewName
                    var searchFields = Other.GetSearchFieldsByLogView(_displayFieldManager, _filterGroupManager, _displayFieldConfigurationManager, logView);

                    // Membership is tested by SearchFieldId alone. For example, if the view
                    // exposes search fields 4 and 9, a request for field 7 returns 403.
                    var isAuthorized = searchFields.Exists(sf => sf.SearchFieldId == searchFieldId);

                    if (!isAuthorized)
                    {
                        // A 403 collection is built here instead of being thrown, so it bypasses
                        // the 500 handler and its logging.
                        var apiCollection = ApiCollectionHelper.GetApiCollection(403, @"Forbidden. You are not allowed to view this data");

                        return StatusCode(403, apiCollection);
                    }
                }

                unfilteredCount = 0;

                // One parameter object drives both the count query and the page query, so both see
                // the same event, database, field, filter and paging values.
                var queryParameters = new FlowEventDetailsSearchFieldValueQueryParameters()
                {
                    EventId = eventId,
                    LogDatabase = logDatabase,
                    SearchFieldId = searchFieldId,
                    NumberOfItems = numberOfItems,
                    Filter = filter, // What the end-user entered and wants to search for 
                    Page = page
                };


                var searchFieldValues = new List<FlowEventDetailsSearchFieldValue>();
                // The total is counted first because pagination validation and the response
                // metadata both depend on it.
                var totalItems = _logSearchManager.FlowSearchFieldValuesCount(queryParameters);
                // The count is computed by a helper on this partial class from the same query
                // parameters and the filtered total. It is reported separately from the filtered
                // total.
                unfilteredCount = UnfilteredCount(queryParameters, totalItems);

                // Values are fetched only when the requested page is valid for the total.
                // Otherwise the empty list created above is returned with status 200 and the same
                // pagination data.
                if (ValidationHelper.ValidPaginationGetAll(totalItems, numberOfItems, page))
                {
                    searchFieldValues = _logSearchManager.FlowSearchFieldValues(queryParameters);
                }

                // Pagination is built from the total count, the requested page and the page size.
                // The extra dictionary entry publishes the unfiltered count under
                // X-Unfiltered-Count.
                var apiCollectionForReturn = ApiCollectionHelper.GetOkApiCollection(
                               HttpContext, searchFieldValues,
                               new Libraries.Models.Generic.Api.Collection_Json.Pagination(totalItems, page, numberOfItems),
                               new Dictionary<string, string>() { { "X-Unfiltered-Count", unfilteredCount.ToString() } });

                return Ok(apiCollectionForReturn);
            }
            catch (Exception ex)
            {

                // The error collection is labelled with this action's name and wraps the caught
                // exception.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "FlowSearchFieldValues", ex);

                _logger.LogError(ex, "Uri: '{SearchController_FlowSearchFieldValues_RequestUri}', {SearchController_FlowSearchFieldValues_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());


                // Every unexpected failure, whether in the access check, the count or the value
                // query, results in this 500 with the error collection in the body.
                return StatusCode(500, apiCollection);
            }
        }
    }
}
