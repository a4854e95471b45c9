/*
 * Serves the api/MessageTypes endpoints: each action checks its input, calls MessageTypeManager or
 * a related manager, and wraps the result in a Collection+JSON ApiCollection. Most actions catch
 * failures, log them with the request URI and return a 500 collection. List results sit in a
 * short-lived cache whose keys all share one prefix, and every action that writes Message Types
 * clears that prefix afterwards so later list calls reload from the managers. Message Types
 * returned singly or in list pages pass through ModifyMessageTypesBeforeReturn, which attaches
 * optional related data and blanks size statistics the current user may not see. Reindex requests
 * go to the Logging Service over HTTP only after a liveness check, and their start and outcome are
 * written to the audit log.
 */
using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

using System.Net;
using HardDeleteBatchOutcome = Gallerel.Libraries.Core.HardDeleteBatchOutcome;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
using Item = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// [ApiController] makes ASP.NET Core answer 400 by itself when model binding fails, before an
/// action runs. The checks inside Add, Edit and EditRetentions therefore only ever see input that
/// bound. ASP.NET Core builds a new controller per request, so every instance field below lives for
/// one request only.
/// </summary>
[ApiController]
[Route("api/MessageTypes")]
public class MessageTypesController : ControllerBase
{
    /// <summary>
    /// Holds the route segment without the api/ part used by the Route attribute. It is static and
    /// not readonly, so a change to it applies to the whole process.
    /// </summary>
    internal static string RoutePrefix = "MessageTypes";

    /// <summary>
    /// Cache key prefix for list queries.
    /// </summary>
    private const string ListCacheKeyPrefix = "MessageTypes_List_";

    private readonly ILogger<MessageTypesController> _logger;
    private readonly CacheService _cacheService;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Every read, count, save, delete, restore and name check on Message Types goes through this
    /// manager. The other managers only supply related data: search fields, services, log points,
    /// metrics, transport contracts and custom data.
    /// </summary>
    private readonly MessageTypeManager _messageTypeManager;
    private readonly SearchFieldManager _searchFieldManager;
    private readonly ServiceManager _serviceManager;
    private readonly LogPointManager _logPointManager;
    private readonly MetricManager _metricManager;
    private readonly TransportContractManager _transportContractManager;
    /// <summary>
    /// Read for two keys only: ProductArtifactsPath, which locates the Logging Service for
    /// reindexing, and MessageProcessingMaxBodySize, which sets the size limit flagged on returned
    /// Message Types.
    /// </summary>
    private readonly SystemParameterManager _systemParameterManager;
    private readonly AuditManager _auditManager;
    private readonly CustomFieldManager _customFieldManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly StylesheetManager _stylesheetManager;
    private readonly WidgetService _widgetService;
    /// <summary>
    /// Used together with the current user from _scopedSettings to decide whether size statistics
    /// and services may be shown.
    /// </summary>
    private readonly PermissionsService _permissionsService;
    private readonly ScopedSettings _scopedSettings;
    /// <summary>
    /// Backs both the cached list pages and the cached max body size. It is not injected; the
    /// constructor builds it.
    /// </summary>
    private readonly IAppCache _cache;
    private readonly TagManager _tagManager;

    /// <summary>
    /// Used only by HardDeleteImpact. HardDeleteBatch calls the Message Type manager directly.
    /// </summary>
    private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;

    /// <summary>
    /// Only stores its dependencies, except for the cache. The connection-strings snapshot is read
    /// once here to choose which ObjectCache backs the LazyCache wrapper, and it is not kept
    /// afterwards.
    /// </summary>
    public MessageTypesController(ILogger<MessageTypesController> logger, IHttpClientFactory httpClientFactory,
        MessageTypeManager messageTypeManager, SearchFieldManager searchFieldManager, ServiceManager serviceManager, LogPointManager logPointManager, MetricManager metricManager, TransportContractManager transportContractManager, SystemParameterManager systemParameterManager, AuditManager auditManager
        , CustomFieldManager customFieldManager
        , CustomMetaDataManager customMetaDataManager
        , CustomMetaDataService customMetaDataService
        , StylesheetManager stylesheetManager
        , WidgetService widgetService
      , PermissionsService permissionsService
      , ScopedSettings scopedSettings
        , CacheService cacheService
      , IOptionsSnapshot<ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot
     , TagManager tagManager
     , RepositoryHardDeleteManager repositoryHardDeleteManager
     )
    {
        _logger = logger;
        _repositoryHardDeleteManager = repositoryHardDeleteManager;
        _tagManager = tagManager;
        _httpClientFactory = httpClientFactory;
        this._messageTypeManager = messageTypeManager;
        _searchFieldManager = searchFieldManager;
        _serviceManager = serviceManager;
        _logPointManager = logPointManager;
        _metricManager = metricManager;
        _transportContractManager = transportContractManager;
        _systemParameterManager = systemParameterManager;
        _auditManager = auditManager;
        _customFieldManager = customFieldManager;
        _customMetaDataManager = customMetaDataManager;
        _customMetaDataService = customMetaDataService;
        _stylesheetManager = stylesheetManager;
        _widgetService = widgetService;
        _permissionsService = permissionsService;
        _scopedSettings = scopedSettings;
        _cacheService = cacheService;
        string gallerelConfigDatabaseConnectionString = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;
        // Wraps the ObjectCache that CacheManager.Instance returns for the config database
        // connection string in a LazyCache CachingService. The wrapper is rebuilt for every
        // request, so cached entries last across requests only through that underlying
        // ObjectCache.
        _cache = new CachingService(CacheManager.Instance.GetCache(gallerelConfigDatabaseConnectionString));
    }

    /// <summary>
    ///  Get all Message Types
    /// </summary>
    /// <returns>A list of Message Types</returns>

