/*
 * Serves the HTTP endpoints that list, count, search, create, edit, delete and restore custom
 * metadata fields and their values, and that read and replace the fields attached to one
 * repository item. Each action follows the same path. It reads the caller's active permissions
 * through PermissionsService using the current user from ScopedSettings, narrows the requested
 * repository type bitmask to what those permissions allow, and hands the work to
 * CustomMetaDataManager. The result is wrapped in a Collection+JSON ApiCollection. Article
 * visibility is decided in one place, HiddenArticleIds, which the search, item resolution and
 * per-item read actions all call. Feature flags that decide which repository types count as
 * viewable are shared across requests through one IAppCache entry that GetFeatureFlags refreshes
 * every 15 minutes.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Utils;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using IAuthorizationService = Microsoft.AspNetCore.Authorization.IAuthorizationService;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// API Controller to handle Custom MetaData
    /// </summary>
    [ApiController]
    [Route("api/CustomMetaDatas")]
    public class CustomMetaDatasController : ControllerBase
    {
        /// <summary>
        /// Same text as the last segment of the class's route template. Because it is static and
        /// not readonly, any assignment to it changes the value seen by every controller instance.
        /// </summary>
        internal static string RoutePrefix = "CustomMetaDatas";

        // API logger.
        private readonly ILogger<CustomMetaDatasController> _logger;
        // Internal Custom MetaData manager.
        private readonly CustomMetaDataManager _customMetaDataManager;
        // Internal Permission service.
        private readonly PermissionsService _permissionsService;
        // Internal Scoped settings.
        private readonly ScopedSettings _scopedSettings;
        /// <summary>
        /// Turns the optional JSON filter text given to GetUses into the filter objects that the
        /// manager's use counting and paging take.
        /// </summary>
        private readonly CustomMetaDataService _customMetaDataService;

        /// <summary>
        /// Counts the stored values of a field. Edit uses that count to refuse a data type change
        /// once the field has any values.
        /// </summary>
        private readonly CustomValueManager _customValueManager;
        /// <summary>
        /// Supplies the current user, whose unique role ids limit use counts, item searches and
        /// item resolution, and the administrator check that SearchItems feeds into its gate.
        /// </summary>
        private readonly UserService _userService;
        /// <summary>
        /// Only the bulk Tag batch uses this, handing it to TagChangeActions bound to the Custom
        /// MetaData item type.
        /// </summary>
        private readonly TagManager _tagManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">ILogger instance injected.</param>
        /// <param name="customMetaDataManager">CustomMetaDataManager instance injected.</param>
        /// <param name="permissionsService">PermissionsService instance injected.</param>
        /// <param name="customMetaDataService">CustomMetaDataService instance injected.</param>
        /// <param name="customValueManager">CustomValueManager instance injected.</param>
        /// <param name="userService">UserService instance injected.</param>
        /// <param name="scopedSettings">ScopedSettings instance injected.</param>
        /// <param name="tagManager">TagManager.</param>
        public CustomMetaDatasController(ILogger<CustomMetaDatasController> logger, CustomMetaDataManager customMetaDataManager,
            PermissionsService permissionsService, CustomMetaDataService customMetaDataService,
            CustomValueManager customValueManager,
            UserService userService,
            ScopedSettings scopedSettings,
            TagManager tagManager)
        {
            // Each injected service is stored as given. The controller holds no other state, and
            // ASP.NET Core builds a new controller instance per request, so nothing here carries
            // over between calls.
            this._tagManager = tagManager;
            this._logger = logger;
            this._customMetaDataManager = customMetaDataManager;
            this._permissionsService = permissionsService;
            this._customMetaDataService = customMetaDataService;
            this._customValueManager = customValueManager;
            this._userService = userService;
            this._scopedSettings = scopedSettings;
        }

        /// <summary>
        /// Caps the reference list GetItems accepts. A longer list is rejected with 400 before
        /// permissions are read or the database is queried.
        /// </summary>
        const int MaxItemReferences = 500; // At most this many references per call.

        /// <summary>
        /// List of all Custom MetaData, including inactive MetaData.
        /// </summary>
        /// <param name="includeDeleted">If deleted Custom MetaData should be included when listing, default is null (not included).</param>
        /// <param name="numberOfItems">Number of items to return per page, default is 25.</param>
        /// <param name="page">Page to display, default is 1.</param>
        /// <param name="filter">Free text filter on Custom MetaData name, default is "" (no filter applied).</param>
        /// <param name="dataType">Bitmask of allowed Custom MetaData type, null (default) means all Custom MetaData types.</param>
        /// <param name="repositoryTypes">Bitmask of allowed repository item types, default is null (all item types).</param>
        /// <param name="onlySearchable">Is Custom MetaData searchable, default is false.</param>
        /// <param name="orderBy">Sort order, default is null (no specific ordering specified).</param>
        /// <param name="tagIds">Optional comma-separated list of tag ids. When specified, only Custom MetaData assigned to at least one of these tags is returned.</param>
        /// <returns>List of all Custom MetaData.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", CustomMetaDataType? dataType = null, CustomMetaDataRepositoryTypes? repositoryTypes = null, bool onlySearchable = false, string orderBy = null, string tagIds = null)
        {
            try
            {
                // The parsed tag id list goes to both the count and the page query, so the total
                // and the returned page are filtered alike.
                var tagIdList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

                // Starts empty, so when the pagination check fails the body carries no items while
                // the counted total is still reported in the pagination.
                IEnumerable<CustomMetaData> resultFromDB = new List<CustomMetaData>();
                var totalNumberOfItems = 0;

                // Null and false both choose the active-only pair of queries. Only an explicit
                // true counts and lists deleted fields as well.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The count runs before the page query because the pagination check needs the
                    // total, the page size and the page number together. For example, 60 matches
                    // at 25 per page span pages 1 to 3.
                    totalNumberOfItems = this._customMetaDataManager.CountAll(filter, dataType, repositoryTypes, onlySearchable, tagIdList);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        // Same filters as the count, plus paging and ordering, so the page always
                        // comes from the set that was counted.
                        resultFromDB = this._customMetaDataManager.GetAll(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy, tagIdList);
                    }
                }
                else
                {
                    // Active-only count with the same filters, tags and searchable flag as the
                    // deleted-inclusive branch.
                    totalNumberOfItems = this._customMetaDataManager.CountAllActive(filter, dataType, repositoryTypes, onlySearchable, tagIdList);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        // The active page is fetched only when the requested page lies within the
                        // counted total.
                        resultFromDB = this._customMetaDataManager.GetAllActive(numberOfItems, page, filter, dataType, repositoryTypes, onlySearchable, orderBy, tagIdList);
                    }
                }

                // Clear out Custom Values
                foreach (var item in resultFromDB)
                    item.CustomValues = RemoveCustomValues(item).CustomValues;

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, resultFromDB.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems));
                // The Pagination object carries the total from the count, not the length of this
                // page, so callers can work out how many pages exist.
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "List Custom Metadata", ex);

                // The logged message is the one built into the error collection, so the log entry
                // and the response body carry the same text, tagged with the request URI.
                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_List_RequestUri}', {CustomMetaDatas_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Retrieves the Custom MetaData that is used for search filters, with how each Custom MetaData is used across the given repository types.
        /// When repositoryTypes is null or 0, all repository types are included.
        /// Only the repository types the user is permitted to view are counted.
        /// Articles the caller may not view through their links are not counted.
        /// </summary>
        /// <param name="customMetaDataFiltersJson">JSON array of Custom MetaData filters, default is null.</param>
        /// <param name="repositoryTypes">Bitmask of allowed repository item types, default is <see cref="CustomMetaDataRepositoryTypes.All"/>.</param>
        /// <param name="numberOfItems">Number of items to return per page, default is 25.</param>
        /// <param name="page">Page to display, default is 1.</param>
        /// <param name="includeDeleted">If deleted Custom MetaData should be included when listing, default is false.</param>
        /// <param name="filter">Free text filter on Custom MetaData name, default is "" (no filter applied).</param>
        /// <param name="orderBy">Sort order, default is "" (no specific ordering specified).</param>
        /// <param name="notUsed">Not applied.</param>
        /// <param name="linkAccess">Resolves which article domains the caller may view, so the counts only reflect articles the caller can reach.</param>
        /// <returns>Returns all Custom MetaData filters for the requested repository types.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("Uses")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
        public ActionResult<ApiCollection> GetUses(string customMetaDataFiltersJson = null, CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.All, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", string orderBy = "", bool notUsed = false, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess = null)
        {
            try
            {
                // Type 0 means all types, treat it as the default.
                if (repositoryTypes == CustomMetaDataRepositoryTypes.None)
                    repositoryTypes = CustomMetaDataRepositoryTypes.All;

                // The active permissions of the current user are read once and used only to strip
                // repository type bits in the loop below.
                var permissions = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

                // Only the types the user may view are counted, the rest are filtered out at the query level.
                foreach (var (permissionObjectType, type) in RepositoryPermissionMap)
                {
                    // Clears the type's bit with &= ~type. For example, if the user lacks
                    // Repository_Systems, the Systems bit is removed while every other bit stays
                    // as requested. A type the request did not ask for stays cleared either way.
                    if (!Permission.IsPermitted(permissions, permissionObjectType))
                        repositoryTypes &= ~type;
                }

                // The parsed filter list is reused after the page query. The unfiltered recount
                // below overwrites its values in place, so its contents differ before and after
                // that point.
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Both counts stay at 0 and the list stays empty when no viewable type remains,
                // which still produces a normal 200 response with no items.
                var numberOfItemsFilter = 0;
                var numberOfItemsUnfiltered = 0;
                var customMetaDataUses = new List<CustomMetaDataUses>();

                // The caller's unique role ids are passed to every count and page query, so uses
                // are limited to what those roles reach.
                var currentUserRoleIds = this._userService.GetCurrentUser().Roles.GetUniqueItemIds();

                // The mask is empty here only when the user may view none of the requested types.
                // In that case no query runs at all.
                if (repositoryTypes != CustomMetaDataRepositoryTypes.None)
                {
                    // Resolved once per request, so article domains are checked without a query per article.
                    var linkVisibility = linkAccess?.Visibility() ?? ArticleLinkVisibility.Unrestricted;

                    // The filtered total is counted with the name filter and the parsed filters.
                    // It drives the pagination and the page check.
                    numberOfItemsFilter = this._customMetaDataManager.CountUses(customMetaDataFilters, repositoryTypes, includeDeleted, filter, currentUserRoleIds, linkVisibility);

                    customMetaDataUses = new List<CustomMetaDataUses>();

                    // The page query runs only when the requested page falls within the filtered
                    // total. Otherwise the empty list set just above is sent.
                    if (ValidationHelper.ValidPaginationGetAll(numberOfItemsFilter, numberOfItems, page))
                    {
                        customMetaDataUses = this._customMetaDataManager.GetUses(customMetaDataFilters, repositoryTypes, numberOfItems, page, includeDeleted, filter, orderBy, currentUserRoleIds, linkVisibility);
                    }

                    // When neither narrowing below applies, the filtered total already equals the
                    // unfiltered one, so the second count is skipped.
                    numberOfItemsUnfiltered = numberOfItemsFilter;

                    // A second count is needed when the types ended up narrower than All, whether
                    // by the request or by the permission loop, or when a name filter or Custom
                    // MetaData filters were given.
                    if (repositoryTypes != CustomMetaDataRepositoryTypes.All || !string.IsNullOrEmpty(filter) || customMetaDataFilters?.Count > 0)
                    {
                        // This must run after the page query above because it changes the same
                        // filter objects in place. Each value is cleared, and any filter with no
                        // option is switched to NotInUse before the recount. A null filter list is
                        // skipped.
                        customMetaDataFilters?.ForEach(f =>
                        {
                            f.Value = string.Empty;
                            if (f.Options == CustomMetaDataFilterOptions.None)
                                f.Options = CustomMetaDataFilterOptions.NotInUse;
                        });

                        // Recounts with an empty name filter but the same types, deleted flag,
                        // role ids and link visibility. The result is sent in the
                        // X-Unfiltered-Number-Of-Items response header next to the filtered
                        // pagination.
                        numberOfItemsUnfiltered = this._customMetaDataManager.CountUses(customMetaDataFilters, repositoryTypes, includeDeleted, "", currentUserRoleIds, linkVisibility);
                    }
                }

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaDataUses>(this.HttpContext, customMetaDataUses, new Pagination(numberOfItemsFilter, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", numberOfItemsUnfiltered.ToString() } });
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "List Custom Metadata Uses", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Uses_RequestUri}', {CustomMetaDatas_Uses_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Searches the Custom MetaData repository items (Services, EndPoints, Systems, and so on) by name.
        /// The result only contains items the user is permitted to view, limited per repository type to the matching item permission (for example
        /// Services returns only Services the user may view). When the user does not have modify access to the repository type, or access to the Maps
        /// item, the action is <c>403 Forbidden</c>, else 200.
        /// </summary>
        /// <param name="numberOfItems">Max items per page.</param>
        /// <param name="page">Actual page.</param>
        /// <param name="filter">(Free text) filter on the Custom MetaData item name.</param>
        /// <param name="includeDeleted">True if deleted items should be included, otherwise false.</param>
        /// <param name="repositoryTypes">Bitmask of the repository item types to search, default is <see cref="CustomMetaDataRepositoryTypes.All"/>.</param>
        /// <param name="articleManager">Resolves which of the linked items the caller has no access to through an ArticleLink.</param>
        /// <param name="linkAccess">Resolves which article domains the caller may view.</param>
        /// <param name="productKeyService">Gives information about the product key, used to check if BPM and Mapify are activated.</param>
        /// <param name="systemParameterManager">Gives access to system parameters.</param>
        /// <param name="cache">In-memory cache for the Custom Metadata feature flags.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaDataItem>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("SearchItems")]
        [ActionName("SearchItems")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> SearchItems([FromServices] ProductKeyService productKeyService, [FromServices] SystemParameterManager systemParameterManager, [FromServices] IAppCache cache, int numberOfItems = 25, int page = 1, string filter = "", bool includeDeleted = false, CustomMetaDataRepositoryTypes repositoryTypes = CustomMetaDataRepositoryTypes.All, [FromServices] ArticleManager articleManager = null, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess = null)
        {
            try
            {
                // These permissions feed both the search gate and the viewable type mask below.
                var permissions = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

                // The flags come from the shared cache, so a change to the product key or to the
                // contracts system parameter shows here at most 15 minutes later.
                var (useContracts, bpmActivated, mapifyActivated) = GetFeatureFlags(productKeyService, systemParameterManager, cache);

                // The gate combines the user's permissions, the administrator flag and the three
                // feature flags. Failing it ends the call with 403 before any type mask is built
                // or any search runs.
                if (!CustomMetaDataRepositoryTypePermissions.PermittedToSearchItems(permissions, this._userService.CurrentUserIsAdministrator(), useContracts, bpmActivated, mapifyActivated))
                {
                    var forbiddenApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden. You must have modify access to a repository type, or access to Maps, to search for linked items.");

                    return this.StatusCode(StatusCodes.Status403Forbidden, forbiddenApiCollection);
                }

                // Type 0 means all item types, treat it as the default.
                if (repositoryTypes == CustomMetaDataRepositoryTypes.None)
                    repositoryTypes = CustomMetaDataRepositoryTypes.All;

                // Only the item types the user may view are searched.
                repositoryTypes &= CustomMetaDataRepositoryTypePermissions.PermittedToView(permissions, useContracts, bpmActivated, mapifyActivated);

                // By now the mask holds only viewable types. For example, All narrows to Services
                // and Systems for a user who may view just those. The role ids then further limit
                // which items the search returns.
                var currentUserRoleIds = this._userService.GetCurrentUser().Roles.GetUniqueItemIds();

                // The manager returns one page of items and reports the matching total through the
                // out parameter.
                var customMetaDataItems = this._customMetaDataManager.SearchItems(out var totalNumberOfItems, repositoryTypes, numberOfItems, page, includeDeleted, filter, currentUserRoleIds);

                // Hide Articles the caller may not see through their links, and leave them out of the total count.
                var hiddenArticles = HiddenArticleIds(customMetaDataItems.Select(i => (i.RepositoryType, i.Id)), articleManager, linkAccess);
                // RemoveAll returns how many hidden Articles it dropped from this page, and that
                // number is taken off the total. Items of other repository types are never removed
                // here.
                totalNumberOfItems -= customMetaDataItems.RemoveAll(i => i.RepositoryType == CustomMetaDataRepositoryTypes.Articles && hiddenArticles.Contains(i.Id));

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaDataItem>(this.HttpContext, customMetaDataItems, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalNumberOfItems, page, numberOfItems));
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Search Custom Metadata Items", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_SearchItems_RequestUri}', {CustomMetaDatas_SearchItems_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Resolves the given repository item references to their Custom MetaData item (name, description etc.). The result only contains the items the user
        /// is permitted to view, limited per repository type to the matching item permission (for example Services returns only Services the user may view).
        /// </summary>
        /// <param name="references">The references to resolve, the maximum is 500 each call.</param>
        /// <param name="articleManager">Resolves which of the linked items the caller has no access to through an ArticleLink.</param>
        /// <param name="linkAccess">Resolves which article domains the caller may view.</param>
        /// <param name="productKeyService">Gives information about the product key, used to check if BPM and Mapify are activated.</param>
        /// <param name="systemParameterManager">Gives access to system parameters.</param>
        /// <param name="cache">In-memory cache for the Custom Metadata feature flags.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaDataItemResult>))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("Items")]
        [ActionName("GetItems")]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetItems([FromServices] ProductKeyService productKeyService, [FromServices] SystemParameterManager systemParameterManager, [FromServices] IAppCache cache, [FromBody] List<CustomMetaDataItemReference> references, [FromServices] ArticleManager articleManager = null, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess = null)
        {
            try
            {
                // A null body passes this check and ends up with an empty result list. Only a list
                // longer than 500 entries is rejected.
                if (references != null && references.Count > MaxItemReferences)
                {
                    var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request. At most {MaxItemReferences} items can be resolved in one call.");
                    return this.BadRequest(badRequestApiCollection);
                }

                var permissions = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

                var (useContracts, bpmActivated, mapifyActivated) = GetFeatureFlags(productKeyService, systemParameterManager, cache);

                // Bitmask of the types the user may view under the current feature flags. Each
                // reference is tested against it twice: once to choose what to query, and once to
                // choose its 403 result.
                var permittedToView = CustomMetaDataRepositoryTypePermissions.PermittedToView(permissions, useContracts, bpmActivated, mapifyActivated);

                // Collapse duplicates, only single item types are accepted.
                var uniqueReferences = new List<CustomMetaDataItemReference>();
                // Keyed by type and id, so Add returns false for a repeat and that repeat is
                // skipped. The first occurrence fixes the order of the results.
                var seenReferences = new HashSet<(CustomMetaDataRepositoryTypes RepositoryType, int Id)>();
                // A reference is kept only when it is non-null, has a positive id and names a
                // single repository type. For example, (Services, 5) twice plus (Services, 0)
                // leaves just one (Services, 5). Dropped entries get no result row at all.
                foreach (var reference in references ?? new List<CustomMetaDataItemReference>())
                {
                    // Skip null entries from the request body (they have no content to resolve).
                    if (reference != null && reference.Id > 0 && CustomMetaDataRepositoryTypePermissions.IsSingleRepositoryType(reference.RepositoryType) && seenReferences.Add((reference.RepositoryType, reference.Id)))
                        uniqueReferences.Add(reference);
                }

                // Only the item types the user may view are resolved.
                var viewableReferences = uniqueReferences.Where(r => (r.RepositoryType & permittedToView) != CustomMetaDataRepositoryTypes.None).ToList();

                // The database is not queried when no reference is viewable. Otherwise the pairs
                // are sent as the type cast to int with the id, together with the caller's role
                // ids.
                var resolved = viewableReferences.Count == 0
                    ? new List<CustomMetaDataItem>()
                    : this._customMetaDataManager.SelectItemsByIds(viewableReferences.Select(r => new KeyValuePair<int, int>((int)r.RepositoryType, r.Id)).ToList(), this._userService.GetCurrentUser().Roles.GetUniqueItemIds());

                // Grouping by type and id keeps the first row of each pair, so a duplicated row
                // from the query cannot make ToDictionary throw on a repeated key.
                var resultByReference = resolved
                    .GroupBy(i => (i.RepositoryType, i.Id))
                    .ToDictionary(g => g.Key, g => g.First());

                // Hide items the linked Articles do not permit.
                var hiddenArticles = HiddenArticleIds(resultByReference.Keys, articleManager, linkAccess);

                // Builds one result per accepted reference, in request order. The checks run in a
                // fixed order, so a type the user may not view gets 403 whether or not the item
                // exists, and a hidden Article gets 403 before its existence is looked at.
                var results = new List<CustomMetaDataItemResult>(uniqueReferences.Count);
                foreach (var reference in uniqueReferences)
                {
                    if ((reference.RepositoryType & permittedToView) == CustomMetaDataRepositoryTypes.None)
                    {
                        results.Add(new CustomMetaDataItemResult { Id = reference.Id, RepositoryType = reference.RepositoryType, Status = 403, Message = $"You do not have permission to view {CustomMetaDataRepositoryTypePermissions.GetDisplayName(reference.RepositoryType)}." });
                    }
                    else if (reference.RepositoryType == CustomMetaDataRepositoryTypes.Articles && hiddenArticles.Contains(reference.Id))
                    {
                        results.Add(new CustomMetaDataItemResult { Id = reference.Id, RepositoryType = reference.RepositoryType, Status = 403, Message = "Forbidden, the Article is linked to something you are not allowed to see." });
                    }
                    else if (!resultByReference.TryGetValue((reference.RepositoryType, reference.Id), out var item))
                    {
                        // Any reference that is viewable and not hidden, but was not returned by
                        // the role-limited query, ends up here as 404.
                        results.Add(new CustomMetaDataItemResult { Id = reference.Id, RepositoryType = reference.RepositoryType, Status = 404, Message = "The linked item no longer exists." });
                    }
                    else
                    {
                        // Success rows take the id and type from the stored item, plus its name,
                        // description and deleted flag.
                        results.Add(new CustomMetaDataItemResult { Id = item.Id, RepositoryType = item.RepositoryType, Name = item.Name, Description = item.Description, IsDeleted = item.IsDeleted, Status = 200 });
                    }
                }

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaDataItemResult>(this.HttpContext, results);
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata Items", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_GetItems_RequestUri}', {CustomMetaDatas_GetItems_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Maps the domains the given articles live in to the ones the caller is not allowed to see, so their items can be left out of the results.
        /// </summary>
        /// <remarks>
        /// Only the Articles repository type is affected.
        /// </remarks>
        /// <param name="items">The repository types and ids of the resolved items.</param>
        /// <param name="articleManager">The article domain resolver.</param>
        /// <param name="linkAccess">The caller.</param>
        /// <returns>The ids of the articles whose domain the caller may not view.</returns>
        public static HashSet<int> HiddenArticleIds(IEnumerable<(CustomMetaDataRepositoryTypes RepositoryType, int Id)> items, ArticleManager articleManager, Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess)
        {
            // Only Article ids matter. References of other types are dropped before any lookup, so
            // a list without Articles never reaches the article manager.
            var articleIds = items.Where(i => i.RepositoryType == CustomMetaDataRepositoryTypes.Articles).Select(i => i.Id).ToList();

            // With no Articles, or when either service was not injected, an empty set is returned
            // and no item is hidden.
            if (articleIds.Count == 0 || articleManager == null || linkAccess == null)
                return new HashSet<int>();

            // A single call resolves all the Article ids, using the visibility of the current
            // caller's link access.
            return articleManager.GetHiddenByLinks(articleIds, linkAccess.Visibility());
        }

        /// <summary>
        /// Reads the feature flags used when filtering what repository item types are shown.
        /// Cached in memory for 15 minutes.
        /// </summary>
        /// <remarks>
        /// Failures resolve to the safest (most restrictive) interpretation.
        /// </remarks>
        /// <returns>The use contracts, activated BPM, and activated Mapify flags.</returns>
        private (bool UseContracts, bool BpmActivated, bool MapifyActivated) GetFeatureFlags(ProductKeyService productKeyService, SystemParameterManager systemParameterManager, IAppCache cache)
        {
            // Stored under one fixed key for every caller and controller instance, with an
            // absolute expiry 15 minutes after the value is added. Within that window the factory
            // does not run again, so the flags are not per user.
            return cache.GetOrAdd("CustomMetaDatasController_FeatureFlags", () =>
            {
                var useContracts = false;
                try
                {
                    // bool.Parse accepts only the text true or false, ignoring case and
                    // surrounding whitespace. Any other text, or a failed parameter lookup, throws
                    // and leaves the flag false.
                    useContracts = bool.Parse(systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value);
                }
                catch (Exception ex)
                {
                    this._logger.LogWarning(ex, "Could not read the {SystemParameterKey} system parameter, assuming false", SystemParameterKeys.UseContracts);
                }

                var bpmActivated = false;
                var mapifyActivated = false;
                try
                {
                    var parts = productKeyService.GetProductKey().Data;
                    // BPM and Mapify count as activated when the product key data has an entry
                    // under that key. The entry's value is never read.
                    bpmActivated = parts.ContainsKey("BPM");
                    mapifyActivated = parts.ContainsKey("Mapify");
                }
                catch (Exception ex)
                {
                    this._logger.LogWarning(ex, "Could not read the active parts from the product key, assuming BPM and Mapify are disabled");
                }

                // This tuple is what gets cached, including any false fallbacks, so a failed read
                // stays in effect until the entry expires.
                return (useContracts, bpmActivated, mapifyActivated);
            }, DateTimeOffset.UtcNow.AddMinutes(15));
        }

        /// <summary>
        /// Returns Custom MetaData for the specified Id.
        /// </summary>
        /// <param name="id">The id of the Custom MetaData to get.</param>
        /// <param name="basicModel">Basic model is more simple and smaller result, it also uses less resources on the server. Default is false, not basic model.</param>
        /// <param name="includeDeletedCustomValues">Include deleted Custom Values in response.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CustomMetaData))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
        public ActionResult<ApiCollection> Get(int id, bool basicModel = false, bool includeDeletedCustomValues = false)
        {
            try
            {
                // The basicModel and includeDeletedCustomValues flags are passed to the manager
                // unchanged. A null result means the id matched nothing.
                var result = this._customMetaDataManager.GetById(id, basicModel, includeDeletedCustomValues);
                if (result == null)
                {
                    // HTTP Status 404 Not Found.
                    var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");
                    return this.NotFound(notFoundApiCollection); // Not Found
                }

                // Clear out Custom Values
                result = RemoveCustomValues(result);

                // We have data to send back to the caller.
                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, result, null);
                // Before this point RemoveCustomValues has emptied the values unless the field is
                // a list type or the table layout type.
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Get_RequestUri}', {CustomMetaDatas_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Returns all repository items that use the specified Custom MetaData value.
        /// </summary>
        /// <remarks>
        /// Examples:
        /// /Api/CustomMetaDatas/1/ValueUses.
        /// </remarks>
        /// <param name="id">The id of the Custom MetaData.</param>
        /// <returns>List of repository items that use the specified value.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<CustomValueUse>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/ValueUses")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        public ActionResult<ApiCollection> GetValueUses(int id)
        {
            try
            {
                // Loaded with the basic model only to check that the field exists. The uses
                // themselves come from a separate query by id.
                var customMetadata = this._customMetaDataManager.GetById(id, true);
                if (customMetadata == null)
                {
                    // HTTP Status 404 Not Found.
                    var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");
                    return this.NotFound(notFoundApiCollection); // Not Found
                }

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomValueUse>(this.HttpContext, this._customMetaDataManager.GetValueUses(id), null);
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata value uses", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_GetValueUses_RequestUri}', {CustomMetaDatas_GetValueUses_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Gets Custom MetaData by name.
        /// </summary>
        /// <param name="name">The name of the Custom MetaData that you would like to get.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CustomMetaData))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [HttpGet("GetByName/{name}")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
        public ActionResult<ApiCollection> GetCustomMetaDataByName(string name)
        {
            // The route name is passed to the manager as given, and a null result becomes 404.
            var result = this._customMetaDataManager.GetByName(name);
            if (result == null)
            {
                // HTTP Status 404 Not Found.
                var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata name '{name}' does not match with any of the existing Custom Metadata.");
                return this.NotFound(notFoundApiCollection); // Not Found
            }

            // Clear out Custom Values
            result = RemoveCustomValues(result);

            // Send object(s) back in Collection+JSON format.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, result, null);
            return this.Ok(apiCollection);
        }

        /// <summary>
        /// Deletes Custom MetaData that matches the specified Id.
        /// </summary>
        /// <param name="id">Custom MetaData Id in the format as specified in CustomMetaData.CustomMetaDataId.</param>
        /// <returns>Generic Api class as Collection+JSON class</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();
                // The item is loaded first because Delete takes the object rather than the id. The
                // fresh correlation id is passed with it.
                this._customMetaDataManager.Delete(this._customMetaDataManager.GetById(id), correlationId);

                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, $"{ActionStatus.Success}");
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Delete Custom Metadata", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Delete_RequestUri}', {CustomMetaDatas_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Restores a soft deleted Custom MetaData item.
        /// </summary>
        /// <param name="id">Custom MetaData Id in the format as specified in CustomMetaData.CustomMetaDataId.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();
                var deletedCustomMetaData = this._customMetaDataManager.GetById(id);
                // Restore likewise takes the loaded object rather than the id, along with its own
                // new correlation id.
                this._customMetaDataManager.Restore(deletedCustomMetaData, correlationId);

                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, $"{ActionStatus.Success}");
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Restore Custom Metadata", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Restore_RequestUri}', {CustomMetaDatas_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Applies a batch of bulk Tag actions to Custom Metadata items,
        /// in one POST call.
        /// </summary>
        /// <remarks>
        /// Example: `POST https://{{SERVERNAME}}/{{VIRTUAL_DIRECTORY_NAME}}/api/CustomMetaDatas/Tags/Batch`
        /// </remarks>
        /// <param name="request">The behalf of identifier and the batch of actions.</param>
        /// <returns>The result of the batch of actions.</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // The whole batch is handed to RunTagChangeBatchAsync, with the tag actions bound to
            // the Custom MetaData item type through the tag manager.
            return this.RunTagChangeBatchAsync(request, "Custom Metadata", this._logger,
                TagChangeActions.ForItemType(this._tagManager, ConfigItemTypes.CustomMetaData), "TagsBatch");
        }

        /// <summary>
        /// Soft deletes a batch of Custom Metadata items.
        /// </summary>
        /// <param name="request">The list of Custom MetaData identifiers.</param>
        /// <returns>One response per distinct identifier.</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [Route("Delete/Batch")]
        [HttpPost]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // For each id, RunBatch calls this lambda with a correlation id. The lambda loads the
            // field and deletes it in one step.
            return this.RunBatch(request, "Custom Metadata", this._logger, ActionStatus.Success,
                (id, correlationId) => this._customMetaDataManager.Delete(this._customMetaDataManager.GetById(id), correlationId),
                null, "DeleteBatch");
        }

        /// <summary>
        /// Restores a batch of soft deleted Custom Metadata items.
        /// </summary>
        /// <param name="request">The list of Custom MetaData identifiers.</param>
        /// <returns>One response per distinct identifier.</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [Route("Restore/Batch")]
        [HttpPost]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // For each id, the lambda loads the field and restores it with the correlation id that
            // RunBatch supplies.
            return this.RunBatch(request, "Custom Metadata", this._logger, ActionStatus.Success,
                (id, correlationId) => this._customMetaDataManager.Restore(this._customMetaDataManager.GetById(id), correlationId),
                null, "RestoreBatch");
        }

        /// <summary>
        /// Edits Custom MetaData for the specified Id.
        /// </summary>
        /// <param name="id">Custom MetaData Id in the format as specified in CustomMetaData.CustomMetaDataId.</param>
        /// <param name="data">CustomMetaData object to edit.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(CustomMetaData))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status409Conflict, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public ActionResult<ApiCollection> Edit(int id, CustomMetaData data)
        {
            try
            {
                // Check if id provided exist in the database.
                var currentCustomMetaData = this._customMetaDataManager.GetById(id);
                // The existing field is checked first so a missing id gets 404 before the body is
                // validated.
                if (currentCustomMetaData == null)
                {
                    // HTTP Status 404 Not Found.
                    var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");
                    return this.NotFound(notFoundApiCollection); // Not Found
                }

                // The route id overwrites any id in the body, so the save always targets the field
                // that was just found.
                data.CustomMetaDataId = id;
                var correlationId = SequentialGuid.NewSequentialGuid();
                // Errors from attribute validation come first. The name and data type checks add
                // to the same list, so a single 400 reports every problem together.
                var errors = ValidationHelper.ValidateItem<CustomMetaData>(data);

                // A missing values list becomes empty, so neither the decode loop nor the save
                // sees null.
                data.CustomValues ??= new List<CustomValue>();

                foreach (var x in data.CustomValues)
                {
                    // Only values marked as changed that carry Base64 text get decoded bytes. A
                    // changed value with null text keeps whatever File it already had.
                    if (x.FileChanged)
                    {
                        if (x.FileBase64 != null)
                        {
                            x.File = Convert.FromBase64String(x.FileBase64);
                        }
                    }
                }

                // Check name for better error feedback instead of SQL constraint exception!
                bool nameIsAvailable;
                // When the name is unchanged by the Compare extension, no availability lookup is
                // made. A changed name is checked against the stored names.
                if (Strings.Compare(currentCustomMetaData.Name, data.Name))
                    nameIsAvailable = true; // No name change, so name is available...
                else
                    nameIsAvailable = this._customMetaDataManager.IsNameAvailable(data.Name);

                if (!nameIsAvailable)
                    errors.Add(new Error() { Title = "Custom Metadata name", Message = "Custom Metadata name already in use on another Custom Metadata" });

                // The data type may change only while the field has no stored values. For example,
                // 3 stored values turn a type change into an error that reports finding 3 values.
                if (currentCustomMetaData.DataType != data.DataType)
                {
                    // The data type can not be changed while the Custom MetaData has values.
                    var count = this._customValueManager.CountByCustomMetaDataId(currentCustomMetaData.CustomMetaDataId.Value);
                    if (count > 0)
                    {
                        errors.Add(new Error() { Title = "Data type can not be changed", Message = $"Data Type can not be changed when values are added for the field, found {count} values" });
                    }
                }

                // Nothing is saved if any error was collected. All errors go out together in one
                // 400 response.
                if (errors.Count > 0)
                {
                    var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", errors);
                    return this.BadRequest(badRequestApiCollection);
                }

                try
                {
                    // Save returns the stored field, which replaces the loaded copy so the
                    // response reflects what was saved.
                    currentCustomMetaData = this._customMetaDataManager.Save(data, correlationId);
                }
                catch (CustomMetaDataInUseException exception)
                {
                    // A save blocked by existing usage becomes a 409 that lists the blockers,
                    // instead of reaching the general error path.
                    return this.Conflict(InUseApiCollection(exception));
                }

                // Clear out Custom Values
                currentCustomMetaData = RemoveCustomValues(currentCustomMetaData);

                // We have data to send back to the caller.
                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, currentCustomMetaData);
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Edit Custom Metadata", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Edit_RequestUri}', {CustomMetaDatas_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Builds the 409 Conflict describing why a Custom Metadata item can not be changed.
        /// </summary>
        /// <param name="exception">The blockers found.</param>
        /// <returns>A ApiCollection the controller can return.</returns>
        public static ApiCollection InUseApiCollection(CustomMetaDataInUseException exception)
        {
            // Each blocker becomes one Error with its title and message. The exception's own
            // message becomes the message of the whole collection.
            var errors = exception.Blockers.Select(b => new Error() { Title = b.Title, Message = b.Message }).ToList();

            return ApiCollectionHelper.GetApiCollection(409, exception.Message, errors);
        }

        /// <summary>
        /// Addes Custom MetaData.
        /// </summary>
        /// <param name="data">CustomMetaData object to add.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        /// <response code="201">Custom MetaData entry created</response>
        /// <response code="400">Error in Custom MetaData information</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Repository_C:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(CustomMetaData))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        public ActionResult<ApiCollection> Add(CustomMetaData data)
        {
            try
            {
                // Attribute validation errors and the name check are merged so a single 400 lists
                // every input problem.
                List<Error> errors = ValidationHelper.ValidateItem<CustomMetaData>(data);

                // Check name for better error feedback instead of SQL constraint exception!
                var nameIsAvailable = this._customMetaDataManager.IsNameAvailable(data.Name);
                if (!nameIsAvailable)
                    errors.Add(new Error() { Title = "Custom Metadata name", Message = "Custom Metadata name already in use on another Custom Metadata" });

                // Validation comes before any file decoding, so a rejected body is never decoded
                // or saved.
                if (errors.Count > 0)
                {
                    var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", errors);
                    return this.BadRequest(badRequestApiCollection);
                }

                // A null values list is replaced with an empty one before the decode loop and the
                // save.
                data.CustomValues ??= new List<CustomValue>();

                foreach (var x in data.CustomValues)
                {
                    // Only values flagged as changed and carrying Base64 text get their File bytes
                    // set from that text.
                    if (x.FileChanged)
                    {
                        if (x.FileBase64 != null)
                        {
                            x.File = Convert.FromBase64String(x.FileBase64);
                        }
                    }
                }

                var correlationId = SequentialGuid.NewSequentialGuid();
                // A new correlation id goes with the save. The returned field is what the response
                // is built from.
                CustomMetaData result = this._customMetaDataManager.Save(data, correlationId);

                // Clear out Custom Values
                result = RemoveCustomValues(result);

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, result);
                // Answers 201 Created, using the collection's Href as the location.
                return this.Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Add Custom Metadata", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_Add_RequestUri}', {CustomMetaDatas_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Maps each repository item type to the permission needed for it.
        /// </summary>
        private static readonly (PermissionObjectTypes PermissionObjectType, CustomMetaDataRepositoryTypes RepositoryType)[] RepositoryPermissionMap = new[]
        {
            (PermissionObjectTypes.Repository_Integrations, CustomMetaDataRepositoryTypes.Integrations),
            (PermissionObjectTypes.Repository_Services, CustomMetaDataRepositoryTypes.Services),
            (PermissionObjectTypes.Repository_MessageTypes, CustomMetaDataRepositoryTypes.MessageTypes),
            (PermissionObjectTypes.Repository_EndPoints, CustomMetaDataRepositoryTypes.EndPoints),
            (PermissionObjectTypes.Repository_Systems, CustomMetaDataRepositoryTypes.Systems),
            (PermissionObjectTypes.Repository_Contracts, CustomMetaDataRepositoryTypes.Contracts),
            (PermissionObjectTypes.Repository_Users, CustomMetaDataRepositoryTypes.Users),
            (PermissionObjectTypes.Repository_Articles, CustomMetaDataRepositoryTypes.Articles),
            (PermissionObjectTypes.Repository_BPMs, CustomMetaDataRepositoryTypes.BPMs),
            (PermissionObjectTypes.Repository_Domains, CustomMetaDataRepositoryTypes.Domains),
            (PermissionObjectTypes.Repository_Maps, CustomMetaDataRepositoryTypes.Maps),
            (PermissionObjectTypes.Repository_C4DiagramSets, CustomMetaDataRepositoryTypes.C4DiagramSets),
        };

        /// <summary>
        /// Checks that the request names exactly one repository item type, supported and permitted.
        /// </summary>
        /// <param name="repositoryType">The repository type from the request.</param>
        /// <returns>The failure response, or null if the request is a valid single repository item type.</returns>
        private ActionResult<ApiCollection> ValidateRepositoryItemRequest(CustomMetaDataRepositoryTypes repositoryType)
        {
            // Rejects Unknown and any value with more than one bit set. Clearing the lowest set
            // bit with n & (n - 1) leaves a nonzero result only for multi-bit values. For example,
            // 6 & 5 is 4, so it is rejected, while 4 & 3 is 0, so it is accepted.
            if (repositoryType == CustomMetaDataRepositoryTypes.None || ((int)repositoryType & ((int)repositoryType - 1)) != 0)
            {
                var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", [new Error { Title = "Repository type", Message = "Exactly one Custom Metadata repository type must be specified" }]);
                return this.BadRequest(badRequestApiCollection);
            }

            // Only repository item types are supported.
            var mapping = RepositoryPermissionMap.FirstOrDefault(entry => entry.RepositoryType == repositoryType);

            // FirstOrDefault yields a default tuple when no entry matches, so comparing its
            // repository type with the requested one detects a type the map does not cover.
            if (mapping.RepositoryType != repositoryType)
            {
                var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", [new Error { Title = "Repository type", Message = $"Custom Metadata is not supported for repository type '{repositoryType}'" }]);
                return this.BadRequest(badRequestApiCollection);
            }

            // Permissions are read only after the type is known to be a single mapped one, since
            // the check needs that mapping's permission object type.
            var permissions = this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser);

            // The user needs the permission of the repository type.
            if (!Permission.IsPermitted(permissions, mapping.PermissionObjectType))
            {
                // A missing permission for the type answers 401, not 403. Callers pass this
                // response straight back.
                var unauthorizedApiCollection = ApiCollectionHelper.GetApiCollection(401, "Unauthorized", [new Error { Title = "Unauthorized", Message = $"Missing permission for repository type '{repositoryType}'" }]);
                return this.Unauthorized(unauthorizedApiCollection);
            }

            // Null tells the callers to carry on with the request.
            return null;
        }

        /// <summary>
        /// The policy needed to edit Custom MetaData on items of the given repository type,
        /// limited to the repository the type belongs to.
        /// </summary>
        /// <param name="repositoryType">The repository item type.</param>
        /// <returns>The policy, or null for types without one.</returns>
        public static string RepositoryItemEditPolicy(CustomMetaDataRepositoryTypes repositoryType)
        {
            // Users is the only type whose policy is Administrator alone. Every other mapped type
            // also accepts modify permission on its own repository. Any type not listed gets null.
            switch (repositoryType)
            {
                case CustomMetaDataRepositoryTypes.Integrations: return "Administrator | Repository_M:Repository_Integrations";
                case CustomMetaDataRepositoryTypes.Services: return "Administrator | Repository_M:Repository_Services";
                case CustomMetaDataRepositoryTypes.MessageTypes: return "Administrator | Repository_M:Repository_MessageTypes";
                case CustomMetaDataRepositoryTypes.EndPoints: return "Administrator | Repository_M:Repository_EndPoints";
                case CustomMetaDataRepositoryTypes.Systems: return "Administrator | Repository_M:Repository_Systems";
                case CustomMetaDataRepositoryTypes.Contracts: return "Administrator | Repository_M:Repository_Contracts";
                case CustomMetaDataRepositoryTypes.Users: return "Administrator";
                case CustomMetaDataRepositoryTypes.Articles: return "Administrator | Repository_M:Repository_Articles";
                case CustomMetaDataRepositoryTypes.BPMs: return "Administrator | Repository_M:Repository_BPMs";
                case CustomMetaDataRepositoryTypes.Domains: return "Administrator | Repository_M:Repository_Domains";
                case CustomMetaDataRepositoryTypes.Maps: return "Administrator | Repository_M:Repository_Maps";
                case CustomMetaDataRepositoryTypes.C4DiagramSets: return "Administrator | Repository_M:Repository_C4DiagramSets";
                default: return null;
            }
        }

        /// <summary>
        /// Allows the call when the user is allowed to edit Custom MetaData on the item,
        /// otherwise hands back the 403 Forbidden response.
        /// </summary>
        /// <remarks>
        /// A repository type without an edit policy is always forbidden.
        /// </remarks>
        /// <param name="authorizationService">The authorization service.</param>
        /// <param name="user">The caller.</param>
        /// <param name="resource">The object being edited, for example the HTTP context.</param>
        /// <param name="repositoryType">The repository item type named by the request.</param>
        /// <returns>The 403 Forbidden response, or null if the call is allowed to go ahead.</returns>
        public static async Task<ActionResult<ApiCollection>> ForbidUnlessPermittedToEditItem(IAuthorizationService authorizationService, ClaimsPrincipal user, object resource, CustomMetaDataRepositoryTypes repositoryType)
        {
            var policy = RepositoryItemEditPolicy(repositoryType);

            // A null policy skips the authorization call entirely and falls through to the
            // forbidden response. Null is returned only when the named policy succeeds for this
            // user and resource.
            if (policy != null && (await authorizationService.AuthorizeAsync(user, resource, policy)).Succeeded)
            {
                return null;
            }

            var forbidden = new ObjectResult(ApiCollectionHelper.GetApiCollection(403, "Forbidden", [new Error { Title = "Forbidden", Message = $"You may not change {CustomMetaDataRepositoryTypePermissions.GetDisplayName(repositoryType)}, so you may not change their Custom Metadata" }]));
            // ObjectResult does not set a status on its own, so 403 is set here. The result then
            // converts implicitly to the ActionResult wrapper the callers return.
            forbidden.StatusCode = StatusCodes.Status403Forbidden;
            return forbidden;
        }

        /// <summary>
        /// Returns all Custom MetaData defined for the specified repository item.
        /// Use to query which Custom MetaData, and therefore which Custom Values, apply to an entity.
        /// Articles the caller may not see through their links are forbidden.
        /// </summary>
        /// <remarks>
        /// Example:
        /// `GET {Gallerel URL}/api/CustomMetaDatas/ForRepositoryItem/{repositoryType}/{id}`
        ///
        /// The repository type may be given by name or by number, for example:
        ///
        /// {Gallerel URL}/api/CustomMetaDatas/ForRepositoryItem/EndPoints/1
        ///
        /// Or:
        ///
        /// {Gallerel URL}/api/CustomMetaDatas/ForRepositoryItem/8/1
        ///
        /// </remarks>
        /// <param name="repositoryType">Custom MetaData repository item type, see <see cref="CustomMetaDataRepositoryTypes"/>.</param>
        /// <param name="id">Repository item id to query Custom MetaData for.</param>
        /// <param name="articleManager">Resolves which linked items the caller has no access to through an ArticleLink.</param>
        /// <param name="linkAccess">Resolves which article domains the caller may view.</param>
        /// <returns>A list of all Custom MetaData definitions that apply to the repository item.</returns>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("ForRepositoryItem/{repositoryType}/{id:int}")]
        [HttpGet]
        public ActionResult<ApiCollection> GetForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int id, [FromServices] ArticleManager articleManager = null, [FromServices] Gallerel.WebAPICore.Services.IArticleLinkReadAccess linkAccess = null)
        {
            try
            {
                // Rejects anything that is not one supported type the caller has permission for,
                // before any article or metadata lookup.
                var validationResult = this.ValidateRepositoryItemRequest(repositoryType);
                if (validationResult != null) return validationResult;

                // An Article the caller may not see yields no Custom MetaData at all.
                if (HiddenArticleIds(new[] { (repositoryType, id) }, articleManager, linkAccess).Contains(id))
                {
                    // The hidden set only ever holds Article ids, so for other repository types
                    // this check never matches and the call continues to the lookup.
                    return this.StatusCode(StatusCodes.Status403Forbidden, ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden, the Article is linked to something you are not allowed to see."));
                }

                // The definitions that apply to this type and id are returned as the manager gives
                // them, without passing through RemoveCustomValues.
                var customMetaDataFields = this._customMetaDataManager.GetCustomMetaDatasForRepositoryItem(repositoryType, id);

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, customMetaDataFields);
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Get Custom Metadata for Repository item", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_GetForRepositoryItem_RequestUri}', {CustomMetaDatas_GetForRepositoryItem_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Replaces the Custom MetaData of the repository item.
        /// Body is a JSON array of <see cref="CustomMetaData"/> objects.
        /// </summary>
        /// <remarks>
        /// Example:
        /// `PUT {Gallerel URL}/api/CustomMetaDatas/ForRepositoryItem/{repositoryType}/{id}`
        ///
        /// To remove all Custom MetaData use the empty array `[]`.
        /// </remarks>
        /// <param name="repositoryType">Custom MetaData repository item type, see <see cref="CustomMetaDataRepositoryTypes"/>.</param>
        /// <param name="id">Repository item id to set Custom MetaData for.</param>
        /// <param name="data">The Custom Metadata the item will have.</param>
        /// <returns>Custom Metadata fields saved on the repository item.</returns>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<CustomMetaData>))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("ForRepositoryItem/{repositoryType}/{id:int}")]
        [HttpPut]
        public async Task<ActionResult<ApiCollection>> EditForRepositoryItem(CustomMetaDataRepositoryTypes repositoryType, int id, List<CustomMetaData> data, [FromServices] Microsoft.AspNetCore.Authorization.IAuthorizationService authorizationService)
        {
            try
            {
                // Type validity and view permission are checked first. The stricter edit policy
                // for the type's repository comes next.
                var validationResult = this.ValidateRepositoryItemRequest(repositoryType);
                if (validationResult != null) return validationResult;

                // The HTTP context is passed as the resource to the authorization service. A
                // non-null result is the ready 403 response.
                var forbidden = await ForbidUnlessPermittedToEditItem(authorizationService, this.User, this.HttpContext, repositoryType);
                if (forbidden != null) return forbidden;

                // A missing body is treated like an empty array. It is then validated and saved as
                // an empty set of fields for the item.
                data ??= new List<CustomMetaData>();

                // Reject a body that is missing a Custom MetaData that is marked as required on this item,
                // or that carries a empty value for one.
                var validationErrors = new List<Error>();
                // Adds to the error list rather than throwing, by checking the body against the
                // required definitions for this repository type.
                ValidationHelper.ValidateRequiredCustomMetaDatas(this._customMetaDataManager, repositoryType, data, validationErrors);

                if (validationErrors.Count > 0)
                {
                    return this.BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationErrors));
                }

                // Decodes files across the values of every submitted field. Fields without a
                // values list contribute nothing.
                foreach (var customValue in data.SelectMany(cmd => cmd.CustomValues ?? new List<CustomValue>()))
                {
                    if (customValue.FileChanged && customValue.FileBase64 != null)
                    {
                        customValue.File = Convert.FromBase64String(customValue.FileBase64);
                    }
                }

                var correlationId = SequentialGuid.NewSequentialGuid();
                // The manager returns the fields as saved for this item, and those are sent back
                // in the response.
                var savedCustomMetaDataFields = this._customMetaDataManager.SaveCustomMetaDatasForRepositoryItem(repositoryType, id, data, correlationId);

                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(this.HttpContext, savedCustomMetaDataFields);
                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Edit Custom Metadata for Repository item", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_EditForRepositoryItem_RequestUri}', {CustomMetaDatas_EditForRepositoryItem_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Creates a new Custom Value for a Custom MetaData of type select, multi select, or checkbox.
        /// </summary>
        /// <remarks>
        /// Request URL Examples:
        ///
        /// `POST {Gallerel URL}/api/CustomMetaDatas/{Id}/CustomValues` with body:
        ///
        /// ```
        /// {
        ///     "Value": "New value id",
        ///     "Deleted":  false,
        ///     "Description":  null
        /// }
        /// ```
        /// </remarks>
        /// <param name="id">CustomMetaDataId to add Custom Value to, in the format as specified in CustomMetaData.CustomMetaDataId.</param>
        /// <param name="data">Custom Value to add.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        /// <response code="201">Created</response>
        /// <response code="400">Error in Custom Value</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="403">Forbidden</response>
        /// <response code="500">Internal Server Error</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(CustomValue))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/CustomValues")]
        [HttpPost]
        public ActionResult<ApiCollection> AddCustomValue(int id, CustomValue data)
        {
            try
            {
                var customMetaDataId = id;

                // Validate incoming object, like Required exist and name constraints!
                List<Error> errors = ValidationHelper.ValidateItem<CustomValue>(data);
                // Attribute validation fails fast here, before the field is loaded.
                if (errors.Count > 0)
                {
                    // HTTP Status 400 Bad Request.
                    var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", errors);
                    return this.BadRequest(badRequestApiCollection); // Bad Request. Input error(s) provided!
                }

                // Retrieve Custom MetaData, including deleted Custom Values.
                var result = this._customMetaDataManager.GetById(customMetaDataId, false, true);
                if (result == null)
                {
                    var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");
                    return this.NotFound(notFoundApiCollection); // Not Found
                }

                // Custom values allowed to be added on type select, multi select, and checkbox generally
                if (result.DataType != CustomMetaDataType.BooleanAsCheckBox &&
                    result.DataType != CustomMetaDataType.MultiSelectList &&
                    result.DataType != CustomMetaDataType.SelectList)
                {
                    // Only the checkbox, select and multi select types accept new values. Any
                    // other type stops here with 400.
                    var forbiddenApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest,
                        "Bad Request. Input error(s), You may only add Custom Values to Custom Metadatas with types Select, Multi Select, or CheckBox.");
                    return this.BadRequest(forbiddenApiCollection);
                }

                // Do we already have a Custom Value with this value?
                var existingCustomValue = result.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

                // If we have an existing Custom Value, mark it as undeleted and save it.
                if (existingCustomValue is { IsDeleted: true })
                {
                    // A soft-deleted match is revived instead of adding a second value with the
                    // same text. Matching uses ==, so it is exact and case-sensitive.
                    existingCustomValue.IsDeleted = false;
                    // The whole field is saved with a new correlation id. The revived value is
                    // then looked up again in the saved copy.
                    result = this._customMetaDataManager.Save(result, SequentialGuid.NewSequentialGuid());

                    existingCustomValue = result.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);
                }

                // An existing active match is returned as 201 without any save. For example,
                // posting the same value twice returns the same entry both times.
                if (existingCustomValue is not null)
                {
                    // Custom Value already exist, return as Success, 201 Created!
                    var okApiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, existingCustomValue);
                    return this.Created(okApiCollection.Collection.Href, okApiCollection);
                }

                // The decode happens only on the path that adds a new value, after reuse of an
                // existing value has been ruled out.
                if (data.FileChanged)
                {
                    if (data.FileBase64 != null)
                    {
                        data.File = Convert.FromBase64String(data.FileBase64);
                    }
                }

                // Add Custom Value to Custom Meta Data.
                result.CustomValues.Add(data);

                // Persist!
                var correlationId = SequentialGuid.NewSequentialGuid();
                // The field is saved with the new value appended, and the stored copy replaces the
                // loaded one.
                result = this._customMetaDataManager.Save(result, correlationId);

                // Looked up again by value in the saved copy, so the response carries the value as
                // the manager stored it.
                existingCustomValue = result.CustomValues.FirstOrDefault(cv => cv.Value == data.Value);

                // All good, return as Success, 201 Created!
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, existingCustomValue);
                return this.Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Add Custom Value", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_AddCustomValue_RequestUri}', {CustomMetaDatas_AddCustomValue_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Checks if the specified Custom MetaData name is available, that is not already used, for creating new Custom MetaData.
        /// Optionally checks if rename Custom MetaData item is available, that is not already used, for rename Custom MetaData.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <param name="id">Optional, the Custom MetaData id to rename, name compariosn will be done on the rest, not the specified Custom MetaData id.</param>
        /// <returns>Generic Api class as Collection+JSON class.</returns>
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomMetaDatas")]
        [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
        [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [HttpGet]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Null or empty names are rejected before any lookup.
                if (string.IsNullOrEmpty(name))
                {
                    // HTTP Status 400 Bad Request.
                    var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. No valid name specified.");
                    return this.BadRequest(badRequestApiCollection); // Bad Request
                }

                // Stays false unless the rename check sets it, so the general availability lookup
                // runs otherwise. For example, id 7 currently named Owner with the name owner
                // gives true without the lookup, because the comparison ignores case under the
                // current culture.
                var result = false;

                // Other name and id specified?
                if (id.HasValue)
                {
                    // Check if id provided exist in the database.
                    var currentCustomMetaData = this._customMetaDataManager.GetById(id.Value);
                    // An id that matches no field answers 404 rather than reporting availability.
                    if (currentCustomMetaData == null)
                    {
                        // HTTP Status 404 Not Found.
                        var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Metadata id '{id}' does not match with any of the existing Custom Metadata.");
                        return this.NotFound(notFoundApiCollection); // Not Found
                    }

                    // No edit of existing name? Skip check for existing name.
                    if (String.Compare(currentCustomMetaData.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        result = true;
                }

                // No rename of Custom MetaData? Check if new name...
                if (!result)
                    result = this._customMetaDataManager.IsNameAvailable(name);

                // We have data to send back to the caller.
                // Send object(s) back in Collection+JSON format.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

                return this.Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // In case of error we do not want to crash, so we return Internal Server Error (500).
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(MaxItemReferences, "Check if Custom Metadata name is available", ex);

                this._logger.LogError(ex, "Uri: '{CustomMetaDatas_IsNameAvailable_RequestUri}', {CustomMetaDatas_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return this.StatusCode(MaxItemReferences, errorApiCollection); // Internal Server Error, So we do not crash!
            }
        }

        /// <summary>
        /// Removes Custom Values from the specified Custom MetaData if they are not required for the specified Custom MetaData type...
        /// </summary>
        /// <param name="customMetaData">Custom Metadata object.</param>
        /// <returns>Custom Metadata, with manipulated Custom Values.</returns>
        private CustomMetaData RemoveCustomValues(CustomMetaData customMetaData)
        {
            // Changes the object passed in and returns that same object, so callers see the change
            // whether or not they use the return value. The select, multi select and checkbox
            // types keep every value, since those values are the choices.
            if (customMetaData.DataType == CustomMetaDataType.BooleanAsCheckBox || customMetaData.DataType == CustomMetaDataType.SelectList || customMetaData.DataType == CustomMetaDataType.MultiSelectList)
            {
                // Custom Metadata requires Custom Values.
                return customMetaData;
            }

            // The table layout type keeps exactly one value: the first whose Description equals
            // Default table layout, ignoring case.
            if (customMetaData.DataType == CustomMetaDataType.SpecialComparableTableLayout)
            {
                // This is a special case where we need to set a default Custom Value for the Custom MetaData.
                var defaultCustomValueList = customMetaData.CustomValues.FirstOrDefault(cv => string.Compare(cv.Description, "Default table layout", true) == 0);
                if (defaultCustomValueList == null)
                {
                    // When no such value exists, a new one is made with that description and a
                    // table of one column named Column and no data rows. It is not saved here.
                    defaultCustomValueList = new CustomValue() { Description = "Default table layout", Value = "{ Columns: [{ Name: \"Column\" }], Data: [] }" };
                }

                // The list is replaced rather than filtered, so every other value is dropped from
                // the response object.
                customMetaData.CustomValues = new List<CustomValue>() { defaultCustomValueList };
            }
            else
            {
                // No custom values on the way "out".
                customMetaData.CustomValues = new List<CustomValue>();
            }

            // Return "cleaned" custom MetaData.
            return customMetaData;
        }
    }
}
