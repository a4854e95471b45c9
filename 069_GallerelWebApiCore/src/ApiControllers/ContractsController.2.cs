/*
 * Serves contract records over HTTP under api/Contracts. It lists contracts with paging and
 * filters, reads one by id or name, and creates, edits, duplicates, deletes and restores them. It
 * also checks whether a name is free, counts contracts per month for a widget, and lists the
 * services and systems tied to contracts. Each action hands data access to an injected manager,
 * wraps the result in an ApiCollection through ApiCollectionHelper, and in most actions turns an
 * exception into a logged 500 collection. Get, GetByName, Edit, Add and Duplicate call
 * UpdateItemValues before returning a contract, and List does so only when includeCustomFields is
 * set. Paged lists count first, fetch a page only when ValidPaginationGetAll accepts that count,
 * and report the count without the text filter in the X-Unfiltered-Number-Of-Items header.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Interfaces;
using Gallerel.Libraries.DAL.SQLServer;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// By default, [ApiController] binds the complex parameters of Edit, Add and Duplicate from the
	/// request body. It also answers with an automatic 400 when model state is invalid, before the
	/// action's own ValidationHelper checks run.
	/// </summary>
	[ApiController]
	[Route("api/Contracts")]
	public class ContractsController : ControllerBase
	{
		private readonly Microsoft.Extensions.Logging.ILogger<ContractsController> _logger;
		private readonly LazyCache.IAppCache _cache;
		private readonly ContractManager _contractManager;
		private readonly ServiceManager _serviceManager;
		private readonly Gallerel.Libraries.Core.SystemManager _systemManager;
		private readonly IntegrationManager _integrationManager;
		private readonly ResourceManager _resourceManager;
		private readonly CustomFieldManager _customFieldManager;
		private readonly CustomMetaDataManager _customMetaDataManager;
		private readonly Gallerel.WebAPICore.Services.CustomMetaDataService _customMetaDataService;
		/// <summary>
		/// Used with _scopedSettings so that Services and Systems list items only for users whose
		/// active permissions include Agent_v1.
		/// </summary>
		private readonly Gallerel.Libraries.Authorization.Services.PermissionsService _permissionsService;
		/// <summary>
		/// In UpdateItemValues, decides whether resources are looked up with no role list
		/// (administrators) or with the current user's unique role ids.
		/// </summary>
		private readonly Gallerel.Libraries.Authorization.Services.UserService _userService;
		private readonly Gallerel.WebAPICore.Services.CustomValueService _customValueService;
		private readonly Gallerel.WebAPICore.Services.WidgetService _widgetService;
		/// <summary>
		/// Supplies the current user whose active permissions are checked in Services and Systems.
		/// </summary>
		private readonly Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings;

		/// <summary>
		/// Every dependency comes from dependency injection, and the readonly fields keep the same
		/// instances for the life of the controller.
		/// </summary>
		public ContractsController(
			Microsoft.Extensions.Logging.ILogger<ContractsController> logger, 
			LazyCache.IAppCache Cache,
			ContractManager contractManager, 
			ServiceManager serviceManager, 
			Gallerel.Libraries.Core.SystemManager systemManager, 
			IntegrationManager integrationManager, 
			ResourceManager resourceManager, 
			CustomFieldManager customFieldManager, 
			CustomMetaDataManager customMetaDataManager, 
			Gallerel.WebAPICore.Services.CustomMetaDataService customMetaDataService, 
			Gallerel.Libraries.Authorization.Services.PermissionsService permissionsService,
			Gallerel.Libraries.Authorization.Services.UserService userService,
			Gallerel.WebAPICore.Services.CustomValueService customValueService,
			Gallerel.WebAPICore.Services.WidgetService widgetService,
			Gallerel.Libraries.Authorization.Policies.ScopedSettings scopedSettings)
		{
			this._logger = logger;
			this._cache = Cache;
			this._contractManager = contractManager;
			this._serviceManager = serviceManager;
			this._systemManager = systemManager;
			this._integrationManager = integrationManager;
			this._resourceManager = resourceManager;
			this._customFieldManager = customFieldManager;
			this._customMetaDataManager = customMetaDataManager;
			this._customMetaDataService = customMetaDataService;
			this._permissionsService = permissionsService;
			this._userService = userService;
			this._customValueService = customValueService;
			this._widgetService = widgetService;
			this._scopedSettings = scopedSettings;
		}

		// /api/Contracts
		[ProducesResponseType(200, Type = typeof(IEnumerable<Contract>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpGet()]
		[Route("")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? systemId = null, int? serviceId = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, string componentTypeCategory = null, int? componentTypeId = null)
		{
			try
			{
				// Starts empty, so a page outside the range still returns an empty collection
				// along with the real total.
				List<Contract> itemsList = new List<Contract>();
				int totalResults = 0;
				int unfilteredCount = 0;

				// Deserialize the string to a List
				List<CustomMetaDataFilter> filters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

				// A null includeDeleted counts as false, so deleted contracts are counted and
				// listed only when the caller passes true.
				if (includeDeleted.HasValue && includeDeleted.Value)
				{
					// The count takes the same filters as the page query, so the pagination total
					// matches the items that can be paged through.
					totalResults = this._contractManager.CountAll(filter, systemId, serviceId, filters, componentTypeCategory, componentTypeId);
					// With filter "abc" matching 7 of 40 contracts, totalResults is 7 and
					// unfilteredCount is 40. With an empty filter both are the same number with no
					// second query, even if systemId, serviceId or metadata filters narrowed it.
					unfilteredCount = this.UnfilteredCount(true, filter, totalResults);

					// The page is fetched only when it fits the count. Otherwise itemsList stays
					// empty while the response still reports totalResults.
					if (ValidationHelper.ValidPaginationGetAll(totalResults, numberOfItems, page))
					{
						itemsList = this._contractManager.GetAll(numberOfItems, page, filter, orderBy, systemId, serviceId, filters, componentTypeCategory, componentTypeId).ToList();
					}
				}
				else
				{
					// Mirrors the branch above but uses only active contracts for both the count
					// and the page.
					totalResults = this._contractManager.CountAllActive(filter, systemId, serviceId, filters, componentTypeCategory, componentTypeId);
					unfilteredCount = this.UnfilteredCount(false, filter, totalResults);

					if (ValidationHelper.ValidPaginationGetAll(totalResults, numberOfItems, page))
					{
						itemsList = this._contractManager.GetAllActive(numberOfItems, page, filter, orderBy, systemId, serviceId, filters, componentTypeCategory, componentTypeId).ToList();
					}
				}

				// Loading related data costs several lookups per item, so it happens only on
				// request.
				if (includeCustomFields)
				{
					foreach (var item in itemsList)
					{
						// Custom metadata is loaded only when no metadata filters were given. With
						// filters present, each item gets custom fields and resources, but its
						// CustomMetaDatas is not set here.
						this.UpdateItemValues(item, filters == null || filters.Count == 0);
					}
				}

				// The Pagination object carries totalResults, page and page size, and the extra
				// header carries the unfiltered count worked out above.
				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, itemsList, pagination: new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalResults, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				// Any exception from parsing filters, counting or loading ends here as a 500 that
				// carries the exception, with the request URI written to the log.
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to get Contracts with query parameters", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_List_RequestUri}', {Contracts_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/{id}
		[ProducesResponseType(200, Type = typeof(Contract))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpGet()]
		[Route("{id:int}")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Get(int id)
		{
			try
			{
				// A null result means the id matched no contract and leads to the 404 below.
				var contract = this._contractManager.GetById(id);

				if(contract == null)
				{
					var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.", null);

					return this.NotFound(apiCollectionNotFound);
				}

				// Runs only after the null check, because UpdateItemValues reads ContractId.Value.
				this.UpdateItemValues(contract);

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, contract, pagination: null, null);

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get Contract with Id: {id}", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Get_RequestUri}', {Contracts_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/GetByName?name={name}
		[ProducesResponseType(200, Type = typeof(Contract))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpGet()]
		[Route("GetByName")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> GetByName(string name)
		{
			// A null result from the manager leads to a 404 whose message includes the requested
			// name.
			var contractGetByName = this._contractManager.GetByName(name);

			if (contractGetByName == null)
			{
				var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "Not Found. The specified Contract with name '" + name + "' did not match any of the existing Contracts.", null);

				return this.NotFound(apiCollectionNotFound);
			}

			// Loads custom fields, custom metadata and the visible resources before the contract
			// is returned.
			this.UpdateItemValues(contractGetByName);

			var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, contractGetByName, pagination: null, null);

			return this.Ok(apiCollection);
		}

		// /api/Contracts/Services?filter={partial name of physical name}&includeDeletedContracts=false
		[ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("Services")]
		[ActionName("Services")]
		[HttpGet()]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Services(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
		{
			try
			{
				List<Service> itemsList = new List<Service>();
				int totalResults = 0;
				int unfilteredCount = 0;

				// Services are listed only when the current user's active permissions allow
				// Agent_v1. Otherwise the response is a 200 with an empty list, a total of zero
				// and an unfiltered count of zero.
				if (Permission.IsPermitted(this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser), Permissions.PermissionObjectTypes.Agent_v1))
				{
					// Count first to validate pageination is possible
					totalResults = this._serviceManager.CountByContracts(includeDeletedContracts, filter);
					// UnfilteredServiceCount reuses totalResults when filter is empty. Otherwise
					// it recounts with the same includeDeletedContracts flag but no filter.
					unfilteredCount = this.UnfilteredServiceCount(filter, includeDeletedContracts, totalResults);

					// As in List, the page query runs only when the requested page fits the count.
					if (ValidationHelper.ValidPaginationGetAll(totalResults, numberOfItems, page))
					{
						itemsList = this._serviceManager.GetByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
					}
				}

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, itemsList, pagination: new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalResults, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to get Services in Contracts", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Services_RequestUri}', {Contracts_Services_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/Systems?filter={partial name of physical name}&includeDeletedContracts=false
		[ProducesResponseType(200, Type = typeof(IEnumerable<Gallerel.Libraries.Model.Config.System>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("Systems")]
		[ActionName("Systems")]
		[HttpGet()]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Systems(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
		{
			try
			{
				List<Gallerel.Libraries.Model.Config.System> itemsList = new List<Gallerel.Libraries.Model.Config.System>();
				int totalResults = 0;
				int unfilteredCount = 0;

				// Same permission gate as Services: without Agent_v1 the response is an empty 200
				// with zero counts.
				if (Permission.IsPermitted(this._permissionsService.GetCurrentUserActivePermissions(this._scopedSettings.Settings.CurrentUser), Permissions.PermissionObjectTypes.Agent_v1))
				{
					// Count first to validate pageination is possible
					totalResults = this._systemManager.CountByContracts(includeDeletedContracts, filter);
					// Reuses totalResults for an empty filter and otherwise recounts systems with
					// no filter.
					unfilteredCount = this.UnfilteredSystemCount(filter, includeDeletedContracts, totalResults);

					if (ValidationHelper.ValidPaginationGetAll(totalResults, numberOfItems, page))
					{
						itemsList = this._systemManager.GetByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
					}
				}

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, itemsList, pagination: new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalResults, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Systems in Contracts", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Systems_RequestUri}', {Contracts_Systems_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/RelatedInOtherIntegrations?integrationId={integrationId}&contractId={contractId}
		[Route("RelatedInOtherIntegrations")]
		[ActionName("RelatedInOtherIntegrations")]
		[HttpGet()]
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> RelatedInOtherIntegrations(int integrationId, int contractId, int serviceId)
		{
			try
			{
				bool isRelatedInOtherIntegrations = false;

				// Loads every integration and filters them in memory, so the work grows with the
				// total number of integrations.
				var integrationsWithContracts = this._integrationManager.GetAll();

				// Integrations whose Contracts is null or empty can never match and are dropped
				// first. Where is lazy, so Count() and the later queries each re-run it over the
				// loaded list.
				var integrationsWithContractsFound = integrationsWithContracts.Where(c => c.Contracts != null && c.Contracts.Count > 0);

				// Only the count decides here. When no integration holds any contract, control
				// goes to the else branch and the result is false.
				if (integrationsWithContractsFound != null && integrationsWithContractsFound.Count() > 0)
				{
					// If integrations 3 and 5 both link contract 10 and service 7, a call with
					// integrationId 3 finds two matches and returns true. If only integration 3
					// links them, the result is false.
					var foundIntegrations = integrationsWithContractsFound.Where(
						i =>
						i.Contracts.Any(c => c.ContractId == contractId) &&
						i.Services.Any(s => s.ServiceId == serviceId));

					// Where never yields null; an empty match set skips the count test below and
					// leaves the result false.
					if (foundIntegrations != null && foundIntegrations.Any())
					{
						// False when exactly one integration links this contract and service
						// and that integration is the caller's own; any other integration gives
						// true.
						if (foundIntegrations.Count() == 1 && foundIntegrations.FirstOrDefault(i => i.IntegrationId == integrationId) != null)
						{
							isRelatedInOtherIntegrations = false;

						}
						else
						{
							isRelatedInOtherIntegrations = true;
						}
					}
				}
				else
                {
					// Repeats the initial false, so the response is false whenever no integration
					// has contracts.
					isRelatedInOtherIntegrations = false;
				}

				// The boolean itself is the payload of the returned collection.
				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isRelatedInOtherIntegrations, pagination: null, null);
				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to verify the relationship between ContractId {contractId} and ServiceId {serviceId} for integration {integrationId}.", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_RelatedInOtherIntegrations_RequestUri}', {Contracts_RelatedInOtherIntegrations_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/{id}
		[ProducesResponseType(200, Type = typeof(Contract))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpPut()]
		[Route("{id:int}")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<ApiCollection> Edit(int id, Contract data)
		{
			try
			{
				// The route id overrides any ContractId in the body, so validation and Save act on
				// the contract the URL names.
				data.ContractId = id;

				// Input validation
				var errors = ValidationHelper.ValidateItem(data);

				// Validation errors are gathered first, but a missing contract takes precedence:
				// an unknown id returns 404 even when the body is also invalid.
				var contract = this._contractManager.GetById(id);

				if (contract == null)
				{
					var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.", null);

					return this.NotFound(apiCollectionNotFound);
				}

				// Check so that name is unique
				bool isNameAvailable;

				// Keeping the same name, compared ignoring case under the current culture, counts
				// as available, so a contract does not collide with itself. Renaming "Alpha" to
				// "ALPHA" skips the manager lookup.
				if (string.Compare(contract.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					isNameAvailable = true;
				}
				else
				{
					// A changed name must pass the manager's availability check.
					isNameAvailable = this._contractManager.IsNameAvailable(data.Name);
				}

				if (!isNameAvailable)
				{
					errors.Add(new Error() { Title = "Contract name", Message = "Contract name already in use on another Contract" });
				}

				// Validation and name errors go back together in one 400, and nothing is saved.
				if (errors.Count > 0)
				{
					var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);

					return this.BadRequest(apiCollectionError);
				}

				Guid currentUserSID = SequentialGuid.NewSequentialGuid();

				// The stored contract returned by Save replaces the loaded one before related data
				// is attached.
				contract = this._contractManager.Save(data, currentUserSID);

				// Reads ContractId.Value, so the saved contract must carry its id.
				this.UpdateItemValues(contract);

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, contract, pagination: null, null);

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to update the Contract with id: {id}", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Edit_RequestUri}', {Contracts_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// api/Contracts
		[ProducesResponseType(201, Type = typeof(Contract))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("Add")]
		[HttpPost()]
		[Route("")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Add(Contract data)
		{
			try
			{
				// Input validation
				var errors = ValidationHelper.ValidateItem(data);

				// Check so that name is unique
				if (!this._contractManager.IsNameAvailable(data.Name))
				{
					// Every new contract gets the name check with no self-match exemption, since
					// no stored contract exists yet. The message quotes the rejected name.
					errors.Add(new Error() { Title = "Contract name", Message = "The Contract name '" + data.Name + "' is already in use" });
				}

				// Any validation or name error stops the request with a 400 before Save runs.
				if (errors.Count > 0)
				{
					var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", errors);

					return this.BadRequest(apiCollectionError);
				}

				Guid currentUserSID = SequentialGuid.NewSequentialGuid();

				// UpdateItemValues reads ContractId.Value next, so the item Save returns must
				// carry the id it was stored under.
				var dataItem = this._contractManager.Save(data, currentUserSID);

				this.UpdateItemValues(dataItem);

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, dataItem, pagination: null, null);

				// Created answers 201 and sets the Location header to the collection's Href.
				return this.Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to create new Contract with name: '" + data.Name + "'", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Add_RequestUri}', {Contracts_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return StatusCode(500, apiCollectionError);
			}
		}

		// api/Contracts/49/Duplicate
		[ProducesResponseType(201, Type = typeof(Contract))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpPost()]
		[Route("{id:int}/Duplicate")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Duplicate(int id, ItemName data)
		{
			try
			{
				// Input validation
				var errors = ValidationHelper.ValidateItem(data);

				// The new name must be free, and the source contract's own name gets no exemption.
				if (!this._contractManager.IsNameAvailable(data.Name))
				{
					errors.Add(new Error() { Title = "Contract name", Message = "The Contract name is already in use" });
				}

				// DeepCopy
				Contract contractToDuplicate = JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.Contract>(JsonConvert.SerializeObject(this._contractManager.GetById(id)));

				// Serializing a null lookup gives "null", which deserializes back to null. A
				// missing source id is therefore caught here and reported in a 400, not a 404.
				if (contractToDuplicate == null)
				{
					errors.Add(new Error() { Title = "ContractId", Message = $"The Contract '{id}' does not exist, nothing to duplicate" });
				}

				// Name and missing-source errors are returned together, and nothing is copied.
				if (errors.Count > 0)
				{
					var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", errors);

					return this.BadRequest(apiCollectionError);
				}

				// Must load to be able to duplicate CustomFieds.
				this.UpdateItemValues(contractToDuplicate);

				// The copy is renamed only after its related data is loaded. ContractId is cleared
				// after that load because UpdateItemValues reads ContractId.Value.
				contractToDuplicate.Name = data.Name;
				contractToDuplicate.ContractId = null; // Must not be set to be able to create duplicates

				// Reset id/value for all custom Fields before save.
				this._customValueService.UpdateCustomValueBeforeDuplicate(contractToDuplicate);

				Guid currentUserSID = SequentialGuid.NewSequentialGuid();
				contractToDuplicate = this._contractManager.Save(contractToDuplicate, currentUserSID);

				// Loads related data against the saved copy's id, replacing the source's custom
				// fields and resources attached before the save.
				this.UpdateItemValues(contractToDuplicate);

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, contractToDuplicate, pagination: null, null);

				// Returns 201 with the Href of the new copy as the Location header.
				return this.Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to duplicate Contract with id {id} and name '{data.Name}'", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Duplicate_RequestUri}', {Contracts_Duplicate_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return StatusCode(500, apiCollectionError);
			}
		}
		/// <summary>
		/// Attaches custom fields, optionally custom metadata, and the resources visible to the
		/// current user to a contract, then fills each resource's MonitorViewsCount. The contract
		/// must be non-null with ContractId set, since every lookup reads ContractId.Value. Passing
		/// includeCustomMetaDatas as false leaves CustomMetaDatas as it was.
		/// </summary>
		private void UpdateItemValues(Contract contract, bool includeCustomMetaDatas = true)
		{
			contract.CustomFields = this._customFieldManager.GetCustomFieldsByContractId(contract.ContractId.Value);

			if (includeCustomMetaDatas)
			{
				contract.CustomMetaDatas = this._customMetaDataManager.GetCustomMetaDatasByContractId(contract.ContractId.Value);
			}

			// Administrators pass null in place of role ids. Other users pass the unique ids of
			// their roles, which narrows the resource lookup to those roles.
			contract.Resources = this._resourceManager.GetAllResourcesByContractId(this._userService.CurrentUserIsAdministrator() == true ? null : this._userService.GetCurrentUser().Roles.GetUniqueItemIds(), contract.ContractId.Value);

			// Enrich Resource with MonitorViews
			if (contract.Resources != null && contract.Resources.Count > 0)
			{
				// Counts are zeroed before MonitorViewsCount runs, so a resource the manager does
				// not update shows 0.
				contract.Resources.ForEach(r => r.MonitorViewsCount = 0);

				// Receives the same list the contract holds, so whatever counts it writes end up
				// on the returned contract.
				this._resourceManager.MonitorViewsCount(contract.Resources);
			}
		}

		// /api/Contracts/{id}
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpDelete()]
		[Route("{id:int}")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Delete(int id)
		{
			try
			{
				Guid currentUserSID = SequentialGuid.NewSequentialGuid();

				// The lookup result goes straight to Delete, and any exception from either call
				// becomes a 500.
				var contract = this._contractManager.GetById(id);

				this._contractManager.Delete(contract, currentUserSID);
				// The payload is the ActionStatus name as text, not the contract.
				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Deleted.ToString(), pagination: null, null);

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to delete Contract with Id: {id}", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Delete_RequestUri}', {Contracts_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/{id}/Restore
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpPut()]
		[Route("{id:int}/Restore")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Restore(int id)
		{
			try
			{
				Guid currentUserSID = SequentialGuid.NewSequentialGuid();

				var contract = this._contractManager.GetById(id);

				// The contract found by id is passed as-is to Restore, and failures surface
				// through the catch below as a 500.
				this._contractManager.Restore(contract, currentUserSID);

				// Reports success as the text of ActionStatus.ReUsed rather than the restored
				// contract.
				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.ReUsed.ToString(), pagination: null, null);

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to restore Contract with Id: {id}", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_Restore_RequestUri}', {Contracts_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}

		// /api/Contracts/IsNameAvailable?name={name}
		[HttpGet()]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable")]
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				// Rejects null, empty and whitespace-only names with a 400 before any lookup.
				if (string.IsNullOrWhiteSpace(name))
				{
					var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. The 'name' parameter must be specified", null);

					return this.BadRequest(apiCollectionError);
				}

				bool isNameAvailable = false;

				// The id can come from the {id:int}/IsNameAvailable route or from the query
				// string. When it is given, the contract's current name counts as available.
				if (id.HasValue)
				{
					// Used for Edit, need to verify name again old value
					var contractNameById = this._contractManager.GetById(id.Value);

					// An unknown id returns 404 rather than an availability answer.
					if (contractNameById == null)
					{
						var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.", null);

						return this.NotFound(apiCollectionNotFound);
					}

					// If contract 12 is named "Alpha", name "alpha" returns true without a further
					// lookup. Name "Beta" falls through to the general check below.
					if (string.Compare(contractNameById.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						isNameAvailable = true;
					}
				}

				// Runs when no id was given or when the name differs from that contract's current
				// name.
				if (!isNameAvailable)
				{
					// Verify name sent in
					isNameAvailable = this._contractManager.IsNameAvailable(name);
				}

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isNameAvailable, pagination: null, null);
				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "There is a problem to verify if the name: '" + name + "'already is in use for the Contract", ex);

				this._logger.LogError(ex, "Uri: '{Contracts_IsNameAvailable_RequestUri}', {Contracts_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}
#nullable disable
		#region Custom Meta Datas
		/// <summary>
		/// Returns the custom metadata definitions for the Contracts repository type in one
		/// collection. The pagination carries the item count, with -1 passed for both page and page
		/// size.
		/// </summary>
		[ProducesResponseType(201, Type = typeof(CustomMetaData))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("CustomMetaDatas")]
		[Route("CustomMetaDatas")]
		[HttpGet()]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> CustomMetaDatas()
		{
			try
			{
				var allCustomMetaDatasList = this._customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Contracts);

				var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, allCustomMetaDatasList, pagination: new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(allCustomMetaDatasList.Count, -1, -1), null);

				return this.Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollectionError = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", ex);

				this._logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());

				return this.StatusCode(500, apiCollectionError);
			}
		}
		#endregion

		// /api/Contracts/ContractsPerMonth
		[Route("ContractsPerMonth")]
		[HttpGet()]
		[ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("ContractsPerMonth")]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection> WidgetContractsPerMonth(DateTime fromDate, DateTime? toDate = null)
		{
			// Unlike the other actions, this one requires only the Authenticated policy.
			// WidgetService receives a delegate instead of data, so it decides when to load
			// contracts. The delegate calls GetAll with -1 for count and page and empty filter and
			// order strings.
			var collection = this._widgetService.WidgetPerMonth(() =>
			{
				return (IEnumerable<RepositoryItem>)this._contractManager.GetAll(-1, -1, "", "");

			}, this.HttpContext, CustomMetaDataRepositoryTypes.Contracts, fromDate, toDate);

			// The widget result is already a collection, so it is wrapped with
			// GetApiCollectionFromCollection instead of GetOkApiCollection.
			var apiCollectionWeb = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, null);

			return this.Ok(apiCollectionWeb);
		}

 #region Private methods
		/// <summary>
		/// Returns the contract count without the text filter. With an empty filter the caller's
		/// total is reused and no query runs. Otherwise the count is redone with no arguments,
		/// including deleted contracts only when includeDeleted is true. That recount also drops
		/// the systemId, serviceId, metadata and component type filters, while the reused total
		/// keeps them.
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfContracts)
		{
			int numberOfContracts;
			if (string.IsNullOrEmpty(filter))
			{
				// Filter is empty or null so we already know
				numberOfContracts = totalNumberOfContracts;
			}
			else
			{
				if (includeDeleted)
				{
					numberOfContracts = this._contractManager.CountAll();
				}
				else
				{
					numberOfContracts = this._contractManager.CountAllActive();
				}
			}

			return numberOfContracts;
		}

		/// <summary>
		/// With a filter, recounts services with only includeDeletedContracts. With an empty
		/// filter, returns the caller's total unchanged.
		/// </summary>
		private int UnfilteredServiceCount(string filter, bool includeDeletedContracts, int totalNumberOfItems)
		{
			int numberOfItems = string.IsNullOrEmpty(filter) ? totalNumberOfItems : this._serviceManager.CountByContracts(includeDeletedContracts);

			return numberOfItems;
		}

		/// <summary>
		/// With a filter, recounts systems with only includeDeletedContracts. With an empty filter,
		/// returns the caller's total unchanged.
		/// </summary>
		private int UnfilteredSystemCount(string filter, bool includeDeletedContracts, int totalNumberOfItems)
		{
			int numberOfItems = string.IsNullOrEmpty(filter) ? totalNumberOfItems : this._systemManager.CountByContracts(includeDeletedContracts);

			return numberOfItems;
		}
		#endregion

		/// <summary>
		/// Holds the same segment used in this controller's api/Contracts route.
		/// </summary>
		internal static string RoutePrefix = "Contracts";
	}
}