    /// <response code="200">Returns the list of Message Types</response>
    /// <response code="401">This request requires authentication</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("")]
    [ProducesResponseType(typeof(IEnumerable<MessageType>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> List(
      bool? includeDeleted = null
      , int numberOfItems = 25, int page = 1
      , string filter = ""
      , bool includeCustomFields = false
      , string orderBy = null
      , string customMetaDataFiltersJson = null
      , string componentTypeCategory = null
      , int? componentTypeId = null
      , string tagIds = null)
    {
        try
        {
            // Parses the optional JSON filter list. The result feeds the cache key and every count
            // and page query below. Whether the list is empty also decides whether custom metadata
            // is attached to each item.
            List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
            // Computed before the cache lookup and put into the key because
            // ModifyMessageTypesBeforeReturn blanks size statistics for users without this
            // permission. If the flag were left out of the key, a permitted and an unpermitted
            // caller with the same query could be served each other's cached page.
            bool permittedSeeMaxSeenSize = Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.MessageTypes);
            // Turns the tagIds text into a list of integers for the manager queries. The raw
            // tagIds text, not this list, is what goes into the cache key.
            var tagIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);
            // Every query parameter becomes one segment of the key, so each distinct combination
            // gets its own entry. For example, includeDeleted=true, numberOfItems=25, page=2,
            // filter=abc starts the key with MessageTypes_List_True_25_2_abc_. A null
            // includeDeleted gives an empty segment, so null and false get separate entries even
            // though both take the active-only branch.
            string cacheKey = $"{ListCacheKeyPrefix}{includeDeleted?.ToString()}_{numberOfItems}_{page}_{filter}_{includeCustomFields}_{orderBy?.ToString()}_{_cacheService.ToStringForCache(customMetaDataFilters)}_{permittedSeeMaxSeenSize}_{componentTypeCategory}_{componentTypeId?.ToString()}_{tagIds}";

            // LazyCache runs the factory only when the key is absent or expired. It stores the
            // built ApiCollection with an absolute expiry ten seconds from now, and a hit skips
            // every manager call below. Whatever the factory built from the first caller's
            // HttpContext is handed unchanged to later callers with the same key.
            ApiCollection apiCollection = _cache.GetOrAdd(cacheKey, () =>
            {
                IList<MessageType> messageTypesList = [];
                int totalNumberOfItems = 0;
                int unfiltered_number_of_items = 0;
                // Only an explicit includeDeleted=true counts and lists deleted Message Types;
                // null and false both fall through to the active-only branch.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {

                    // The filtered total is needed first because both the pagination check and the
                    // Pagination metadata depend on it. It honours the text, metadata, component
                    // type and tag filters.
                    totalNumberOfItems =
                     _messageTypeManager.CountAll(filter, customMetaDataFilters, componentTypeCategory, componentTypeId
                        , tagIdsList);

                    // With an empty text filter this reuses the total. Otherwise it runs a second
                    // count over all Message Types, deleted ones included, with no filters at all.
                    unfiltered_number_of_items = UnfilteredCount(true, filter, totalNumberOfItems);

                    // When the helper rejects this page for the total, the page query is skipped.
                    // The response is then an empty list with the normal Pagination metadata, not
                    // an error.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {

                        messageTypesList =
                            _messageTypeManager.GetAll(numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId
                                , tagIdsList);
                    }
                }
                else
                {

                    totalNumberOfItems =
                        _messageTypeManager.CountAllActive(filter, customMetaDataFilters, componentTypeCategory, componentTypeId
                            , tagIdsList);

                    // Same rule as the deleted branch, except that the fallback count covers
                    // active Message Types only.
                    unfiltered_number_of_items = UnfilteredCount(false, filter, totalNumberOfItems);

                    // Same guard as in the deleted branch: a rejected page leaves messageTypesList
                    // as the empty list it started as.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {

                        messageTypesList =
                            _messageTypeManager.GetAllActive(numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId
                                , tagIdsList);
                    }
                }

                // Custom fields are attached only when the caller asks for them, and custom
                // metadata only when no metadata filter was given. List items never carry services
                // because this overload does not pass includeServices.
                ModifyMessageTypesBeforeReturn(messageTypesList, includeCustomFields, includeCustomMetaDatas: customMetaDataFilters == null || customMetaDataFilters.Count == 0);

                // The unfiltered count travels as an X-Unfiltered-Number-Of-Items entry beside the
                // page. For example, filter=ord matching 3 of 40 active Message Types gives a
                // total of 3 and an unfiltered count of 40, because the non-empty filter makes
                // UnfilteredCount call CountAllActive(). Pagination receives the filtered total,
                // the requested page and the page size.
                ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypesList.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfiltered_number_of_items.ToString() } });
                return result;
            }, DateTimeOffset.UtcNow.AddSeconds(10));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            // Failures in filter parsing, the permission lookup or the cache factory all end here.
            // None of them reaches the caller as an unhandled exception.
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Could not get Message Types", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_List_RequestUri}', {MessageTypes_List_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///  Get an existing Message Type
    /// </summary>
    /// <param name="id">Id of the Message Type</param>

    /// <response code="200">Returns the existing Message Type</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, did not match any existing Message Type</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("{id:int}")]
    [ProducesResponseType(typeof(MessageType), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Get(int id, bool includeSearchFields = false, bool includeStylesheets = false)
    {
        // The result is used only after the null check, so an unknown id returns 404 before any
        // related data is loaded.
        MessageType messageType = _messageTypeManager.GetById(id).CacheSafeCopy();

        if (messageType == null)
        {
            ApiCollection result = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
            return NotFound(result);
        }

        // Positional flags turn on custom fields, stylesheets only if requested, custom metadata
        // and services. Services still depend on the Services permission check inside the helper.
        ModifyMessageTypesBeforeReturn(messageType, true, includeStylesheets, true, true);

        if (includeSearchFields)
        {
            // Search fields are loaded only on request. They are looked up by the found Message
            // Type's own id and replace whatever SearchFields held before.
            messageType.SearchFields = [.. _searchFieldManager.GetAllByMessageType(messageType.MessageTypeId.Value, true)];
        }

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);
        return Ok(apiCollection);
    }

    /// <summary>
    ///  Get all Message Types that are using specified Message Type Ids.
    /// </summary>
    /// <returns>A list of Message Types</returns>

    /// <response code="200">Returns the list of Message Types</response>
    /// <response code="401">This request requires authentication</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator")]
    [HttpGet("GetByMessageTypeIds")]
    [ActionName("GetByMessageTypeIds")]
    [ProducesResponseType(typeof(IEnumerable<MessageType>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetByMessageTypeIds([FromQuery] List<int> messageTypeIds, bool includeDeleted = false)
    {
        try
        {
            // Ids come from repeated messageTypeIds query values. The light records go back as the
            // manager returns them: no related data is attached and ModifyMessageTypesBeforeReturn
            // is not applied.
            List<MessageType> messageTypesList = _messageTypeManager.GetLightByMessageTypeIds(messageTypeIds, includeDeleted);

            // Everything is returned as one page sized to the result count. Three results give
            // Pagination(3, 1, 3), and no results give Pagination(0, 1, 0).
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypesList, new Pagination(messageTypesList.Count(), 1, messageTypesList.Count()));
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Could not get MessageTypes", exception);
            _logger.LogError(exception, "Uri: '{MessageTypesController_GetByMessageTypeIds_RequestUri}', {MessageTypesController_GetByMessageTypeIds_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }


    /// <summary>
    ///  Get all Message Types that match the provided names.
    /// </summary>
    /// <returns>A list of Message Types</returns>

    /// <response code="200">Returns the list of Message Types</response>
    /// <response code="401">This request requires authentication</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator")]
    [HttpPost("PreviewMessageTypesForStylesheet")]
    [ActionName("PreviewMessageTypesForStylesheet")]
    [ProducesResponseType(typeof(IEnumerable<MessageType>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> PreviewMessageTypesForStylesheet([FromBody] List<string> messageTypeNames, bool includeDeleted = false)
    {
        try
        {
            // Names come from the JSON request body as a list of strings. Matching is left
            // entirely to the manager, and the results skip the shaping helper that Get applies.
            List<MessageType> messageTypesList = _messageTypeManager.PreviewMessageTypesForStylesheet(messageTypeNames, includeDeleted);

            // Same single-page Pagination as GetByMessageTypeIds, with the page size equal to the
            // number of results.
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypesList, new Pagination(messageTypesList.Count(), 1, messageTypesList.Count()));
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Could not get MessageTypes", exception);
            // Reuses the log template property names of GetByMessageTypeIds, so structured log
            // entries from both actions carry the same property names.
            _logger.LogError(exception, "Uri: '{MessageTypesController_GetByMessageTypeIds_RequestUri}', {MessageTypesController_GetByMessageTypeIds_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }


    /// <summary>
    ///  Get an existing Message Type
    /// </summary>

    /// <response code="200">Returns the existing Message Type</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, did not match any existing Message Type</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("GetByName")]
    [ActionName("GetByName")]
    [ProducesResponseType(typeof(MessageType), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetByName(string name)
    {
        // Looks up by name alone. Whatever text arrives is passed to the manager as is, and a miss
        // becomes the 404 below.
        MessageType messageType = _messageTypeManager.GetByName(name).CacheSafeCopy();

        if (messageType == null)
        {
            ApiCollection result = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Message Type with name '" + name + "' does not match with any of the existing Message Types");
            return NotFound(result);
        }

        // Unlike Get, this action never attaches stylesheets or services. It always attaches
        // custom fields and custom metadata.
        ModifyMessageTypesBeforeReturn(messageType, true, includeStylesheets: false, true, includeServices: false);

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);
        return Ok(apiCollection);
    }

    /// <summary>
    ///  Update an existing Message Type
    /// </summary>
    /// <param name="id">Existing Message Type Id</param>
    /// <param name="data">Message Type data that will be updated</param>

    /// <response code="200">Returns the updated Message Type</response>
    /// <response code="400">Bad Request, with information about the data input for each property that does not validate</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, Message Type was not found for Id</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPut("{id:int}")]
    [ProducesResponseType(typeof(MessageType), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Edit(int id, MessageType data)
    {
        try
        {
            // Loaded before validation so the name check below can tell whether the name actually
            // changed.
            MessageType existingMessageType = _messageTypeManager.GetById(id);

            if (existingMessageType == null)
            {
                ApiCollection notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
                return NotFound(notFound);
            }

            // The route id overrides any id in the body, so the save always targets the addressed
            // Message Type.
            data.MessageTypeId = id;

            // All checks below add to this one list, and the list is returned as a single 400. A
            // client therefore sees every input problem at once instead of one per attempt.
            List<Error> errors = ValidationHelper.ValidateItem(data);
            ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, errors);

            // Id 0 is the default Message Type and must keep the name Unknown. Any other name sent
            // for it adds an error, while the other checks still run.
            if (id == 0 && !Strings.Compare(data.Name, "Unknown"))
            {
                errors.Add(new Error()
                {
                    Title = "Message Type name",
                    Message = "The default Message Type with id 0 must have the name Unknown"
                });
            }

            // Check is Name is changed
            bool nameAvailable = string.Compare(existingMessageType.Name, data.Name, true) == 0 ? true : _messageTypeManager.IsNameAvailable(data.Name);
            // The comparison above ignores case. Renaming Orders to ORDERS therefore skips the
            // availability lookup and passes; only a name that differs beyond case has to be free.
            if (!nameAvailable)
            {
                errors.Add(new Error()
                {
                    Title = "Message Type name",
                    Message = "The name of the Message Type is already in use"
                });
            }

            // The encoding type check adds to the same list, so an encoding error appears in the
            // same 400 as any name error.
            ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

            // Nothing has been written yet, so returning here leaves the stored Message Type and
            // the list cache untouched.
            if (errors.Count > 0)
            {
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(errorApiCollection);
            }

            // A sequential GUID is created for each request and handed to the manager with the
            // save as its management action correlation id.
            Guid managementActionCorrelationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
            // The saved result replaces the record fetched earlier, so the response shows the
            // stored state rather than the request body.
            existingMessageType = _messageTypeManager.Save(data, managementActionCorrelationId).CacheSafeCopy();

            // Cleared only after a successful save. Without this, list calls could keep serving
            // the old values for up to ten seconds.
            InvalidateListCache();

            // All four options are on, so an edited Message Type comes back in the same full shape
            // as one from Get with stylesheets requested.
            ModifyMessageTypesBeforeReturn(existingMessageType, true, true, true, true);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, existingMessageType);
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Message Type with Id: {id}", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_Edit_RequestUri}', {MessageTypes_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }
    /// <summary>
    /// Leverage list of ids to edit "multiple" number of retentions days
    /// </summary>
    /// <returns>Number of databases updated</returns>

    /// <response code="200">Returns the number of databases updated</response>
    /// <response code="400">Bad Request, with information about the data input for each property that does not validate</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, Message Type was not found for Id</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPut("EditRetentions")]
    [ProducesResponseType(typeof(List<int>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> EditRetentions(MessageTypesRetentionsModel messageTypesRetention)
    {
        try
        {
            // Validations
            List<Error> errors = [];
            // Every field of the body is optional in type; the checks below decide which
            // combinations are accepted.
            var ids = messageTypesRetention.MessageTypeIds;
            var daysToKeepEvents = messageTypesRetention.DaysToKeepEvents;
            var daysToKeepContext = messageTypesRetention.DaysToKeepContext;
            var daysToKeepBodies = messageTypesRetention.DaysToKeepBodies;
            // A missing or empty id list is an error, but checking continues so the 400 can list
            // every problem at once.
            if (ids == null || ids.Count() == 0)
            {
                errors.Add(new Error()
                {
                    Title = "ids",
                    Message = "At least one message type id must be specified"
                });
            }
            // Each day count may be null, which skips its own range check. A value that is given
            // must be at least 1, so 0 and negative numbers are rejected.
            if (daysToKeepEvents != null && daysToKeepEvents <= 0)
            {
                errors.Add(new Error()
                {
                    Title = "daysToKeepEvents",
                    Message = "daysToKeepEvents must be greater than zero"
                });
            }
            if (daysToKeepBodies != null && daysToKeepBodies <= 0)
            {
                errors.Add(new Error()
                {
                    Title = "daysToKeepBodies",
                    Message = "daysToKeepBodies must be greater than zero"
                });
            }
            // A bodies value needs an events value that is at least as large. Events 30 with
            // bodies 40 fails, events 30 with bodies 30 passes, and bodies 10 with no events value
            // fails.
            if (daysToKeepBodies != null && (daysToKeepEvents == null || daysToKeepBodies > daysToKeepEvents))
            {
                errors.Add(new Error()
                {
                    Title = "daysToKeepBodies",
                    Message = "daysToKeepBodies must not be greater than daysToKeepEvents"
                });
            }
            // Same lower bound as for events and bodies: a context value that is given must be at
            // least 1.
            if (daysToKeepContext != null && daysToKeepContext <= 0)
            {
                errors.Add(new Error()
                {
                    Title = "daysToKeepContext",
                    Message = "daysToKeepContext must be greater than zero"
                });
            }
            // Context is compared with events only when both are given. Context 10 with no events
            // value passes here, unlike the bodies rule above.
            if (daysToKeepEvents != null && daysToKeepContext != null && daysToKeepContext > daysToKeepEvents)
            {
                errors.Add(new Error()
                {
                    Title = "daysToKeepContext",
                    Message = "daysToKeepContext must not be greater than daysToKeepEvents"
                });
            }
            // Returning here means SaveRetentions never runs on partly valid input and the cache
            // is not cleared.
            if (errors.Count > 0)
            {
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(errorApiCollection);
            }
            // End validation

            Guid managementActionCorrelationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
            // All ids go to the manager in one call with one correlation id. Null day counts are
            // passed through as they are.
            var messageTypesUpdated = _messageTypeManager.SaveRetentions(ids.ToArray(), daysToKeepEvents, daysToKeepContext, daysToKeepBodies, managementActionCorrelationId);
            InvalidateListCache();
            // The manager's return value becomes the Data of a single item, and the collection
            // Href is set to this request's URI.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, new Collection() { Items = new List<Item>(1) { new Item() { Data = messageTypesUpdated } }, Href = HttpContext.GetRequestUri() });
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Message Type Retentions", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_EditRetentions_RequestUri}', {MessageTypes_EditRetentions_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }
        /// <summary>
        ///  Get Log Points for a Message Type
        /// </summary>
        /// <param name="id">Id of the Message Type</param>
        /// <param name="query">Pagination, search and faceted filter controls (see <see cref="LogPointsQueryDto"/>).</param>
        /// <response code="200">Returns matching Log Points</response>
        /// <response code="401">Unauthorized, Need to be logged in</response>
        /// <response code="500">Internal server error, more information can be found in the exception message</response>
        /// <response code="503">Service Unavailable</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("{id:int}/LogPoints")]
    [ProducesResponseType(typeof(IEnumerable<LogPoint>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        public ActionResult<ApiCollection> LogPoints(int id, [FromQuery] LogPointsQueryDto query = null)
    {
        try
        {
            // Guards against a null query object so that query.Page and query.NumberOfItems can be
            // read safely below.
            query ??= new LogPointsQueryDto();

            // The end point id is null and the Message Type id is the route id. The manager also
            // reports the total match count through the out parameter, and that count feeds the
            // Pagination metadata.
            var logPointsResult = _logPointManager.GetByEndPointIdOrMessageTypeId(null, id, query.ToLogPointsQuery(), out int totalNumberOfItems);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logPointsResult, new Pagination(totalNumberOfItems, query.Page, query.NumberOfItems));
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Log Points for Message type with Id: {id}", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_LogPoints_RequestUri}', {MessageTypes_LogPoints_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///  Get Message Types as Graph
    /// </summary>

    /// <response code="200">Returns the graph</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, did not match any existing Log Points</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Authenticated")]
    [HttpGet("Graph")]
    [ActionName("Graph")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Graph(string metricIds, Gallerel.Libraries.Model.Config.MetricIntervalTypes metricIntervalType, GraphType graphType = GraphType.Bar, string options = null)
    {
        try
        {
            // Default label for the time range, used unless options carries its own TimeRange.
            string timeRange = "monthly";

            // The default window is the current calendar month in server local time. It starts at
            // day 1 at 00:00 and ends at the end of the month's last day, for example day 30 at
            // 23:59:59.9999999 in a 30-day month.
            DateTime now = DateTime.Now;
            var from_date_startOfMonth = new DateTime(now.Year, now.Month, 1);
            var to_date_endOfMonth = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)).AddDays(1).AddTicks(-1);

            Gallerel.Libraries.Models.Generic.Base.Time.DateTimeRange dateRangeTimeFilter = new Libraries.Models.Generic.Base.Time.DateTimeRange(from_date_startOfMonth, to_date_endOfMonth);

            // options is JSON text. Malformed JSON makes DeserializeObject throw, and the catch
            // below turns that into a 500.
            if (!String.IsNullOrWhiteSpace(options))
            {
                GraphOptionsModel graphOptionsModel = JsonConvert.DeserializeObject<GraphOptionsModel>(options);
                // Both dates must be present to replace the window; one alone is ignored. They are
                // parsed with DateTime.Parse under the current culture and converted to UTC, while
                // the default window above stays in local time.
                if (!String.IsNullOrWhiteSpace(graphOptionsModel.StartDate) && !String.IsNullOrWhiteSpace(graphOptionsModel.EndDate))
                {
                    dateRangeTimeFilter = new Libraries.Models.Generic.Base.Time.DateTimeRange(DateTime.Parse(graphOptionsModel.StartDate).ToUniversalTime(), DateTime.Parse(graphOptionsModel.EndDate).ToUniversalTime());
                }
                // A non-empty TimeRange replaces the monthly label independently of the dates.
                if (!String.IsNullOrWhiteSpace(graphOptionsModel.TimeRange))
                {
                    timeRange = graphOptionsModel.TimeRange;
                }
            }
            List<Error> errors;

            // Parses metricIds into Metric objects and collects any parse problems in errors,
            // which are checked after the lookups below.
            List<Metric> metrics = MetricsHelper.GetMetrics(metricIds, out errors);

            // Fills the parsed metrics with values for the chosen interval within the window.
            metrics = _metricManager.GetMetricValues(metrics, metricIntervalType, dateRangeTimeFilter);

            var logPoints = _logPointManager.GetByMetrics(metrics);

            if (errors.Count > 0)
            {
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(errorApiCollection);
            }

            // The graph name is fixed; only the graph type and time range come from the request.
            GraphAction graphaction = new GraphAction()
            {
                GraphType = graphType,
                Options = new GraphOptions()
                {
                    Name = "Number of events",
                    TimeRange = timeRange,
                },
            };

            // Combines the metric values and their Log Points into a bar date-time response. It
            // uses the same interval and window as the value query, so the axis and the values
            // line up.
            GraphBarDateTimeResponse graph = MetricsHelper.GetLogPointMetrics(metrics, logPoints, graphaction, ConfigItemTypes.MessageType, metricIntervalType, dateRangeTimeFilter);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, graph);
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Could not get Log Points", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_Graph_RequestUri}', {MessageTypes_Graph_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Reindex (all Log Points) for a Message Type
    /// </summary>
    /// <param name="id">Id of the Message Type</param>

    /// <response code="200">Returns the result from the Logging Service</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">The Message type was not found, 'Not found'</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    /// <response code="503">Service Unavailable, the Logging Service is not operational</response>
    [Authorize(Policy = "Administrator")]
    [HttpPost("{id:int}/Reindex")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [ProducesResponseType(typeof(Error), 503)]
    public async Task<ActionResult<ApiCollection>> ReindexId(int id)
    {
        try
        {
            // Checked first, so an unknown id returns 404 without contacting the Logging Service.
            var messageType = _messageTypeManager.GetById(id);

            if (messageType == null)
            {
                return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types"));
            }

            // Only the id and the stored name are sent, so the Logging Service receives a minimal
            // Message Type rather than the full record.
            List<MessageType> messageTypes = [];
            messageTypes.Add(new MessageType { MessageTypeId = id, Name = messageType.Name });

            // Reindex_Internal decides the final status: 200, 500, 503 or the Logging Service's
            // own error code. This method only passes it through.
            var result = await Reindex_Internal(messageTypes);

            return result;
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Failed to reindex messages with MessageTypeId: {id}", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_ReindexId_RequestUri}', {MessageTypes_ReindexId_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Reindex (all Log Points) for all Message Types
    /// </summary>
    /// <param name="messageTypes">A list of Message Types to Reindex</param>

    /// <response code="200">Returns the result from the Logging Service</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    /// <response code="503">Service Unavailable, the Logging Service is not operational</response>
    [Authorize(Policy = "Administrator")]
    [HttpPost("Reindex")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [ProducesResponseType(typeof(Error), 503)]
    public async Task<ActionResult<ApiCollection>> Reindex([FromBody] List<MessageType> messageTypes)
    {
        try
        {
            // The posted list goes to the Logging Service as it arrived, without ReindexId's
            // existence check against the repository.
            var result = await Reindex_Internal(messageTypes);
            return result;
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Failed to reindex messages with MessageTypeIds from specified list", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_Reindex_RequestUri}', {MessageTypes_Reindex_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    private async Task<ActionResult<ApiCollection>> Reindex_Internal(List<MessageType> messageTypes)
    {
        // The Logging Service connection comes from the ProductArtifactsPath system parameter. Its
        // value is JSON from which the LoggingService artifact is taken, and that artifact is
        // handed to the connection manager together with the HTTP client factory.
        SystemParameter systemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
        Gallerel.Libraries.Models.Generic.Artifacts.Artifact artifact = systemParameter.Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);

        ApiConnectionManagerCore apiConnectionLogging = new(_httpClientFactory, artifact);

        // Every audit entry written for this operation shares one correlation id and one timer and
        // records the caller's remote IP. When no address is known, the text after IP-address:
        // stays empty.
        LogAuditHelper logAuditHelper = new LogAuditHelper("Web API", "MessageTypesController Reindex", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString());
        logAuditHelper.CorrelationId = SequentialGuid.NewSequentialGuid();
        logAuditHelper.StartTimer();

        string reindexStartedMessage = $"User started a reindex operation of {messageTypes.Count} Message Type(s)";
        // The Started entry is written before the liveness check, so an audit record exists even
        // when the service is down and the call ends in 503.
        _auditManager.Save(logAuditHelper.CreateLog(reindexStartedMessage, LogAuditStatus.Started, LogAuditLevel.Information));

        //Check if the Gallerel Logging Service is alive
        bool isAlive = await apiConnectionLogging.IsAlive();

        // Liveness is checked first so that a stopped service gives a clear 503 instead of a
        // failed POST.
        if (isAlive)
        {

            //Call on the API to Reindex
            ApiResponseCore apiResponseCore = await apiConnectionLogging.PostAction("Reindex", messageTypes);

            // Any exception from the POST is reported as 500, whatever status the service sent.
            // When a body came back, it is relayed if it parses as an ApiCollection.
            if (apiResponseCore.Exception != null)
            {
                // Without a body there is nothing to relay, so the exception itself goes into the
                // 500 collection and the log.
                if (apiResponseCore.Body == null)
                {
                    ApiCollection error500 = ApiCollectionHelper.GetApiCollection(500, "Missing response body, failed to reindex", apiResponseCore.Exception);
                    _logger.LogError(apiResponseCore.Exception, "Uri: '{MessageTypes_Reindex_Internal_RequestUri}', {MessageTypes_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), error500.GetErrorMessageForLog());
                    return StatusCode(500, error500);
                }

                try
                {
                    // The Logging Service's own error collection reaches the caller unchanged,
                    // with status 500.
                    ApiCollection apiCollectionLoggingService = JsonConvert.DeserializeObject<ApiCollection>(apiResponseCore.Body);
                    return StatusCode(500, apiCollectionLoggingService);
                }
                catch (Exception exception)
                {
                    // The raw body is written only to the log; the caller gets a generic message
                    // that points to the diagnostics file.
                    _logger.LogError(exception, "There is a problem with the reindex operation. " + apiResponseCore.Body);
                    ApiCollection error500 = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, There is a problem with the reindex operation, please review the diagnostics file for additional information");
                    return StatusCode(500, error500);
                }
            }
            else if (LoggingServiceReindexResponse.IsError(apiResponseCore))
            {
                // The Logging Service did not start the reindex, so return its answer instead of reporting a successful start.
                ApiCollection loggingServiceError = LoggingServiceReindexResponse.Error(apiResponseCore);
                // A 409 Conflict counts as a refusal and is audited as a warning; any other error
                // status is audited as an error. In both cases the caller gets the service's
                // status code, so a 409 stays 409.
                bool refused = apiResponseCore.StatusCode == HttpStatusCode.Conflict;
                _auditManager.Save(logAuditHelper.CreateLog(
                    $"Reindex operation of {messageTypes.Count} Message Type(s) was {(refused ? "refused" : "not started")} by the Logging Service: {loggingServiceError.GetErrorMessageForLog()}",
                    LogAuditStatus.Failed, refused ? LogAuditLevel.Warning : LogAuditLevel.Error));
                return StatusCode((int)apiResponseCore.StatusCode, loggingServiceError);
            }
            else
            {
                // Reindex operation started successfully
                _auditManager.Save(logAuditHelper.CreateLog($"Reindex operation of {messageTypes.Count} Message Type(s) was started by the Logging Service, which writes a Log Audit when it has finished", LogAuditStatus.Started, LogAuditLevel.Information));

                //Get result

                ApiCollection apiCollectionLoggingService = JsonConvert.DeserializeObject<ApiCollection>(apiResponseCore.Body);

                // The relayed collection's Href is set to this API's request URI, so clients see
                // the address they called rather than the Logging Service's.
                apiCollectionLoggingService.Collection.Href = HttpContext.GetRequestUri();

                return Ok(apiCollectionLoggingService);
            }
        }
        else
        {
            //If the Logging Service is not running, tell the user
            ApiCollection error503 = ApiCollectionHelper.GetApiCollection(503, "Service Unavailable, The reindex operation can only be started when the Gallerel Logging Service is operational");
            // No exception exists in this case, so only the URI and the message are logged.
            _logger.LogError("Uri: '{MessageTypes_Reindex_Internal_RequestUri}', {MessageTypes_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), error503.GetErrorMessageForLog());
            return StatusCode(503, error503);
        }
    }

    /// <summary>
    ///  Add a new Message Type
    /// </summary>

    /// <response code="201">Returns the newly added Message Type</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="400">Bad Request, with information about the data input for each property that does not validate</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_C:Repository_MessageTypes")]
    [HttpPost("")]
    [ActionName("Add")]
    [ProducesResponseType(typeof(MessageType), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Add(MessageType data)
    {
        try
        {
            // Add has no existing record to exempt. Any name the manager reports as taken is
            // therefore an error, unlike Edit, which lets a Message Type keep its own name.
            List<Error> errors = ValidationHelper.ValidateItem(data);

            if (!_messageTypeManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error()
                {
                    Title = "Message Type name",
                    Message = "The name '" + data.Name + "' is already in use"
                });
            }
            // Same encoding check as Edit, adding to the same error list.
            ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

            if (errors.Count > 0)
            {
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                return BadRequest(errorApiCollection);
            }

            Guid managementActionCorrelationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
            // The stored result, not the request body, is shaped and returned, so the new id
            // assigned by the save is included.
            MessageType messageType = _messageTypeManager.Save(data, managementActionCorrelationId).CacheSafeCopy();

            // Cleared only after the save succeeds, so a new Message Type shows up in list calls
            // at once rather than after up to ten seconds.
            InvalidateListCache();

            ModifyMessageTypesBeforeReturn(messageType, true, true, true, true);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);
            // Created uses the collection's Href as the Location header and returns status 201.
            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Failed to add Message Type", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_Add_RequestUri}', {MessageTypes_Add_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///  Restore an existing deleted Message Type
    /// </summary>
    /// <param name="id">The provided id refers to a Message Type that is deleted</param>

    /// <response code="200">Returns if the operation was successful</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPut("{id:int}/Restore")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            Guid managementActionCorrelationId = (Guid)SequentialGuid.NewSequentialGuid();
            // Only the id is filled in on the object passed to the manager; everything else is
            // left to the manager.
            _messageTypeManager.Restore(new MessageType() { MessageTypeId = id }, managementActionCorrelationId);

            InvalidateListCache();

            // The response carries the status word Restored, not the Message Type.
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Message Type with Id: {id}", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_Restore_RequestUri}', {MessageTypes_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///  Restore the deleted Message Types with the given ids
    /// </summary>
    /// <param name="ids">List of message type ids</param>

    /// <response code="200">Returns if the operation was successful</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPut("Restore/Batch")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> RestoreBatch(List<int> ids)
    {
        // One correlation id is shared by every restore in the batch, so they are recorded as one
        // management action.
        Guid managementActionCorrelationId = (Guid)SequentialGuid.NewSequentialGuid();
        List<string> statusList = new List<string>();

        // Each id is handled on its own: a failure is caught, recorded as Fail, and the loop moves
        // on. Statuses keep the input order, so ids [4, 9, 12] with 9 failing give [Restored,
        // Fail, Restored]. An empty id list gives an empty status list.
        foreach (int id in ids)
        {
            try
            {
                _messageTypeManager.Restore(new MessageType() { MessageTypeId = id }, managementActionCorrelationId);
                statusList.Add(ActionStatus.Restored.ToString());
            }
            catch
            {
                statusList.Add("Fail");
            }
        }

        // Cleared once after the loop, even when every id failed.
        InvalidateListCache();

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, statusList);
        return Ok(apiCollection);
    }

    /// <summary>
    /// Adds and removes tags on a batch of Message Types.
    /// </summary>
    /// <param name="request">The tags to add and remove</param>

    /// <response code="200">Returns the result of the tag change</response>
    /// <response code="400">Bad Request</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPost("Tags/Batch")]
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] Gallerel.WebApiCore.ApiControllers.Dtos.BulkTagChangeRequestDto request)
    {
        // The shared tag batch routine does the work for the MessageType item type and builds the
        // response itself. The null third argument to ForItemType is passed as is.
        ActionResult<ApiCollection> result = await this.RunTagChangeBatchAsync(request, "Message Type", _logger, Gallerel.WebAPICore.Helpers.TagChangeActions.ForItemType(_tagManager, Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.MessageType, null), "TagsBatch");
        // Both caches are cleared after the routine returns, whatever result it produced. List
        // pages can be filtered by tagIds, so stale tag data would otherwise persist there for up
        // to ten seconds.
        _messageTypeManager.InvalidateCache();
        InvalidateListCache();
        return result;
    }

    /// <summary>
    ///  Delete an existing Message Type
    /// </summary>
    /// <param name="id">Id of the Message Type</param>

    /// <response code="200">Returns if the operation was successful</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpDelete("{id:int}")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Delete(int id)
    {
        Guid managementActionCorrelationId = (Guid)SequentialGuid.NewSequentialGuid();
        // Only the id is filled in; the manager works from that and the new correlation id.
        _messageTypeManager.Delete(new MessageType() { MessageTypeId = id }, managementActionCorrelationId);

        InvalidateListCache();

        // Returns the status word Deleted rather than the removed Message Type.
        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
        return Ok(apiCollection);
    }

    /// <summary>
    ///  Delete the Message Types with the given ids
    /// </summary>
    /// <param name="request">List of message type ids</param>

    /// <response code="200">Returns if the operation was successful</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_M:Repository_MessageTypes")]
    [HttpPost("Delete/Batch")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> DeleteBatch([FromBody] DeleteListOfIdsRequest request)
    {
        Guid managementActionCorrelationId = (Guid)SequentialGuid.NewSequentialGuid();
        List<string> statusList = new List<string>();

        // Same per-id pattern as RestoreBatch: one shared correlation id, failures recorded as
        // Fail, and statuses kept in input order.
        foreach (int id in request.Ids)
        {
            try
            {
                _messageTypeManager.Delete(new MessageType() { MessageTypeId = id }, managementActionCorrelationId);
                statusList.Add(ActionStatus.Deleted.ToString());
            }
            catch
            {
                statusList.Add("Fail");
            }
        }

        // Cleared once after the loop, whether or not any delete succeeded.
        InvalidateListCache();

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, statusList);
        return Ok(apiCollection);
    }

        /// <summary>
        /// Permanently deletes the selected Message Types. Admins only.
        /// </summary>
        /// <param name="request">The ids of the Message Types to delete permanently.</param>
        /// <response code="200">Returns the per-id outcomes.</response>
        /// <response code="400">No Message Type ids were given.</response>
        /// <response code="401">Unauthorized, Need to be logged in</response>
        /// <response code="500">Internal server error, more information can be found in the exception message</response>
        [Authorize(Policy = "Administrator")]
        [HttpPost("HardDelete/Batch")]
        [ProducesResponseType(typeof(HardDeleteBatchOutcome), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            // A missing body, a missing list and an empty list all give 400 before any correlation
            // id is created or any data is touched.
            var ids = request?.Ids;
            if (ids == null || ids.Count == 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No Message Type ids were given."));
            }

            try
            {
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The manager call is handed to HardDeleteResponse.RunAsync as a delegate,
                // together with the logger and a description that names the count, for example
                // Permanently delete 3 Message Types.
                var outcome = await HardDeleteResponse.RunAsync(
                    () => _messageTypeManager.HardDelete(ids, correlationId),
                    _logger, $"Permanently delete {ids.Count} Message Types");
                // Cleared after the run completes, so permanently removed Message Types disappear
                // from list calls at once.
                InvalidateListCache();
                // The outcome is paired with the requested ids so that the response reports a
                // result per id.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, HardDeleteBatchOutcome.From(ids, outcome)));
            }
            catch (Exception exception)
            {
                ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Permanently delete Message Types", exception);
                _logger.LogError(exception, "Uri: '{MessageTypes_HardDeleteBatch_RequestUri}', {MessageTypes_HardDeleteBatch_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Preview of permanently deleting the selected Message Types. Admins only.
        /// </summary>
        /// <param name="request">The ids of the Message Types to assess.</param>
        /// <response code="200">Returns the per-id impact assessment.</response>
        /// <response code="400">No Message Type ids were given.</response>
        /// <response code="401">Unauthorized, Need to be logged in</response>
        /// <response code="500">Internal server error, more information can be found in the exception message</response>
        [Authorize(Policy = "Administrator")]
        [HttpPost("HardDelete/Impact")]
        [ProducesResponseType(typeof(RepositoryHardDeleteImpact), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request)
            => this.RunHardDeleteImpactAsync(request, ArticleLinkEntityType.MessageType, "Message Type", _repositoryHardDeleteManager, _logger);

        /// <summary>
        ///  Get Search Fields for an existing Message Type
        /// </summary>

        /// <response code="200">Returns the Search Fields for the Message Type based on Id</response>
        /// <response code="401">Unauthorized, Need to be logged in</response>
        /// <response code="500">Internal server error, more information can be found in the exception message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("{id:int}/SearchFields")]
    [ProducesResponseType(typeof(IEnumerable<SearchField>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> SearchFields(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeAllSearchFieldExpressions = false)
    {
        try
        {
            // Starts at zero and is set only after both in-memory filters below have been applied.
            int totalNumberOfItems = 0;

            // Loads every search field of the Message Type and narrows them in memory. Deleted
            // ones are dropped unless includeDeleted is explicitly true.
            IEnumerable<SearchField> searchFields = _searchFieldManager.GetAllByMessageType(id, true);

            if (includeDeleted == null || !includeDeleted.Value)
            {
                searchFields = searchFields.Where(x => !x.IsDeleted);
            }

            // A case-insensitive substring match on the name or the description. For example,
            // filter=cust keeps a field named CustomerId and one whose description mentions
            // customers.
            if (!String.IsNullOrWhiteSpace(filter))
            {
                searchFields = searchFields.Where(x => x.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                x.Description.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The total is taken after filtering, and then only the requested page is kept.
            totalNumberOfItems = searchFields.Count();

            if (numberOfItems > 0)
            {
                searchFields = searchFields.Skip((Math.Max(page, 1) - 1) * numberOfItems).Take(numberOfItems);
            }

            // Each remaining field is fetched again by id and its SearchFieldExpressions are
            // copied over, which costs one extra lookup per field.
            if (includeAllSearchFieldExpressions)
            {
                foreach (SearchField searchField in searchFields)
                {
                    searchField.SearchFieldExpressions = _searchFieldManager.GetById(searchField.SearchFieldId.Value).SearchFieldExpressions;
                }
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchFields.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems));
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Could not get Search Fields", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_SearchFields_RequestUri}', {MessageTypes_SearchFields_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    ///  Check if the provided name for a Message Type is available to be used (and if not already used by the provided Message Type id)
    /// </summary>

    /// <response code="200">Returns if the name is available</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="400">Bad Request, the parameter name must be specified</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [HttpGet("IsNameAvailable")]
    [HttpGet("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // Both null and an empty name are rejected before any lookup.
            if (name == null || name.Length == 0)
            {
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, The parameter 'name' must be specified");
                return BadRequest(errorApiCollection);
            }

            bool isNameAvailable = false;

            // With an id, the Message Type must exist; an unknown id gives 404 instead of an
            // availability answer.
            if (id != null)
            {
                MessageType existing = _messageTypeManager.GetById(id.Value);
                if (existing == null)
                {
                    ApiCollection apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
                    return NotFound(apiCollectionNotFound);
                }

                // A Message Type keeping its own name counts as available: for id 7 named Orders,
                // name=orders returns true without asking the manager. Edit applies the same
                // case-insensitive rule before saving.
                if (String.Compare(existing.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    isNameAvailable = true;
                }
            }

            //If name is available to be used
            if (!isNameAvailable)
            {
                // Reached with no id, or when the name differs from the Message Type's own, so the
                // manager decides.
                isNameAvailable = _messageTypeManager.IsNameAvailable(name);
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isNameAvailable);
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, "Failed to check if the name ('" + name + "') for Message Type is available", exception);
            _logger.LogError(exception, "Uri: '{MessageTypes_IsNameAvailable_RequestUri}', {MessageTypes_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }

    /// <summary>
    /// Get all message type ids per month
    /// </summary>
    /// <param name="fromDate">From a date</param>
    /// <param name="toDate">To a date</param>

    /// <response code="200">Returns the number of Message Types per month as a Collection+JSON object</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Authenticated")]
    [HttpGet("MessageTypesPerMonth")]
    [ActionName("MessageTypesPerMonth")]
    [ProducesResponseType(typeof(IEnumerable<int>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> WidgetMessageTypesPerMonth(DateTime fromDate, DateTime? toDate = null)
    {
        // Passes the manager's GetAll method itself rather than its result, so the widget service
        // makes the calls for the date range. A null toDate is passed through unchanged.
        Collection model = _widgetService.WidgetPerMonth(_messageTypeManager.GetAll, HttpContext, Libraries.Model.Config.CustomMetaDataRepositoryTypes.MessageTypes, fromDate, toDate);
        ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, model);
        return Ok(apiCollection);
    }

    /// <summary>
    /// Retrieves all transport contracts for the specified message type.
    /// </summary>
    /// <param name="id">The unique identifier of the message type for which to retrieve transport contracts.</param>
    /// <returns>An <see cref="ActionResult{T}"/> containing an <see cref="ApiCollection"/> with the transport contracts on success.</returns>
    /// <response code="200">Returns the Transport Contracts</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="404">Not Found, did not match any existing message type</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [ActionName("TransportContracts")]
    [HttpGet("{id:int}/TransportContracts")]
    [ProducesResponseType(typeof(IEnumerable<int>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> TransportContract(int id)
    {
        // Passes -1 as the end point id together with the route id, and hands the result straight
        // to the response without an existence check.
        var transportContracts = _transportContractManager.GetByMessageTypeIdAndEndPointId(id, -1);

        // All three Pagination values are -1 here, unlike the other list actions, which pass real
        // counts.
        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, transportContracts, new Pagination(-1, -1, -1));
        return Ok(apiCollection);
    }

    /// <summary>
    /// Lists the custom metadata fields defined for Message Types.
    /// </summary>
    /// <returns>An <see cref="ApiCollection"/> containing the custom metadata fields defined for Message Types.</returns>
    /// <response code="200">Returns the custom metadata fields defined for Message Types</response>
    /// <response code="401">Unauthorized, Need to be logged in</response>
    /// <response code="500">Internal server error, more information can be found in the exception message</response>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [ActionName("CustomMetaDatas")]
    [HttpGet("CustomMetaDatas")]
    [ProducesResponseType(typeof(CustomMetaData), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
        try
        {
            // Returns the metadata definitions for the MessageType repository type, not the values
            // of any one Message Type. The total is the count, and page and size are both -1.
            List<CustomMetaData> customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.MessageTypes);
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            ApiCollection error = ApiCollectionHelper.GetApiCollection(500, $"Could not load Custom Meta Datas", exception);
            // The log template property names carry an Articles_ prefix rather than MessageTypes_.
            _logger.LogError(exception, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());
            return StatusCode(500, error);
        }
    }


    /// <summary>
    /// Invalidates the cache entry for the list query.
    /// </summary>
    private void InvalidateListCache()
    {
        // Passes the shared prefix rather than a full key; every key built in List begins with it.
        // The max body size entry lives in the same cache under a key without this prefix.
        _cache.Invalidate(ListCacheKeyPrefix);
    }

    /// <summary>
    /// Changes the given Message Type in place to shape what the caller sees. It attaches optional
    /// related data, forces the reset flags off, and blanks or flags size statistics depending on
    /// the current user's MessageTypes permission.
    /// </summary>
    private void ModifyMessageTypesBeforeReturn(MessageType messageType, bool includeCustomFields = false, bool includeStylesheets = false, bool includeCustomMetaDatas = false, bool includeServices = false)
    {
        if (includeCustomFields)
        {
            // Custom fields come only through SetCustomData, so the stylesheet and metadata flags
            // have no effect unless includeCustomFields is true.
            SetCustomData(messageType, includeStylesheets, includeCustomMetaDatas);
        }

        // Services are attached only when requested and when the current user holds the Services
        // permission. In every other case the property is set to null, overwriting anything
        // already there.
        messageType.Services = includeServices && Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.Services) ? _serviceManager.GetLightByMessageTypeId(messageType.MessageTypeId.Value) : null;

        // Both reset flags always go back as false, whatever value is stored.
        messageType.ResetMaxSeenSize = false;
        messageType.ResetMaxSeenRecentSize = false;

        // When MessageTypes resource extra roles is not set, then remove the Sizes
        bool permittedSeeMaxSeenSize = Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.MessageTypes);

        // Users without the MessageTypes permission lose the first and last seen times and the
        // size statistics: dates become null and sizes 0. The permission is looked up again for
        // every item, so a list page makes one lookup per Message Type.
        if (!permittedSeeMaxSeenSize)
        {
            messageType.EventFirstSeen = null;
            messageType.EventLastSeen = null;
            messageType.MaxSeenSize = 0;
            messageType.MaxSeenRecentSize = 0;
            messageType.MaxSeenRecentDate = null;
        }
        else
        {
            // Flag when the most recent rolling Max size goes beyond the configured max body size.
            messageType.MaxSeenRecentSizeExceedsLimit = messageType.MaxSeenRecentSize > GetMessageProcessingMaxBodySize();
        }
    }

    /// <summary>
    /// Gets the cached configured maximum message body size in bytes (MessageProcessingMaxBodySizeMB system parameter, converted to bytes).
    /// </summary>
    private long GetMessageProcessingMaxBodySize()
    {
        // Cached for five minutes under the system parameter key, in the same cache as the list
        // pages, so a changed limit shows within five minutes and InvalidateListCache does not
        // clear it. A missing or non-numeric value gives long.MaxValue, which no size can exceed,
        // so the limit flag stays false.
        return _cache.GetOrAdd(SystemParameterKeys.MessageProcessingMaxBodySize, () =>
        {
            SystemParameter systemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingMaxBodySize);
            if (systemParameter == null || !long.TryParse(systemParameter.Value, out long megabytes))
            {
                return long.MaxValue;
            }
            // Converts megabytes to bytes in long arithmetic. A value of 50 gives 50 × 1024 × 1024
            // = 52,428,800, so a MaxSeenRecentSize of 60,000,000 is flagged as exceeding the
            // limit.
            return megabytes * 1024 * 1024;
        }, DateTimeOffset.Now.AddMinutes(5));
    }

    /// <summary>
    /// Applies the single-item helper to each Message Type. includeServices keeps its default of
    /// false, so list items never carry services.
    /// </summary>
    private void ModifyMessageTypesBeforeReturn(IList<MessageType> messageTypes, bool includeCustomFields = false, bool includeStylesheets = false, bool includeCustomMetaDatas = false)
    {
        // Items are changed in place, so the caller's list holds the shaped Message Types
        // afterwards without anything being returned.
        foreach (MessageType messageType in messageTypes)
        {
            ModifyMessageTypesBeforeReturn(messageType, includeCustomFields, includeStylesheets, includeCustomMetaDatas);
        }
    }

    /// <summary>
    /// With no text filter, the filtered total is returned as is, for example 12 gives 12 with no
    /// extra query, and it still reflects the metadata, component type and tag filters. With a text
    /// filter, it counts all or only active Message Types with no filters at all.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
    {
        int unfiltered_number_of_items;
        if (string.IsNullOrEmpty(filter))
        {
            unfiltered_number_of_items = totalNumberOfItems;
        }
        else if (includeDeleted)
        {
            unfiltered_number_of_items = _messageTypeManager.CountAll();
        }
        else
        {
            unfiltered_number_of_items = _messageTypeManager.CountAllActive();
        }

        return unfiltered_number_of_items;
    }

    /// <summary>
    /// Custom fields are always attached, while metadata and stylesheets need their flags. Each
    /// lookup reads MessageTypeId.Value, so the Message Type must carry an id.
    /// </summary>
    private void SetCustomData(MessageType messageType, bool includeStylesheets = false, bool includeCustomMetaDatas = false)
    {
        // CustomFields
        messageType.CustomFields = _customFieldManager.GetCustomFieldsByMessageTypeId(messageType.MessageTypeId.Value);

        // CustomMetaDatas
        if (includeCustomMetaDatas)
        {
            messageType.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByMessageTypeId(messageType.MessageTypeId.Value);
        }

        // Stylesheets
        if (includeStylesheets)
        {
            // The false argument is passed through to the stylesheet lookup as is, and the results
            // are copied into a new collection.
            messageType.Stylesheets = [.. _stylesheetManager.GetAllForMessageTypeByKey(messageType.MessageTypeId.Value, false)];
        }
    }

    /// <summary>
    /// Request body for EditRetentions. All three day counts are nullable, and a null count skips
    /// that count's range checks during validation.
    /// </summary>
    public class MessageTypesRetentionsModel
    {
        public List<int> MessageTypeIds { get; set; }
        public int? DaysToKeepEvents { get; set; }
        public int? DaysToKeepContext { get; set; }
        public int? DaysToKeepBodies { get; set; }
    }

    public class DeleteListOfIdsRequest
    {
        /// <summary>
        /// The required modifier makes C# code that creates this request set Ids.
        /// </summary>
        public required List<int> Ids { get; set; }
    }
}
