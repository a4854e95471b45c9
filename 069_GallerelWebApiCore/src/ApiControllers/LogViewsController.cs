/*
 * Serves the HTTP API for log views: a cached, paged list, single-view reads, admin-only create,
 * copy, edit, delete and restore (singly or in batches), and listings of the fields, message
 * types, endpoints, systems, services, contracts, integrations, agents and roles a view exposes.
 * Every read of one view first goes through LogViewService's access-checked fetch, then the
 * private loader fills in columns, filters, group-by fields and role permissions. Child listings
 * return the whole catalog when the view is a system property, and the view's own items otherwise.
 * List results live in IAppCache under keys from ListCacheKey, which every write invalidates, and
 * writes on one id also clear LogViewService's per-view cache. Each action catches every
 * exception, logs it with the request URI, and answers 500 with an ApiCollection error body.
 */
using LazyCache;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config.Interfaces;
using EndPoint = Gallerel.Libraries.Model.Config.EndPoint;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers
{
    using Microsoft.AspNetCore.Mvc;
    using System.Net;

    /// <summary>
    /// Every route below sits under api/LogViews. [ApiController] makes ASP.NET Core answer
    /// model-binding failures with an automatic 400 before any action body runs, so the validation
    /// inside the actions only sees bodies that bound.
    /// </summary>
    [ApiController]
    [Route("api/LogViews")]
    public class LogViewsController : ControllerBase
    {
        /// <summary>
        /// Receives one LogError per failed action, carrying the request URI and the message the
        /// ApiCollection error helper built, under a structured property name unique to that
        /// action.
        /// </summary>
        private readonly ILogger<LogViewsController> _logger;
        /// <summary>
        /// Holds only the ListLogViews results in this class. Add, Edit, Delete, Restore and the
        /// batch actions call Invalidate on it with the LogViews_List prefix that ListCacheKey puts
        /// at the start of every key.
        /// </summary>
        private readonly IAppCache _cache;
        /// <summary>
        /// Does the persistence work for log views themselves: the plain and role-based counts,
        /// paged and light queries, name lookups, GetById, Save, Delete and Restore.
        /// </summary>
        private readonly LogViewManager _logViewManager;
        /// <summary>
        /// Supplies the single field, the paged field lists, the table columns, the group-by fields
        /// and the available display fields; the loader adds search field links to body fields
        /// through the next manager.
        /// </summary>
        private readonly DisplayFieldManager _displayFieldManager;
        private readonly SearchFieldLinkManager _searchFieldLinkManager;
        /// <summary>
        /// Read only by the loader, for views whose ShowCustomizedColumns is Dashboard, and passed
        /// to GetDefaultColumnsForLogView.
        /// </summary>
        private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
        private readonly FilterGroupManager _filterGroupManager;
        /// <summary>
        /// Read only by UpdatePermissions, which fetches every LogView permission for one view id
        /// and then splits the list by role.
        /// </summary>
        private readonly PermissionManager _permissionManager;
        /// <summary>
        /// These managers back the child listings. Most have a catalog-wide count and page query,
        /// used when the view is a system property, and a per-view query keyed by the view id, used
        /// otherwise.
        /// </summary>
        private readonly IntegrationManager _integrationManager;
        private readonly EndPointManager _endPointManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly MessageTypeManager _messageTypeManager;
        private readonly SystemManager _systemManager;
        private readonly ServiceManager _serviceManager;
        private readonly EndPointTypeManager _endPointTypeManager;
        private readonly RoleManager _roleManager;
        /// <summary>
        /// Sets the known search field data types on each DisplayField before it is sent; the paged
        /// field listing loads the operator list once and passes it along for every field.
        /// </summary>
        private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
        private readonly ContractManager _contractManager;
        private readonly TagManager _tagManager;
        /// <summary>
        /// Decides between the administrator path and the role-restricted path, and supplies the
        /// current user whose Roles drive the role-based counts and queries.
        /// </summary>
        private readonly UserService _userService;
        /// <summary>
        /// Used only in Add, to fill Roles with the default LogView roles when the posted body
        /// leaves Roles null.
        /// </summary>
        private readonly PermissionsService _permissionsService;
        /// <summary>
        /// Gives the access-checked fetch that every per-view read uses, returning a status code, a
        /// message and the view (null when refused). Edit, Delete, Restore and the batch actions
        /// also call RemoveCacheForUser with the affected id.
        /// </summary>
        private readonly LogViewService _logViewService;

        /// <summary>
        /// Holds the same segment that ends the controller's Route attribute.
        /// </summary>
        internal static string RoutePrefix = "LogViews";

        /// <summary>
        /// Builds the shared cache key for the Log Views list endpoint.
        /// </summary>
        public static string ListCacheKey(bool? includeDeleted, int numberOfItems, int page, string filter, string tagIds, bool byRole, string orderBy, bool light, bool excludeAdminView, string roleScope)
        {
            // Joins all ten arguments with underscores behind a fixed prefix, so each distinct
            // argument set gets its own entry. For example (false, 25, 2, "ord", "3,4", true,
            // "Name", true, false, "7") gives
            // "LogViews_List_False_25_2_ord_3,4_True_Name_True_False_7". Because the prefix is
            // shared, the writes can drop every list entry at once by invalidating on it.
            return $"LogViews_List_{string.Join("_", includeDeleted, numberOfItems, page, filter, tagIds, byRole, orderBy, light, excludeAdminView, roleScope)}";
        }

        /// <summary>
        /// The Admin view (id 0) is built in and can't be deleted or restored.
        /// </summary>
        public const string AdminViewIsProtectedMessage = "The Admin view (id 0) is built in: it can't be deleted or restored";

        /// <summary>
        /// Whether the given Log View id is the built-in Admin view.
        /// </summary>
        public static bool IsAdminView(int id) => id == 0;

        /// <summary>
        /// All dependencies come from dependency injection and are only stored here. ASP.NET Core
        /// creates a controller per request, so these references are the only state an instance
        /// carries.
        /// </summary>
        public LogViewsController(ILogger<LogViewsController> logger, IAppCache cache, PermissionsService permissionsService,
            UserService userService, LogViewManager logViewManager, DisplayFieldManager displayFieldManager, SearchFieldLinkManager searchFieldLinkManager,
            DisplayFieldConfigurationManager displayFieldConfigurationManager, FilterGroupManager filterGroupManager,
            PermissionManager permissionManager, IntegrationManager integrationManager, EndPointManager endPointManager,
            LogAgentManager logAgentManager, MessageTypeManager messageTypeManager, SystemManager systemManager, ServiceManager serviceManager,
            EndPointTypeManager endPointTypeManager, RoleManager roleManager, MathematicalOperatorsManager mathematicalOperatorsManager,
            ContractManager contractManager, TagManager tagManager, LogViewService logViewService)
        {
            _logger = logger;
            _cache = cache;
            _permissionsService = permissionsService;
            _userService = userService;
            _logViewManager = logViewManager;
            _displayFieldManager = displayFieldManager;
            _searchFieldLinkManager = searchFieldLinkManager;
            _displayFieldConfigurationManager = displayFieldConfigurationManager;
            _filterGroupManager = filterGroupManager;
            _permissionManager = permissionManager;
            _integrationManager = integrationManager;
            _endPointManager = endPointManager;
            _logAgentManager = logAgentManager;
            _messageTypeManager = messageTypeManager;
            _systemManager = systemManager;
            _serviceManager = serviceManager;
            _endPointTypeManager = endPointTypeManager;
            _roleManager = roleManager;
            _mathematicalOperatorsManager = mathematicalOperatorsManager;
            _contractManager = contractManager;
            _tagManager = tagManager;
            _logViewService = logViewService;
        }

        /// <summary>
        /// Retrieves a list of Message View objects, with pagination.
        /// </summary>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="byRole">Role to consider?</param>
        /// <param name="orderBy">Order results by "Name", prefix with "-" to have reverse order</param>
        /// <param name="light">Light version (excludes all fields?)</param>
        /// <param name="tagIds">Filter by Tag Ids, separated by ','</param>
        /// <param name="excludeAdminView">Exclude the built-in Admin Log View?</param>
        /// <response code="200">Returns a list with zero to many Message Views.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<LogView>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet("")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> ListLogViews(bool? includeDeleted = default, int numberOfItems = 25, int page = 1, string filter = "", bool byRole = false, string orderBy = null, string tagIds = null, bool light = false, bool excludeAdminView = false)
        {
            // The list is built inside a cache factory keyed by the query and the caller's role
            // scope. The factory picks the administrator path (all views) or the role path (views
            // the user's roles allow), counts, checks the page, queries, and wraps the result with
            // a header. Both the collection and the header are cached together for ten seconds. A
            // hit and a miss therefore return the same body and headers.
            try
            {
                // Caching of messageviews
                string roleIdListForeRoleIfNotAdmin = _userService.CurrentUserIsAdministrator() && !byRole ? "" : Other.GetRoleIdList(_userService.GetCurrentUser()!);

                // The role scope is empty only for administrators who don't pass byRole, so those
                // administrators share cache entries. Every other caller is keyed by the role id
                // list of the current user. Users with the same roles reuse one entry, and users
                // with different roles never get each other's lists. A null includeDeleted and a
                // false one produce different keys, although both take the active-only query path.
                var cacheKey = ListCacheKey(includeDeleted, numberOfItems, page, filter, tagIds, byRole, orderBy, light, excludeAdminView, roleIdListForeRoleIfNotAdmin);

                (Collection_Json.Collection collection, Dictionary<string, string> headers) = _cache.GetOrAdd(cacheKey, () =>
                {
                    // Everything from here to the return runs only when the key is missing or has
                    // expired. It must yield both the collection and the header map, because the
                    // cache stores them as one tuple.
                    List<LogView> logViewsResult;

                    // The comma-separated tagIds string becomes the int list that the counts and
                    // queries use to restrict views by tag.
                    var tagIdsAsList = Other.GetIntListFromString(tagIds);

                    // Two counts are kept. numberOfTotalItems ignores filter and tags and goes
                    // into the X-Unfiltered-Number-Of-Items header. numberOfUnfilteredItems
                    // applies filter and tags and feeds Pagination. Go by this use, not by the
                    // variable names.
                    var numberOfTotalItems = 0;
                    var numberOfUnfilteredItems = 0;

                    // This test is the same one that built the role scope for the key. An entry
                    // cached under the empty scope was therefore always produced by this
                    // administrator branch.
                    if (_userService.CurrentUserIsAdministrator() && !byRole)
                    {
                        // Counts with an empty filter and no tags. With 40 active views, a filter
                        // "ord" matching 6 of them and includeDeleted unset, this gives 40 and the
                        // next line gives 6. The header then says 40 and the pagination total says
                        // 6.
                        numberOfTotalItems = includeDeleted != null && (bool)includeDeleted ? _logViewManager.CountAll("", excludeAdminView: excludeAdminView) : _logViewManager.CountAllActive("", excludeAdminView: excludeAdminView);
                        numberOfUnfilteredItems = includeDeleted != null && (bool)includeDeleted ? _logViewManager.CountAll(filter: filter, tagIds: tagIdsAsList, excludeAdminView: excludeAdminView) : _logViewManager.CountAllActive(filter: filter, tagIds: tagIdsAsList, excludeAdminView: excludeAdminView);

                        // The helper judges the requested page against the filtered count. When it
                        // refuses, an empty list is built and cached, and the pagination still
                        // reports the filtered total.
                        if (ValidationHelper.ValidPaginationGetAll(numberOfUnfilteredItems, numberOfItems, page))
                        {
                            // A null includeDeleted takes the active-only queries, the same as
                            // false. light chooses the light query variants on either side.
                            if (includeDeleted != null && (bool)includeDeleted)
                            {
                                // Including deleted items
                                logViewsResult = (light ?
                                    _logViewManager.GetAllLight(numberOfItems, page, filter, orderBy, tagIdsAsList, excludeAdminView) :
                                    _logViewManager.GetAll(numberOfItems, page, filter, orderBy, tagIdsAsList, excludeAdminView)).ToList();
                            }
                            else
                            {
                                logViewsResult = (light ?
                                    _logViewManager.GetAllLightActive(numberOfItems, page, filter, orderBy, tagIdsAsList, excludeAdminView) :
                                    _logViewManager.GetAllActive(numberOfItems, page, filter, orderBy, tagIdsAsList, excludeAdminView)).ToList();
                            }
                        }
                        else
                        {
                            // An empty page instead of an error, so a page past the end still
                            // answers 200 with zero items.
                            logViewsResult = new List<LogView>();
                        }
                    }
                    else
                    {
                        // Only display items if associated group(s) are valid for user

                        // Only send Roles for user
                        // Only send LightEndPoints for each LogView for user
                        numberOfTotalItems = _logViewManager.CountByRoles(_userService.GetCurrentUser()!.Roles!.ToList(), "", null, excludeAdminView);
                        // Both role-based counts use the current user's Roles. The first has no
                        // filter and no tags, the second has both, mirroring the two administrator
                        // counts above. A current user whose Roles is null makes ToList throw,
                        // which ends in the 500 response.
                        numberOfUnfilteredItems = _logViewManager.CountByRoles(_userService.GetCurrentUser()!.Roles!.ToList(), filter, tagIdsAsList, excludeAdminView);

                        if (ValidationHelper.ValidPaginationGetAll(numberOfUnfilteredItems, numberOfItems, page))
                        {
                            // The role path always uses the light query. It has no includeDeleted
                            // or light switch, so those parameters only change the cache key here.
                            // The manager applies the role restriction, filter, tags, ordering and
                            // paging.
                            logViewsResult = _logViewManager.GetLogViewsLightByRoles(
                                roles: _userService.GetCurrentUser()!.Roles!.ToList(),
                                filter: filter,
                                page: page,
                                numberOfItems: numberOfItems,
                                orderBy: orderBy,
                                tagIds: tagIdsAsList,
                                excludeAdminView: excludeAdminView);

                            // Tags are attached explicitly only on this role-restricted path. The
                            // administrator queries above return their views without this call.
                            _tagManager.IncludeTagsForItems(logViewsResult);
                        }
                        else
                        {
                            logViewsResult = new List<LogView>();
                        }
                    }

                    // Each item carries the view as Data and its own Href from the helper. The
                    // collection Href is the current request URI, and Pagination uses the filtered
                    // count with the requested page and page size.
                    var tmpCollection = new Collection_Json.Collection
                    {
                        Items = logViewsResult.Select(i =>
                        {
                            return new Collection_Json.Item()
                            {
                                Data = i,
                                Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                            };
                        }).ToList(),
                        Href = HttpContext.GetRequestUri(),
                        Pagination = new Pagination(numberOfUnfilteredItems, page, numberOfItems)
                    };

                    // The header carries the count that ignores filter and tags. It lets a client
                    // show "6 of 40" without a second request.
                    var headers = new Dictionary<string, string>
                    {
                        { "X-Unfiltered-Number-Of-Items", numberOfTotalItems.ToString() }
                    };

                    // This tuple is what the cache keeps. Anything added to the response later
                    // must be put here to survive a cache hit.
                    return (tmpCollection, headers);

                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // The cached collection and header map are turned into the response body here,
                // outside the factory. That step runs on every request, whether the entry was a
                // hit or a miss.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown inside the cache factory, ends here. Nothing
                // is cached then, because the factory never returned a tuple.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "List Log Views", ex);
                _logger.LogError(ex, "Uri: '{LogViews_ListLogViews_RequestUri}', {LogViews_ListLogViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves a collection containing a single Log View object by its ID.
        /// </summary>
        /// <param name="id">The Log View ID.</param>
        /// <param name="allDisplayFields">All Display Fields.</param>
        /// <response code="200">Returns the requested Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetLogViewById(int id, bool allDisplayFields = false)
        {
            // Reads one view through the access-checked fetch. If that succeeds, the view is
            // enriched with columns, filters, group-by and role permissions before it is returned.
            try
            {
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                // A null view means the service refused or found nothing. Its own status code and
                // message go back as they are, with a plain message body rather than an
                // ApiCollection.
                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    // allDisplayFields makes the loader fetch every display field of the view,
                    // including deleted ones, instead of only the available display fields.
                    logView = UpdateItemValuesAndGlobalRepairResubmit(logView, allDisplayFields);

                    ApiCollection apiCollection = HttpContext.GetOkApiCollection(logView);
                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to get Log View with Id: '{id}'", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetLogViewById_RequestUri}', {LogViews_GetLogViewById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves Log View object by name.
        /// </summary>
        /// <param name="name">Name of the Log View</param>
        /// <response code="200">Returns the desired Log View as an object.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("GetByName")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // Administrators only, so there is no per-user access check: the view comes straight
            // from the manager by name.
            try
            {
                LogView logView = _logViewManager.GetByName(name);

                if (logView == null)
                {
                    // A missing name answers 404 with an ApiCollection body, unlike the
                    // access-checked reads, which pass the service's message through.
                    var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found. The Log View with name '{name}' does not match with any of the existing Log Views.");
                    return NotFound(apiCollection);
                }

                // Enriched with the default field set, the same as GetLogViewById without
                // allDisplayFields.
                logView = UpdateItemValuesAndGlobalRepairResubmit(logView);

                ApiCollection apiCollectionOk = HttpContext.GetOkApiCollection(logView);
                return Ok(apiCollectionOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to Get Log View by name: '{name}'", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetByName_RequestUri}', {LogViews_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }



        /// <summary>
        /// Adds a new Log View object. In the <paramref name="data"/> object, you must specify/populate all objects of the Log View.
        /// </summary>
        /// <remarks>Use the "Roles" list to apply Log View permissions to your Gallerel users. The Roles can be empty/none (all can see the Log View), or be used to limit the users who can see and perform work in the Log View.
        /// </remarks>
        /// <param name="data">The Log View object to add.</param>
        /// <param name="correlationId">Optional external correlation GUID for tracking Agent expected responses. When omitted, a new time-sortable (sequential) GUID is generated and returned in Agent responses.</param>
        /// <response code="201">Log View was added.</response>
        /// <response code="400">Error with data, or the Log View name has been used. Please specify a unique name for your Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.Created)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpPost]
        [Route("")]
        [ActionName("Add")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(LogView data, Guid? correlationId = null)
        {
            try
            {
                // Validation errors and the name clash are collected in one list, so a single 400
                // reports every problem at once.
                List<Error> errors = ValidationHelper.ValidateItem(data);

                // Check to see if log view exists already
                if (!_logViewManager.IsNameAvailable(data.Name))
                {

                    // A name clash is added as one more input error rather than returned at once.
                    errors.Add(new Error()
                    {
                        Title = "Log View name",
                        Message = "Log View name already in use on another Log View"
                    });
                }

                // Nothing is saved and no tags are created when any error was found.
                if (errors.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
                    return BadRequest(apiCollectionError);
                }

                // Only a null Roles gets the defaults. An empty list is kept as sent, which the
                // remarks describe as visible to all.
                if (data.Roles == null)
                {
                    data.Roles = _permissionsService.GetDefaultRolesInViews(PermissionObjectTypes.LogView);
                }

                // One correlation id is shared by the tag creation and the save. A caller-supplied
                // id is used as given, and otherwise a sequential GUID is made.
                var correlationIdAsGuid = correlationId ?? SequentialGuid.NewSequentialGuid();

                // Tags are ensured before the save, so the saved view can refer to tags that did
                // not exist when the request arrived. Tags is asserted non-null here, so a body
                // without Tags relies on that call accepting it.
                _tagManager.EnsureTagsExist(data.Tags!, correlationIdAsGuid);

                // The loader runs on the object Save returns, because it casts LogViewId and
                // MessageViewId to int, and those ids are set only after the save.
                var logView = _logViewManager.Save(data, correlationIdAsGuid);
                logView = UpdateItemValuesAndGlobalRepairResubmit(logView);

                // Cached list pages are invalidated after the save, so a list request no longer
                // returns the page cached before this view existed.
                _cache.Invalidate("LogViews_List_");

                var apiCollection = HttpContext.GetOkApiCollection(logView);
                // Answers 201 with the Location set to the Href of the collection that wraps the
                // new view.
                return Created(apiCollection.Collection.Href, apiCollection);

            }
            catch (Exception ex)
            {

                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to add new Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Add_RequestUri}', {LogViews_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Duplicates an existing Log View by creating a copy with a new name.
        /// All settings, roles, and mappings from the source Log View are copied to the new Log View.
        /// This is useful for creating variations of an existing Log View without modifying the original.
        /// </summary>
        /// <param name="id">The ID of the Log View to duplicate.</param>
        /// <param name="data">Object containing the new name for the duplicated Log View.</param>
        /// <response code="201">Log View was duplicated and the new Log View is available with a new unique identifier.</response>
        /// <response code="400">Error with data, or the Log View name has been used. Please specify a unique name for your Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.Created)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpPost]
        [Route("{id:int}/Duplicate")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
        {
            try
            {
                // Only the new name comes in the body. Validation and the availability check work
                // as in Add, and both are reported together.
                List<Error> errors = ValidationHelper.ValidateItem(data);

                // Check to see if log view exists already
                if (!_logViewManager.IsNameAvailable(data.Name))
                {

                    errors.Add(new Error()
                    {
                        Title = "Log View name",
                        Message = "The Log View name is already in use"
                    });
                }

                if (errors.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
                    return BadRequest(apiCollectionError);
                }

                // The source is read straight from the manager, with no per-user access check; the
                // Administrator policy guards this route.
                var messageViewSourceConfig = _logViewManager.GetById(id);
                // A Newtonsoft serialize and deserialize round trip builds a separate object
                // graph. Clearing ids and permission ids below then leaves the fetched source
                // object as it was.
                var tmpLogView = JsonConvert.DeserializeObject<LogView>(JsonConvert.SerializeObject(messageViewSourceConfig))!;

                // The copy is enriched while it still carries the source's ids, because the loader
                // casts LogViewId and MessageViewId to int and would throw once they are null. The
                // copy thus takes the source's columns, filters and group-by fields into the save.
                tmpLogView = UpdateItemValuesAndGlobalRepairResubmit(tmpLogView);

                // The new name replaces the source name, which the availability check above has
                // already cleared.
                tmpLogView.Name = data.Name; // Set new name
                // The copy keeps neither of the source's identifiers, so Save gets a view without
                // a LogViewId.
                tmpLogView.LogViewId = null; // Remove secondary key

                // MessageViewId is cleared too, as the copy must not keep the source's other key
                // either.
                tmpLogView.MessageViewId = null; // Remove primary key (Polymorphism)

                // Clean up roles, to ensure new Log View gets a new permission set!
                if (tmpLogView.Roles != null)
                {
                    // Each copied role keeps its place in the list. Only its permission list is
                    // passed to the helper that clears permission ids for a duplicate, and the
                    // helper's result is discarded.
                    foreach (var role in tmpLogView.Roles)
                    {
                        Other.PermissionsClearIdOnDuplicate(role.Permissions);
                    }
                }

                // Duplicate takes no correlationId parameter, so it always makes a new sequential
                // GUID.
                var correlationIdAsGuid = SequentialGuid.NewSequentialGuid();

                // Save returns the stored copy with its new ids, and the enrichment that follows
                // reloads everything for those ids.
                tmpLogView = _logViewManager.Save(tmpLogView, correlationIdAsGuid);

                tmpLogView = UpdateItemValuesAndGlobalRepairResubmit(tmpLogView);

                // The copy is a new view, so only the list entries are invalidated; there is no
                // per-view cache entry for it yet.
                _cache.Invalidate("LogViews_List_");

                var apiCollection = HttpContext.GetOkApiCollection(tmpLogView);
                return Created(apiCollection.Collection.Href, apiCollection);

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to duplicate Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Duplicate_RequestUri}', {LogViews_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Updates an existing Log View in Gallerel database. Specify the Log View identifier to update in the id-parameter set in the URL.
        /// </summary>
        /// <param name="id">Log View identifier, matching data.LogViewId.</param>
        /// <param name="data">Log View with updated values.</param>
        /// <param name="correlationId">Optional external correlation GUID for tracking Agent expected responses. When omitted, a new time-sortable (sequential) GUID is generated and returned in Agent responses.</param>
        /// <response code="200">Returns the requested Log View.</response>
        /// <response code="400">Error with data, or the Log View name has been used. Please specify a unique name for your Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpPut]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, LogView data, Guid? correlationId = null)
        {
            try
            {
                // The correlation id is settled first so the tag creation and the save share it.
                var correlationIdAsGuid = correlationId ?? SequentialGuid.NewSequentialGuid();

                // The stored view is read only to compare its name with the incoming one.
                var logViewOld = _logViewManager.GetById(id);

                if (logViewOld == null)
                {
                    var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found. The Log View id '{id}' does not match with any of the existing Log Views.");
                    return NotFound(apiCollectionNotFound);
                }

                // The route id always wins over any LogViewId in the body, so the save and the
                // second name check work on the addressed view.
                data.LogViewId = id;

                List<Error> errors = ValidationHelper.ValidateItem(data);

                // Check to see if name exists already.
                if (string.Compare(logViewOld.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0
                    && !_logViewManager.IsNameAvailable(data.Name))
                {

                    // Availability is checked only when the name actually changes under a
                    // current-culture, case-insensitive compare. Renaming "Orders" to "ORDERS"
                    // skips the check, while "Orders" to "Billing" asks the manager.
                    errors.Add(new Error()
                    {
                        Title = "Log View name",
                        Message = "Log View name already in use on another Log View"
                    });
                }


                // Input errors are reported before the Admin-view refusal. An invalid body sent to
                // id 0 therefore gets the input-error 400.
                if (errors.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
                    return BadRequest(apiCollectionError);
                }

                // The Admin view is built in: its name can't be changed and it can't be flagged as a system property
                if (data.IsSystemProperty || IsAdminView(id))
                {
                    // Refuses id 0, and refuses any body flagged as a system property whatever id
                    // it targets. The view stays as stored either way.
                    var apiCollectionAdminView = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Edit of Admin view is not allowed");
                    return BadRequest(apiCollectionAdminView);
                }

                // Check to see if name exists already on another Log View
                LogView alreadyExistsWithName = _logViewManager.GetByName(data.Name);

                // A second guard: a view found by this name with a different LogViewId makes the
                // request a 400, and an exact match on the same view passes.
                if (alreadyExistsWithName != null)
                {
                    if (alreadyExistsWithName.LogViewId != data.LogViewId)
                    {
                        var apiCollectionNameInUse = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Name is already registered");
                        return BadRequest(apiCollectionNameInUse);
                    }
                }

                // Missing tags are created before the save, under the same correlation id.
                _tagManager.EnsureTagsExist(data.Tags!, correlationIdAsGuid);

                // logViewOld now holds the saved state returned by the manager, not the state
                // fetched before the edit.
                logViewOld = _logViewManager.Save(data, correlationIdAsGuid);

                logViewOld = UpdateItemValuesAndGlobalRepairResubmit(logViewOld);

                // Both caches are cleared after the save: the shared list entries, and the
                // per-view cache that LogViewService keeps for this id.
                _cache.Invalidate("LogViews_List_");
                _logViewService.RemoveCacheForUser(id);

                var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, logViewOld);
                return Ok(apiCollectionOk);

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to edit Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Edit_RequestUri}', {LogViews_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Restores a previously deleted Log View in Gallerel database. Specify the Log View identifier to restore in the id-parameter set in the URL.
        /// </summary>
        /// <param name="id">Log View identifier, matching LogViewId.</param>
        /// <response code="200">The requested Log View was restored.</response>
        /// <response code="400">The Admin view is built in and can't be restored.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Boolean), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpPut]
        [Route("{id:int}/Restore")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            // The Admin view is built in and can't be restored
            if (IsAdminView(id))
            {
                // The Admin-view guard sits before the try block, so id 0 is refused before any
                // manager call or cache work.
                return BadRequest(ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, AdminViewIsProtectedMessage));
            }

            try
            {
                Guid correlationIdAsGuid = SequentialGuid.NewSequentialGuid();

                // The manager gets a stub view that carries only the id.
                _logViewManager.Restore(new LogView { LogViewId = id }, correlationIdAsGuid);

                // Invalidate Cache
                CachingServiceExtension.Invalidate(_cache, "LogViews_List");
                // The per-view cache for this id is cleared after the list cache.
                _logViewService.RemoveCacheForUser(id);

                // The body holds only the OK action status as text, not the restored view.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.OK.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to restore Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Restore_RequestUri}', {LogViews_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Deletes a Log View in Gallerel database. Specify the Log View identifier to delete in the id-parameter set in the URL.
        /// </summary>
        /// <param name="id">Log View identifier, matching LogViewId.</param>
        /// <response code="200">The requested Log View was deleted.</response>
        /// <response code="400">The Admin view is built in and can't be deleted.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Boolean), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpDelete]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // The Admin view is built in and can't be deleted
            if (IsAdminView(id))
            {
                // Like Restore, id 0 is refused before the try block and before any manager call.
                return BadRequest(ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, AdminViewIsProtectedMessage));
            }

            try
            {
                Guid correlationIdAsGuid = SequentialGuid.NewSequentialGuid();

                // Deletion goes through a stub view carrying only the id, with a fresh sequential
                // correlation id.
                _logViewManager.Delete(new LogView { LogViewId = id }, correlationIdAsGuid);

                // The response body is built before the caches are cleared. That order does not
                // change the result, because the body holds only the Delete status text.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Delete.ToString());

                // Invalidate Cache
                _cache.Invalidate("LogViews_List_");
                _logViewService.RemoveCacheForUser(id);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to delete Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Delete_RequestUri}', {LogViews_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Deletes multiple Log Views in a single batch. Specify the list of Log View identifiers in the request body.
        /// </summary>
        /// <param name="request">Request containing the list of Log View identifiers to delete.</param>
        /// <response code="200">Log Views were deleted successfully.</response>
        /// <response code="400">Bad Request if the IDs list is null or empty.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Collection_Json.ApiCollection), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [HttpPost]
        [Route("Delete/Batch")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] ApiControllers.Dtos.IdListRequestDto request)
        {
            // The batch helper walks the ids from the request body and runs the action for each
            // one. IsAdminView passed as refuseId lets it refuse id 0, and it builds the combined
            // response.
            var result = this.RunBatch(
                request,
                entityName: "Log View",
                logger: _logger,
                success: ActionStatus.Delete,
                action: (id, correlationId) =>
                {
                    // Each id gets the same treatment as Delete: a stub view with the correlation
                    // id the batch supplies, then the per-view cache for that id is cleared.
                    _logViewManager.Delete(new LogView { LogViewId = id }, correlationId);
                    _logViewService.RemoveCacheForUser(id);
                },
                isProtected: IsAdminView,
                logName: nameof(DeleteBatch));

            // The list cache is invalidated once, after the whole batch, whatever the batch result
            // was.
            _cache.Invalidate("LogViews_List");
            return result;
        }

        /// <summary>
        /// Restores multiple previously deleted Log Views in a single batch. Specify the list of Log View identifiers in the request body.
        /// </summary>
        /// <param name="request">Request containing the list of Log View identifiers to restore.</param>
        /// <response code="200">Log Views were restored successfully.</response>
        /// <response code="400">Bad Request if the IDs list is null or empty.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Collection_Json.ApiCollection), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [HttpPost]
        [Route("Restore/Batch")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] ApiControllers.Dtos.IdListRequestDto request)
        {
            // Mirrors DeleteBatch with Restore, and the batch reports its items with the OK
            // status.
            var result = this.RunBatch(
                request,
                entityName: "Log View",
                logger: _logger,
                success: ActionStatus.OK,
                action: (id, correlationId) =>
                {
                    // Each restored id gets its per-view cache cleared right after its own restore
                    // call.
                    _logViewManager.Restore(new LogView { LogViewId = id }, correlationId);
                    _logViewService.RemoveCacheForUser(id);
                },
                isProtected: IsAdminView,
                logName: nameof(RestoreBatch));

            _cache.Invalidate("LogViews_List");
            return result;
        }

        /// <summary>
        /// Applies the same tag change to multiple Log Views in a single batch. Specify the list of Log View identifiers in the request body.
        /// </summary>
        /// <remarks>
        /// Log Views live in one shared cache key, so the cache is invalidated after the batch run.
        /// </remarks>
        /// <param name="request">Request containing the Log View identifiers and the tags to add and/or remove.</param>
        /// <response code="200">Tag changes were made successfully.</response>
        /// <response code="400">Bad Request if the IDs list is null or empty.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Collection_Json.ApiCollection), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [HttpPost]
        [Route("Tags/Batch")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] ApiControllers.Dtos.BulkTagChangeRequestDto request)
        {
            // Tag changes are resolved for the MessageView config item type, and the refusal rule
            // is BatchActionsControllerExtensions.RefuseIdZero rather than IsAdminView. The batch
            // runs asynchronously before the cache call.
            var result = await this.RunTagChangeBatchAsync(
                request,
                entityName: "Log View",
                logger: _logger,
                actions: TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.MessageView, refuse: BatchActionsControllerExtensions.RefuseIdZero),
                logName: nameof(TagsBatch));

            // The list cache is cleared after the batch, because cached list pages would otherwise
            // keep the old tags.
            _cache.Invalidate("LogViews_List");
            return result;
        }

        /// <summary>
        /// Retrieves the Roles assigned to a Log View, with their permissions for the Log View.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <response code="200">Returns a list with zero to many Roles.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Role>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/Roles")]
        [ActionName("Roles")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetRoles(int id)
        {
            // The access-checked fetch runs first, although the route already requires an
            // administrator. A refusal passes the service's status and message through.
            try
            {
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }

                // Roles are looked up by MessageViewId using the route id, then stripped of their
                // users and given only this view's permissions.
                var roles = _roleManager.GetAllByMessageViewId(id).ToList();

                UpdatePermissions(id, roles);

                // Every role is returned as one page: total, page 1 and page size all equal the
                // role count.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles, new Pagination(roles.Count, 1, roles.Count));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not list Roles in Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_Roles_RequestUri}', {LogViews_Roles_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves details (name, data type) of defined DisplayFields by LogView ID.
        /// </summary>
        /// <param name="id">LogView id or NULL.</param>
        /// <param name="displayFieldId">DisplayFieldId id or NULL.</param>
        /// <param name="fieldId">FieldId id or NULL.</param>
        /// <param name="displayFieldType">DisplayFieldType or NULL.</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="includeGroupBy">Include GroupBy fields?</param>
        /// <param name="includeColumnConfiguration">Include ColumnConfiguration fields?</param>
        /// <param name="includeRestrictions">Include Restriction fields?</param>
        /// <response code="200">Returns a list with zero to many DisplayField's defined for the Log View. Collection[0] is the matching field.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Libraries.Model.Config.DisplayField), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [WebApiCustomContractResolver]
        [HttpGet]
        [Route("Field")]
        [Route("{id:int}/Field")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetFieldByLogViewId(int? id = null, int? displayFieldId = null, int? fieldId = null, DisplayFieldType? displayFieldType = null, bool includeDeleted = false, bool includeGroupBy = false, bool includeColumnConfiguration = false, bool includeRestrictions = false)
        {
            // Finds one field in a view's field set. It either passes through the access-checked
            // fetch for a given view, or falls back to the default view for administrators when no
            // id is given, and then sends the field with its data types filled in.
            try
            {
                // Ambiguous selection: a field is selected either by its DisplayFieldId, or by its FieldId and type. Specifying neither is an error.
                if ((displayFieldId == null || displayFieldId <= 0) && (fieldId == null || fieldId <= 0 || displayFieldType == null || displayFieldType <= 0))
                {
                    // A field must be selected by a positive displayFieldId, or by a positive
                    // fieldId together with a positive type. For example, fieldId 12 with no
                    // displayFieldType and no displayFieldId lands here.
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Specify either a positive displayFieldId, or a positive fieldId together with displayFieldType.");
                    return BadRequest(apiCollectionBadRequest);
                }

                // Stays null when no id is given, or when the view is a system property; both
                // cases then query the manager without a view id.
                int? logViewId = null;

                // Only a positive id triggers the access check. An id of 0 or less takes the
                // administrator-only branch below.
                if (id != null && id > 0)
                {
                    // Fetch known LogView (NOT cached, it could have been changed or deleted)
                    (int logViewStatusCode, string logViewMessage, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess((int)id);

                    if (logView == null)
                    {
                        return StatusCode(logViewStatusCode, logViewMessage);
                    }

                    // A system-property view is queried with null instead of its own id, the same
                    // as the administrator fallback with no id.
                    logViewId = logView.IsSystemProperty ? null : logView.LogViewId;
                }
                else if (!_userService.CurrentUserIsAdministrator())
                {
                    // Null should only be used for API-admin tasks
                    var message = $"{nameof(HttpStatusCode.Unauthorized)}, You are not authorized to use the {LogView.DefaultName} Log View";
                    // A non-administrator without a usable view id gets 401, with a message naming
                    // LogView.DefaultName.
                    var apiCollectionUnAuthorized = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.Unauthorized, message);
                    return StatusCode((int)HttpStatusCode.Unauthorized, apiCollectionUnAuthorized);
                }


                // The type is passed as a nullable int, and the three include flags pick which
                // projections the manager loads with the field.
                DisplayField? displayField = _displayFieldManager.GetSingleByLogViewId(logViewId, includeDeleted, displayFieldId, fieldId, displayFieldType is null ? null : (int?)displayFieldType, includeGroupBy, includeColumnConfiguration, includeRestrictions);

                if (displayField is null)
                {
                    // Builds a 404 message naming how the field was chosen and which view was
                    // asked. For example, fieldId 12 of type 3 in the default view gives "FieldId
                    // '12' and DisplayFieldType '3' … the requested Default Log View", using the
                    // actual DefaultName.
                    var fieldSelection = displayFieldId is not null
                        ? $"DisplayFieldId '{displayFieldId}'"
                        : $"FieldId '{fieldId!.Value}' and DisplayFieldType '{displayFieldType!.Value}'";
                    // A view id shows up in the message only when a real, non-system view was
                    // queried; otherwise the message names the default view.
                    var viewSelection = logViewId is not null && id is not null
                        ? $"Log View id '{id}'"
                        : $"{LogView.DefaultName} Log View";
                    var apiCollectionErrorNotFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found. The requested field with {fieldSelection} is not part of the requested {viewSelection}.");
                    return NotFound(apiCollectionErrorNotFound);
                }

                // The field gets its data types before it is wrapped in the Api_DisplayField
                // output model.
                _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(displayField);

                var apiCollection = HttpContext.GetOkApiCollection(new Models.JsonConverterOutput.Api_DisplayField(displayField));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Field by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetFieldByLogViewId_RequestUri}', {LogViews_GetFieldByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves all details (name, data type) of defined DisplayFields by LogView ID.
        /// </summary>
        /// <param name="filter">Filter fields by name. Leave null for all fields in Log View.</param>
        /// <param name="displayFieldType">DisplayFieldType or NULL.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="includeGroupBy">Include GroupBy fields?</param>
        /// <param name="includeColumnConfiguration">Include ColumnConfiguration fields?</param>
        /// <param name="includeRestrictions">Include Restriction fields?</param>
        /// <param name="includeAll">Include all DisplayField projections (GroupBy, ColumnConfiguration and Restrictions)?</param>
        /// <param name="forGroupBy">Only include fields that are eligible for GroupBy?</param>
        /// <param name="matchOnDisplayName">Match the filter on DisplayName instead of SystemName?</param>
        /// <response code="200">Returns a list with zero to many DisplayFields defined for the Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View fields not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Libraries.Model.Config.DisplayField), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [WebApiCustomContractResolver]
        [HttpGet]
        [Route("{id:int}/Fields")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetFieldsByLogViewId(int id, string? filter = null, DisplayFieldType? displayFieldType = null, int? numberOfItems = default, int? page = default, bool includeDeleted = false, bool includeGroupBy = false, bool includeColumnConfiguration = false, bool includeRestrictions = false, bool includeAll = false, bool forGroupBy = false, bool matchOnDisplayName = true)
        {
            // After the access check, the manager returns one page of fields with two counts as
            // out values. Each field gets its data types, and the response carries the page,
            // pagination and a header.
            try
            {
                // Validate log view
                (int logViewStatusCode, string logViewMessage, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(logViewStatusCode, logViewMessage);
                }
                else
                {
                    // As in GetFieldByLogViewId, a system-property view is queried with a null
                    // view id. Administrator status is also passed to the manager, and includeAll
                    // switches on all three projections.
                    int? logViewId = logView.IsSystemProperty ? null : logView.LogViewId;
                    // Fetch fields in LogView
                    var logViewFields = _displayFieldManager.GetByLogViewIdPaged(logViewId, includeDeleted, displayFieldType == null ? null : (int?)displayFieldType, filter, _userService.CurrentUserIsAdministrator(), numberOfItems, page, includeGroupBy || includeAll, includeColumnConfiguration || includeAll, includeRestrictions || includeAll, forGroupBy, matchOnDisplayName, out var numberOfTotalItems, out var numberOfUnfilteredItems);

                    // The operator list is loaded once and passed to every per-field call instead
                    // of being fetched per field.
                    var knownMathematicalOperators = _mathematicalOperatorsManager.GetAll();

                    foreach (var loopField in logViewFields)
                    {
                        _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(loopField, knownMathematicalOperators);
                    }

                    // Pagination gets numberOfTotalItems and the header gets
                    // numberOfUnfilteredItems, both as the manager returned them.
                    var totalItems = numberOfTotalItems;

                    // The page and page size are normalized after the query, so only the reported
                    // pagination changes. A missing, zero or negative value in either makes both
                    // -1.
                    if (numberOfItems == null || numberOfItems <= 0 || page == null || page <= 0)
                    {
                        numberOfItems = -1;
                        page = -1;
                    }

                    var tmpCollection = new Collection_Json.Collection
                    {
                        Items = logViewFields.Select(i =>
                        {
                            return new Collection_Json.Item()
                            {
                                Data = new Models.JsonConverterOutput.Api_DisplayField(i),
                                Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                            };
                        }).ToList(),
                        Href = HttpContext.GetRequestUri(),
                        Pagination = new Collection_Json.Pagination(totalItems, (int)page, (int)numberOfItems)
                    };

                    // The header name matches ListLogViews, but here its value is the manager's
                    // numberOfUnfilteredItems out value.
                    var headers = new Dictionary<string, string>
                    {
                        { "X-Unfiltered-Number-Of-Items", numberOfUnfilteredItems.ToString() }
                    };

                    var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, tmpCollection, headers);
                    return Ok(apiCollection);

                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Fields by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetFieldsByLogViewId_RequestUri}', {LogViews_GetFieldsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves all default displayed columns by LogView ID and FlowSearchJson object.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="flowSearchJson">Json object with search filters.</param>
        /// <response code="200">Returns a list with zero to many DisplayField's defined for the Log View.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(List<Libraries.Model.Config.DisplayField>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [WebApiCustomContractResolver]
        [HttpGet]
        [Route("{id:int}/DefaultColumns")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetDefaultColumnsByLogViewId(int id, string flowSearchJson)
        {
            // Parses the search criteria from the query string, then lets the shared helper work
            // out the default columns for this view from its fields, filter groups and column
            // configuration.
            try
            {
                // Validate log view
                (int logViewStatusCode, string logViewMessage, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(logViewStatusCode, logViewMessage);
                }
                else
                {
                    // Newtonsoft parses the query value into FlowSearchJson. Malformed JSON throws
                    // and ends in the 500 response.
                    FlowSearchJson searchCriterias = JsonConvert.DeserializeObject<FlowSearchJson>(flowSearchJson)!;

                    var displayFields = Other.GetDefaultColumnsForLogView(logView, searchCriterias, _displayFieldManager, _mathematicalOperatorsManager, _filterGroupManager, _displayFieldConfigurationManager);

                    // Every column is returned as one page, sized by the column count.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayFields, new Pagination(displayFields.Count, 1, displayFields.Count));
                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Default Columns by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetDefaultColumnsByLogViewId_RequestUri}', {LogViews_GetDefaultColumnsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Renders a collection of the requested items and returns it as an OK response.
        /// </summary>
        private OkObjectResult RequestedLogViewItems<T>(LogView logView, List<int> ids, Func<IEnumerable<T>> viewItems, Func<int, T> getById, Func<T, int?> idOf, Func<T, bool> isDeleted, bool includeDeleted) where T : class
        {
            // Shared by the ids variant of the child listings. The selection is left to
            // LogViewItemIds.Select, given the view's system-property flag, the requested ids, a
            // deferred source of the view's items, a by-id lookup, the id and deleted accessors,
            // and includeDeleted.
            List<T> items = LogViewItemIds.Select(logView.IsSystemProperty, ids, viewItems, getById, idOf, isDeleted, includeDeleted);

            // Whatever Select returns is sent as one page: total, page 1 and page size all equal
            // the item count.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Pagination(items.Count, 1, items.Count)));
        }

        /// <summary>
        /// Retrieves a list of Message Types assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many Message Types.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.MessageType>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/MessageTypes")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetMessageTypesByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, [FromQuery] List<int>? ids = null)
        {
            // After the access check, a non-empty ids list takes the by-id path. Otherwise, a
            // system-property view lists the whole catalog and any other view lists only its own
            // message types.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        // The view's items are passed as a lambda, so the per-view query and its
                        // cast of LogViewId run only if Select calls it. The -1, -1 arguments ask
                        // for the list unpaged.
                        return RequestedLogViewItems(logView, ids!, () => _messageTypeManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, -1, -1), _messageTypeManager.GetById, item => item.MessageTypeId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    List<MessageType> messageTypes;

                    // A system-property view lists every message type, and includeDeleted picks
                    // between the All and the Active count and query.
                    if (logView.IsSystemProperty)
                    {
                        numberOfTotalItems = includeDeleted ? _messageTypeManager.CountAll(filter) : _messageTypeManager.CountAllActive(filter);

                        messageTypes = includeDeleted ?
                            _messageTypeManager.GetAll(numberOfItems, page, filter, orderBy: orderBy).ToList() :
                            _messageTypeManager.GetAllActive(numberOfItems, page, filter, orderBy: orderBy).ToList();
                    }
                    else
                    {
                        // Both the count and the page come from the active per-view queries.
                        numberOfTotalItems = _messageTypeManager.CountByMessageViewId(false, (int)logView.LogViewId!, filter);
                        messageTypes = _messageTypeManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, numberOfItems, page, filter, orderBy).ToList();
                    }

                    // Pagination echoes the raw page and page size, which default to -1 when the
                    // caller leaves them out.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypes, new Pagination(numberOfTotalItems, page, numberOfItems));
                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Message Types by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetMessageTypesByLogViewId_RequestUri}', {LogViews_GetMessageTypesByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }


        /// <summary>
        /// Retrieves a list of End Points assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="direction">Direction value to lookup</param>
        /// <param name="endPointTypeId">EndPointType value to lookup</param>
        /// <param name="logAgentId">LogAgent value to lookup</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many End Points.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.EndPoint>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/EndPoints")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetEndPointsByLogViewId(
            int id,
            int numberOfItems = -1,
            int page = -1,
            string? filter = null,
            bool includeDeleted = false,
            string orderBy = null,
            Direction? direction = null,
            int? endPointTypeId = null,
            int? logAgentId = null,
            [FromQuery] List<int>? ids = null)
        {
            // Follows the same shape as the message types listing, with direction, endpoint type
            // and log agent as extra filters on both paths.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        // Only direction reaches the deferred per-view query on the ids path;
                        // endPointTypeId and logAgentId are not passed there.
                        return RequestedLogViewItems(logView, ids!, () => _endPointManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, -1, -1, direction: direction), _endPointManager.GetById, item => item.EndPointId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    List<Gallerel.Libraries.Model.Config.EndPoint> endpoints;

                    if (logView.IsSystemProperty)
                    {
                        // The catalog queries take objects rather than ids, so stubs carrying only
                        // the id are built, and null means no filter.
                        EndPointType endPointType = null;
                        if (endPointTypeId.HasValue)
                        {
                            endPointType = new EndPointType { EndPointTypeId = endPointTypeId.Value };
                        }

                        LogAgent logAgent = null;

                        if (logAgentId.HasValue)
                        {
                            logAgent = new LogAgent { LogAgentId = logAgentId.Value };
                        }

                        numberOfTotalItems =
                            includeDeleted ?
                            _endPointManager.CountAll(filter, direction, endPointType, logAgent) :
                            _endPointManager.CountAllActive(filter, direction, endPointType, logAgent);

                        endpoints =
                            includeDeleted ?
                            _endPointManager.GetAll(numberOfItems, page, filter, direction, endPointType, logAgent, orderBy: orderBy).ToList() :
                            _endPointManager.GetAllActive(numberOfItems, page, filter, direction, endPointType, logAgent, orderBy: orderBy).ToList();
                    }
                    else
                    {
                        // The per-view queries take the raw ids instead of stubs. As with message
                        // types, the count and the page come from the active queries.
                        numberOfTotalItems = _endPointManager.CountByMessageViewId(false, (int)logView.LogViewId!, filter, direction, endPointTypeId, logAgentId);
                        endpoints = _endPointManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, numberOfItems, page, filter, direction, endPointTypeId, logAgentId, orderBy).ToList();
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endpoints, new Pagination(numberOfTotalItems, page, numberOfItems));
                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get End Points by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetEndPointsByLogViewId_RequestUri}', {LogViews_GetEndPointsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves End Point Types in all End Points defined in a LogView by Id.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <response code="200">Returns a list with zero to many End Point Types.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.EndPoint>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/EndPoints/EndPointTypes")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetEndPointTypesInEndPointsForLogView(int id, int numberOfItems = 25, int page = 1, string filter = "")
        {
            // Lists endpoint types that occur in endpoints. A system-property view covers every
            // type with active endpoints, and any other view only the endpoints in this view. The
            // page size defaults to 25 and the page to 1.
            try
            {
                // Validate log view
                (int logViewStatusCode, string logViewMessage, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(logViewStatusCode, logViewMessage);
                }
                else
                {
                    List<EndPointType> types;

                    if (logView.IsSystemProperty)
                    {
                        types = _endPointTypeManager.GetAllWithActiveEndPoints(numberOfItems, page, filter).ToList();
                    }
                    else
                    {
                        // The route id is passed as given, since the access check has already
                        // confirmed this view.
                        types = _endPointTypeManager.GetAllByEndPointsInLogView(id, numberOfItems, page, filter);
                    }

                    // Pagination here is built from the size of the returned list, not from a
                    // separate count.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, types, new Pagination(types.Count, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get End Point Types in Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetEndPointTypesInEndPointsForLogView_RequestUri}', {LogViews_GetEndPointTypesInEndPointsForLogView_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves Log Agents in all End Points defined in a LogView by Id.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <response code="200">Returns a list with zero to many Log Agents.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.EndPoint>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/EndPoints/LogAgents")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetLogAgentsInEndPointsForLogView(int id, int numberOfItems = 25, int page = 1, string filter = "")
        {
            // Same shape as the endpoint types listing, but for the log agents behind the view's
            // endpoints. A system-property view takes all active agents.
            try
            {
                // Validate log view
                (int logViewStatusCode, string logViewMessage, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(logViewStatusCode, logViewMessage);
                }
                else
                {
                    List<LogAgent> agents;

                    if (logView.IsSystemProperty)
                    {
                        agents = _logAgentManager.GetAllActive(numberOfItems, page, filter);
                    }
                    else
                    {
                        agents = _logAgentManager.GetAllByEndPointsInLogView(id, numberOfItems, page, filter);
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, agents, new Pagination(agents.Count, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Get End Points in Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetLogAgentsInEndPointsForLogView_RequestUri}', {LogViews_GetLogAgentsInEndPointsForLogView_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves a list of Systems assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many Systems.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.System>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/Systems")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetSystemsByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, [FromQuery] List<int>? ids = null)
        {
            // Same shape as the message types listing. A system-property view chooses the All or
            // Active catalog by includeDeleted, and any other view uses its active systems.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        return RequestedLogViewItems(logView, ids!, () => _systemManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, -1, -1), _systemManager.GetById, item => item.SystemId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    List<Libraries.Model.Config.System> systems;

                    if (logView.IsSystemProperty)
                    {
                        numberOfTotalItems = includeDeleted ? _systemManager.CountAll(filter) : _systemManager.CountAllActive(filter);

                        systems = includeDeleted ?
                            _systemManager.GetAll(numberOfItems, page, filter, orderBy).ToList() :
                            _systemManager.GetAllActive(numberOfItems, page, filter, orderBy).ToList();
                    }
                    else
                    {
                        // This count is called with the route id and a literal false, while the
                        // query below uses the view's LogViewId.
                        numberOfTotalItems = _systemManager.CountByMessageViewId(false, id, filter);
                        systems = _systemManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, numberOfItems, page, filter, orderBy).ToList();
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, systems, new Pagination(numberOfTotalItems, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Systems by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetSystemsByLogViewId_RequestUri}', {LogViews_GetSystemsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }
        /// <summary>
        /// Retrieves a list of Services assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="systemId">Filter services to given System</param>
        /// <param name="direction">Filter services to given Direction</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many Services.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.Service>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/Services")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetServicesByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, int? systemId = null, Direction? direction = null, [FromQuery] List<int>? ids = null)
        {
            // Same shape as the other listings, with systemId and an optional direction narrowing
            // both the count and the page.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        return RequestedLogViewItems(logView, ids!, () => _serviceManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, -1, -1), _serviceManager.GetById, item => item.ServiceId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    // The catalog queries take a list of directions, so a single direction is
                    // wrapped in a one-item list, and null means no filter. The per-view queries
                    // below take the direction value itself.
                    List<Direction> directionFilter = null;

                    if (direction != null)
                    {
                        directionFilter = new List<Direction>() { (Direction)direction };
                    }

                    List<Service> services;

                    if (logView.IsSystemProperty)
                    {
                        numberOfTotalItems = includeDeleted ? _serviceManager.CountAll(filter, directionFilter, systemId) : _serviceManager.CountAllActive(filter, directionFilter, systemId);

                        services = includeDeleted ?
                            _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directionFilter, systemId).ToList() :
                            _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directionFilter, systemId).ToList();
                    }
                    else
                    {
                        numberOfTotalItems = _serviceManager.CountByMessageViewId(false, (int)logView.LogViewId!, filter, direction, systemId);
                        services = _serviceManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, numberOfItems, page, filter, orderBy, direction, systemId).ToList();
                    }
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, services, new Pagination(numberOfTotalItems, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Services by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetServicesByLogViewId_RequestUri}', {LogViews_GetServicesByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Retrieves a list of Contracts assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="systemId">System id.</param>
        /// <param name="serviceId">Service id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many Contracts.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.Contract>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/Contracts")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetContractsByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, int? systemId = null, int? serviceId = null, [FromQuery] List<int>? ids = null)
        {
            // Same access check and ids path as the other listings. Only a system-property view
            // lists contracts here, narrowed by system and service.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        // For contracts, the view-item source given to Select is an empty list,
                        // and the lookup goes through _contractManager.GetById.
                        return RequestedLogViewItems(logView, ids!, () => new List<Contract>(), _contractManager.GetById, item => item.ContractId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    List<Contract> contracts;

                    if (logView.IsSystemProperty)
                    {
                        // includeDeleted picks the All or Active variant of both the count and the
                        // query, each narrowed by systemId and serviceId.
                        numberOfTotalItems = includeDeleted ? _contractManager.CountAll(filter, systemId, serviceId) : _contractManager.CountAllActive(filter, systemId, serviceId);

                        contracts = includeDeleted ?
                             _contractManager.GetAll(numberOfItems, page, filter, orderBy, systemId, serviceId).ToList() :
                             _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, systemId, serviceId).ToList();
                    }
                    else
                    {
                        _logger.LogCritical("NotImplementedException LogViews/{id}/Contracts");
                        contracts = new List<Contract>();
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, contracts, new Pagination(numberOfTotalItems, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Contracts by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetContractsByLogViewId_RequestUri}', {LogViews_GetContractsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }


        /// <summary>
        /// Retrieves a list of Integrations assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many Integrations.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.DAL.Config.Integrations>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/Integrations")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetIntegrationsByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, [FromQuery] List<int>? ids = null)
        {
            // Same shape as the other listings, for integrations.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        // GetById is wrapped in a lambda here, unlike the other listings, which
                        // pass the method group straight to RequestedLogViewItems.
                        return RequestedLogViewItems(logView, ids!, () => _integrationManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, -1, -1), integrationId => _integrationManager.GetById(integrationId), item => item.IntegrationId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;

                    List<Integration> integrations;

                    if (logView.IsSystemProperty)
                    {
                        // The integration catalog takes includeDeleted as an argument, instead of
                        // having separate All and Active methods.
                        numberOfTotalItems = _integrationManager.CountAll(includeDeleted, filter);

                        integrations = _integrationManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy).ToList();
                    }
                    else
                    {
                        numberOfTotalItems = _integrationManager.CountByMessageViewId(false, (int)logView.LogViewId!, filter);
                        integrations = _integrationManager.GetAllActiveByMessageViewId((int)logView.LogViewId!, numberOfItems, page, filter, orderBy).ToList();
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations, new Pagination(numberOfTotalItems, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Integrations by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetIntegrationsByLogViewId_RequestUri}', {LogViews_GetIntegrationsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }




        /// <summary>
        /// Retrieves a list of LogAgents assigned
        /// to a Log View object with pagination.
        /// </summary>
        /// <param name="id">LogView id.</param>
        /// <param name="numberOfItems">Number of items to be listed on each page</param>
        /// <param name="page">The current page</param>
        /// <param name="filter">Filter</param>
        /// <param name="includeDeleted">Include deleted items?</param>
        /// <param name="orderBy">Order results</param>
        /// <param name="ids">Optional. When set, only the requested item ids are returned, in the requested order, and the numberOfItems, page and orderBy parameters are ignored.</param>
        /// <response code="200">Returns a list with zero to many LogAgents.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Log View not found.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.LogAgent>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("{id:int}/LogAgents")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetLogAgentsByLogViewId(int id, int numberOfItems = -1, int page = -1, string? filter = null, bool includeDeleted = false, string orderBy = null, [FromQuery] List<int>? ids = null)
        {
            // Same shape as the other listings, but the agent manager's per-view methods are keyed
            // by LogViewId rather than MessageViewId.
            try
            {
                // Validate log view
                (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);

                if (logView == null)
                {
                    return StatusCode(statusCode, message);
                }
                else
                {
                    if (LogViewItemIds.IsRequested(ids))
                    {
                        // The deferred source lists the view's active agents unpaged, through the
                        // LogViewId-based query.
                        return RequestedLogViewItems(logView, ids!, () => _logAgentManager.GetAllActiveByLogViewId((int)logView.LogViewId!, -1, -1), _logAgentManager.GetById, item => item.LogAgentId, item => item.IsDeleted, includeDeleted);
                    }

                    int numberOfTotalItems = 0;
                    List<LogAgent> logAgents;

                    if (logView.IsSystemProperty)
                    {
                        numberOfTotalItems = includeDeleted ? _logAgentManager.CountAll(filter) : _logAgentManager.CountAllActive(filter);

                        logAgents = includeDeleted ?
                            _logAgentManager.GetAll(numberOfItems, page, filter, orderBy: orderBy).ToList() :
                            _logAgentManager.GetAllActive(numberOfItems, page, filter, orderBy: orderBy).ToList();
                    }
                    else
                    {
                        numberOfTotalItems = _logAgentManager.CountByLogViewId(false, (int)logView.LogViewId!, filter);
                        logAgents = _logAgentManager.GetAllActiveByLogViewId((int)logView.LogViewId!, numberOfItems, page, filter, orderBy).ToList();
                    }

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents, new Pagination(numberOfTotalItems, page, numberOfItems));

                    return Ok(apiCollection);
                }

            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Log Agents by Log View", ex);
                _logger.LogError(ex, "Uri: '{LogViews_GetLogAgentsByLogViewId_RequestUri}', {LogViews_GetLogAgentsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Checks if an desired Log View name is available.
        /// </summary>
        /// <param name="name">Desired Log View name.</param>
        /// <param name="id">Optional LogView identifier. If set, the method checks if the Log View name is available or used in the sepcific Log View object.</param>
        /// <response code="200">Request was successful, please look in Collection.Items for details.</response>
        /// <response code="400">Name attribute cannot be empty</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="500">Internal Server Error.</response>
        [ProducesResponseType(typeof(Boolean), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
        [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            // Answers whether a name may be used, in the body as a boolean. With an id, the view's
            // own current name counts as available, so an edit form can re-submit an unchanged
            // name.
            try
            {
                // A null or empty name is rejected with 400 before any lookup.
                if (string.IsNullOrEmpty(name))
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "name must be set");
                    return StatusCode((int)HttpStatusCode.BadRequest, apiCollectionError);
                }

                var itemIsAvailable = false;

                if (id != null)
                {
                    // An id that matches no view answers 404, although the response attributes
                    // above list only 200, 400, 401 and 500.
                    var logViewModel = _logViewManager.GetById((int)id);

                    if (logViewModel == null)
                    {
                        var apiCollectionErrorNotFound = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided Log View id '{id}' does not match with any of the existing Log Views.");
                        return StatusCode((int)HttpStatusCode.NotFound, apiCollectionErrorNotFound);
                    }
                    else
                    {
                        // Current-culture, case-insensitive. For a view 4 named "Orders", asking
                        // for "orders" with id 4 is true here without asking the manager, while
                        // "Billing" falls through to the manager's check.
                        if (string.Compare(logViewModel.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            itemIsAvailable = true;
                        }
                    }
                }

                if (!itemIsAvailable)
                {
                    // The manager decides whenever the name is not the view's own, and always when
                    // no id was given.
                    itemIsAvailable = _logViewManager.IsNameAvailable(name);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, itemIsAvailable);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "There is a problem to verify if the name is available, or not", ex);
                _logger.LogError(ex, "Uri: '{LogViews_IsNameAvailable_RequestUri}', {LogViews_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Fills in the parts a stored view needs before it is sent, then returns the same instance
        /// it was given. It loads table columns or dashboard columns, with search field links for
        /// body fields, then group-by fields, available display fields, the three filter-group
        /// lists and role permissions. LogViewId and MessageViewId must both be set, because each
        /// is cast to int and a null would throw.
        /// </summary>
        private LogView UpdateItemValuesAndGlobalRepairResubmit(LogView logView, bool allDisplayFields = false)
        {
            // Update CustomizedColumns to include mapped SearchFields (when any field contains search field restrictions)
            if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Table)
            {
                // With Table, the columns come from the view's display fields. Only body fields
                // get their search field links, and every other column type is left as loaded.
                logView.CustomizedColumns = _displayFieldManager.GetByMessageViewId((int)logView.LogViewId!);

                if (logView.CustomizedColumns != null)
                {
                    foreach (var loopColumn in logView.CustomizedColumns)
                    {
                        // Notice! Only jump into DisplayFields of DisplayFieldType.MessageViewBodyField

                        if (loopColumn.DisplayFieldType == DisplayFieldType.MessageViewBodyField)
                        {
                            // SearchField and its SearchFieldId are assumed present on every body
                            // field, since both are dereferenced and cast without checks.
                            loopColumn.SearchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId((int)loopColumn.SearchField.SearchFieldId);
                        }
                    }
                }
            }
            // Update CustomizedColumns to include mapped SearchFields (when any field contains search field restrictions)
            else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Dashboard)
            {
                // With Dashboard, the column configuration is loaded instead, and its
                // DisplayFields list is walked the same way. Any other setting loads neither kind
                // of column.
                logView.CustomizedColumnsDisplayFieldConfiguration = _displayFieldConfigurationManager.GetByMessageViewId((int)logView.LogViewId!);

                if (logView.CustomizedColumnsDisplayFieldConfiguration != null)
                {
                    foreach (var loopColumn in logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFields!)
                    {
                        // Notice! Only jump into DisplayFields of DisplayFieldType.MessageViewBodyField

                        if (loopColumn.DisplayFieldType == DisplayFieldType.MessageViewBodyField)
                        {
                            loopColumn.SearchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId((int)loopColumn.SearchField.SearchFieldId);
                        }
                    }
                }
            }

            // Group-by fields are loaded for every view, whichever column mode it uses.
            logView.GroupByFields = _displayFieldManager.GetLogViewGroupBy((int)logView.LogViewId!);

            if (allDisplayFields)
            {
                // The full field list: deleted fields included, no type or name filter, -1 for
                // both page size and page, no projections, matching on display name, and both
                // counts discarded.
                logView.AvailableDisplayFields = _displayFieldManager.GetByLogViewIdPaged((int)logView.LogViewId!, true, null, null, _userService.CurrentUserIsAdministrator(), -1, -1, false, false, false, default, true, out var _, out var _);
            }
            else
            {
                // Without allDisplayFields, only the fields the manager marks as available are
                // loaded.
                logView.AvailableDisplayFields = _displayFieldManager.GetLogViewAvailableDisplayFields((int)logView.LogViewId!);
            }

            // Filter groups are looked up by MessageViewId, unlike the LogViewId-based calls
            // above, and split three ways. Search groups before grouping become SearchFields,
            // restriction groups before grouping become Restrictions, and search groups after
            // grouping become PostGroupFilterGroups. A restriction group marked post-group lands
            // in none of them.
            var allSearchFields = _filterGroupManager.GetByLogViewId((int)logView.MessageViewId!);
            logView.SearchFields = allSearchFields.Where(fg => (fg.RestrictionType == RestrictionType.Search) && fg.IsPostGroup == false).ToList(); //Search Filters
            logView.Restrictions = allSearchFields.Where(fg => (fg.RestrictionType == RestrictionType.Restriction) && fg.IsPostGroup == false).ToList(); // Restrictions
            logView.PostGroupFilterGroups = allSearchFields.Where(fg => fg.RestrictionType == RestrictionType.Search && fg.IsPostGroup == true).ToList(); // Post Group Filters

            // Include default roles
            UpdatePermissions((int)logView.LogViewId, logView.Roles);

            // The instance passed in is modified in place and returned, so callers may assign the
            // result or keep using the original reference.
            return logView;
        }

        private void UpdatePermissions(int logViewId, List<Role> roles)
        {
            // Does nothing for a null or empty list. Otherwise it makes one permission lookup for
            // the view, however many roles there are.
            if (roles != null && roles.Count > 0)
            {
                // Every LogView permission for this view, across all roles. The loop below keeps
                // only each role's own share.
                var permissionsForLogViewId = _permissionManager.GetByObject(PermissionObjectTypes.LogView, logViewId);

                // Rebuild permission list, avoid calling serializer to exclude passwords and permissions
                foreach (Role role in roles)
                {
                    // Users are cleared on every role, so a role sent with a view never carries
                    // its user list.
                    role.Users = null; // Hide

                    // Append relevant permissions
                    role.Permissions = permissionsForLogViewId.Where(p => p.RoleId == role.RoleId).ToList();
                }
            }
        }

    }
}
