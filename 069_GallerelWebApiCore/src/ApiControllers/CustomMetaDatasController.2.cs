/*
 * Exposes a REST controller for Custom Metadata field definitions, their selectable values, and
 * the links between metadata and repository items. Each action reads or writes through
 * CustomMetaDataManager and wraps the result with ApiCollectionHelper. Read results pass through
 * RemoveCustomValues before they are returned. Actions that touch repository items narrow the
 * requested repository type flags to what the current user may see or edit. They do this with
 * RepositoryPermissionMap, CustomMetaDataRepositoryTypePermissions and the feature flags cached by
 * GetFeatureFlags. Writes stamp each save, delete or restore with a new sequential correlation id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

using LazyCache;

using System;
using System.Collections.Generic;
using System.Linq;
namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Most actions share one shape: a try block produces the success or validation response, and the
/// catch logs the request URI and error text. The catch then returns the error collection with
/// status 500, the value of MaxItemReferences. GetCustomMetaDataByName has no such try/catch, so
/// its exceptions leave this method unhandled.
/// </summary>
[Route("api/CustomMetaDatas")]
[ApiController]
public class CustomMetaDatasController : ControllerBase
{
    internal static string RoutePrefix = "CustomMetaDatas";

    /// <summary>
    /// Pairs each repository permission with the single repository type flag it unlocks. GetUses
    /// clears the flags of unpermitted entries. ValidateRepositoryItemRequest uses this table both
    /// to reject types with no entry and to find the permission to check.
    /// </summary>
    private static readonly (PermissionObjectTypes Permission, CustomMetaDataRepositoryTypes Type)[] RepositoryPermissionMap =
    [
        (PermissionObjectTypes.Repository_Artifact, CustomMetaDataRepositoryTypes.Artifact),
        (PermissionObjectTypes.Repository_Endpoint, CustomMetaDataRepositoryTypes.Endpoint),
        (PermissionObjectTypes.Repository_Files, CustomMetaDataRepositoryTypes.CertificateIssuer),
        (PermissionObjectTypes.Repository_Integration, CustomMetaDataRepositoryTypes.Integration),
        (PermissionObjectTypes.Repository_Log, CustomMetaDataRepositoryTypes.Log),
        (PermissionObjectTypes.Repository_Mapping, CustomMetaDataRepositoryTypes.Mapping),
        (PermissionObjectTypes.Repository_Resource, CustomMetaDataRepositoryTypes.ResourceGroup),
        (PermissionObjectTypes.Repository_BizTalk, CustomMetaDataRepositoryTypes.BizTalk),
        (PermissionObjectTypes.Repository_Monitor, CustomMetaDataRepositoryTypes.Monitor),
        (PermissionObjectTypes.Repository_Ndx, CustomMetaDataRepositoryTypes.Ndx),
        (PermissionObjectTypes.Repository_ProAct, CustomMetaDataRepositoryTypes.Process),
        (PermissionObjectTypes.Repository_Variables, CustomMetaDataRepositoryTypes.GlobalVariable)
    ];

    private readonly ILogger<CustomMetaDatasController> _logger;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly PermissionsService _permissionsService;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly CustomValueManager _customValueManager;
    private readonly UserService _userService;
    /// <summary>
    /// Supplies Settings.CurrentUser, whose active permissions are resolved on each call that
    /// filters by repository type.
    /// </summary>
    private readonly ScopedSettings _scopedSettings;

    /// <summary>
    /// Serves two roles. It caps how many references one GetItems call may resolve, and it is the
    /// status code (500) every catch block returns.
    /// </summary>
    private const int MaxItemReferences = 500;

    public CustomMetaDatasController(
        ILogger<CustomMetaDatasController> logger,
        CustomMetaDataManager customMetaDataManager,
        PermissionsService permissionsService,
        CustomMetaDataService customMetaDataService,
        CustomValueManager customValueManager,
        UserService userService,
        ScopedSettings scopedSettings)
    {
        this._logger = logger;
        this._customMetaDataManager = customMetaDataManager;
        this._permissionsService = permissionsService;
        this._customMetaDataService = customMetaDataService;
        this._customValueManager = customValueManager;
        this._userService = userService;
        this._scopedSettings = scopedSettings;
    }

    /// <summary>
    /// Returns one page of definitions, counting before fetching so the Pagination metadata carries
    /// the total even when the page is out of range.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
    public ActionResult<ApiCollection> List(
        bool? includeDeleted = null,
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        CustomMetaDataType? dataType = null,
        CustomMetaDataRepositoryTypes? repositoryTypes = null,
        bool onlySearchable = false,
        string orderBy = null)
    {
        try
        {
            IEnumerable<CustomMetaData> results = new List<CustomMetaData>();
            var itemCount = 0;

            // A null or false includeDeleted selects the active-only count and query; only an
            // explicit true includes deleted definitions.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                itemCount = this._customMetaDataManager.CountAll(filter, dataType, repositoryTypes, onlySearchable);

                // When the page check fails, results stays the empty list, but itemCount is still
                // reported so the client can see the total.
                if (ValidationHelper.ValidPaginationGetAll(itemCount, numberOfItems, page))
                {
                    results = this._customMetaDataManager.GetAll(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy);
                }
            }
            else
            {
                itemCount = this._customMetaDataManager.CountAllActive(filter, dataType, repositoryTypes, onlySearchable);

                if (ValidationHelper.ValidPaginationGetAll(itemCount, numberOfItems, page))
                {
                    results = this._customMetaDataManager.GetAllActive(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy);
                }
            }

            // RemoveCustomValues trims the list in place on each item, so the values from choice
            // types are kept and all others are dropped or reduced to the table layout.
            foreach (var customMetaData in results)
            {
                customMetaData.CustomValues = this.RemoveCustomValues(customMetaData).CustomValues;
            }

            var items = ApiCollectionHelper.GetOkApiCollection(HttpContext, results.ToList(), new Pagination(itemCount, page, numberOfItems));

            return this.Ok(items);
        }
        catch (Exception ex)
        {
            // MaxItemReferences is 500, so this is an HTTP 500 response built from the exception.
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "List Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_List_RequestUri}', {CustomMetaDatas_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Lists where definitions are used across repository items, limited to the types the caller
    /// may access and to the caller's roles. It adds the X-Unfiltered-Number-Of-Items header so a
    /// client can tell "no matches for this filter" from "nothing used at all".
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Uses")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
    public ActionResult<ApiCollection> GetUses(
        string customMetaDataFiltersJson = default,
        CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.All,
        int numberOfItems = 25,
        int page = 1,
        bool includeDeleted = false,
        string filter = "",
        string orderBy = "",
        bool notUsed = false)
    {
        try
        {
            // Treat zero as unspecified.
            if (repositoryTypes == CustomMetaDataRepositoryTypes.None)
            {
                repositoryTypes = CustomMetaDataRepositoryTypes.All;
            }

            // Hide the repository types the caller has no repository permission for.
            var principal = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

            // Clears every mapped type the user lacks permission for. For example, All with no
            // Repository_Log permission becomes All & ~Log. Types with no entry in the map keep
            // their bits.
            foreach (var (permission, type) in RepositoryPermissionMap)
            {
                if (!Permission.IsPermitted(principal, permission))
                {
                    repositoryTypes &= ~type;
                }
            }

            // The JSON string from the query is turned into filter objects here; the
            // null-conditional uses further down allow this to yield null.
            var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
            var itemCount = 0;
            var unfilteredItemCount = 0;
            var results = new List<CustomMetaDataUses>();
            // Role ids go to the manager so counts and rows are restricted to items visible to the
            // user's roles.
            var roleIds = this._userService.GetCurrentUser().Roles.GetUniqueItemIds();

            // If every requested type was stripped, no query runs and the response is an empty
            // page with both counts at zero.
            if (repositoryTypes != CustomMetaDataRepositoryTypes.None)
            {
                itemCount = this._customMetaDataManager.CountUses(customMetaDataFilters, repositoryTypes, includeDeleted, filter, roleIds);
                results = new List<CustomMetaDataUses>();

                // Rows are fetched only for a valid page; otherwise results stays empty while
                // itemCount still reflects the total.
                if (ValidationHelper.ValidPaginationGetAll(itemCount, numberOfItems, page))
                {
                    results = this._customMetaDataManager.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, roleIds);
                }

                // Add the number of unfiltered items, used to render a hint when filtering Custom Metadatas that are not used for any item.
                unfilteredItemCount = itemCount;

                // A recount is needed only when something narrowed the first count. That is a type
                // subset, which includes any type removed for lack of permission, a text filter,
                // or at least one metadata filter.
                if (repositoryTypes != CustomMetaDataRepositoryTypes.All || !string.IsNullOrEmpty(filter) || customMetaDataFilters?.Any() == true)
                {
                    // This mutates the same filter objects used above, so it must stay after the
                    // GetUses call. Blanking each value and defaulting Options to Exists turns
                    // "field equals X" into "field is present".
                    customMetaDataFilters?.ForEach(f =>
                    {
                        f.Value = string.Empty;

                        if (f.Options == default)
                        {
                            f.Options = CustomMetaDataFilterOptions.Exists;
                        }
                    });

                    // The recount keeps the narrowed repositoryTypes and roles but drops the text
                    // filter, so "unfiltered" means without the user's search terms only.
                    unfilteredItemCount = this._customMetaDataManager.CountUses(customMetaDataFilters, repositoryTypes, includeDeleted, string.Empty, roleIds);
                }
            }

            // The extra header is passed through to the response alongside the paginated
            // collection.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results, new Pagination(itemCount, page, numberOfItems), new Dictionary<string, string>
			{
				{ "X-Unfiltered-Number-Of-Items", unfilteredItemCount.ToString() }
			});

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "List Custom Metadata Uses", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Uses_RequestUri}', {CustomMetaDatas_Uses_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Searches repository items that metadata could link to. It requires modify rights on at least
    /// one type, and searches only the types the user may view.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaDataItem>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("SearchItems")]
    [ActionName("SearchItems")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> SearchItems(
        [FromServices] ProductKeyService productKeyService,
        [FromServices] SystemParameterManager systemParameterManager,
        [FromServices] IAppCache cache,
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        bool includeDeleted = false,
        CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.All)
    {
        try
        {
            var principal = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);
            var featureFlags = this.GetFeatureFlags(productKeyService, systemParameterManager, cache);

            // The feature flags decide whether contract, BPM and Mapify related types count as
            // available at all.
            var permittedTypes = CustomMetaDataRepositoryTypePermissions.PermittedToEdit(principal, this._userService.CurrentUserIsAdministrator(), featureFlags.useContracts, featureFlags.bpmIsEnabled, featureFlags.mapifyIsEnabled);

            if (permittedTypes == CustomMetaDataRepositoryTypes.None)
            {
                // Returned before any search, so a user with view-only rights gets 403 rather than
                // an empty list.
                var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden. You must have modify access to at least one repository type to search for items to link to.");

                return this.StatusCode(StatusCodes.Status403Forbidden, error);
            }

            // Treat zero as unspecified.
            if (repositoryTypes == CustomMetaDataRepositoryTypes.None)
            {
                repositoryTypes = CustomMetaDataRepositoryTypes.All;
            }

            // Only search the repository types the user may view.
            repositoryTypes &= CustomMetaDataRepositoryTypePermissions.PermittedToView(principal, featureFlags.useContracts, featureFlags.bpmIsEnabled, featureFlags.mapifyIsEnabled);

            var roleIds = this._userService.GetCurrentUser().Roles.GetUniqueItemIds();
            // After the intersection above, repositoryTypes can be None; it is still passed to the
            // manager as is. The total count comes back through the out parameter.
            var results = this._customMetaDataManager.SearchItems(out var itemCount, repositoryTypes, numberOfItems, page, includeDeleted, filter, roleIds);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results, new Pagination(itemCount, page, numberOfItems));

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Search Custom Metadata Items", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_SearchItems_RequestUri}', {CustomMetaDatas_SearchItems_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Resolves a batch of (repository type, id) references to item summaries. Each kept reference
    /// returns its own status: 200 with name and description, 403 when its type is not viewable, or
    /// 404 when no item matched.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaDataItemResult>))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Items")]
    [ActionName("GetItems")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> GetItems(
        [FromServices] ProductKeyService productKeyService,
        [FromServices] SystemParameterManager systemParameterManager,
        [FromServices] IAppCache cache,
        [FromBody] List<CustomMetaDataItemReference> references)
    {
        try
        {
            // Checked before any permission or database work; a null body skips this check and is
            // treated as empty below.
            if (references != null && references.Count > MaxItemReferences)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request. At most {MaxItemReferences} items can be resolved in one call.");

                return this.BadRequest(badRequest);
            }

            var principal = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);
            var featureFlags = this.GetFeatureFlags(productKeyService, systemParameterManager, cache);

            // Only view rights matter here; edit rights are not consulted.
            var permittedTypes = CustomMetaDataRepositoryTypePermissions.PermittedToView(principal, featureFlags.useContracts, featureFlags.bpmIsEnabled, featureFlags.mapifyIsEnabled);

            // Deduplicate the requested references and skip references that are malformed or not of a single repository type.
            var validReferences = new List<CustomMetaDataItemReference>();
            var seenReferences = new HashSet<(CustomMetaDataRepositoryTypes RepositoryType, int Id)>();

            // A null body yields an empty result collection rather than an error.
            foreach (var reference in references ?? new List<CustomMetaDataItemReference>())
            {
                // A reference is kept only when it is non-null, has a positive Id and a single
                // type flag, and its (type, id) pair is new. For example,
                // [(Log,5),(Log,5),(Artifact,0)] keeps just the first entry; dropped references
                // get no result row at all.
                if (reference != null && reference.Id > 0 && CustomMetaDataRepositoryTypePermissions.IsSingleRepositoryType(reference.RepositoryType) && seenReferences.Add((reference.RepositoryType, reference.Id)))
                {
                    validReferences.Add(reference);
                }
            }

            // References of types the user can't view are not sent to the database; they still get
            // a 403 row below.
            var queryableReferences = validReferences.Where(r => (r.RepositoryType & permittedTypes) != CustomMetaDataRepositoryTypes.None).ToList();

            // Skips the query when nothing is queryable; otherwise the manager receives the type
            // cast to int as the key and the id as the value, plus the user's role ids.
            var items = queryableReferences.Count == 0 ? new List<CustomMetaDataItem>() : this._customMetaDataManager.SelectItemsByIds(queryableReferences.Select(r => new KeyValuePair<int, int>((int)r.RepositoryType, r.Id)).ToList(), this._userService.GetCurrentUser().Roles.GetUniqueItemIds());
            // Grouping before ToDictionary keeps only the first item per (type, id), so a
            // duplicate row from the manager cannot make ToDictionary throw.
            var itemsByReference = items.GroupBy(i => (i.RepositoryType, i.Id)).ToDictionary(g => g.Key, g => g.First());

            // Results follow the order of validReferences, which is the request order after
            // de-duplication.
            var results = new List<CustomMetaDataItemResult>(validReferences.Count);

            foreach (var reference in validReferences)
            {
                // This repeats the permission test used for the query, so references left out of
                // the query are answered as forbidden rather than missing.
                if ((reference.RepositoryType & permittedTypes) == CustomMetaDataRepositoryTypes.None)
                {
                    results.Add(new CustomMetaDataItemResult
                    {
                        Id = reference.Id,
                        RepositoryType = reference.RepositoryType,
                        Status = StatusCodes.Status403Forbidden,
                        Message = "You do not have permission to view " + CustomMetaDataRepositoryTypePermissions.GetDisplayName(reference.RepositoryType) + "."
                    });
                }
                else if (!itemsByReference.TryGetValue((reference.RepositoryType, reference.Id), out var item))
                {
                    results.Add(new CustomMetaDataItemResult
                    {
                        Id = reference.Id,
                        RepositoryType = reference.RepositoryType,
                        Status = StatusCodes.Status404NotFound,
                        Message = "The linked item no longer exists."
                    });
                }
                else
                {
                    results.Add(new CustomMetaDataItemResult
                    {
                        Id = item.Id,
                        RepositoryType = item.RepositoryType,
                        Name = item.Name,
                        Description = item.Description,
                        IsDeleted = item.IsDeleted,
                        Status = StatusCodes.Status200OK
                    });
                }
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results);

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata Items", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_GetItems_RequestUri}', {CustomMetaDatas_GetItems_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Gets the feature flags (contracts, BPM and Mapify) used to determine the Custom Metadata repository types the current user may access.
    /// </summary>
    private (bool useContracts, bool bpmIsEnabled, bool mapifyIsEnabled) GetFeatureFlags(ProductKeyService productKeyService, SystemParameterManager systemParameterManager, IAppCache cache)
    {
        // One cache key is shared by all users and requests, so the tuple is computed at most once
        // per 15 minute window. A failed read is cached too: the lambda returns its false defaults
        // normally, and those stay in effect until expiry.
        return cache.GetOrAdd("CustomMetaDatasController_FeatureFlags", () =>
        {
            var useContracts = false;
            var bpmIsEnabled = false;
            var mapifyIsEnabled = false;

            try
            {
                // bool.Parse throws on anything but true/false text; the catch then keeps
                // useContracts false.
                useContracts = bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value);
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Could not read the {SystemParameterKey} system parameter, assuming false", SystemParameterKeys.UseContracts);
            }

            try
            {
                // Only the presence of the "BPM" and "Mapify" keys in the product key data is
                // tested; their values are ignored.
                var productComponents = productKeyService.GetProductKey().Data;

                bpmIsEnabled = productComponents.ContainsKey("BPM");
                mapifyIsEnabled = productComponents.ContainsKey("Mapify");
            }
            catch (Exception ex)
            {
                this._logger.LogWarning(ex, "Could not read the active parts from the product key, assuming BPM and Mapify are disabled");
            }

            return (useContracts, bpmIsEnabled, mapifyIsEnabled);
        }, DateTimeOffset.UtcNow.AddMinutes(15));
    }

    /// <summary>
    /// Returns a single definition by id, trimmed by RemoveCustomValues, or 404 when the manager
    /// returns null.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404)]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
    public ActionResult<ApiCollection> Get(
        int id,
        bool basicModel = false,
        bool includeDeletedCustomValues = false)
    {
        try
        {
            // basicModel and includeDeletedCustomValues are passed straight to the manager and
            // shape what it loads.
            var customMetaData = this._customMetaDataManager.GetById(id, basicModel, includeDeletedCustomValues);

            if (customMetaData == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                return this.NotFound(notFound);
            }

            // Trimming happens after loading, so includeDeletedCustomValues only affects the
            // choice and table types whose values survive.
            customMetaData = this.RemoveCustomValues(customMetaData);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaData);

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Get_RequestUri}', {CustomMetaDatas_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Looks up a definition by its name; a null result gives 404 with the name echoed in the
    /// message.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404)]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet("GetByName/{name}")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
    public ActionResult<ApiCollection> GetCustomMetaDataByName(string name)
    {
        var customMetaData = this._customMetaDataManager.GetByName(name);

        if (customMetaData == null)
        {
            var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "Not Found. The provided Custom Metadata name '" + name + "' does not match with any of the existing Custom Metadata.");

            return this.NotFound(notFound);
        }

        customMetaData = this.RemoveCustomValues(customMetaData);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaData);

        return this.Ok(apiCollection);
    }

    /// <summary>
    /// Loads the definition by id and passes the loaded object to the manager's Delete under a
    /// fresh correlation id; the response body is the text of ActionStatus.Deleted.
    /// </summary>
    [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    public ActionResult<ApiCollection> Delete(int id)
    {
        try
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            // The lookup excludes basic-model loading and deleted custom values, matching the
            // flags used by Restore and Edit.
            this._customMetaDataManager.Delete(this._customMetaDataManager.GetById(id, false, false), correlationId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Delete Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Delete_RequestUri}', {CustomMetaDatas_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Mirrors Delete: loads by id and asks the manager to restore it, answering with
    /// ActionStatus.Restored as text.
    /// </summary>
    [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Restore")]
    [HttpPut]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            var correlationId = SequentialGuid.NewSequentialGuid();

            var data = this._customMetaDataManager.GetById(id, false, false);

            this._customMetaDataManager.Restore(data, correlationId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Restore Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Restore_RequestUri}', {CustomMetaDatas_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Updates an existing definition. It collects every validation error, including name clashes
    /// and a data type change while values exist, and returns them together as one 400.
    /// </summary>
    [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
    [ProducesResponseType(200, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    public ActionResult<ApiCollection> Edit(
        int id,
        CustomMetaData data)
    {
        try
        {
            var originalData = this._customMetaDataManager.GetById(id, false, false);

            if (originalData == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                return this.NotFound(notFound);
            }

            // The route id always wins over any id in the body, so the save targets the definition
            // that was found above.
            data.CustomMetaDataId = id;
            var correlationId = SequentialGuid.NewSequentialGuid();

            // Attribute validation runs first; the rule-based errors below are appended to this
            // same list.
            var validationItems = ValidationHelper.ValidateItem(data);

            data.CustomValues ??= [];

            foreach (var value in data.CustomValues)
            {
                // Only values flagged as changed with Base64 content are decoded into File;
                // invalid Base64 throws and ends in the 500 catch.
                if (value.FileChanged && value.FileBase64 != null)
                {
                    value.File = Convert.FromBase64String(value.FileBase64);
                }
            }

            // An unchanged name skips the availability check, which would otherwise report the
            // definition's own name as taken.
            if (Strings.Compare(originalData.Name, data.Name)) // No change in name
            {
                ;
            }
            else
            {
                if (!this._customMetaDataManager.IsNameAvailable(data.Name))
                {
                    validationItems.Add(new Error()
                    {
                        Title = "Custom Metadata name",
                        Message = "Custom Metadata name already in use on another Custom Metadata"
                    });
                }
            }

            // Values are counted by the stored definition's id, so any existing value blocks a
            // type change. For example, changing a Select with 3 values to Text yields "found 3
            // values".
            if (originalData.DataType != data.DataType)
            {
                // Check if valus already exist for this metadata
                var itemCount = this._customValueManager.CountByCustomMetaDataId(originalData.CustomMetaDataId.Value);

                if (itemCount > 0)
                {
                    validationItems.Add(new Error()
                    {
                        Title = "Data type can not be changed",
                        Message = $"Data Type can not be changed when values are added for the field, found {itemCount} values"
                    });
                }
            }

            // Validation error(s)
            if (validationItems.Count > 0)
            {
                // Nothing has been saved at this point; all collected errors are returned
                // together.
                var badRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationItems);

                return this.BadRequest(badRequest);
            }

            // The saved result is returned instead of the request body and is trimmed like every
            // other read.
            originalData = this._customMetaDataManager.Save(data, correlationId);
            originalData = this.RemoveCustomValues(originalData);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, originalData);

            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Edit Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Edit_RequestUri}', {CustomMetaDatas_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Creates a definition after validation and a name check. Unlike the edit policy, this one has
    /// no Administrator alternative.
    /// </summary>
    [Authorize(Policy = "Repository_C:Repository_CustomMetaDatas")]
    [ProducesResponseType(201, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpPost]
    public ActionResult<ApiCollection> Add(CustomMetaData data)
    {
        try
        {
            // Validate the input codes
            var validationItems = ValidationHelper.ValidateItem(data);

            // Check if Custom Metadata name is already taken
            if (!this._customMetaDataManager.IsNameAvailable(data.Name))
            {
                validationItems.Add(new Error()
                {
                    Title = "Custom Metadata name",
                    Message = "Custom Metadata name already in use on another Custom Metadata"
                });
            }

            // Validation error(s)
            if (validationItems.Count > 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationItems);

                return this.BadRequest(badRequest);
            }

            // Decoding happens only after validation passes, so a request with validation errors
            // never reaches Base64 decoding.
            data.CustomValues ??= [];

            foreach (var value in data.CustomValues)
            {
                if (value.FileChanged && value.FileBase64 != null)
                {
                    value.File = Convert.FromBase64String(value.FileBase64);
                }
            }

            // Create a new CorrelationId to mark operation(s) in Log API
            var correlationId = SequentialGuid.NewSequentialGuid();

            var saveData = this._customMetaDataManager.Save(data, correlationId);

            saveData = this.RemoveCustomValues(saveData);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, saveData);

            // The 201 Location header comes from the collection's Href.
            return this.Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Add Custom Metadata", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Add_RequestUri}', {CustomMetaDatas_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

	/// <summary>
	/// Validates the repository type used in item links and returns an error action result when invalid, otherwise null.
	/// </summary>
	private ActionResult<ApiCollection> ValidateRepositoryItemRequest(CustomMetaDataRepositoryTypes repositoryType)
	{
		// A flag value with exactly one bit set gives 0 when ANDed with itself minus one. For
		// example, 4 & 3 == 0 passes, while 6 & 5 == 4 marks two types and is rejected.
		if (repositoryType == CustomMetaDataRepositoryTypes.None || (repositoryType & (repositoryType - 1)) != 0)
		{
			return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", new List<Error>
			{
				new() { Title = "Repository type", Message = "Exactly one Custom Metadata repository type must be specified" }
			}));
		}

		// For an unmapped type, FirstOrDefault yields the default tuple, whose zero Type cannot
		// equal a one-bit type. The mismatch below therefore means "no entry".
		var permissionMapping = RepositoryPermissionMap.FirstOrDefault(entry => entry.Type == repositoryType);

		if (permissionMapping.Type != repositoryType)
		{
			return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", new List<Error>
			{
				new() { Title = "Repository type", Message = $"Custom Metadata is not supported for repository type '{repositoryType}'" }
			}));
		}

		// Only the repository permission from the map is checked here; modify rights are checked
		// separately by callers that write.
		var principal = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

		if (!Permission.IsPermitted(principal, permissionMapping.Permission))
		{
			return this.Unauthorized(ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, "Unauthorized", new List<Error>
			{
				new() { Title = "Unauthorized", Message = $"Missing permission for repository type '{repositoryType}'" }
			}));
		}

		// Null signals success; callers return any non-null result directly.
		return null;
	}

	/// <summary>
	/// Returns the metadata attached to one repository item, after ValidateRepositoryItemRequest
	/// has accepted the type and the user's permission for it.
	/// </summary>
	[Authorize(Policy = "Administrator | Repository")]
	[ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(400, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("ForRepositoryItem/{repositoryType}/{id:int}")]
	[HttpGet]
	public ActionResult<ApiCollection> GetForRepositoryItem(
		CustomMetaDataRepositoryTypes repositoryType,
		int id)
	{
		try
		{
			var validation = this.ValidateRepositoryItemRequest(repositoryType);

			if (validation != null)
			{
				return validation;
			}

			var customMetaDatas = this._customMetaDataManager.GetCustomMetaDatasForRepositoryItem(repositoryType, id);

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas);

			return this.Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata for Repository item", ex);
			this._logger.LogError(ex, "Uri: '{CustomMetaDatas_GetForRepositoryItem_RequestUri}', {CustomMetaDatas_GetForRepositoryItem_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return this.StatusCode(MaxItemReferences, apiCollection);
		}
	}

	/// <summary>
	/// Replaces the metadata of one repository item. It requires the mapped repository permission
	/// and modify rights on that type.
	/// </summary>
	[Authorize(Policy = "Administrator | Repository")]
	[ProducesResponseType(200, Type = typeof(IEnumerable<CustomMetaData>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(400, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[Route("ForRepositoryItem/{repositoryType}/{id:int}")]
	[HttpPut]
	public ActionResult<ApiCollection> EditForRepositoryItem(
		CustomMetaDataRepositoryTypes repositoryType,
		int id,
		List<CustomMetaData> data)
	{
		try
		{
			var validation = this.ValidateRepositoryItemRequest(repositoryType);

			if (validation != null)
			{
				return validation;
			}

			var principal = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);
			// This action has no [FromServices] parameters, so the services for GetFeatureFlags
			// are resolved from the request container instead.
			var featureFlags = this.GetFeatureFlags(HttpContext.RequestServices.GetRequiredService<ProductKeyService>(), HttpContext.RequestServices.GetRequiredService<SystemParameterManager>(), HttpContext.RequestServices.GetRequiredService<IAppCache>());

			// Masking the editable set with the single requested flag yields None exactly when
			// that type is not editable, which gives 401.
			if ((CustomMetaDataRepositoryTypePermissions.PermittedToEdit(principal, this._userService.CurrentUserIsAdministrator(), featureFlags.useContracts, featureFlags.bpmIsEnabled, featureFlags.mapifyIsEnabled) & repositoryType) == CustomMetaDataRepositoryTypes.None)
			{
				return this.Unauthorized(ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, "Unauthorized", new List<Error>
				{
					new() { Title = "Unauthorized", Message = $"Missing modify permission for repository type '{repositoryType}'" }
				}));
			}

			data ??= [];

			// Definitions with null CustomValues contribute no values, and a null body is treated
			// as an empty list.
			foreach (var customValue in data.SelectMany(cmd => cmd.CustomValues ?? []))
			{
				if (customValue.FileChanged && customValue.FileBase64 != null)
				{
					customValue.File = Convert.FromBase64String(customValue.FileBase64);
				}
			}

			var correlationId = SequentialGuid.NewSequentialGuid();

			// The manager receives the whole list for the item under one correlation id, and its
			// returned list is sent back unchanged.
			var savedCustomMetaDatas = this._customMetaDataManager.SaveCustomMetaDatasForRepositoryItem(repositoryType, id, data, correlationId);

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, savedCustomMetaDatas);

			return this.Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Edit Custom Metadata for Repository item", ex);
			this._logger.LogError(ex, "Uri: '{CustomMetaDatas_EditForRepositoryItem_RequestUri}', {CustomMetaDatas_EditForRepositoryItem_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return this.StatusCode(MaxItemReferences, apiCollection);
		}
	}

	/// <summary>
	/// Adds a selectable value to a Select, MultiSelect or Checkbox definition. If an equal Value
	/// already exists, the existing value is returned with 201 and nothing is saved.
	/// </summary>
	[Authorize(Policy = "Repository_C:Repository_CustomMetaDatas")]
    [ProducesResponseType(201, Type = typeof(CustomValue))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/CustomValues")]
    [HttpPost]
    public ActionResult<ApiCollection> AddCustomValue(
        int id,
        CustomValue data)
    {
        try
        {
            var CustomMetadataId = id;
            // Validate the input codes
            var validationItems = ValidationHelper.ValidateItem(data);

            // Validation error(s)
            if (validationItems.Count > 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationItems);

                return this.BadRequest(badRequest);
            }

            // Body validation runs before this lookup, so an invalid body gets 400 even when the
            // id does not exist.
            var customMetaData = this._customMetaDataManager.GetById(CustomMetadataId, false, false);

            if (customMetaData == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                return this.NotFound(notFound);
            }

            // Other data types are rejected because, as RemoveCustomValues shows, only these three
            // keep their value lists.
            if (customMetaData.DataType != CustomMetaDataType.Select && customMetaData.DataType != CustomMetaDataType.MultiSelect && customMetaData.DataType != CustomMetaDataType.Checkbox)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s), You may only add Custom Values to Custom Metadatas with types Select, Multi Select, or CheckBox.");

                return this.BadRequest(badRequest);
            }

            // Check if the custom value already exists
            var existingCustomValue = customMetaData.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

            // The match is exact string equality on Value.
            if (existingCustomValue != null)
            {
                var apiCollectionExisting = ApiCollectionHelper.GetOkApiCollection(HttpContext, existingCustomValue);
                return this.Created(apiCollectionExisting.Collection.Href, apiCollectionExisting);
            }

            if (data.FileChanged && data.FileBase64 != null)
            {
                data.File = Convert.FromBase64String(data.FileBase64);
            }

            // The new value is appended to the loaded definition, and the whole definition is
            // saved, not just the value.
            customMetaData.CustomValues.Add(data);

            // Create a new CorrelationId to mark operation(s) in Log API
            var correlationId = SequentialGuid.NewSequentialGuid();

            customMetaData = this._customMetaDataManager.Save(customMetaData, correlationId);

            // The value is looked up again by Value in the saved result, so the response reflects
            // what the manager returned.
            var newCustomValue = customMetaData.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, newCustomValue);

            return this.Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Add Custom Value", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_AddCustomValue_RequestUri}', {CustomMetaDatas_AddCustomValue_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Answers whether a name can be used. With an id, a case-insensitive match against that
    /// definition's current name counts as available, so a definition may keep its own name;
    /// otherwise the manager decides.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = default)
    {
        try
        {
            // Validate the input codes
            if (string.IsNullOrEmpty(name))
            {
                var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. No valid name specified.");

                return this.BadRequest(notFound);
            }

            var isAvailable = false;

            // An unknown id yields 404 rather than false, so the client can tell a bad id from a
            // taken name.
            if (id != null)
            {
                var customMetaData = this._customMetaDataManager.GetById(id.Value, false, false);

                if (customMetaData == null)
                {
                    var notFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");

                    return this.NotFound(notFound);
                }

                if (string.Compare(customMetaData.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    isAvailable = true;
                }
            }

            if (!isAvailable)
            {
                // Reached both without an id and when the name differs from the definition's
                // current name.
                isAvailable = this._customMetaDataManager.IsNameAvailable(name);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);
            return this.Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Check if Custom Metadata name is available", ex);
            this._logger.LogError(ex, "Uri: '{CustomMetaDatas_IsNameAvailable_RequestUri}', {CustomMetaDatas_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return this.StatusCode(MaxItemReferences, apiCollection);
        }
    }

    /// <summary>
    /// Trims a definition's values in place and returns the same instance. Select, MultiSelect and
    /// Checkbox keep all values; Table keeps only its default layout value; every other type gets
    /// an empty list.
    /// </summary>
    private CustomMetaData RemoveCustomValues(CustomMetaData customMetaData)
    {
        if (customMetaData.DataType == CustomMetaDataType.MultiSelect || customMetaData.DataType == CustomMetaDataType.Checkbox || customMetaData.DataType == CustomMetaDataType.Select)
        {
            // Keep the custom values for these types
            return customMetaData;
        }
        else if (customMetaData.DataType == CustomMetaDataType.Table)
        {
            // The description is compared case-insensitively, and only the first match is kept.
            var defaultTable = customMetaData.CustomValues.FirstOrDefault(cv => string.Compare(cv.Description, "Default table layout", true) == 0);

            if (defaultTable == null)
            {
                // When no layout value is stored, a one-column layout with no data is created; it
                // is not saved by this method.
                defaultTable = new CustomValue() { Description = "Default table layout", Value = "{ Columns: [{ Name: \"Column\" }], Data: [] }" };
            }

            // Keep the first custom value
            customMetaData.CustomValues = new List<CustomValue>() { defaultTable };
        }
        else
        {
            customMetaData.CustomValues = new List<CustomValue>();
        }

        return customMetaData;
    }
}
