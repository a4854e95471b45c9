/*
 * Serves BPM definitions over HTTP as Collection+Json. Reads go through BPMManager, and custom
 * metadata and log views are attached from their own managers. List results are cached for ten
 * seconds under keys that begin with ListCacheKey, in a CachingService wrapped around the cache
 * that CacheManager returns for the config database connection string. Every write takes a fresh
 * sequential correlation id and passes it to the manager call. Add and Duplicate each gather their
 * validation, name-clash and licence-limit errors into one list and return them together in a
 * single 400. Every action except Delete catches exceptions, logs them with the request URI and
 * returns a 500 error collection.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// The route resolves to "api/BPMs". The class implements IListCacheOwner by exposing its cache
    /// and the key prefix that every List entry uses.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class BPMsController : ControllerBase, IListCacheOwner
    {
        private readonly Microsoft.Extensions.Logging.ILogger<BPMsController> _logger;
        private readonly BPMManager _bpmManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly LogViewManager _logViewManager;
        private readonly UserService _userService;
        /// <summary>
        /// A new CachingService wrapper is made for each controller instance. List entries are
        /// shared between requests only as far as the underlying cache from CacheManager is shared.
        /// </summary>
        private readonly IAppCache _cache;
        private readonly TagManager _tagManager;

        /// <summary>
        /// Matches the "BPMs" segment that the [controller] token produces from the class name.
        /// </summary>
        internal static string RoutePrefix = "BPMs";

        /// <summary>
        /// This is the same instance that List reads and fills, so a holder of this property
        /// reaches the cached list entries.
        /// </summary>
        public IAppCache ListCache => _cache;
        /// <summary>
        /// Every List entry key is this prefix followed by the parameter string built in List, so
        /// the prefix identifies all list entries.
        /// </summary>
        public string ListCacheKey => "BPMs_List_";

        public BPMsController(
            Microsoft.Extensions.Logging.ILogger<BPMsController> logger,
            Microsoft.Extensions.Options.IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot,
            BPMManager bpmManager,
            CustomMetaDataManager customMetaDataManager,
            CustomMetaDataService customMetaDataService,
            LogViewManager logViewManager,
            UserService userService,
            TagManager tagManager)
        {
            _tagManager = tagManager;
            _logger = logger;
            // The cache is chosen by the config database connection string from the current
            // options snapshot.
            _cache = new CachingService(CacheManager.Instance.GetCache(connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString));
            _bpmManager = bpmManager;
            _customMetaDataManager = customMetaDataManager;
            _customMetaDataService = customMetaDataService;
            _logViewManager = logViewManager;
            _userService = userService;
        }

        /// <summary>
        /// Gets all BPMs
        /// </summary>
        /// <returns>All BPMs as Collection+Json or error as Collection+Json</returns>
        [Route("")]
        [ProducesResponseType(typeof(IEnumerable<BPM>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string domainIds = null, string serviceIds = null, bool includeCustomFields = false, bool includeFiles = false, string customMetaDataFiltersJson = null, string orderBy = null, int? logViewId = null, string tagIds = null)
        {
            try
            {
                // Tag and service id lists are passed on exactly as the helper returns them. Only
                // the domain list is replaced when null.
                List<int> tagIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);
                List<int> domainIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(domainIds);
                List<int> serviceIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(serviceIds);

                // A null domain list becomes an empty list, so the managers always receive a list
                // for domains.
                if (domainIdsList == null)
                {
                    domainIdsList = new List<int>();
                }

                // A log view id of 0 means no log view filter. For example, logViewId=0 gives null
                // and logViewId=7 gives 7, while null stays null.
                int? offeredInLogViewId = logViewId != 0 ? logViewId : null;

                // The key joins every query parameter with underscores, using the raw strings for
                // the id lists. Different spellings of the same set, such as "1,2" and "2,1",
                // therefore get separate entries. With all defaults the key is
                // "_25_1____False_False____", because null and empty values add nothing between
                // the separators.
                string cacheKey = $"{includeDeleted}" + "_" + $"{numberOfItems}" + "_" + $"{page}" + "_" + domainIds + "_" + serviceIds + "_" + $"{filter}" + "_" + $"{includeCustomFields}" + "_" + $"{includeFiles}" + "_" + $"{orderBy}" + "_" + $"{customMetaDataFiltersJson}" + "_" + $"{offeredInLogViewId}" + "_" + $"{tagIds}";

                // The factory runs only when no entry exists for the full key. Its result is a
                // tuple of the collection and the extra headers, kept with an absolute expiry ten
                // seconds after it is added. The item and collection hrefs are built from the
                // HttpContext of the request that filled the entry.
                var result = _cache.GetOrAdd(this.ListCacheKey + cacheKey, () =>
                {
                    // We are not looking at authorization to read BPM Items.

                    var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                    var bPMs = new List<BPM>();

                    int totalNumberOfBPMs = 0;
                    int numberOfPossibleBPMsToDisplay = 0;
                    // Both null and false become false, so deleted BPMs are included only when the
                    // caller explicitly asks for them.
                    var includeDeletedValue = includeDeleted != null && includeDeleted.Value ? true : false;

                    // The filtered total drives three things: the pagination check, the Pagination
                    // block and the shortcut in UnfilteredCount.
                    totalNumberOfBPMs = _bpmManager.CountAll(
                        includeDeletedValue,
                        filter,
                        domainIdsList,
                        serviceIdsList,
                        customMetaDataFilters,
                        offeredInLogViewId,
                        tagIdsList);

                    // When no filter is active, this returns the total just computed. Otherwise it
                    // runs a second count that ignores the filters.
                    numberOfPossibleBPMsToDisplay = tagIdsList != null && tagIdsList.Count > 0
                        ? _bpmManager.CountAll(includeDeletedValue, "", null, null, null, null, null)
                        : UnfilteredCount(
                        includeDeletedValue,
                        filter,
                        domainIdsList,
                        serviceIdsList,
                        customMetaDataFilters,
                        offeredInLogViewId,
                        totalNumberOfBPMs
                        );

                    // If the helper rejects this total, page size and page combination, the item
                    // list stays empty while Pagination still reports the filtered total.
                    if (Gallerel.WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totalNumberOfBPMs, numberOfItems, page))
                    {
                        // Fetches only the requested page, using the same filters as the count
                        // plus ordering.
                        bPMs = _bpmManager.GetAll(
                            includeDeletedValue,
                            numberOfItems,
                            page,
                            filter,
                            domainIdsList,
                            serviceIdsList,
                            customMetaDataFilters,
                            orderBy,
                            offeredInLogViewId,
                            tagIdsList);
                    }

                    // Each BPM is wrapped as an Item whose href comes from GetHrefForItem. The
                    // collection href is the current request URI.
                    var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection()
                    {
                        Items = bPMs.Select(i => new Libraries.Models.Generic.Api.Collection_Json.Item
                        {
                            Data = i,
                            Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext)
                        }).ToList(),
                        Href = this.HttpContext.GetRequestUri(),
                        Pagination = new Libraries.Models.Generic.Api.Collection_Json.Pagination(totalNumberOfBPMs, page, numberOfItems)
                    };

                    // The header lets a client compare the filtered total with the overall count.
                    // For example, filter "ord" matching 3 of 40 BPMs gives a total of 3 and a
                    // header value of 40.
                    var extraHeaders = new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", numberOfPossibleBPMsToDisplay.ToString() } };

                    return (collection, extraHeaders);
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // On a cache hit these are the same objects stored by the earlier request, so the
                // collection and headers must not be changed here.
                var collectionResult = result.Item1;
                var extraHeadersResult = result.Item2;

                // The helper builds the response from the collection and adds the extra header
                // values.
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection response = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collectionResult, extraHeadersResult);
                return Ok(response);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not get BPMs", ex);
                // The log template uses named placeholders, so the URI and message are kept as
                // separate structured properties.
                _logger.LogError(ex, "Uri: '{BPMs_List_RequestUri}', {BPMs_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Gets a BPM by id
        /// </summary>
        /// <param name="id">The id of the BPM</param>
        /// <returns>A BPM as Collection+Json or error as Collection+Json</returns>
        [Route("{id:int}")]
        [ActionName("GetById")]
        [ProducesResponseType(typeof(BPM), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // GetById returns null for an unknown id, and that case becomes a 404 below.
                BPM bpm = _bpmManager.GetById(id);

                switch (bpm)
                {
                    case null:
                        ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.", null);
                        return NotFound(result404);
                }

                // Custom metadata is loaded separately and attached before returning. This relies
                // on a found BPM having a BPMId.
                bpm.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByBPMId(bpm.BPMId.Value);
                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpm);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not get BPM by id", ex);
                _logger.LogError(ex, "Uri: '{BPMs_GetById_RequestUri}', {BPMs_GetById_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Gets a BPM by name
        /// </summary>
        /// <param name="name">The name of the BPM</param>
        /// <returns>A BPM as Collection+Json or error as Collection+Json</returns>
        [ProducesResponseType(typeof(BPM), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet]
        [Route("GetByName/{name}")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            try
            {
                // Unlike Get, no custom metadata is attached to the result.
                var bpm = _bpmManager.GetByName(name, false);

                if (bpm == null)
                {
                    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM name '{name}' does not match with any of the existing BPMs.", null);
                    return NotFound(result404);
                }

                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpm);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not get BPM by Name", ex);
                _logger.LogError(ex, "Uri: '{BPMs_GetByName_RequestUri}', {BPMs_GetByName_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Adds a BPM
        /// </summary>
        /// <param name="data">The added BPMs</param>
        /// <returns>The added BPM as Collection+Json or error as Collection+Json</returns>
        [Route("")]
        [ActionName("Add")]
        [ProducesResponseType(typeof(BPM), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_C:Repository_BPMs")]
        public ActionResult<ApiCollection> Add(BPM data, [FromServices] ProductKeyService productKeyService)
        {
            try
            {
                // ValidateItem returns a list of errors that the name and limit checks append to.
                // This way a client sees every problem in one 400.
                var inputErrorResult = ValidationHelper.ValidateItem(data);
                if (!_bpmManager.IsNameAvailable(data.Name))
                {
                    inputErrorResult.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });

                }

                // The limit check also runs for a request that already failed validation, so the
                // licence error is reported alongside the others.
                AddLimitError(inputErrorResult, productKeyService);

                if (inputErrorResult.Count > 0)
                {
                    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection resultInputError = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", inputErrorResult);
                    return BadRequest(resultInputError);
                }

                // Each write gets its own sequential id, which is handed to Save.
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The returned entity is used from here on, because its BPMId is the one Save
                // assigned and the metadata lookup below needs it.
                var bpm = _bpmManager.Save(data, correlationId);
                bpm.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByBPMId(bpm.BPMId.Value);
                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpm);

                // The Location header is the href of the collection built around the saved BPM.
                return Created(result.Collection.Href, result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not add the BPM", ex);
                _logger.LogError(ex, "Uri: '{BPMs_Add_RequestUri}', {BPMs_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }


        /// <summary>
        /// Reason for limit
        /// </summary>
        /// <returns></returns>
        private string LimitReachedMessage(ProductKeyService productKeyService)
        {
            // A missing limit means no licence cap, so null is returned and nothing is added to
            // the errors.
            var limit = productKeyService.GetLimit("BPM");

            if (!limit.HasValue) return null;
            int limitValue = limit.Value;

            // The count includes deleted BPMs and applies no filters, so soft-deleted BPMs still
            // use up the licence. For example, with a limit of 10, a count of 9 returns null, and
            // a count of 10 or more returns the message.
            int countBPMs = _bpmManager.CountAll(true, "", null, null, null, null, null);

            if (countBPMs < limitValue) return null;
            return $"The BPM limit has been reached: the license allows {limitValue} BPMs.";
        }

        /// <summary>
        /// Check and add limit errors
        /// </summary>
        /// <param name="inputErrors">The errors already found</param>
        private void AddLimitError(List<Error> inputErrors, ProductKeyService productKeyService)
        {
            // The limit message is appended only when one was produced, so callers simply check
            // the error count afterwards.
            string limitMessage = LimitReachedMessage(productKeyService);
            if (limitMessage != null)
            {
                inputErrors.Add(new Error() { Title = "BPM Limit", Message = limitMessage });
            }
        }

        /// <summary>
        /// Duplicates a BPM
        /// </summary>
        /// <param name="id">The BPM id of the BPM</param>
        /// <param name="data">The new name</param>
        /// <returns>The added BPM as Collection+Json or error as Collection+Json</returns>
        [Route("{id:int}/Duplicate")]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_C:Repository_BPMs")]
        public ActionResult<ApiCollection> Duplicate(int id, Gallerel.WebAPICore.Models.ItemName data, [FromServices] ProductKeyService productKeyService)
        {
            try
            {
                // Only the new name is validated here. The rest of the copy comes from the source
                // BPM.
                var inputErrorResult = ValidationHelper.ValidateItem(data);
                if (!_bpmManager.IsNameAvailable(data.Name))
                {
                    inputErrorResult.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });

                }

                AddLimitError(inputErrorResult, productKeyService);

                if (inputErrorResult.Count > 0)
                {
                    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection resultInputError = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", inputErrorResult);
                    return BadRequest(resultInputError);
                }

                // A JSON round trip makes a separate copy, so changing the name and id does not
                // touch the object GetById returned. An unknown id gives null here and a 404.
                BPM bpm = Newtonsoft.Json.JsonConvert.DeserializeObject<BPM>(Newtonsoft.Json.JsonConvert.SerializeObject(_bpmManager.GetById(id)));
                if (bpm == null)
                {
                    ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.", null);
                    return NotFound(result404);
                }
                // The name was already checked for availability above. The copy keeps every other
                // serialised field of the source.
                bpm.Name = data.Name;
                bpm.BPMId = null;

                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // Unlike Add and Edit, the saved copy is returned without reloading its custom
                // metadata.
                bpm = _bpmManager.Save(bpm, correlationId);
                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpm);

                return Created(result.Collection.Href, result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not duplicate the BPM", ex);
                _logger.LogError(ex, "Uri: '{BPMs_Duplicate_RequestUri}', {BPMs_Duplicate_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Edit a BPM
        /// </summary>
        /// <param name="id">The id to edit</param>
        /// <param name="data">The edited BPM</param>
        /// <returns>The edited BPM as Collection+Json or error as Collection+Json</returns>
        [Route("{id:int}")]
        [ProducesResponseType(typeof(BPM), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public ActionResult<ApiCollection> Edit(int id, BPM data)
        {
            try
            {
                // The stored BPM is loaded both for the 404 check and to compare its current name
                // with the submitted one.
                var bpm = _bpmManager.GetById(id);
                switch (bpm)
                {
                    case null:
                        ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.", null);
                        return NotFound(result404);
                }

                // Avoid json error "BPMId is locked"
                data.BPMId = id;

                var inputErrorResult = ValidationHelper.ValidateItem(data);

                // Errors for missing required custom metadata go into the same list as the item
                // validation errors.
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, inputErrorResult);

                // Name availability is checked only when Strings.Compare finds the stored and
                // submitted names different. Keeping a BPM's own name therefore never counts as a
                // clash.
                if (!Strings.Compare(bpm.Name, data.Name, true))
                {
                    if (!_bpmManager.IsNameAvailable(data.Name))
                    {
                        inputErrorResult.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });

                    }
                }

                if (inputErrorResult.Count > 0)
                {
                    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection resultInputError = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", inputErrorResult);
                    return BadRequest(resultInputError);
                }

                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The submitted body is what gets saved, not the loaded entity. The loaded one was
                // used only for the checks above.
                bpm = _bpmManager.Save(data, correlationId);
                // Custom metadata is reloaded after saving, so the response shows the stored
                // values.
                bpm.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByBPMId(bpm.BPMId.Value);
                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpm);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not edit the BPM", ex);
                _logger.LogError(ex, "Uri: '{BPMs_Edit_RequestUri}', {BPMs_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Restore a BPM
        /// </summary>
        /// <param name="id">The id to restore</param>
        /// <returns>OK as Collection+Json or error as Collection+Json</returns>
        [Route("{id:int}/Restore")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                // No existence check runs first. Whatever Restore does with an unknown id decides
                // the outcome, and an exception becomes a 500.
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                _bpmManager.Restore(id, correlationId);
                // The response body is only the status name "restored", not the BPM itself.
                var result = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.restored.ToString());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not restore BPM", ex);
                _logger.LogError(ex, "Uri: '{BPMs_Restore_RequestUri}', {BPMs_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Add or remove a tag on multiple BPM by id.
        /// </summary>
        [Route("Tags/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // The task from the shared batch helper is returned directly. Tag changes are bound to
            // the BPM config item type through TagChangeActions.
            return this.RunTagChangeBatchAsync(request, "BPM", _logger, TagChangeActions.ForItemType(_tagManager, Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.BPM), "TagsBatch");
        }

        /// <summary>
        /// Delete multiple BPM by id (soft delete).
        /// </summary>
        /// <param name="request">Wrapper containing the BPM ids to delete.</param>
        /// <returns>Affected ids as Collection+Json or error as Collection+Json.</returns>
        [Route("Delete/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // The shared batch helper calls this delegate once per requested id, passing the id
            // and a correlation id to the manager's soft delete.
            return this.RunBatch(request, "BPM", _logger, ActionStatus.deleted, (id, correlationId) => _bpmManager.Delete(id, correlationId), null, "DeleteBatch");
        }

        /// <summary>
        /// Restore multiple BPM by id.
        /// </summary>
        /// <param name="request">Wrapper containing the BPM ids to restore.</param>
        /// <returns>Affected ids as Collection+Json or error as Collection+Json.</returns>
        [Route("Restore/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // Same batch flow as DeleteBatch, except each id is passed to Restore and the status
            // reported is "restored".
            return this.RunBatch(request, "BPM", _logger, ActionStatus.restored, (id, correlationId) => _bpmManager.Restore(id, correlationId), null, "RestoreBatch");
        }

        /// <summary>
        /// Deletes a BPM (soft delete, not permanent deletion)
        /// </summary>
        /// <param name="id">Id of the BPM to delete</param>
        /// <returns>OK as Collection+Json or error as Collection+Json</returns>
        [Route("{id:int}")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // After the manager call returns, the response always reports "deleted", whatever the
            // manager did with the id.
            Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();
            _bpmManager.Delete(id, correlationId);
            var result = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.deleted.ToString());
            return Ok(result);
        }

        /// <summary>
        /// Checks if a BPM name or id is available
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="id">Optional id - is used with edit. To be able to check if the current BPM Item is the only item with the name</param>
        /// <returns></returns>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName(nameof(IsNameAvailable))]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected before any lookup.
                if (string.IsNullOrEmpty(name))
                {
                    Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection result400 = ApiCollectionHelper.GetApiCollection(400, "Missing parameter 'name'", null);
                    return BadRequest(result400);
                }

                bool isAvailable;

                // With an id, the BPM's own current name counts as available. For example, if BPM
                // 5 is named "Orders", checking "Orders" for id 5 returns true without asking the
                // manager, while "Invoices" is decided by the manager.
                if (id != null)
                {
                    // An unknown id gives null and a 404.
                    var bpm = _bpmManager.GetById(id.Value);
                    if (bpm == null)
                    {
                        ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.", null);
                        return NotFound(result404);
                    }

                    isAvailable = Strings.Compare(bpm.Name, name, true) || _bpmManager.IsNameAvailable(name);
                }
                else
                {
                    isAvailable = _bpmManager.IsNameAvailable(name);
                }

                // The body carries the bare boolean result.
                var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, "Could not perform the unique check by BPM name", ex);
                _logger.LogError(ex, "Uri: '{BPMs_IsNameAvailable_RequestUri}', {BPMs_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Checks how many BPMs there really exists in the database. As opposed to the filtered version, this will return all BPMs, even if they do not match the filter.
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private int UnfilteredCount(bool includeDeleted, string filter, List<int> domainIdsList, List<int> serviceIdsList, List<CustomMetaDataFilter> customMetaDataFilters, int? logViewId, int totalNumberOfBPMs)
        {
            // With no text, domain, service, metadata or log view filter, the filtered total is
            // already the full count, so the second query is skipped.
            if (string.IsNullOrEmpty(filter) && (domainIdsList == null || domainIdsList.Count == 0) && (serviceIdsList == null || serviceIdsList.Count == 0) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0) && logViewId == null)
            {
                return totalNumberOfBPMs;
            }

            // Only the includeDeleted flag is carried over, so this counts every BPM in the same
            // deleted scope.
            var totaluNfilteredNumberOfBPMs = _bpmManager.CountAll(includeDeleted, "", null, null, null, null, null);
            return totaluNfilteredNumberOfBPMs;
        }

        /// <summary>
        /// Gets custom meta data for BPMs
        /// </summary>
        /// <returns>Custom meta data as Collection+Json or error as Collection+Json</returns>
        [ProducesResponseType(typeof(CustomMetaData), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [ActionName(nameof(CustomMetaDatas))]
        [Route("CustomMetaDatas")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Returns the custom metadata definitions for the BPM repository type, not values
                // attached to any BPM.
                var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.BPMs);
                // Pagination uses -1 for both page and page size alongside the count, because the
                // whole list is returned at once.
                var result = ApiCollectionHelper.GetOkApiCollection<CustomMetaData>(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, $"Could not load Custom Meta Datas", ex);
                _logger.LogError(ex, "Uri: '{BPMs_CustomMetaDatas_RequestUri}', {BPMs_CustomMetaDatas_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// The action named GetByServiceIds answers the "GetByBPMIds" route. It returns the light
        /// form of the BPMs whose ids are given in the query string, optionally including deleted
        /// ones, as one page that holds them all.
        /// </summary>
        [Route("GetByBPMIds")]
        [ActionName("GetByBPMIds")]
        [ProducesResponseType(typeof(IEnumerable<BPM>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> GetByServiceIds([FromQuery] List<int> bpmIds, bool includeDeleted = false)
        {
            try
            {
                // Page and page size below are both set to the result count, so a client reads the
                // whole set as a single page.
                List<BPM> bpms = _bpmManager.GetLightByBPMIds(bpmIds, includeDeleted);

                var result = ApiCollectionHelper.GetOkApiCollection<BPM>(HttpContext, bpms, new Pagination(bpms.Count(), 1, bpms.Count()));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, "Could not get BPMs", ex);
                _logger.LogError(ex, "Uri: '{BPMsController_GetByBPMIds_RequestUri}', {BPMsController_GetByBPMIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }

        [ProducesResponseType(typeof(IEnumerable<LogView>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ActionName(nameof(LogViews))]
        [Route("{id:int}/LogViews")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
        public ActionResult<ApiCollection> LogViews(int id)
        {
            try
            {
                // The BPM is loaded first so that an unknown id returns 404 before any log view
                // lookup.
                var bpm = _bpmManager.GetById(id);

                switch (bpm)
                {
                    case null:
                        ApiCollection result404 = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.", null);
                        return NotFound(result404);
                }

                // Administrators get the light list of all active log views. Other users get the
                // light log views linked to their roles, taken from the current user.
                var currentUsersLogViews = _userService.CurrentUserIsAdministrator() ? _logViewManager.GetAllLightActive(-1, -1, "", null, null, false).ToList() : _logViewManager.GetLogViewsLightByRoles(_userService.GetCurrentUser().Roles.ToList());

                // Only search those LogViews the current User have access to
                var searcheableLogViews = BPMManager.ResolveSearchableLogViews(bpm.LogViews, currentUsersLogViews);

                // Pagination describes one page holding every log view that is both linked to the
                // BPM and available to the current user.
                var result = ApiCollectionHelper.GetOkApiCollection<LogView>(HttpContext, searcheableLogViews, new Pagination(searcheableLogViews.Count, 1, searcheableLogViews.Count));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection errorResponse = ApiCollectionHelper.GetApiCollection(500, "Could not get the Log Views of the BPM", ex);
                _logger.LogError(ex, "Uri: '{BPMsController_LogViews_RequestUri}', {BPMsController_LogViews_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());
                return StatusCode(500, errorResponse);
            }
        }
    }
}
