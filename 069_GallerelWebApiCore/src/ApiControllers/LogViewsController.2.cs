using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebApiCore.Models.JsonConverterOutput;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.ViewModels;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// LogViews
/// </summary>
[ApiController]
[Route("api/" + RoutePrefix)]
public class LogViewsController : ControllerBase
{
   /// <summary>
   /// Routes live under "api/LogViews". Id routes use the {id:int} constraint, so literal segments
   /// such as "GetByName", "Field" and "IsNameAvailable" are never read as an id.
   /// </summary>
   internal const string RoutePrefix = "LogViews";

   private readonly ILogger<LogViewsController> _logger;

   private readonly IAppCache _cache;

   private readonly LogViewManager _logViewManager;
   private readonly DisplayFieldManager _displayFieldManager;
   private readonly SearchFieldLinkManager _searchFieldLinkManager;
   private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
   private readonly FilterGroupManager _filterGroupManager;
   private readonly PermissionManager _permissionManager;
   private readonly IntegrationManager _integrationManager;
   private readonly EndPointManager _endPointManager;
   private readonly LogAgentManager _logAgentManager;
   private readonly MessageTypeManager _messageTypeManager;
   private readonly SystemManager _systemManager;
   private readonly ServiceManager _serviceManager;
   private readonly EndPointTypeManager _endPointTypeManager;
   private readonly RoleManager _roleManager;
   private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
   private readonly ContractManager _contractManager;
   private readonly ArticleTagManager _articleTagManager;
   private readonly UserService _userService;
   private readonly LogViewService _logViewService;
   private readonly PermissionsService _permissionsService;

