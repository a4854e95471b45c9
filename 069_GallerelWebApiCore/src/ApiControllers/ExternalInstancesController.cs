/*
 * Serves administrator-only HTTP endpoints for external instance records: paged listing, lookup by
 * id or name, create, update, soft delete and restore, a name-availability check, and a
 * reachability probe. Every action hands the data work to the injected ExternalInstanceManager and
 * wraps what comes back in an ApiCollection built by ApiCollectionHelper. Any exception thrown
 * inside an action is caught, logged with the request URI, and returned as a 500 ApiCollection, so
 * callers never see a raw exception. Add, Edit, Restore and Delete pass a correlation id to the
 * manager and create a sequential Guid when the caller sends none. Name uniqueness is enforced in
 * Add and Edit and offered on its own through IsNameAvailable, where a record may keep its own
 * name under a case-insensitive comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Represents the ExternalInstances controller.
    /// </summary>
    [ApiController]
    [Route("api/ExternalInstances")]
    public class ExternalInstancesController : ControllerBase
    {
        /// <summary>
        /// Holds the same segment as the Route attribute on the class, but that attribute uses its
        /// own literal, so editing one leaves the other unchanged.
        /// </summary>
        internal static string RoutePrefix = "ExternalInstances";
        /// <summary>
        /// Used only in the catch blocks, where it writes structured entries whose placeholder
        /// names are distinct for each action.
        /// </summary>
        private readonly ILogger<ExternalInstancesController> _logger;
        /// <summary>
        /// Every action depends on this manager for reads, writes and name checks; the controller
        /// keeps no record state of its own between requests.
        /// </summary>
        private readonly ExternalInstanceManager _externalInstanceManager;

        /// <summary>
        /// Both dependencies come from dependency injection and are stored without null checks, so
        /// a missing registration shows up later, when an action first uses them.
        /// </summary>
        public ExternalInstancesController(ILogger<ExternalInstancesController> logger
            , ExternalInstanceManager externalInstanceManager)
        {
            this._logger = logger;
            this._externalInstanceManager = externalInstanceManager;
        }

        /// <summary>
        /// Get all External Instances
        /// </summary>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="orderBy"></param>
        [ProducesResponseType(200, Type = typeof(IEnumerable<EventDetail>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            // Counts first and fetches second, so the reply carries the total even when the
            // requested page is rejected and no rows are returned.
            try
            {
                // Starts as an empty list so that a rejected page still yields a 200 reply with
                // zero items instead of a null.
                IList<ExternalInstance> instances = new List<ExternalInstance>();
                int totalCount = 0;

                // A null or false includeDeleted both fall through to the active-only branch; only
                // an explicit true also returns soft-deleted records.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The count takes the same filter as the fetch, so the pagination total
                    // describes the filtered set and not the whole table.
                    totalCount = _externalInstanceManager.CountAll(filter);
                    // If the helper rejects this count, page size and page number together, GetAll
                    // is skipped and instances stays empty.
                    if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        instances = _externalInstanceManager.GetAll(numberOfItems, page, filter, orderBy);
                    }
                }
                else
                {
                    totalCount = _externalInstanceManager.CountAllActive(filter);
                    if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                    {
                        instances = _externalInstanceManager.GetAllActive(numberOfItems, page, filter, orderBy);
                    }
                }

                // Pagination gets the total count together with the caller's page and size, even
                // when the list is empty; ToList passes a List rather than the IList to the
                // helper.
                var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, instances.ToList(), new Pagination(totalCount, page, numberOfItems));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The 500 collection is built before logging so that the log entry and the reply
                // body contain the same error message text.
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to Get the External Instances", ex);

                // Logs the full request URI, so the failing query string (page, filter, orderBy)
                // can be traced from the entry.
                _logger.LogError(ex, "Uri: '{ExternalInstances_List_RequestUri}', {ExternalInstances_List_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Retrieve a specified External Instance
        /// </summary>
        /// <param name="id"></param>
        [ProducesResponseType(200, Type = typeof(ExternalInstance))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // A null from the manager is treated as an unknown id and becomes a 404 with the
                // id quoted back; a lookup failure is treated as an exception and becomes a 500.
                var instance = _externalInstanceManager.GetById(id);

                if (instance is null)
                {
                    var notFoundApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided External Instance id '{id}' does not match with any of the existing External Instance.");
                    return NotFound(notFoundApiCollection);

                }
                else
                {
                    // The single record is wrapped as-is with no pagination, unlike List.
                    var okApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, instance);
                    return Ok(okApiCollection);
                }
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to Get the External Instance with Id: {id}", ex);

                _logger.LogError(ex, "Uri: '{ExternalInstances_Get_RequestUri}', {ExternalInstances_Get_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Retrieve the External Instance by Name
        /// </summary>
        /// <param name="name"></param>
        [ProducesResponseType(200, Type = typeof(ExternalInstance))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet("GetByName/{name}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            try
            {
                // The name comes from the route segment after GetByName, and how it is matched
                // against stored names is left to the manager.
                var externalInstance = _externalInstanceManager.GetByName(name);

                if (externalInstance is null)
                {
                    // The caller's name is echoed into the 404 message, so a mistyped value can be
                    // seen in the reply.
                    var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided External Instance name '{name}' does not match with any of the existing External Instances.");
                    return NotFound(apiCollectionNotFound);
                }
                else
                {
                    var apiCollectionOk = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, externalInstance);
                    return Ok(apiCollectionOk);
                }
            }
            catch (Exception ex)
            {
                // The message leaves out the name; the log line still carries it within the
                // request URI.
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get External Instance", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_GetByName_RequestUri}', {ExternalInstances_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Add a new External Instance
        /// </summary>
        /// <param name="data"></param>
        /// <param name="correlationId"></param>
        [ProducesResponseType(201, Type = typeof(ExternalInstance))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(ExternalInstance data, Guid? correlationId = null)
        {
            try
            {
                // ValidateItem's result is extended below, so field errors and a name clash are
                // returned together in one 400 reply rather than one after another.
                var messages = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                // Here the name is checked against all existing names with no exemption; Edit, by
                // contrast, skips this check when a record keeps its own name.
                if (!_externalInstanceManager.IsNameAvailable(data.Name))
                {
                    messages.Add(new Error() { Title = "External Instance name", Message = "The External Instance name is already in use" });
                }

                // Any message at all, from validation or from the name check, blocks the save.
                if (messages.Count > 0)
                {
                    var badApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", messages);
                    return BadRequest(badApiCollection);
                }

                // The record returned by Save, not the posted data, is wrapped, so values filled
                // in during saving reach the caller.
                var externalInstance = _externalInstanceManager.Save(data, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
                var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, externalInstance);
                // The Location header is taken from the collection's Href, which the helper builds
                // from the current HttpContext.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add External Instance", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_Add_RequestUri}', {ExternalInstances_Add_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Update a specified External Instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="correlationId"></param>
        [ProducesResponseType(200, Type = typeof(ExternalInstance))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, ExternalInstance data, Guid? correlationId = null)
        {
            try
            {
                // The existence check runs before validation, so an unknown id gets a 404 even
                // when the body is invalid too.
                var instance = _externalInstanceManager.GetById(id);

                if (instance is null)
                {
                    var notFoundApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided External Instance id '{id}' does not match with any of the existing External Instances.");
                    return NotFound(notFoundApiCollection);
                }

                // The route id overwrites any id in the body before validation and save, so the
                // URL always decides which record is updated.
                data.ExternalInstanceId = id;

                var messages = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                // If Name has been changed then Name must be validated...
                bool nameOk;

                // A name equal to the stored one apart from letter case counts as unchanged, so
                // renaming "Alpha" to "ALPHA" passes without asking the manager, while "Beta" is
                // checked for availability.
                if (string.Compare(instance.Name, data.Name, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    nameOk = true;
                }
                else
                {
                    // A different name goes to the manager; without the branch above, a record
                    // keeping its own name would be reported as clashing with itself.
                    nameOk = _externalInstanceManager.IsNameAvailable(data.Name);
                }

                if (nameOk is false)
                {
                    messages.Add(new Error() { Title = "External Instance name", Message = "The External Instance name is already in use" });
                }

                // Field errors and a name clash share one Bad Request reply, as in Add.
                if (messages.Count > 0)
                {
                    var badApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", messages);
                    return BadRequest(badApiCollection);
                }
                else
                {
                    // Save takes the whole posted object with the route id set; fields left out of
                    // the body are passed to the manager as they are.
                    var externalInstance = _externalInstanceManager.Save(data, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
                    var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, externalInstance);
                    // An update answers 200 with the saved record, where Add answers 201 with a
                    // Location header.
                    return Ok(apiCollection);
                }
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not edit External Instance", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_Edit_RequestUri}', {ExternalInstances_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Restore a soft deleted External Instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="correlationId">The unique identifier of the operation.  Default: Automatically added by Gallerel</param>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // No existence check is made first; an unknown id gets the Completed reply unless
                // the manager throws, in which case the catch turns it into a 500.
                _externalInstanceManager.Restore(id, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
                // The body is the enum member's name as a string, not a record or a boolean.
                var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, Libraries.Model.Api.v1_0.ActionStatus.Completed.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore External Instance", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_Restore_RequestUri}', {ExternalInstances_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Soft Delete an existing External Instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="correlationId">The unique identifier of the operation.  Default: Automatically added by Gallerel</param>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // Like the other actions, a failure here is logged and turned into the Error
                // reply. No existence check is made, so an unknown id still gets a Deleted reply
                // when the manager does not throw.
                _externalInstanceManager.Delete(new ExternalInstance() { ExternalInstanceId = id }, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());
                // As in Restore, the reply carries the enum name as a string, here Deleted.
                var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, Libraries.Model.Api.v1_0.ActionStatus.Deleted.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not delete External Instance", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_Delete_RequestUri}', {ExternalInstances_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Determines whether [is name available] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="id">The Identity of a specific External Instance name.</param>
        /// <returns></returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Null and empty names are rejected before any lookup; a name that is only
                // whitespace is not caught here and goes on to the manager.
                if (string.IsNullOrEmpty(name))
                {
                    var apiCollectionBadRequest = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, name must be set");
                    return BadRequest(apiCollectionBadRequest);
                }

                // Starts false so that the manager is asked unless the id branch below proves the
                // name belongs to the given record.
                var nameOk = false;

                // The id is filled in only through the "{id:int}/IsNameAvailable" route; on the
                // plain route it stays null and the manager alone decides.
                if (id.HasValue)
                {
                    // The Api has to validate that the External Instance [id] exists!
                    var externalInstance = _externalInstanceManager.GetById(id.Value);

                    // An id that matches no record ends the request with a 404 instead of falling
                    // back to a plain availability check.
                    if (externalInstance is null)
                    {
                        var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided External Instance id '{id}' does not match with any of the existing External Instances.");
                        return NotFound(apiCollectionNotFound);
                    }
                    else
                    {
                        // Case when the name was the same as id External Instance, then we are ok. (Case Insensitive compare.)
                        if (string.Compare(externalInstance.Name, name, System.StringComparison.CurrentCultureIgnoreCase) == 0)
                        {
                            nameOk = true;
                        }
                    }
                }

                // For record 7 named "Alpha", asking with "alpha" returns true here without a
                // manager call, while "Gamma" is passed to the manager, whose answer is returned
                // unchanged.
                if (nameOk is false)
                {
                    // Validate name...
                    nameOk = _externalInstanceManager.IsNameAvailable(name);
                }

                // The boolean result is wrapped in the usual ApiCollection; "taken" is a 200 with
                // false, not an error status.
                var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, nameOk);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not check if External Instance name is available", ex);
                _logger.LogError(ex, "Uri: '{ExternalInstances_IsNameAvailable_RequestUri}', {ExternalInstances_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }

        /// <summary>
        /// Get the current status (IsAlive) for a specific External Instance.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="httpClientFactory"></param>
        [ProducesResponseType(200, Type = typeof(ExternalInstance))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/IsAlive")]
        [HttpGet]
        [ActionName("IsAlive")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetIsAlive(int id, [FromServices] IHttpClientFactory httpClientFactory)
        {
            try
            {
                // The probe needs the stored URI, so the record is loaded first and an unknown id
                // never triggers a network call.
                var instance = _externalInstanceManager.GetById(id);

                // The APi has to validate that the External Instance [id] exists!
                if (instance is null)
                {
                    var apiCollectionNotFound = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided External Instance id '{id}' does not match with any of the existing External Instances.");
                    return NotFound(apiCollectionNotFound);
                }
                else
                {
                    var collection = new Collection();

                    // A new connection manager is built on each call from the injected factory,
                    // aimed at the record's URI, with Timeout set to 5 and default credentials
                    // turned on.
                    Libraries.AspNetCore.Api.ApiConnectionManagerCore api_cm = new(httpClientFactory, instance.URI, string.Empty) { Timeout = 5, UseDefaultCredentials = true };
                    // When the probe throws instead of returning false, the catch below turns that
                    // into a 500 rather than a false status.
                    bool result = await api_cm.IsAlive();

                    // Pagination of one item, page one, size one describes the single boolean
                    // result, unlike Get, which sends no pagination.
                    var apiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result, new Pagination(1, 1, 1));

                    return Ok(apiCollection);
                }
            }
            catch (Exception ex)
            {
                // External Instance has a problem...
                var errorApiCollection = Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"There is a problem to acquire the status of the External Instance with Id: {id}", ex);
                // The entry records the request URI, so the id of the instance that failed the
                // probe is kept in the log.
                _logger.LogError(ex, "Uri: '{ExternalInstances_IsAlive_RequestUri}', {ExternalInstances_IsAlive_ErrorMessage}", HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
            }
        }
    }
}
