using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Provides Create, retrieve, update, and delete Stylesheet Api methods.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="StylesheetsController"/> class.
    /// </remarks>
    [ApiController]
    [Route("api/Stylesheets")]
    public class StylesheetsController(ILogger<StylesheetsController> logger, StylesheetManager stylesheetManager) : ControllerBase
    {
        internal static string RoutePrefix = "Stylesheets";

        private readonly ILogger<StylesheetsController> _logger = logger;
        private readonly StylesheetManager _stylesheetManager = stylesheetManager;

        /// <summary>
        /// Retrieve all Stylesheets. Results are paginated.
        /// </summary>
        /// <param name="includeDeleted">Flag to indicate whether to also include soft-deleted-items or not. Default value is 'false'.</param>
        /// <param name="numberOfItems">Results are segmented in pages and this attribute indicates how many items per page. Default value is '25' items per page.</param>
        /// <param name="page">Specifies which page to show, default value is '1' for first page.</param>
        /// <param name="filter">Optional Filter results by using a character-string.</param>
        /// <param name="orderBy">Optional property name to sort(OrderBy) the results by, for example "Name"</param>
        /// <response code="200">Ok, stylesheets retrived successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Stylesheet>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // This empty list is what the response carries when the pagination check rejects
                // the request.
                IList<Stylesheet> stylesheets = [];

                int totalNumberOfItems = 0;

                // A missing includeDeleted and an explicit false both mean active stylesheets
                // only. Soft-deleted items are listed only when the value is true.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    totalNumberOfItems = _stylesheetManager.CountAll(filter);

                    // The count is taken before fetching so the pagination check can use it. When
                    // the check fails, nothing is fetched and the empty list from the start is
                    // returned with status 200 and the real total.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        stylesheets = _stylesheetManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    totalNumberOfItems = _stylesheetManager.CountAllActive(filter);

                    // This is the same count-then-fetch order as the branch above, using the
                    // active-only count and list.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        stylesheets = _stylesheetManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // The X-Unfiltered-Number-Of-Items header lets a client show something like "3 of
                // 40" next to the filtered page. It must get the same deleted-or-active choice as
                // the branch above, or the two numbers would count different sets.
                int unfilteredNumberOfItems = UnfilteredCount(includeDeleted.HasValue && includeDeleted.Value, filter, totalNumberOfItems);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheets.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> {
                    { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() }
                });

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Every exception in an action is turned into a 500 with an error collection. It
                // is also logged together with the request URI so the failing call can be traced.
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to List Stylesheets with specified query parameters", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_List_RequestUri}', {Stylesheets_List_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Get Stylesheet with specified id.
        /// </summary>
        /// <param name="id">Stylesheet id.</param>
        /// <response code="200">Ok, stylesheet retrived successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="404">Not Found, no matching ms with the specified id.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("{id:int}")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(Stylesheet))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                var stylesheet = _stylesheetManager.GetById(id);

                // When no stylesheet matches the id, the answer is 404 with an error collection
                // rather than an empty 200.
                if (stylesheet == null)
                {
                    var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                    return NotFound(nonExistingStylesheetApiCollection);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheet);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Stylesheet with id '{id}'", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Get_RequestUri}', {Stylesheets_Get_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Get the Template CDATA content for the Stylesheet with indicated id.
        /// </summary>
        /// <param name="id">Stylesheet id.</param>
        /// <response code="200">Ok, stylesheet retrived successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="404">Not Found, no matching ms with the specified id.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("{id:int}/template")]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200, Type = typeof(string))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Template(int id)
        {
            try
            {
                var stylesheet = _stylesheetManager.GetById(id);

                if (stylesheet == null)
                {
                    var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                    return NotFound(nonExistingStylesheetApiCollection);
                }

                // Only the Template content is returned here, not the whole stylesheet, and any
                // signed-in user may fetch it.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheet.Template);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Stylesheet Template with id '{id}'", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Template_RequestUri}', {Stylesheets_Template_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Get Stylesheet for Transform with indicated id.
        /// </summary>
        /// <param name="id">Stylesheet id.</param>
        /// <response code="200">Ok, stylesheet retrived successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="404">Not Found, no matching ms with the specified id.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("{id:int}/ToTransform")]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200, Type = typeof(Stylesheet))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> ToTransform(int id)
        {
            try
            {
                var stylesheet = _stylesheetManager.GetById(id);

                if (stylesheet == null)
                {
                    var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                    return NotFound(nonExistingStylesheetApiCollection);
                }

                // This returns the same object as Get, but under the Authenticated policy rather
                // than Administrator.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheet);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Stylesheet with id '{id}'", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_ToTransform_RequestUri}', {Stylesheets_ToTransform_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Get the list of Stylesheets that is used by a specific Message Type.
        /// </summary>
        /// <param name="messageTypeId">The id of the Message Type.</param>
        /// <param name="includeNameLinks">
        /// When <c>true</c>, populates <see cref="Stylesheet.NameLinks"/> on each returned Stylesheet
        /// with the items that currently use the Stylesheet. Defaults to <c>false</c>.
        /// </param>
        /// <response code="200">Ok, stylesheets retrieved successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to any of the Settings Administrators or Settings Users groups.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("ByMessageType")]
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Stylesheet>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> GetStylesheetByMessageTypeId(int messageTypeId, bool includeNameLinks = false)
        {
            try
            {
                // includeNameLinks is passed straight through. When it is false, NameLinks on each
                // returned stylesheet are not filled.
                var stylesheets = _stylesheetManager.GetLightByMessageType(messageTypeId, includeNameLinks);
                // This list is not paged, so page and page size are passed as -1. The total is the
                // number of stylesheets returned for the message type.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheets.ToList(), new Pagination(stylesheets.Count, -1, -1));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get the list of Stylesheets for Message Type with id '{messageTypeId}'", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_ByMessageType_RequestUri}', {Stylesheets_ByMessageType_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Get Stylesheet with specified name.
        /// </summary>
        /// <param name="name">Stylesheet name.</param>
        /// <response code="200">Ok, stylesheet retrived successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="404">Not Found, no matching ms with the specified name.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("GetByName")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(Stylesheet))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            try
            {
                // A null result is treated as no match and answered with 404.
                var stylesheet = _stylesheetManager.GetByName(name);

                if (stylesheet == null)
                {
                    var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Stylesheet name '" + name + "' does not match with any of the existing Stylesheets");
                    return NotFound(nonExistingStylesheetApiCollection);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheet);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Stylesheet by name '" + name + "'", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_GetByName_RequestUri}', {Stylesheets_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Add a Stylesheet.
        /// </summary>
        /// <param name="data">The stylesheet to create.</param>
        /// <param name="correlationId">Optional correlation identifier for logging (JSON file name generation).</param>
        /// <response code="201">Created, a stylesheet has been created successfully.</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="400">Bad Request, Input error(s).</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpPost("")]
        [Authorize(Policy = "Administrator")]
        [ActionName("Add")]
        [ProducesResponseType(201, Type = typeof(Stylesheet))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Add(Stylesheet data, Guid? correlationId = null)
        {
            try
            {
                // Validation and the name check both run before the 400 decision, so a caller gets
                // every input error in a single response.
                var validationErrors = ValidationHelper.ValidateItem(data);

                if (!_stylesheetManager.IsNameAvailable(data.Name))
                {
                    validationErrors.Add(new Error() { Title = "Error", Message = "The Stylesheet name is already in use" });
                }

                if (validationErrors.Count > 0)
                {
                    var error400ApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", validationErrors);
                    return BadRequest(error400ApiCollection);
                }

                // The same fallback applies here: an absent correlationId is replaced by a new
                // sequential Guid.
                var stylesheet = _stylesheetManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, stylesheet);

                // The Location of the 201 response is the Href the collection helper built for the
                // saved stylesheet.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to create the Stylesheet", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Add_RequestUri}', {Stylesheets_Add_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Updates a Stylesheet.
        /// </summary>
        /// <param name="id">The id of the stylesheet to update.</param>
        /// <param name="data">The stylesheet.</param>
        /// <param name="correlationId">Optional correlation identifier for logging (JSON file name generation).</param>
        /// <response code="200">Ok, a stylesheet has been updated successfully.</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="400">Bad Request, Input error(s).</response>
        /// <response code="404">Not Found, no matching stylesheet with the specified id.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpPut("{id:int}")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(Stylesheet))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Edit(int id, Stylesheet data, Guid? correlationId = null)
        {
            try
            {
                // The lookup comes first so an unknown id gives 404 before any validation or name
                // checks run.
                var existingStylesheet = _stylesheetManager.GetById(id);

                if (existingStylesheet == null)
                {
                    var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                    return NotFound(nonExistingStylesheetApiCollection);
                }

                // The id from the route overwrites any id in the body, so a request can only
                // update the stylesheet named in its URL. It is set before validation so the
                // validator sees the final id.
                data.StylesheetId = id;
                var validationErrors = ValidationHelper.ValidateItem(data);

                bool isSameName;
                // Keeping the current name, even with different casing under the current culture,
                // skips the availability lookup. Only a genuinely different name is checked
                // against the store.
                if (string.Compare(existingStylesheet.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    isSameName = true;
                else
                    isSameName = _stylesheetManager.IsNameAvailable(data.Name);

                // Here isSameName is true either when the name is unchanged or when the new name
                // is free. False means the name belongs to another stylesheet.
                if (!isSameName)
                {
                    validationErrors.Add(new Error() { Title = "Erorr", Message = "Stylesheet name is already in use" });
                }

                // Validation errors and the name conflict are gathered first and returned together
                // in one 400. Nothing is saved while any error exists.
                if (validationErrors.Count > 0)
                {
                    var error400ApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", validationErrors);
                    return BadRequest(error400ApiCollection);
                }

                // When no correlationId is supplied, a new sequential Guid is used, so every save
                // carries one.
                _stylesheetManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());
                // A successful update answers with the Success status text, not the saved
                // stylesheet.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Stylesheet with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Edit_RequestUri}', {Stylesheets_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Restore a deleted Stylesheet.
        /// </summary>
        /// <param name="id">The id of the stylesheet to restore.</param>
        /// <param name="correlationId">Optional correlation identifier for logging (JSON file name generation).</param>
        /// <response code="200">Ok, the Stylesheet has been restored successfully</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpPut("{id:int}/Restore")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // No existence check is made here either. Any failure from the manager reaches the
                // catch below and is returned as 500.
                _stylesheetManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Stylesheet with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Restore_RequestUri}', {Stylesheets_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Delete an existing Stylesheet.
        /// </summary>
        /// <param name="id">The id of the Stylesheet to delete.</param>
        /// <param name="correlationId">Optional correlation identifier for logging (JSON file name generation).</param>
        /// <response code="200">Ok, stylesheet deleted</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpDelete("{id:int}")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // Only the id is set on the stylesheet handed to the manager, and there is no
                // lookup first. What happens for an unknown id depends on the manager, and any
                // exception it throws becomes a 500.
                _stylesheetManager.Delete(new Stylesheet { StylesheetId = id }, correlationId ?? SequentialGuid.NewSequentialGuid());
                // A delete answers with the OnHold status text, where restore and edit answer with
                // Success.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.OnHold.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Stylesheet with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_Delete_RequestUri}', {Stylesheets_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// Validate if the name for the stylesheet is available.
        /// </summary>
        /// <param name="name">Name to check uniqeness for.</param>
        /// <param name="id">Optional id of the Stylesheet, if modifying an existing Stylesheet (To and exeception for the Stylesheet existing).</param>
        /// <response code="200">Ok, validation completed. If <em>true</em> name is available otherwise <em>false</em>.</response>
        /// <response code="401">Unauthorized, the user does not belong to the Administrator Group.</response>
        /// <response code="400">Bad Request, 'name' must be provided.</response>
        /// <response code="500">Internal Server Error, please try again later.</response>
        [HttpGet("IsNameAvailable")]
        [HttpGet("{id:int}/IsNameAvailable"), ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Empty and whitespace-only names are rejected before any lookup, so the store is
                // never asked about a blank name.
                if (string.IsNullOrWhiteSpace(name))
                {
                    var error400ApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, name must be set");
                    return BadRequest(error400ApiCollection);
                }

                var isSameName = false;

                // With an id, the name is compared against that stylesheet's own current name. An
                // unknown id gives 404, even though the documented responses list only 200, 400,
                // 401 and 500.
                if (id != null)
                {
                    var existingStylesheet = _stylesheetManager.GetById(id.Value);

                    if (existingStylesheet == null)
                    {
                        var nonExistingStylesheetApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Stylesheet id '{id}' does not match with any of the existing Stylesheets");
                        return NotFound(nonExistingStylesheetApiCollection);
                    }

                    // The comparison uses the current culture and ignores case, the same rule Edit
                    // applies, so this check and a later save agree.
                    if (string.Compare(existingStylesheet.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        isSameName = true;
                    }
                }

                // The store is asked only when the name differs from the stylesheet's own name, or
                // when no id was given.
                if (!isSameName)
                {
                    isSameName = _stylesheetManager.IsNameAvailable(name);
                }

                // The returned flag is true when the name is free or is the stylesheet's own name,
                // and false otherwise.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isSameName);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check if name '" + name + "' for the Stylesheet is available", ex);
                _logger.LogError(ex, "Uri: '{Stylesheets_IsNameAvailable_RequestUri}', {Stylesheets_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

                return StatusCode(500, errorApiCollection);
            }
        }

        /// <summary>
        /// The unfiltered total is the count for the same scope as the list, deleted included or
        /// active only, with the filter dropped. When no filter is given, the count already taken
        /// is reused instead of querying again. For example, with 40 active stylesheets and a
        /// filter matching 3, the pagination total is 3 and this returns 40.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
        {
            if (string.IsNullOrEmpty(filter))
            {
                //filter wasn't used, hence unfiltered number of items is the total number of items
                return totalNumberOfItems;
            }
            else
            {
                if (includeDeleted)
                {
                    return _stylesheetManager.CountAll();
                }
                else
                {
                    return _stylesheetManager.CountAllActive();
                }
            }
        }
    }
}