   /// <summary>
   /// LogViewsController constructor.
   /// </summary>                
   public LogViewsController(ILogger<LogViewsController> logger,
      IAppCache cache,
      PermissionsService permissionsService,
      UserService userService,
      LogViewManager logViewManager,
      DisplayFieldManager displayFieldManager,
      SearchFieldLinkManager searchFieldLinkManager,
      DisplayFieldConfigurationManager displayFieldConfigurationManager,
      FilterGroupManager filterGroupManager,
      PermissionManager permissionManager,
      IntegrationManager integrationManager,
      EndPointManager endPointManager,
      LogAgentManager logAgentManager,
      MessageTypeManager messageTypeManager,
      SystemManager systemManager,
      ServiceManager serviceManager,
      EndPointTypeManager endPointTypeManager,
      RoleManager roleManager,
      MathematicalOperatorsManager mathematicalOperatorsManager,
      ContractManager contractManager,
      ArticleTagManager articleTagManager,
      LogViewService logViewService)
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
      _articleTagManager = articleTagManager;
      _logViewService = logViewService;
   }

   /// <summary>
   /// Get List of LogViews
   /// </summary>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="byRole">Filter to list the Log Views for a logged on user.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <param name="tagIds">Get message views with spesific tags</param>
   /// <param name="light">Get light message views without fields and validation</param>
   /// <returns>ApiCollection od LogViewss.</returns>
   /// <response code="200">OK. The ApiCollection with LogViews, Empty list if no LogViewss match credentials.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>                                    
   /// <response code="500">Server error. Please see error details in returned information.</response>"  
   [HttpGet]
   [Route("")]
   [Authorize(Policy = Policies.Authenticated)]
   [ProducesResponseType(typeof(IEnumerable<LogView>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   public ActionResult<ApiCollection> ListLogViews(bool? includeDeleted = null,
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      bool byRole = false,
      string orderBy = null,
      string tagIds = null,
      bool light = false)
   {
      // The cache key is the prefix "LogViews_List_" followed by every query argument joined with
      // "_". A null argument becomes an empty segment. An administrator listing without byRole
      // gets an empty last segment, so all such administrators share one entry. Everyone else gets
      // their role id list appended, and shares an entry only with users who have the same list.
      // Example: an administrator using all defaults gets "LogViews_List__25_1___False__False_".
      // tagIds goes into the key as sent, so the same tags in another order build a separate
      // entry. Every key starts with the prefix that Add, Duplicate, Edit and Delete pass to
      // Invalidate.
      try
      {
         // Generad cache key.  
         var cacheKey = $"LogViews_List_{(string.Join("_", includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, tagIds, byRole.ToString(), orderBy?.ToString(), light.ToString(), (_userService.CurrentUserIsAdministrator() && !byRole ? "" : Other.GetRoleIdList(_userService.GetCurrentUser()))))}";

         // Try to fetch data from cache.
         (Collection, Dictionary<string, string>) cacheEntry = _cache.GetOrAdd(cacheKey,
            () =>
            {
               // Get number of LogViews.
               IEnumerable<LogView> logViews = new List<LogView>();

               var tagIdList = Other.GetIntListFromString(tagIds);

               int unfilteredNumberOfItems = 0;
               int filteredNumberOfItems = 0;

               // Only administrators who did not ask for byRole see every log view. Anyone else
               // sees the views of their roles. In that branch includeDeleted and light never
               // reach the queries: the light list is always loaded and tags are attached
               // afterwards.
               if (_userService.CurrentUserIsAdministrator() && !byRole)
               {
                  // A null includeDeleted counts as false. The unfiltered count ignores filter and
                  // tags and only feeds the header. The filtered count drives pagination.
                  unfilteredNumberOfItems = includeDeleted.HasValue && includeDeleted.Value ? _logViewManager.CountAll() : _logViewManager.CountAllActive();
                  filteredNumberOfItems = includeDeleted.HasValue && includeDeleted.Value ? _logViewManager.CountAll(filter, tagIdList) : _logViewManager.CountAllActive(filter, tagIdList);

                  // When the page is out of range for the filtered count, logViews stays the empty
                  // list. The response is still 200, with both counts set.
                  if (ValidationHelper.ValidPaginationGetAll(filteredNumberOfItems, numberOfItems, page))
                  {
                     if (includeDeleted.HasValue && includeDeleted.Value)
                     {
                        logViews = light ? _logViewManager.GetAllLight(numberOfItems, page, filter, orderBy, tagIdList) : _logViewManager.GetAll(numberOfItems, page, filter, orderBy, tagIdList);
                     }
                     else
                     {
                        logViews = light ? _logViewManager.GetAllLightActive(numberOfItems, page, filter, orderBy, tagIdList) : _logViewManager.GetAllActive(numberOfItems, page, filter, orderBy, tagIdList);
                     }
                  }
               }
               else
               {
                  // Both counts are limited to the user's roles, so here the unfiltered header is
                  // the number of views the user can see, not the overall total.
                  unfilteredNumberOfItems = _logViewManager.CountByRoles(_userService.GetCurrentUser().Roles.ToList());
                  filteredNumberOfItems = _logViewManager.CountByRoles(_userService.GetCurrentUser().Roles.ToList(), filter, tagIdList);

                  // Get Log Views by roles.
                  if (ValidationHelper.ValidPaginationGetAll(filteredNumberOfItems, numberOfItems, page))
                  {
                     logViews = _logViewManager.GetLogViewsLightByRoles(_userService.GetCurrentUser().Roles.ToList(), numberOfItems, page, filter, orderBy, tagIdList);
                     // Only this branch calls IncludeTagsInMessageViews.
                     Other.IncludeTagsInMessageViews(logViews, _articleTagManager);
                  }
               }

               // Convert Data to DataCollection
               var apiCollection = new Collection
               {
                  Items = logViews.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext) }).ToList(),
                  Href = HttpContext.GetRequestUri(),
                  Pagination = new Pagination(filteredNumberOfItems, page, numberOfItems),
               };

               // The unfiltered total is cached in the same tuple as the page. A cache hit
               // therefore returns the X-Unfiltered-Number-Of-Items header value that was computed
               // for those exact items, without calling the managers again.
               return (apiCollection, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });
            },
            DateTimeOffset.UtcNow.AddSeconds(10));

         // An entry lives for ten seconds from the moment it was built. A change not followed by
         // an invalidation of this key can stay hidden for up to that long. The collection Href
         // comes from the request that filled the entry, not from the one being served.
         Collection collection = cacheEntry.Item1;
         Dictionary<string, string> headers = cacheEntry.Item2;

         // Convert Data to CollectionJson
         ApiCollection result = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);

         return Ok(result);
      }
      catch (Exception e)
      {
         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "List Log Views", e);

         // The placeholder names carry the action name, so structured log queries can tell the
         // endpoints apart. Every catch below follows the same pattern.
         _logger.LogError(e, "Uri: '{LogViews_ListLogViews_RequestUri}', {LogViews_ListLogViews_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets a LogView
   /// </summary>
   /// <param name="id">LogView Id</param>
   /// <param name="allDisplayFields">Return all display fields for Log View</param>
   /// <returns>The LogView, NotFound</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>   
   /// <response code="401">Unauthorized. Authentication failed.</response>    
   /// <response code="404">Forbidden. The logged on user does not have access to the Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>LogViews</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetLogViewById(int id, bool allDisplayFields = false)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            // For a missing or inaccessible view, the body is the plain message string with the
            // status the service chose, not an ApiCollection. Every id-based read below behaves
            // the same way.
            return StatusCode(statusCode, message);
         }

         // allDisplayFields switches AvailableDisplayFields from the fields that can currently be
         // applied to the full field list, deleted fields included.
         logView = UpdateItemValuesAndGlobalRepairResubmit(logView, allDisplayFields);

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, logView);

         return Ok(result);
      }
      catch (Exception e)
      {
         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $"Failed to get Log View with Id: '{id}'", e);

         _logger.LogError(e, "Uri: '{LogViews_GetLogViewById_RequestUri}', {LogViews_GetLogViewById_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get Log View by name
   /// </summary>
   /// <param name="name">The name of the Log View to Get.</param>
   /// <returns>No Content for successful operation, or Bad Request</returns>
   /// <response code="200">OK. The Log View with this name is identify.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>               
   /// <response code="401">Unauthorized. Authentication failed.</response>                      
   /// <response code="404">Not Found. This Log View name does not match with any of the Log Views.</response>                      
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                     
   [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("GetByName")]
   [Authorize(Policy = Policies.Administrator)]
   [HttpGet]
   public ActionResult<ApiCollection> GetByName(string name)
   {
      try
      {
         // This route is for administrators only and makes no per-view access check, unlike
         // GetLogViewById.
         LogView logView = _logViewManager.GetByName(name);

         if (logView == null)
         {
            ApiCollection notFoundResult = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $@"Not Found. The Log View with name '{name}' does not match with any of the existing Log Views.");

            return NotFound(notFoundResult);
         }

         logView = UpdateItemValuesAndGlobalRepairResubmit(logView);

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, logView);

         return Ok(result);
      }
      catch (Exception e)
      {
         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $@"Failed to Get Log View by name: '{name}'", e);

         _logger.LogError(e, "Uri: '{LogViews_GetByName_RequestUri}', {LogViews_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>	
   /// Add a new Log View
   /// </summary>
   /// <param name="correlationId">CorrelationId to use when monitoring Subscription events in the monitoring database.</param>
   /// <param name="data">The Log View in JSON format.</param>
   /// <response code="201">Created. The content type of the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>                       
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="500">Server error. Please see error details in returned information.</response>   
   /// <remarks>These operations posts data to the <c>LogView</c> table.</remarks>
   [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.Created)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("")]
   [Authorize(Policy = Policies.Administrator)]
   [ActionName("Add")]
   [HttpPost]
   public ActionResult<ApiCollection> Add(LogView data, Guid? correlationId = null)
   {
      try
      {
         // Check input data
         List<Error> errors = ValidationHelper.ValidateItem(data);

         // The name check runs even when ValidateItem already found errors, so the client gets
         // every problem in one response.
         if (!_logViewManager.IsNameAvailable(data.Name))
         {
            errors.Add(new Error
            {
               Title = "Log View name",
               Message = "Log View name already in use on another Log View"
            });
         }

         if (errors.Count > 0)
         {
            ApiCollection controlResult = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
            return BadRequest(controlResult);
         }

         // Only a null Roles gets the default roles. An empty list is saved as sent.
         if (data.Roles == null)
         {
            data.Roles = _permissionsService.GetDefaultRolesInViews(PermissionObjectTypes.LogView);
         }

         // One correlation id covers both the tag save and the view save, whether the caller
         // supplied it or it is generated. Tags are written first, and nothing here undoes them if
         // Save then throws.
         Guid correlationIdToUse = correlationId ?? SequentialGuid.NewSequentialGuid();

         // Save Tags.
         Other.SaveAndUpdateTags(data.Tags, correlationIdToUse, _articleTagManager);

         // Save the data
         LogView dataSaved = _logViewManager.Save(data, correlationIdToUse);
         // The saved view is filled with columns, group-by fields, filter groups and permissions,
         // so the 201 body has the same shape as GetLogViewById.
         dataSaved = UpdateItemValuesAndGlobalRepairResubmit(dataSaved);

         // Invalidate cache
         _cache.Invalidate("LogViews_List_");

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, dataSaved);

         return Created(result.Collection.Href, result);
      }
      catch (Exception e)
      {
         var result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to add new Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Add_RequestUri}', {LogViews_Add_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Duplicate a Log View
   /// </summary>
   /// <param name="id">The id of the Log View to duplicate.</param>
   /// <param name="data">The new Log View name.</param>
   /// <response code="201">Created. The content type of the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>                       
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="500">Server error. Please see error details in returned information.</response>   
   /// <remarks>These operations posts data to the <c>LogView</c> table.</remarks>
   [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.Created)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Duplicate")]
   [Authorize(Policy = Policies.Administrator)]
   [HttpPost]
   public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
   {
      try
      {
         // Check input data
         List<Error> errors = ValidationHelper.ValidateItem(data);

         // The new name must be free, and the source view's own name gets no exemption, so a copy
         // never shares it.
         if (!_logViewManager.IsNameAvailable(data.Name))
         {
            errors.Add(new Error
            {
               Title = "Log View name",
               Message = "The Log View name is already in use"
            });
         }

         if (errors.Count > 0)
         {
            ApiCollection error = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
            return BadRequest(error);
         }

         // Create a copy
         LogView logView = JsonConvert.DeserializeObject<LogView>(JsonConvert.SerializeObject(_logViewManager.GetById(id)));
         // Get the values from the DB
         logView = UpdateItemValuesAndGlobalRepairResubmit(logView);

         // Rename and remove id's
         logView.Name = data.Name;
         // The source was copied by a JSON round trip, so these changes act on a separate instance
         // from the one GetById returned. The refresh had to run before these ids are cleared,
         // because it dereferences LogViewId and MessageViewId and would throw on null. An id that
         // matches no view gives null from the round trip and ends in the 500 path.
         logView.LogViewId = null;
         logView.MessageViewId = null;
         // The refresh above already replaced each role's Permissions with the source view's
         // grants and set Users to null. Clearing the permission ids here means the copy is handed
         // to Save with the same grants but without the source's permission ids.
         if (logView.Roles != null)
         {
            foreach (Role role in logView.Roles)
            {
               Other.PermissionsClearIdOnDuplicate(role.Permissions);
            }
         }

         // Save the data
         var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
         // Duplicate takes no correlationId argument, so a new one is generated every time.
         logView = _logViewManager.Save(logView, correlationId);
         // The refresh runs again so the response shows the saved copy's own columns, filter
         // groups and permissions.
         logView = UpdateItemValuesAndGlobalRepairResubmit(logView);

         // Invalidate cache
         _cache.Invalidate("LogViews_List_");

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, logView);

         return Created(result.Collection.Href, result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to duplicate Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Duplicate_RequestUri}', {LogViews_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Edit a Log View
   /// </summary>
   /// <param name="id">The id of the Log View to edit.</param>
   /// <param name="correlationId">CorrelationId to use when monitoring Subscription events in the monitoring database.</param>
   /// <param name="data">The Log View to save in JSON format.</param>
   /// <response code="200">OK. The content type of the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>                       
   /// <response code="401">Unauthorized. Authentication failed.</response>                              
   /// <response code="404">Not Found. The id is missing from the database.</response>                              
   /// <response code="500">Server error. Please see error details in returned information.</response>   
   /// <remarks>These operations posts data to the <c>LogView</c> table.</remarks>
   [ProducesResponseType(typeof(LogView), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}")]
   [Authorize(Policy = Policies.Administrator)]
   [HttpPut]
   public ActionResult<ApiCollection> Edit(int id, LogView data, Guid? correlationId = null)
   {
      try
      {
         Guid correlationIdToUse = correlationId ?? SequentialGuid.NewSequentialGuid();

         // The stored view is read only to compare names. An unknown id leaves dbData null, and
         // reading its Name throws, so that case ends in the 500 path rather than 404.
         LogView dbData = _logViewManager.GetById(id);

         // Check input data
         data.LogViewId = id;
         // LogViewId was just set from the route, so an id in the body is ignored. Validation and
         // the same-id check below both see the route id.
         List<Error> errors = ValidationHelper.ValidateItem(data);
         // Keeping the current name skips the availability check, with case ignored under the
         // current culture. Example: a view named "Orders" may be saved as "ORDERS", but renaming
         // it to another view's name fails.
         if (((string.Compare(dbData.Name, data.Name, StringComparison.CurrentCultureIgnoreCase)) == 0 ? true : _logViewManager.IsNameAvailable(data.Name)) == false)
         {
            errors.Add(new Error
            {
               Title = "Log View name",
               Message = "Log View name already in use on another Log View"
            });
         }
         if (errors.Count > 0)
         {
            ApiCollection controlResult = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", errors);
            return BadRequest(controlResult);
         }

         // The flag is read from the stored view in dbData and from the request body. It is checked after the input
         // errors, so a request with both problems gets the input errors back.
         if (data.IsSystemProperty || dbData.IsSystemProperty)
         {
            ApiCollection adminViewNotAllowed = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Edit of Admin view is not allowed");
            return BadRequest(adminViewNotAllowed);
         }

         // GetByName finds any view with this name. Only a view with a different id blocks the
         // save.
         LogView itemFound = _logViewManager.GetByName(data.Name);
         if (itemFound != null && itemFound.LogViewId != data.LogViewId)
         {
            ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Name is already registered");
            return BadRequest(result);
         }

         // Tags are saved before the view under the same correlation id. Nothing here undoes them
         // if Save then throws.
         Other.SaveAndUpdateTags(data.Tags, correlationIdToUse, _articleTagManager);

         // Save the data
         LogView dataUpdated = _logViewManager.Save(data, correlationIdToUse);
         // Both caches are cleared only after Save returns, so a failed save leaves them as they
         // were. RemoveCacheForUser gets the route id.
         dataUpdated = UpdateItemValuesAndGlobalRepairResubmit(dataUpdated);

         // Invalidate cache
         _cache.Invalidate("LogViews_List_");

         // Delete Service Log View that was added just for the current user.
         _logViewService.RemoveCacheForUser(id);

         // Create the controlled information object.
         ApiCollection result2 = ApiCollectionHelper.GetOkApiCollection(HttpContext, dataUpdated);

         return Ok(result2);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to edit Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Edit_RequestUri}', {LogViews_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Restore a Log View
   /// </summary>
   /// <param name="id">The id of the Log View to restore.</param>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred or the Log View does not contain the linked items.</response>        
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="500">Server error. Please see error details in returned information.</response>   
   /// <remarks>These operations posts to the <c>LogView</c> table.</remarks>
   [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Authorize(Policy = Policies.Administrator)]
   [Route("{id:int}/Restore")]
   [HttpPut]
   public ActionResult<ApiCollection> Restore(int id)
   {
      try
      {
         // Save the data
         var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
         // Only the id is set on the object handed to Restore, so no other client field reaches
         // it.
         _logViewManager.Restore(new LogView
         {
            LogViewId = id
         }, correlationId);

         // Invalidate cache
         _cache.Invalidate("LogViews_List");

         // Delete Service Log View that was added just for the current user.
         _logViewService.RemoveCacheForUser(id);

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.ActionCompleted.ToString());

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to restore Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Restore_RequestUri}', {LogViews_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Delete a Log View
   /// </summary>
   /// <param name="id">The id of the Log View to delete.</param>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred or the Log View does not contain the linked items.</response>        
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="500">Server error. Please see error details in returned information.</response>   
   /// <remarks>These operations delete data in the <c>LogView</c> table.</remarks>
   [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}")]
   [Authorize(Policy = Policies.Administrator)]
   [HttpDelete]
   public ActionResult<ApiCollection> Delete(int id)
   {
      try
      {
         // Delete the data
         var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
         // Only the id is set on the object handed to Delete. Cache clearing follows the call, so
         // a failed delete leaves both caches as they were.
         _logViewManager.Delete(new LogView
         {
            LogViewId = id
         }, correlationId);

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

         // Invalidate cache
         _cache.Invalidate("LogViews_List_");

         // Delete Service Log View that was added just for the current user.
         _logViewService.RemoveCacheForUser(id);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to delete Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Delete_RequestUri}', {LogViews_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get Roles for Log View.
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <returns>List of Roles</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>    
   /// <response code="404">Forbidden. The Log View does not exist.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>LogViews</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<Role>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Roles")]
   [ActionName("Roles")]
   [Authorize(Policy = Policies.Administrator)]
   [HttpGet]
   public ActionResult<ApiCollection> GetRoles(int id)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         // List roles for this LogView
         List<Role> roles = _roleManager.GetAllByMessageViewId(id).ToList();

         // Update Permissions
         UpdatePermissions(id, roles);

         // Create the controlled information object.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles, new Pagination(roles.Count, 1, roles.Count));

         // Roles were read with GetAllByMessageViewId using the Log View id, then given this
         // view's permissions with Users cleared. All roles are in one page: three roles give
         // Pagination(3, 1, 3).
         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not list Roles in Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_Roles_RequestUri}', {LogViews_Roles_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets a Field
   /// </summary>
   /// <param name="id">The id of the Log View. A null value means that the default Log View will be used.</param>
   /// <param name="displayFieldId">The id of the Field.</param>
   /// <param name="fieldId">The id of the Stored Procedure Field or the Json element name</param>
   /// <param name="displayFieldType">A <c>DisplayFieldType</c> the search field type to search for. Only used if the search field id is not set</param>
   /// <param name="includeDeleted">Include deleted</param>
   /// <param name="includeGroupBy">Include Group By</param>
   /// <param name="includeColumnConfiguration">Include column configuration</param>
   /// <param name="includeRestrictions">Include restriction & options</param>
   /// <returns>The Field, NotFound, SearchFieldJsonPropertyName specified is invalid.</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. SearchFieldId is missing or the SearchFieldJsonPropertyName name contains an invalid format.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Not Found. No Field found matching search criterias.</response>                                               
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                 
   /// <remarks>
   /// Annotations in response show "enumtype" and this means that the property might contain one value (of the types mentioned in the enumtype) or an array of objects with values (of the types mentioned in the enumtype). Example: "Validators": "Array[MessageTypeValidator]" means that Validators property contains an array with zero or more MessageTypeValidator objects. "DataType": "MessageTypeValidator" means that DataType property contains a MessageTypeValidator object.
   /// </remarks>
   [ProducesResponseType(typeof(DisplayField), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Field")]
   [Route("Field")]
   [WebApiCustomContractResolver]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetFieldByLogViewId(int? id = null, int? displayFieldId = null, int? fieldId = null, DisplayFieldType? displayFieldType = null, bool includeDeleted = false, bool includeGroupBy = false, bool includeColumnConfiguration = false, bool includeRestrictions = false)
   {
      try
      {
         // Either displayFieldId is positive, or fieldId and displayFieldType are both positive.
         // Lifted comparisons with null are false, so a missing value fails its part.
         // Example: displayFieldId=5 alone passes, while fieldId=5 without a positive
         // displayFieldType is rejected.
         if ((displayFieldId > 0 || (fieldId > 0 && displayFieldType > 0)) == false)
         {
            var badRequest = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, $"Specify either a positive displayFieldId, or a positive fieldId together with displayFieldType.");
            return BadRequest(badRequest);
         }

         // Get the logView object, or not.
         int? logViewToUse = null;
         // A missing, zero or negative id selects the admin view, which only administrators may
         // use. A positive id must pass the per-view access check.
         if (id is > 0)
         {
            (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id.Value);
            if (logView == null)
            {
               return StatusCode(statusCode, message);
            }

            // A system-property view maps to null, the same value the admin view uses, so both
            // read the same field set.
            logViewToUse = logView.IsSystemProperty ? (int?)null : logView.LogViewId;
         }
         else if (_userService.CurrentUserIsAdministrator() == false)
         {
            var unauthorized = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.Unauthorized, "Unauthorized, You are not authorized to use the admin Log View");
            return StatusCode((int)HttpStatusCode.Unauthorized, unauthorized);
         }

         DisplayField displayField = _displayFieldManager.GetSingleByLogViewId(logViewToUse, includeDeleted, displayFieldId, fieldId, displayFieldType.HasValue ? (int)displayFieldType.Value : null, includeGroupBy, includeColumnConfiguration, includeRestrictions);

         if (displayField == null)
         {
            // displayFieldId is named when it was sent. Otherwise fieldId and displayFieldType are
            // named, with 0 and the default enum value shown for nulls.
            string fieldDescription = displayFieldId is not null ? $"DisplayFieldId '{displayFieldId.Value}'" : $"FieldId '{fieldId.GetValueOrDefault()}' and DisplayFieldType '{displayFieldType.GetValueOrDefault()}'";
            // A system-property view is also described as the admin Log View here, because
            // logViewToUse is null for it.
            string logViewDescription = logViewToUse.HasValue && id.HasValue ? $"Log View id '{id.Value}'" : "admin Log View";

            ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"Not Found. The requested field with {fieldDescription} is not part of the requested {logViewDescription}.");

            return NotFound(result);
         }

         // Set MathematicalOp and options on fields.
         _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(displayField);

         ApiCollection display = ApiCollectionHelper.GetOkApiCollection(HttpContext, new Api_DisplayField(displayField));

         // Convert Data to CollectionJson
         return Ok(display);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, $@"Failed to get Field by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetFieldByLogViewId_RequestUri}', {LogViews_GetFieldByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets Fields based by LogView Id.
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="filter">A string to filter on field name</param>
   /// <param name="displayFieldType">A <c>DisplayFieldType</c> the search field type to search for. Only used if the search field id is not set.</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="includeDeleted">Include deleted</param>
   /// <param name="includeGroupBy">Include Group By</param>
   /// <param name="includeColumnConfiguration">Include column configuration</param>
   /// <param name="includeRestrictions">Include restriction & options</param>
   /// <param name="includeAll">Include all</param>
   /// <param name="forGroupBy">Use field for group by</param>
   /// <param name="matchOnDisplayName">Don't Use flag and instead match on pure displayname field</param>
   /// <returns>List of Fields, NotFound</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Not Found. No Log View found matching search criterias.</response>                                               
   /// <response code="500">Server error. Please see error details in returned information.</response>                
   /// <remarks>
   /// Annotations in response show "enumtype" and this means that the property might contain one value (of the types mentioned in the enumtype) or an array of objects with values (of the types mentioned in the enumtype). Example: "Validators": "Array[MessageTypeValidator]" means that Validators property contains an array with zero or more MessageTypeValidator objects. "DataType": "MessageTypeValidator" means that DataType property contains a MessageTypeValidator object.
   /// </remarks>
   [ProducesResponseType(typeof(DisplayField), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Fields")]
   [WebApiCustomContractResolver]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetFieldsByLogViewId(int id, string filter = null, DisplayFieldType? displayFieldType = null, int? numberOfItems = null, int? page = null, bool includeDeleted = false, bool includeGroupBy = false, bool includeColumnConfiguration = false, bool includeRestrictions = false, bool includeAll = false, bool forGroupBy = false, bool matchOnDisplayName = true)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         int? logViewId = logView.IsSystemProperty ? (int?)null : logView.LogViewId;

         // includeAll turns on group-by, column configuration and restrictions together. The
         // administrator flag is passed on, and both counts come back through out parameters.
         List<DisplayField> fields = _displayFieldManager.GetByLogViewIdPaged(logViewId, includeDeleted, displayFieldType.HasValue ? (int)displayFieldType.Value : null, filter, _userService.CurrentUserIsAdministrator(), numberOfItems, page, includeGroupBy || includeAll, includeColumnConfiguration || includeAll, includeRestrictions || includeAll, forGroupBy, matchOnDisplayName, out int filteredNumberOfItems, out int unfilteredNumberOfItems);

         // Set MathematicalOp and options on fields.
         IList<MathematicalOperator> mathematicalOperators = _mathematicalOperatorsManager.GetAll();
         // The operators loaded once above are reused for every field in the page.
         foreach (DisplayField field in fields)
         {
            _mathematicalOperatorsManager.ApplyKnownSearchFieldDataTypes(field, mathematicalOperators);
         }

         // The filtered count is the pagination total. The unfiltered count goes to the
         // X-Unfiltered-Number-Of-Items header.
         var xTotalCount = filteredNumberOfItems;

         // This runs after the query, so the manager received the original paging values. Any
         // missing or non-positive value sets both to -1, so the .Value reads below never meet
         // null. Example: numberOfItems=10 with no page gives Pagination(total, -1, -1).
         if (numberOfItems == null || numberOfItems <= 0 || page == null || page <= 0)
         {
            numberOfItems = -1;
            page = -1;
         }

         // Create an Collection object.
         var apiCollection = new Collection
         {
            Items = fields.Select(i => new Item { Data = new Api_DisplayField(i), Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext) }).ToList(),
            Href = HttpContext.GetRequestUri(),
            Pagination = new Pagination(xTotalCount, page.Value, numberOfItems.Value),
         };

         // Convert Data to CollectionJson
         ApiCollection result = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, apiCollection, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Fields by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetFieldsByLogViewId_RequestUri}', {LogViews_GetFieldsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets Default Columns based by LogView Id.
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="flowSearchJson">Current search for generate default columns</param>
   /// <returns>List of Fields, NotFound</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Not Found. No Log View found matching search criterias.</response>                                               
   /// <response code="500">Server error. Please see error details in returned information.</response>                
   /// <remarks>
   /// Annotations in response show "enumtype" and this means that the property might contain one value (of the types mentioned in the enumtype) or an array of objects with values (of the types mentioned in the enumtype). Example: "Validators": "Array[MessageTypeValidator]" means that Validators property contains an array with zero or more MessageTypeValidator objects. "DataType": "MessageTypeValidator" means that DataType property contains a MessageTypeValidator object.
   /// </remarks>
   [ProducesResponseType(typeof(List<DisplayField>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/DefaultColumns")]
   [WebApiCustomContractResolver]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetDefaultColumnsByLogViewId(int id, string flowSearchJson)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         // A missing flowSearchJson makes DeserializeObject throw on null, and malformed JSON
         // throws as well. Both end in the 500 path, not 400.
         var flowSearch = JsonConvert.DeserializeObject<FlowSearchJson>(flowSearchJson);

         List<DisplayField> collection = Other.GetDefaultColumnsForLogView(logView, flowSearch, _displayFieldManager, _mathematicalOperatorsManager, _filterGroupManager, _displayFieldConfigurationManager);

         // All default columns are returned as one page: twelve columns give Pagination(12, 1,
         // 12).
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, collection, new Pagination(collection.Count, 1, collection.Count));

         // Convert Data to CollectionJson
         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Default Columns by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetDefaultColumnsByLogViewId_RequestUri}', {LogViews_GetDefaultColumnsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get Message Types for Log View
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>   
   /// <returns>List of EndPoints</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>    
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Message Types</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<MessageType>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/MessageTypes")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetMessageTypesByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         int xTotalCount = 0;
         var messageTypes = new List<MessageType>();

         // A system-property view lists every message type, and any other view lists only those
         // linked to it. includeDeleted only affects the first branch; the second always counts
         // and lists active ones.
         if (logView.IsSystemProperty)
         {
            xTotalCount = includeDeleted ? _messageTypeManager.CountAll(filter) : _messageTypeManager.CountAllActive(filter);
            messageTypes = includeDeleted ? _messageTypeManager.GetAll(numberOfItems, page, filter, null, orderBy).ToList() : _messageTypeManager.GetAllActive(numberOfItems, page, filter, null, orderBy).ToList();
         }
         else
         {
            // LogView special.
            xTotalCount = _messageTypeManager.CountByMessageViewId(false, logView.LogViewId.Value, filter);
            messageTypes = _messageTypeManager.GetAllActiveByMessageViewId(logView.LogViewId.Value, numberOfItems, page, filter, orderBy).ToList();
         }

         // Paging defaults here are -1 and -1, unlike the 25 and 1 of ListLogViews. They go
         // unchanged to both the query and Pagination, as in the endpoint, system, service,
         // contract, integration and log agent listings.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypes, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Message Types by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetMessageTypesByLogViewId_RequestUri}', {LogViews_GetMessageTypesByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get EndPoints in Log View.
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <param name="direction">Filter on endpoint direction. Valid values are Receive, Send, ReceiveAndSend. Default are all values.</param>                                             
   /// <param name="endPointTypeId">Filter on endpoint type id in exising endpoints. If not set, this method will return endpoints for all types.</param>                                             
   /// <param name="logAgentId">Filter on log agent id in exising endpoints. If not set, this method will return endpoints for all types.</param> 
   /// <returns>List of EndPoints</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>EndPoints</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<EndPoint>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/EndPoints")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetEndPointsByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null, Direction? direction = null, int? endPointTypeId = null, int? logAgentId = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         int xTotalCount = 0;
         var endPoints = new List<EndPoint>();

         // includeDeleted only affects this branch. Here the endpoint type and log agent filters
         // are passed as objects holding only the id, and each stays null when no id was sent. The
         // other branch passes the raw ids.
         if (logView.IsSystemProperty)
         {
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

            xTotalCount = includeDeleted ? _endPointManager.CountAll(filter, direction, endPointType, logAgent) : _endPointManager.CountAllActive(filter, direction, endPointType, logAgent);
            endPoints = includeDeleted ? _endPointManager.GetAll(numberOfItems, page, filter, direction, endPointType, logAgent, null, orderBy).ToList() : _endPointManager.GetAllActive(numberOfItems, page, filter, direction, endPointType, logAgent, null, orderBy).ToList();
         }
         else
         {
            // LogView special.
            xTotalCount = _endPointManager.CountByMessageViewId(false, logView.LogViewId.Value, filter, direction, endPointTypeId, logAgentId);
            endPoints = _endPointManager.GetAllActiveByMessageViewId(logView.LogViewId.Value, numberOfItems, page, filter, direction, endPointTypeId, logAgentId, orderBy).ToList();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoints, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get End Points by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetEndPointsByLogViewId_RequestUri}', {LogViews_GetEndPointsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get End Point Types in End Points for Log View.
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Xsd</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <returns>List of Endpoint Types</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>EndPoint Types</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<EndPoint>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/EndPoints/EndPointTypes")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetEndPointTypesInEndPointsForLogView(int id, int numberOfItems = 25, int page = 1, string filter = "")
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<EndPointType> endpointTypes;
         // A system-property view lists the types that have active endpoints. Any other view
         // passes the route id.
         if (logView.IsSystemProperty)
         {
            endpointTypes = _endPointTypeManager.GetAllWithActiveEndPoints(numberOfItems, page, filter).ToList();
         }
         else
         {
            endpointTypes = _endPointTypeManager.GetAllByEndPointsInLogView(id, numberOfItems, page, filter);
         }

         // No separate count is made here. The number of items returned on this page is used as
         // the total, so with 25 per page the total never exceeds 25.
         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, endpointTypes, new Pagination(endpointTypes.Count, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get End Point Types in Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetEndPointTypesInEndPointsForLogView_RequestUri}', {LogViews_GetEndPointTypesInEndPointsForLogView_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get Log Agents in End Points for Log View
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <returns>List of LogAgents</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Log Agents</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<LogAgent>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/EndPoints/LogAgents")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetLogAgentsInEndPointsForLogView(int id, int numberOfItems = 25, int page = 1, string filter = "")
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<LogAgent> logAgents;
         // As with endpoint types, the total passed to Pagination is the number of items returned
         // on this page.
         if (logView.IsSystemProperty)
         {
            logAgents = _logAgentManager.GetAllActive(numberOfItems, page, filter);
         }
         else
         {
            logAgents = _logAgentManager.GetAllByEndPointsInLogView(id, numberOfItems, page, filter);
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents, new Pagination(logAgents.Count, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Get End Points in Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetLogAgentsInEndPointsForLogView_RequestUri}', {LogViews_GetLogAgentsInEndPointsForLogView_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets List of Systems
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <returns>List of Systems</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Systems</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.System>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Systems")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetSystemsByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<Libraries.Model.Config.System> systems;
         var xTotalCount = 0;

         if (logView.IsSystemProperty)
         {
            xTotalCount = includeDeleted ? _systemManager.CountAll(filter, null, false) : _systemManager.CountAllActive(filter, null, false);
            systems = includeDeleted ? _systemManager.GetAll(numberOfItems, page, filter, orderBy, null, false).ToList() : _systemManager.GetAllActive(numberOfItems, page, filter, orderBy, null, false).ToList();
         }
         else
         {
            // The count uses the route id, while the list uses logView.LogViewId.
            xTotalCount = _systemManager.CountByMessageViewId(false, id, filter);
            systems = _systemManager.GetAllActiveByMessageViewId(logView.LogViewId.Value, numberOfItems, page, filter, orderBy).ToList();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, systems, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Systems by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetSystemsByLogViewId_RequestUri}', {LogViews_GetSystemsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets List of Services
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <param name="systemId">Filter on the system Id property.</param>
   /// <param name="direction">Filter on endpoint direction. Valid values are Receive, Send, ReceiveAndSend. Default are all values.</param>
   /// <returns>List of Services</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Services</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<Service>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Services")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetServicesByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null, int? systemId = null, Direction? direction = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<Service> services;
         var xTotalCount = 0;

         // The system-branch managers take a list of directions, so a single direction is wrapped.
         // With no direction the list stays null. The other branch takes the nullable direction as
         // it is.
         List<Direction> directionList = null;
         if (direction.HasValue)
         {
            directionList = new List<Direction> { direction.Value };
         }

         if (logView.IsSystemProperty)
         {
            xTotalCount = includeDeleted ? _serviceManager.CountAll(filter, directionList, systemId, null, false) : _serviceManager.CountAllActive(filter, directionList, systemId, null, false);
            services = includeDeleted ? _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directionList, systemId, null, false).ToList() : _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directionList, systemId, null, false).ToList();
         }
         else
         {
            xTotalCount = _serviceManager.CountByMessageViewId(false, logView.LogViewId.Value, filter, direction, systemId);
            services = _serviceManager.GetAllActiveByMessageViewId(logView.LogViewId.Value, numberOfItems, page, filter, orderBy, direction, systemId).ToList();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, services, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Services by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetServicesByLogViewId_RequestUri}', {LogViews_GetServicesByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets List of Contracts
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <param name="systemId">Filter on the system Id property.</param>
   /// <param name="serviceId">Filter on the service Id property.</param>
   /// <returns>List of Contracts</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Contracts</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<Contract>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Contracts")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetContractsByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null, int? systemId = null, int? serviceId = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         var xTotalCount = 0;

         List<Contract> contracts;
         if (logView.IsSystemProperty)
         {
            xTotalCount = includeDeleted ? _contractManager.CountAll(filter, systemId, serviceId) : _contractManager.CountAllActive(filter, systemId, serviceId);
            contracts = includeDeleted ? _contractManager.GetAll(numberOfItems, page, filter: filter, orderBy: orderBy, systemId: systemId, serviceId: serviceId).ToList() : _contractManager.GetAllActive(numberOfItems, page, filter: filter, orderBy: orderBy, systemId: systemId, serviceId: serviceId).ToList();
         }
         else
         {
            _logger.LogCritical("NotImplementedException LogViews/{id}/Contracts");
            contracts = new List<Contract>();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, contracts, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Contracts by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetContractsByLogViewId_RequestUri}', {LogViews_GetContractsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Gets List of Integrations
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <returns>List of Integrations</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Integrations</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.DAL.Config.Integrations>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/Integrations")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetIntegrationsByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<Integration> integrations;
         var xTotalCount = 0;

         if (logView.IsSystemProperty)
         {
            // includeDeleted only affects this branch, as in the other listings.
            xTotalCount = _integrationManager.CountAll(includeDeleted, filter);
            integrations = _integrationManager.GetAll(includeDeleted, numberOfItems, page, filter, orderBy, null, true).ToList();
         }
         else
         {
            xTotalCount = _integrationManager.CountByMessageViewId(false, logView.LogViewId.Value, filter);
            integrations = _integrationManager.GetAllActiveByMessageViewId(logView.LogViewId.Value, numberOfItems, page, filter, orderBy, true).ToList();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Integrations by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetIntegrationsByLogViewId_RequestUri}', {LogViews_GetIntegrationsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Get List of Log Agents
   /// </summary>
   /// <param name="id">Log View Id</param>
   /// <param name="numberOfItems">The requested number of items. If not set, this method will return '25' items. Set value to '-1' to return all.</param>
   /// <param name="page">The nth pages to return. If not set, this method will return the first page.</param>
   /// <param name="filter">The optional filter. It can be a string to filter on one or more of following properties: <c>Name, Description</c>. Filtered string must not contain a comma (,). Filtering is³ currently not supported.</param>
   /// <param name="includeDeleted">Optional value to include deleted endpoints. Default is FALSE.</param>
   /// <param name="orderBy">The order by. Use a minus (-) in front of the property name to order it descending. E.g. '-Name' to order descending and 'Name' to return data withour applied order by filter.</param>
   /// <returns>List of Log Agents</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="404">Forbidden. The logged on user does not have access to Log View.</response>                                                                           
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                                                                                                                 
   /// <remarks>
   /// These operations gets the values from the <c>Log Agents</c> table.
   /// </remarks>
   [ProducesResponseType(typeof(IEnumerable<LogAgent>), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.NotFound)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Route("{id:int}/LogAgents")]
   [Authorize(Policy = Policies.Authenticated)]
   [HttpGet]
   public ActionResult<ApiCollection> GetLogAgentsByLogViewId(int id, int numberOfItems = -1, int page = -1, string filter = null, bool includeDeleted = false, string orderBy = null)
   {
      try
      {
         // Get the logView object, or not.
         (int statusCode, string message, LogView logView) = _logViewService.GetLogViewIfUserHaveAccess(id);
         if (logView == null)
         {
            return StatusCode(statusCode, message);
         }

         List<LogAgent> logAgents;
         var xTotalCount = 0;

         if (logView.IsSystemProperty)
         {
            xTotalCount = includeDeleted ? _logAgentManager.CountAll(filter) : _logAgentManager.CountAllActive(filter);
            logAgents = includeDeleted ? _logAgentManager.GetAll(numberOfItems, page, filter, orderBy: orderBy).ToList() : _logAgentManager.GetAllActive(numberOfItems, page, filter, orderBy: orderBy).ToList();
         }
         else
         {
            // CountByLogViewId gets false, so includeDeleted only affects the system branch.
            xTotalCount = _logAgentManager.CountByLogViewId(false, logView.LogViewId.Value, filter);
            logAgents = _logAgentManager.GetAllActiveByLogViewId(logView.LogViewId.Value, numberOfItems, page, filter, orderBy).ToList();
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents, new Pagination(xTotalCount, page, numberOfItems), null);

         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Failed to get Log Agents by Log View", e);

         _logger.LogError(e, "Uri: '{LogViews_GetLogAgentsByLogViewId_RequestUri}', {LogViews_GetLogAgentsByLogViewId_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Determine if the specified message view name is currently available.
   /// </summary>
   /// <param name="name">The Log View name to determine the availability of.</param>
   /// <param name="id">The optional id of the Log View to determine the availability of. If indicating other id than 0, then name attribute needs to match name of messahe view with id.</param>
   /// <returns>Message view name availability status.</returns>
   /// <response code="200">OK. The content type for the <c>response body</c> is 'application/json'.</response>
   /// <response code="400">Bad Request. One or more validation errors occurred.</response>                       
   /// <response code="401">Unauthorized. Authentication failed.</response>   
   /// <response code="500">Server error. Please see error details in returned information.</response>                                                            
   [Route("IsNameAvailable")]
   [Route("{id:int}/IsNameAvailable")]
   [ActionName("IsNameAvailable")]
   [ProducesResponseType(typeof(bool), (int)HttpStatusCode.OK)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.Unauthorized)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.BadRequest)]
   [ProducesResponseType(typeof(Error), (int)HttpStatusCode.InternalServerError)]
   [Authorize(Policy = Policies.Administrator)]
   [HttpGet]
   public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
   {
      try
      {
         // Null and empty names are rejected before any lookup.
         if (string.IsNullOrEmpty(name))
         {
            ApiCollection errone = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, @"name must be set");

            return StatusCode((int)HttpStatusCode.BadRequest, errone);
         }

         var available = false;
         // With an id, that view's own current name counts as available in any letter case, so an
         // edit can keep its name. Example: for view 7 named "Orders", name=ORDERS&id=7 gives
         // true. Without the id, the answer comes from IsNameAvailable alone.
         if (id.HasValue)
         {
            LogView logView = _logViewManager.GetById(id.Value);
            // An unknown id gives 404, even though the name alone could still be checked.
            if (logView == null)
            {
               var exString = $@"The provided Log View id '{id}' does not match with any of the existing Log Views.";

               ApiCollection errtwo = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, exString);

               return StatusCode((int)HttpStatusCode.NotFound, errtwo);
            }

            if (string.Compare(logView.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
               available = true;
            }
         }

         if (!available)
         {
            available = _logViewManager.IsNameAvailable(name);
         }

         ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);
         return Ok(result);
      }
      catch (Exception e)
      {
         ApiCollection result = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, @"There is a problem to verify if the name is available, or not", e);

         _logger.LogError(e, "Uri: '{LogViews_IsNameAvailable_RequestUri}', {LogViews_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

         return StatusCode((int)HttpStatusCode.InternalServerError, result);
      }
   }

   /// <summary>
   /// Update object item values and other sensitive information.
   /// </summary>
   /// <param name="logView"></param>
   /// <param name="allDisplayFields"></param>
   /// <returns>LogView with updated item values and other sensitive information.</returns>
   private LogView UpdateItemValuesAndGlobalRepairResubmit(LogView logView, bool allDisplayFields = false)
   {
      // If table has CustomizedColums option then get that information as well
      if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Manual)
      {
         // Preconditions: logView is not null, and both LogViewId and MessageViewId have values,
         // because each .Value read below throws otherwise. Only Manual and UseDefined load column
         // data. Any other setting leaves CustomizedColumns and
         // CustomizedColumnsDisplayFieldConfiguration as they arrived. Manual columns are read by
         // message view id, using LogViewId.
         logView.CustomizedColumns = _displayFieldManager.GetByMessageViewId(logView.LogViewId.Value);
         if (logView.CustomizedColumns != null)
         {
            foreach (DisplayField displayField in logView.CustomizedColumns)
            {
               // A database search field must have SearchField and SearchFieldId set. Its links
               // are replaced with the active ones.
               if (displayField.DisplayFieldType == DisplayFieldType.DatabaseSearchField)
               {
                  // Get all links in Search Field
                  displayField.SearchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId(displayField.SearchField.SearchFieldId.Value);
               }
            }
         }
      }
      else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseDefined)
      {
         // Get the data from configurations.
         logView.CustomizedColumnsDisplayFieldConfiguration = _displayFieldConfigurationManager.GetByMessageViewId(logView.LogViewId.Value);
         // A null configuration leaves nothing to expand.
         if (logView.CustomizedColumnsDisplayFieldConfiguration is not null)
         {
            foreach (DisplayField displayField in logView.CustomizedColumnsDisplayFieldConfiguration.DisplayFields)
            {
               if (displayField.DisplayFieldType == DisplayFieldType.DatabaseSearchField)
               {
                  // Get all links in Search Field
                  displayField.SearchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId(displayField.SearchField.SearchFieldId.Value);
               }
            }
         }
      }

      // If table has Group By then get that information as well
      logView.GroupByFields = _displayFieldManager.GetLogViewGroupBy(logView.LogViewId.Value);

      // Get complete view for editing
      if (allDisplayFields)
      {
         // This loads the full list: deleted fields included, -1 and -1 for every page, no
         // group-by, column or restriction detail, and matching on display name. Both counts are
         // discarded.
         logView.AvailableDisplayFields = _displayFieldManager.GetByLogViewIdPaged(logView.LogViewId, true, null, null, _userService.CurrentUserIsAdministrator(), -1, -1, false, false, false, false, true, out _, out _);
      }
      else
      {
         // Get the complete list of fields that currently can be applied to the log view (matching the json message type)
         logView.AvailableDisplayFields = _displayFieldManager.GetLogViewAvailableDisplayFields(logView.LogViewId.Value);
      }

      // Get all filter groups for this LogView
      List<FilterGroup> filterGroups = _filterGroupManager.GetByLogViewId(logView.MessageViewId.Value);

      // All SearchFilters for this Log View.
      logView.SearchFields = filterGroups.Where(fg => fg.RestrictionType == RestrictionType.Filter && !fg.IsPostGroup).ToList();

      // All restrictions for this Log View
      logView.Restrictions = filterGroups.Where(fg => fg.RestrictionType == RestrictionType.Restriction && !fg.IsPostGroup).ToList();

      // All summary of all postgroup filters on this view
      logView.PostGroupFilterGroups = filterGroups.Where(fg => fg.RestrictionType == RestrictionType.Filter && fg.IsPostGroup).ToList();

      // Update permissions
      UpdatePermissions(logView.LogViewId.Value, logView.Roles);

      // The instance passed in is changed and returned, so callers that ignore the return value
      // still see the changes. The filter groups were split by RestrictionType and IsPostGroup
      // into SearchFields, Restrictions and PostGroupFilterGroups. A Restriction group with
      // IsPostGroup set lands in none of the three lists. Roles were also changed in place by
      // UpdatePermissions.
      return logView;
   }

   /// <summary>
   /// Update permission elements.
   /// </summary>
   /// <param name="logViewId"></param>
   /// <param name="roles"></param>
   private void UpdatePermissions(int logViewId, List<Role> roles)
   {
      // Update Permissions
      if (roles != null && roles.Count > 0)
      {
         // Get all permissions.
         List<Permission> allPermissions = _permissionManager.GetByObject(PermissionObjectTypes.LogView, logViewId);

         // Null or empty roles skip the permission query. Permissions for the view are read once
         // and matched to each role, so a role without grants gets an empty list, not null.
         foreach (Role role in roles)
         {
            // Users is cleared on the role objects themselves, which the caller still holds and
            // returns.
            role.Users = null; // We dont list users here.
            role.Permissions = allPermissions.Where(p => p.RoleId == role.RoleId).ToList();
         }
      }
   }
}
