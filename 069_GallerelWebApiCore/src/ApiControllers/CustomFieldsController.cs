#region using

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Gallerel.WebApiCore.ApiControllers
{
	[ApiController]
	[Route("api/CustomFields")]
	[DisableDefaultModelStateValidation(Order = int.MinValue)]
	public class CustomFieldsController : ControllerBase
	{
		/// <summary>
		/// Route segment used to build links to this controller.
		/// </summary>
		internal static string RoutePrefix = "CustomFields";
		private readonly ILogger<CustomFieldsController> _logger;
        private readonly CustomFieldManager _customFieldManager;
        private readonly CustomValueManager _customValueManager;

        /// <summary>
        /// Managers are injected per controller instance; the logger receives every 500 with the
        /// request URI and error text.
        /// </summary>
        public CustomFieldsController(ILogger<CustomFieldsController> logger, Gallerel.Libraries.Core.CustomFieldManager customFieldManager, Gallerel.Libraries.Core.CustomValueManager customValueManager) 
        {
            _logger = logger;
            _customFieldManager = customFieldManager;
            _customValueManager = customValueManager;
        }

        #region Nested type: CustomField2

		/// <summary>
		/// Request model for a custom field; the config item id maps to CustomFieldId, and the item
		/// type is always CustomField.
		/// </summary>
		[Serializable]
		public class CustomField2 : StandardItem
		{
			public int? CustomFieldId { get; set; }

			public CustomFieldType ValueType { get; set; }

			/// <summary>
			/// DefaultValue only documents false for serializers and tooling; the bool is false by
			/// default anyway.
			/// </summary>
			[System.ComponentModel.DefaultValue(false)]
			public bool SingleValue { get; set; }

			public IList<CustomValue> CustomValues { get; set; }

			/// <summary>
			/// Null until the field has been saved.
			/// </summary>
			public override int? GetItemId()
			{
				return CustomFieldId;
			}

			public override Gallerel.Libraries.Model.Config.Types.ConfigItemTypes GetConfigItemType()
			{
				return Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.CustomField;
			}
		}

		#endregion
    
		/// <summary>
		///     Get all Custom Field objects matching the filter.
		/// </summary>
		/// <param name="includeDeleted">[Optional] - true if including deleted items</param>
		/// <param name="numberOfItems">Sets number of returned Custom Field items. Function will return max 200 items (default value is 25)</param>
		/// <param name="page">Sets current page. Used for paged results (default value is 1)</param>
		/// <param name="filter">Filter result by a value</param>
		/// <param name="customFieldTypeId">[Optional] Type of Custom Field</param>
		/// <param name="basicModel">[Optional] - to return a basic model of the requested value</param> 
        /// <param name="orderBy">[Optional] - to set an ascending or descending list of returned Custom Fields, Example: ?orderby=name%20asc</param>
        /// <returns>List of Custom Field objects</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(IEnumerable<CustomField>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
			int? customFieldTypeId = null, bool basicModel = false, string orderBy = null)
		{
			IEnumerable<CustomField> customFields = new List<CustomField>();
			int count = 0;

			// A null includeDeleted is treated as false, so only active fields are counted and
			// listed.
			if (includeDeleted.HasValue && includeDeleted.Value)
			{
				// The count is taken before the page is read; it drives both the pagination check
				// and the Pagination metadata.
				count = _customFieldManager.CountAll(filter, customFieldTypeId);

				// When the requested page or size fails validation, the list stays empty but the
				// real count is still returned, so the caller gets 200 with no items instead of an
				// error.
				if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
				{
					customFields = _customFieldManager.GetAll(numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy);
				}
			}
			else
			{
                count = _customFieldManager.CountAllActive(filter, customFieldTypeId);
				
				if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
				{
					customFields = _customFieldManager.GetAllActive(numberOfItems, page, filter, customFieldTypeId, basicModel, orderBy);
				}
			}

			// Pagination reports the total count together with the requested page and size, for
			// example count 60, page 2, size 25 gives items 26 to 50.
			var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customFields.ToList(), new Pagination(count, page, numberOfItems));
			return Ok(collection);
		}

		/// <summary>
		///     Get a CustomField by specified CustomField Id
		/// </summary>
		/// <param name="id">Id of CustomField</param>
		/// <param name="basicModel">[Optional] Type of model to use (default false)</param>
		/// <param name="includeDeleted">[Optional] - true if including deleted items</param>
		/// <returns>A CustomField</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(CustomField))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> Get(int id, bool basicModel = false, bool includeDeleted = false)
		{
			// Any exception from the lookup is turned into a 500 carrying the exception message
			// and is logged with the request URI.
			try
			{
				// includeDeleted lets a caller read a deleted field by id; Edit and the
				// value endpoints look fields up with deleted items excluded.
				var customField = _customFieldManager.GetById(id, basicModel, includeDeleted);

				if (customField == null)
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
					return NotFound(resultFail);
				}

				var resultCustomField = ApiCollectionHelper.GetOkApiCollection<CustomField>(HttpContext, customField);
				return Ok(resultCustomField);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, ex.Message);
				_logger.LogError(ex
					, "Uri: '{CustomFields_Get_RequestUri}', {CustomFields_Get_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}

		/// <summary>
		///     Get a CustomField by specified CustomField name
		/// </summary>
		/// <param name="name">Name of CustomField</param>
		/// <returns>A CustomField</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(CustomField))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("GetByName")]
		[HttpGet]
		[ActionName("GetByName")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> GetByName(string name)
		{
			// No try/catch here, so exceptions from the manager are left to the pipeline.
			var customField = _customFieldManager.GetByName(name);

			if (customField == null)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "Not Found. The provided Custom Field name '" + name + "' does not match with any of the existing Custom Fields");
				return NotFound(resultFail);
			}

			var resultCustomField = ApiCollectionHelper.GetOkApiCollection<CustomField>(HttpContext, customField);
			return Ok(resultCustomField);
		}

		/// <summary>
		///     Get a list of CustomValues matching a specific CustomField identification
		/// </summary>
		/// <param name="id">Id of the Custom Field to return CustomValue(s) for</param>
		/// <param name="numberOfItems">Sets number of returned Custom Values objects (default value is 25)</param>
		/// <param name="page">Sets current page. Used for paged results (default value is 1)</param>
		/// <param name="includeDeleted">[Optional] - true if including deleted items</param>
		/// <param name="filter">Filter result by a value</param>
		/// <param name="basicModel">[Optional] - to return a basic model of the requested value</param>
		/// <returns>List of CustomValue</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(IEnumerable<CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/CustomValues")]
		[HttpGet]
		[ActionName("CustomValues")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> GetCustomValuesForCustomField(int id, int numberOfItems = 25, int page = 1, bool includeDeleted = false, string filter = "", bool basicModel = false)
		{
			// This existence check loads the basic model and excludes deleted fields, so values of
			// a deleted field answer 404 even when includeDeleted is true.
			var customField = _customFieldManager.GetById(id, true, false);

			if (customField == null)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
				return NotFound(resultFail);
			}

			int count = _customValueManager.CountByCustomFieldId(id, includeDeleted, filter);
			var result = new List<CustomValue>();

			// An invalid page or size gives an empty list with the real total, matching List.
			if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
			{
				result = _customValueManager.GetByCustomFieldId(id, numberOfItems, page, includeDeleted, filter, basicModel);
			}

			var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result, new Pagination(count, page, numberOfItems));
			return Ok(collection);
		}

		/// <summary>
		///     Adds a new CustomValue to an existing Custom Field
		/// </summary>
		/// <param name="id">CustomField identification</param>
		/// <param name="customValue">New CustomValue to save</param>
		/// <returns>A list of CustomValue</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(IEnumerable<CustomValue>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/AddCustomValue")]
		[ActionName("AddCustomValue")]
		[HttpPost]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> AddCustomValueForCustomField(int id, CustomValue customValue)
		{
			try
			{
				var customField = _customFieldManager.GetById(id, false, false);

				if (customField == null)
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
					return NotFound(resultFail);
				}

				// The posted value is appended to the loaded field and the whole field is saved,
				// so the new value gets its id through the field's save rather than through the
				// value manager.
				customField.CustomValues.Add(customValue);
				_customFieldManager.Save(customField, SequentialGuid.NewSequentialGuid());

				// The response is rebuilt from a fresh read, keeping only non-deleted values whose
				// Value equals the posted one, so an earlier live value with the same text is
				// returned too.
				var customValues = _customValueManager.GetByCustomFieldId(id);
				var items = new List<Item>();
				foreach (CustomValue customValueTemp in customValues)
				{
					// Equals is an ordinal, case-sensitive string comparison, so values differing
					// only in case are not returned here.
					if (!customValueTemp.IsDeleted && customValueTemp.Value.Equals(customValue.Value))
					{
						items.Add(new Item { Data = customValueTemp });
					}
				}

				var collection = new Collection
				{
					Items = items,
					Href = HttpContext.GetRequestUri()
				};

				var result = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
				return Ok(result);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Add Custom Value for Custom field failed", ex);
				_logger.LogError(ex
					, "Uri: '{CustomFields_AddCustomValue_RequestUri}', {CustomFields_AddCustomValue_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}

		/// <summary>
		///     Delete a CustomField and all referring properties.
		/// </summary>
		/// <param name="id">Id of CustomField</param> 
		/// <returns>True if deleted</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> Delete(int id)
		{
			// One actioner guid is created per request and passed to the delete.
			var actioner = SequentialGuid.NewSequentialGuid();
			// The lookup excludes deleted fields.
			var customField = _customFieldManager.GetById(id, false, false);

			if (customField == null)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
				return NotFound(resultFail);
			}

			_customFieldManager.Delete(customField, actioner);

			// The body is the DELETED status name as text.
			var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.DELETED.ToString());
			return Ok(result);
		}

		/// <summary>
		///     Restore a deleted Custom Field from configuration database.
		/// </summary>
		/// <param name="id">Id of Custom Field</param>
		/// <returns>True on success</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/Restore")]
		[HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> Restore(int id)
		{
			try
			{
				// The field is looked up with deleted items included before being handed to
				// Restore.
				var customField = _customFieldManager.GetById(id, false, true);
				_customFieldManager.Restore(customField, SequentialGuid.NewSequentialGuid());
				// The body is the RESTORED status name as text.
				var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.RESTORED.ToString());
				return Ok(result);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not restore Contract {id}", ex);
				_logger.LogError(ex
					, "Uri: '{CustomFields_Restore_RequestUri}', {CustomFields_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}

		/// <summary>
		///     Saves a changed CustomField.
		/// </summary>
		/// <param name="id">CustomField identification</param>
		/// <param name="data">Data to update, including changed elements</param>
		/// <returns>A CustomField with updated values</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response>
		/// <response code="400">Bad Request. See errors</response>
        [ProducesResponseType(200, Type = typeof(CustomField))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> Edit(int id, CustomField data)
		{
			try
			{
				var customField = _customFieldManager.GetById(id, false, false);

				if (customField == null)
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
					return NotFound(resultFail);
				}

				// Connect to existing CustomField entity object.
				data.CustomFieldId = id;

				// Validation runs after the id is set so that it sees the record being edited.
				var errors = ValidationHelper.ValidateItem(data);
				// Files arrive as base64 text; they are decoded into bytes only when the client
				// marks them changed, so unchanged files keep their stored content. Malformed
				// base64 throws FormatException and ends in the 500 branch.
				foreach (CustomValue customValue in data.CustomValues)
				{
					if (customValue.FileChanged && customValue.FileBase64 is not null)
					{
						customValue.File = Convert.FromBase64String(customValue.FileBase64);
					}
				}

				// A case-insensitive match with the field's current name counts as available, so
				// renaming a field to itself, or changing only its letter case, does not trip the
				// uniqueness check against its own record.
				bool nameAvailable = string.Compare(customField.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0 ||
				                     _customFieldManager.IsNameAvailable(data.Name);

				if (!nameAvailable)
				{
					errors.Add(new Error { Title = "Custom Field name", Message = "Custom Field name already in use on another Custom Field" });
				}

				// Validation errors and a name clash are gathered together and returned as one
				// 400, so the caller sees every problem at once.
				if (errors.Count > 0)
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);
					return BadRequest(resultFail);
				}

				// Save the element
				customField = _customFieldManager.Save(data, SequentialGuid.NewSequentialGuid());

				var resultCustomField = ApiCollectionHelper.GetOkApiCollection(HttpContext, customField);
				return Ok(resultCustomField);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Edit Custom Field failed", ex);
				_logger.LogError(ex
					, "Uri: '{CustomFields_Edit_RequestUri}', {CustomFields_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}


		/// <summary>
		///     Add a new CustomField.
		/// </summary>
		/// <param name="data">New data to save</param>
		/// <returns>An added CustomField</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /> - <strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="201">Created</response>
		/// <response code="400">Bad Request. See errors</response>
        [ProducesResponseType(201, Type = typeof(CustomField))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[ActionName("Add")]
		[HttpPost]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> Add(CustomField data)
		{
			try
			{
				var errors = ValidationHelper.ValidateItem(data);

				//the system assert the new name is unique this is checked to return an understandable validation
				if (!_customFieldManager.IsNameAvailable(data.Name))
				{
					errors.Add(new Error { Title = "Custom Field name", Message = "Custom Field name already in use on another Custom Field" });
				}

				if (errors.Count > 0)
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);
					return BadRequest(resultFail);
				}

				// Decoding runs after validation, so a rejected request never decodes its files.
				foreach (CustomValue customValue in data.CustomValues)
				{
					if (customValue.FileChanged && customValue.FileBase64 is not null)
					{
						customValue.File = Convert.FromBase64String(customValue.FileBase64);
					}
				}
				// Create new instance of the Custom Field
				var customField = _customFieldManager.Save(data, SequentialGuid.NewSequentialGuid());
				var resultCustomField = ApiCollectionHelper.GetOkApiCollection(HttpContext, customField);
				return Ok(resultCustomField);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Add Custom Field failed", ex);
				_logger.LogError(ex
					, "Uri: '{CustomFields_Add_RequestUri}', {CustomFields_Add_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}

		/// <summary>
		///     Checks if Custom Field name is available to be used
		/// </summary>
		/// <param name="name">Name to validate</param>
		/// <param name="id">Id of Custom Field (only to be used on edit)</param> 
		/// <returns>true if name is available, false if already in use</returns>
		/// <remarks>Required permission:<para /> - <strong>Administrator</strong> {Built-in Group} <para /><strong>Repository_A:Repository_CustomFields</strong> {User defined Role}</remarks>
		/// <response code="200">Success</response> 
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_CustomFields")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = default)
		{
			try
			{
				// Null, empty or whitespace-only names are rejected with 400 before any lookup.
				if (string.IsNullOrWhiteSpace(name))
				{
					var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Name must be set");
					return BadRequest(resultFail);
				}

				var nameAvailable = false;

				// The id comes only from the "{id:int}/IsNameAvailable" route; the plain route
				// leaves it null and checks the name against all fields.
				if (id.HasValue)
				{
					var customField = _customFieldManager.GetById(id.Value, false, false);

					if (customField == null)
					{
						var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Custom Field id '{id}' does not match with any of the existing Custom Fields");
						return NotFound(resultFail);
					}


					// Same rule as in Edit: a name equal to this field's current name, ignoring
					// case, is reported as available without asking the manager.
					if (string.Compare(customField.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						// Same Custom Field
						nameAvailable = true;
					}
				}

				// Reached with no id, or when the id's current name differs, so the manager's
				// uniqueness check decides.
				if (!nameAvailable)
				{
					nameAvailable = _customFieldManager.IsNameAvailable(name);
				}

				var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, nameAvailable);
				return Ok(result);
			}
			catch (Exception ex)
			{
				var resultFail = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to check if name '" + name + "' for Custom Field is available", ex);
				_logger.LogError(ex
					, "Uri: '{CustomFields_IsNameAvailable_RequestUri}', {CustomFields_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), resultFail.GetErrorMessageForLog());
				return StatusCode(StatusCodes.Status500InternalServerError, resultFail);
			}
		}
	}
}
