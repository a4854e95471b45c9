using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.ProductKeysCore;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using LazyCache;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Controller to get information about BPMs, used both in RestAPI and MVC web site/area
	/// </summary>
	[ApiController]
	[Route("api/BPMs")]
	public partial class BPMsController : ControllerBase
	{
		/// <summary>
		/// The controller is split into partial files, and the custom metadata and log view actions
		/// use these same injected services.
		/// </summary>
		private readonly ILogger<BPMsController> _logger;
		private readonly BPMManager _bpmManager;
		private readonly CustomMetaDataManager _customMetaDataManager;
		private readonly CustomMetaDataService _customMetaDataService;
		private readonly LogViewManager _logViewManager;
		private readonly UserService _userService;
		private readonly IAppCache _cache;

		internal static string RoutePrefix = "BPMs";

		/// <summary>
		/// Injection of BPMsController
		/// </summary>
		public BPMsController(ILogger<BPMsController> logger, IAppCache cache, BPMManager bpmManager, CustomMetaDataManager customMetaDataManager, CustomMetaDataService customMetaDataService, LogViewManager logViewManager, UserService userService)
		{
			this._logger = logger;
			this._cache = cache;
			this._bpmManager = bpmManager;
			this._customMetaDataManager = customMetaDataManager;
			this._customMetaDataService = customMetaDataService;
			this._logViewManager = logViewManager;
			this._userService = userService;
		}

		/// <summary>
		/// Gets a List of BPM domains
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="includeDeleted">Indicates whether deleted items should be included in the response.</param>
		/// <param name="numberOfItems">The number of items to include in each collection response page.</param>
		/// <param name="page">Determines which page should be returned as a collection.</param>
		/// <param name="filter">Indicates the items to be included based on the text search filter.</param>
		/// <param name="domainIds">Indicates the FilterDomains to be included based on the selection filter.</param>
		/// <param name="serviceIds">Indicates the FilterServices to be included based on the selection filter.</param>
		/// <param name="includeCustomFields">Include custom fields in the response items (logView should be set).</param>
		/// <param name="includeFiles">Include files in the response items (logView should be set).</param>
		/// <param name="customMetaDataFiltersJson">Optional list of query string filter values to filter on Custom MetaData.</param>
		/// <param name="orderBy">Optional sort order. Available orders are Default, NameAscending (default), NameDescending, CustomMetaDataNameAscending, CustomMetaDataNameDescending, ObjectTypeNameAscending, ObjectTypeNameDescending, SourcePathNameAscending, and SourcePathNameDescending.</param>
		/// <param name="logViewId">Optional LogView id to scope a BPM search. BPM with offeredInLogView set to this LogView will exclusively be listed.</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<BPM>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> List(
			bool? includeDeleted = null,
			int numberOfItems = 25,
			int page = 1,
			string filter = "",
			string? domainIds = null,
			string? serviceIds = null,
			bool includeCustomFields = false,
			bool includeFiles = false,
			string? customMetaDataFiltersJson = null,
			string? orderBy = null,
			int? logViewId = null
		)
		{
			try
			{
				var domainIdsList = Other.GetIntListFromString(domainIds);
				var serviceIdsList = Other.GetIntListFromString(serviceIds);

				// Only the domain list is normalised here. serviceIdsList may still be null, and
				// UnfilteredCount treats null and empty alike.
				if (domainIdsList == null)
				{
					domainIdsList = new List<int>();
				}

				// A logViewId of 0 is treated the same as no log view. So ?logViewId=0 and an
				// omitted value both list BPMs without log view scoping, and they share a cache
				// key.
				var offeredInLogViewId = logViewId == 0 ? null : logViewId;

				var listCacheKey = $"BPMs_List_{includeDeleted}_{numberOfItems}_{page}_{domainIds}_{serviceIds}_{filter}_{includeCustomFields}_{includeFiles}_{orderBy}_{customMetaDataFiltersJson}_{offeredInLogViewId}";

				// Results are cached for 10 seconds under a key built from every query argument,
				// so an add, edit, delete or restore may not show in this list until the entry
				// expires. The key holds the raw domainIds and serviceIds strings, so "1,2" and
				// "2,1" are cached separately although they select the same items. Nothing about
				// the caller is in the key, so requests with equal arguments inside the window
				// share one entry.
				var (collection, headers) = this._cache.GetOrAdd(listCacheKey, () =>
				{
					var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

					IEnumerable<BPM> BPMs = new List<BPM>();
					int numberOfItemsAfterFilter = 0;
					int numberOfItemsBeforeFilter = 0;

					// An omitted includeDeleted counts as false.
					var includeDeletedFilter = includeDeleted != null && includeDeleted.Value;

					// The filtered count feeds both the paging check and the Pagination block, so
					// it is taken before the page is fetched.
					numberOfItemsAfterFilter = this._bpmManager.CountAll(includeDeletedFilter, filter, domainIdsList, serviceIdsList, customMetaDataFilters, offeredInLogViewId);
					// Example: 40 BPMs exist and the text filter matches 5. Pagination then
					// reports 5, and the X-Unfiltered-Number-Of-Items header reports 40.
					numberOfItemsBeforeFilter = UnfilteredCount(includeDeletedFilter, filter, domainIdsList, serviceIdsList, customMetaDataFilters, offeredInLogViewId, numberOfItemsAfterFilter);

					// When the helper rejects the paging values, Items stays empty while
					// Pagination still reports the filtered total, so the caller gets a 200 and no
					// error.
					if (ValidationHelper.ValidPaginationGetAll(numberOfItemsAfterFilter, numberOfItems, page))
					{
						BPMs = this._bpmManager.GetAll(includeDeletedFilter, numberOfItems, page, filter, domainIdsList, serviceIdsList, customMetaDataFilters, orderBy, offeredInLogViewId);
					}

					// Item and collection hrefs are computed inside the cache factory, so they are
					// taken from the request that filled the cache entry.
					var collection = new Collection
					{
						Items = BPMs.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext) }).ToList(),
						Href = HttpContext.GetRequestUri(),
						Pagination = new Pagination(numberOfItemsAfterFilter, page, numberOfItems)
					};

					// The header is cached together with the collection, so cached and fresh
					// responses carry the same unfiltered count.
					return (collection, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", numberOfItemsBeforeFilter.ToString() } });
				}, DateTimeOffset.UtcNow.AddSeconds(10));

				var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get BPMs", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_List_RequestUri}', {BPMs_List_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Gets a specific BPM domain. 
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM domain id</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(BPM))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[ActionName("GetById")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> Get(int id)
		{
			try
			{
				var BPM = this._bpmManager.GetById(id);

				if (BPM == null)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.");

					return NotFound(errorCollection);
				}

				// Custom metadata is loaded separately and attached before the item is returned.
				BPM.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByBPMId(BPM.BPMId!.Value);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, BPM);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get BPM by id", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_GetById_RequestUri}', {BPMs_GetById_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Gets a specific BPM domain by its name, but only non-deleted items. 
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="name">The BPM domain name</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(BPM))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpGet("GetByName/{name}")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			try
			{
				// Unlike GetById, this action attaches no custom metadata to the result.
				var BPM = this._bpmManager.GetByName(name, false);

				if (BPM == null)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM name '{name}' does not match with any of the existing BPMs.");

					return NotFound(errorCollection);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, BPM);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get BPM by Name", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_GetByName_RequestUri}', {BPMs_GetByName_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Adds a BPM object
		/// </summary>
		/// <remarks>
		/// 
		/// Only out-of-the-box BPM information or custome MetaData can be added
		/// 
		/// ObjectTypeName: "InstalledComponent"
		/// SourcePath : The installation path of the BTS product. Typical value if BizTalk 2020 is installed = "c:\Program Files (x86)\Microsoft BizTalk Server 2020\"
		/// MachineName: <BizTalkServerName1,BizTalkServerName2>
		/// 
		/// ObjectTypeName: "INSTANCE"
		/// SourcePath : <LogDatabaseServer>\<LogDatabaseInstance>
		/// MachineName: <BizTalkServerName1,BizTalkServerName2>
		/// 
		/// ObjectTypeName: "BizTalkApplication"
		/// SourcePath : <BizTalkApplicationName> 
		/// MachineName: <BizTalkServerName1,BizTalkServerName2>
		/// OrchName: <BizTalkApplicationName>
		/// ObjectName: <BizTalkApplicationName>
		/// MessageID: ""								// Empty, means this application has no InstanceProperties 
		/// 
		/// ------------------
		/// ObjectType: "Orchestration"
		/// SourcePath : <BizTalkApplicationName>
		/// MachineName: <BizTalkServerService1,BizTalkServerService2>..
		/// OrchName: <BTS orchestration name>
		/// ObjectName: <BTS orchestration name>
		/// MessageID: "URN:uuid:<InstanceId>"
		/// 
		/// ObjectType: "Context"
		/// SourcePath : <BizTalkApplicationName>
		/// MachineName: <BizTalkServerService1,BizTalkServerService2>..
		/// OrchName: <BTS orchestration name>
		/// ObjectName: <BTS orchestration name>
		/// MessageID: "URN:uuid:<InstanceId>"
		/// 
		/// ------------------
		/// ObjectType: "BizTalkAssembly"
		/// SourcePath : <BizTalkApplicationAssemblyName.DLL> 
		/// MachineName: <BizTalkServerService1,BizTalkServerService2>..
		/// OrchName: <BizTalkApplicationName\BizTalkApplicationAssemblyName.DLL>
		/// ObjectName: <BizTalkApplicationAssemblyName.DLL> 
		/// MessageID: ""								// Empty, means this application has no InstanceProperties 
		/// 
		/// ------------------
		/// ObjectType: "Local Agreement"
		/// SourcePath : <TPM name> 
		/// MachineName: <BizTalkServerService1,BizTalkServerService2>..
		/// OrchName: <TPM name>
		/// ObjectName: <TPM name>
		/// MessageID: ""								// Empty, means LA has no InstanceProperties 
		/// HTML : "<p>RemoteAsxName</p>~|~<p>Remote</p>~|~RemoteInformation"
		/// </remarks>
		/// <response code="201">Returns a 201 when successful.<br />The Href property returns the Uri to a created resource.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="data">The BPM model</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(201, Type = typeof(BPM))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[ActionName("Add")]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_C:Repository_BPMs")]
		public ActionResult<ApiCollection> Add(BPM data, [FromServices] ProductKeyService productKeyService)
		{
			try
			{
				// Validation, name and licence errors are collected together, so one 400 response
				// lists every problem.
				var errorList = ValidationHelper.ValidateItem(data);

				if (!_bpmManager.IsNameAvailable(data.Name))
				{
					errorList.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });
				}

				var productKey = productKeyService.GetProductKey();

				// The licence limit applies only when the product key has a "BPM" entry with a
				// value above 0. A missing entry, or a value of 0 or below, leaves adding
				// unlimited.
				if (productKey.Data.ContainsKey("BPM"))
				{
					var bPMCountAllowed = productKey.Data["BPM"];

					if (bPMCountAllowed > 0)
					{
						// Deleted BPMs are included in this count, so they still use up the
						// licence. Example: with a limit of 10, and 8 active plus 2 deleted
						// entries, the next add is rejected.
						if (_bpmManager.CountAll(true, String.Empty) >= bPMCountAllowed)
						{
							errorList.Add(new Error() { Title = "BPM Limit", Message = "The BPM limit has been reached." });
						}
					}
				}

				if (errorList.Count > 0)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);

					return BadRequest(errorCollection);
				}

				// Each write gets a new sequential id, which is passed to the manager together
				// with the change.
				var apiMessageId = (Guid)SequentialGuid.NewSequentialGuid();

				var BPM = this._bpmManager.Save(data, apiMessageId);
				// Custom metadata is read back after saving and attached to the returned item.
				BPM.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByBPMId(BPM.BPMId!.Value);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, BPM);

				// The Location header points at the new item's href.
				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not add the {nameof(BPM)}", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_Add_RequestUri}', {BPMs_Add_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Duplicate an existing BPM. 
		/// </summary>
		/// <response code="201">Returns a 201 when successful.<br />The Href property returns the Uri to a created resource.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM id</param>
		/// <param name="data">The BPM name</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/Duplicate")]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_C:Repository_BPMs")]
		public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
		{
			try
			{
				// Only the new name is validated; every other field is copied from the source BPM.
				var errorList = ValidationHelper.ValidateItem(data);

				if (!_bpmManager.IsNameAvailable(data.Name))
				{
					errorList.Add(new Error() { Title = "BPM name", Message = "The BPM name is already in use" });
				}

				if (errorList.Count > 0)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);

					return BadRequest(errorCollection);
				}

				// The serialise and deserialise round trip gives a separate copy, so setting its
				// name and id leaves the instance returned by the manager untouched.
				var BPM = JsonConvert.DeserializeObject<BPM>(JsonConvert.SerializeObject(this._bpmManager.GetById(id)));

				if (BPM == null)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.");

					return NotFound(errorCollection);
				}

				BPM.Name = data.Name;
				// With the id cleared and the new name set, Save receives the copy without an id,
				// as in Add, and not as an edit of the source.
				BPM.BPMId = null;

				var apiMessageId = (Guid)SequentialGuid.NewSequentialGuid();

				BPM = this._bpmManager.Save(BPM, apiMessageId);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, BPM);

				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not duplicate the {nameof(BPM)}", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_Duplicate_RequestUri}', {BPMs_Duplicate_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Edit an existing BPM.
		/// </summary>
		/// <remarks>
		///  
		/// Only out-of-the-box BPM information or custom MetaData can be added
		/// 
		/// </remarks>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM id</param>
		/// <param name="data">The BPM model</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(BPM))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
		public ActionResult<ApiCollection> Edit(int id, BPM data)
		{
			try
			{
				// The stored BPM is read to confirm it exists and to compare names; the values
				// saved come from the body.
				var BPM = this._bpmManager.GetById(id);

				if (BPM == null)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.");

					return NotFound(errorCollection);
				}

				// The id from the route overrides any id in the body, and it is set before
				// validation and before Save.
				data.BPMId = id;

				var errorList = ValidationHelper.ValidateItem(data);

				// Keeping the current name passes. The availability check runs only when the name
				// changes; otherwise the BPM's own name would count as taken.
				if (!BPM.Name.Compare(data.Name, true) && !_bpmManager.IsNameAvailable(data.Name))
				{
					errorList.Add(new Error() { Title = $"{nameof(BPM)} name", Message = $"The {nameof(BPM)} name is already in use" });
				}

				if (errorList.Count > 0)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);

					return BadRequest(errorCollection);
				}

				var apiMessageId = (Guid)SequentialGuid.NewSequentialGuid();

				BPM = this._bpmManager.Save(data, apiMessageId);
				BPM.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByBPMId(BPM.BPMId!.Value);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, BPM);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not edit the {nameof(BPM)}", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_Edit_RequestUri}', {BPMs_Edit_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Restores a deleted BPM
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM domain id</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/Restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
		public ActionResult<ApiCollection> Restore(int id)
		{
			try
			{
				var apiMessageId = (Guid)SequentialGuid.NewSequentialGuid();

				// Success is reported whenever the manager call returns without throwing.
				_bpmManager.Restore(id, apiMessageId);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not restore {nameof(BPM)}", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_Restore_RequestUri}', {BPMs_Restore_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Deletes a BPM object. 
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful and delete was performed.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="id">The BPM id</param>
		/// <returns>Collection+Json</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator | Repository_M:Repository_BPMs")]
		public ActionResult<ApiCollection> Delete(int id)
		{
			var apiMessageId = (Guid)SequentialGuid.NewSequentialGuid();

			_bpmManager.Delete(id, apiMessageId);

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

			return Ok(apiCollection);
		}

		/// <summary>
		/// Determines if the BPM name is available, unused, for creating a new BPM object. Return true if the BPM exists. 
		/// </summary>
		/// <response code="200">Returns a 200 OK when successful.</response>
		/// <response code="401">Returns a 401 Unauthorized when the caller does not have permission to perform the action.</response>
		/// <response code="500">Returns a 500 Internal Server Error if the server encounters an unexpected condition that sets the error state for the operation.</response>
		/// <param name="name">The BPM name</param>
		/// <param name="id">Existing BPM id, when checking name availability in the Edit operation</param>
		/// <returns>Returns true if an BPM exists using the name.</returns>
		[HttpGet]
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				bool result;

				// An empty or missing name is rejected with 400 before any lookup.
				if (string.IsNullOrEmpty(name))
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Missing parameter 'name'");

					return BadRequest(errorCollection);
				}

				if (id != null)
				{
					var BPM = this._bpmManager.GetById(id.Value);

					if (BPM == null)
					{
						var errorCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided BPM id '{id}' does not match with any of the existing BPMs.");

						return NotFound(errorCollection);
					}

					// With an id, the BPM's own current name counts as available, so an edit form
					// can keep its name. Any other name must be unused.
					result = BPM.Name.Compare(name, true) || _bpmManager.IsNameAvailable(name);
				}
				else
				{
					result = _bpmManager.IsNameAvailable(name);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not perform the unique check by {nameof(BPM)} name", ex);

				this._logger.LogError(ex, "Uri: '{BPMs_IsNameAvailable_RequestUri}', {BPMs_IsNameAvailable_ErrorMessage}",
					HttpContext.GetRequestUriString(),
					errorCollection.GetErrorMessageForLog());

				return StatusCode(500, errorCollection);
			}
		}

		/// <summary>
		/// Returns the count without the text, domain, service, custom metadata and log view
		/// filters, still honouring includeDeleted. When none of those filters is active, the
		/// filtered count already equals that number and is reused, which saves a query. Null and
		/// empty lists both count as inactive.
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, List<int> domainIdsList, List<int> serviceIdsList, List<CustomMetaDataFilter> customMetaDataFilters, int? logViewId, int totalNumberOfBPMs)
		{
			if (string.IsNullOrEmpty(filter) &&
				(domainIdsList == null || domainIdsList.Count == 0) &&
				(serviceIdsList == null || serviceIdsList.Count == 0) &&
				(customMetaDataFilters == null || customMetaDataFilters.Count == 0) && (logViewId == null)
				)
			{
				return totalNumberOfBPMs;
			}
			else
			{
				return this._bpmManager.CountAll(includeDeleted, String.Empty);
			}
		}
	}
}
