/*
 * Serves the log agent sources over HTTP and wraps every answer in an ApiCollection built by
 * ApiCollectionHelper. It covers listing, lookups, create, edit, soft delete and restore, batch
 * actions, availability checks, status codes and permanent deletion. Almost every action hands the
 * data work to the injected LogAgentManager and adds only input checks, the choice of HTTP status
 * and error logging around it. Each write makes a fresh sequential GUID and passes it to the
 * manager as the correlation id. Add and Edit check name and value-id uniqueness here, as calls
 * separate from the save that follows. Get, GetByName, GetByValueId, GetLogStatusCodesByLogAgent
 * and the three batch actions have no catch of their own; the other actions turn any exception
 * into a logged 500.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.AspNetCore.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Provides actions that handles LogAgents that is used to write to the LogMessage Database.
    /// </summary>
    [ApiController]
    [Route("api/LogAgents")]
    public class LogAgentsController : ControllerBase
    {
        internal static string RoutePrefix = "LogAgents";

        /// <summary>
        /// Used only in the catch blocks and handed to the batch helpers and
        /// HardDeleteResponse.RunAsync, so successful requests write nothing here.
        /// </summary>
        private readonly ILogger<LogAgentsController> _logger;
        private readonly LogAgentManager _logAgentManager;
        /// <summary>
        /// Read only by GetLogStatusCodesByLogAgent.
        /// </summary>
        private readonly LogStatusCodeManager _logStatusCodeManager;
        /// <summary>
        /// Used only to build the tag-change actions for TagsBatch.
        /// </summary>
        private readonly TagManager _tagManager;

        /// <summary>
        /// All four services arrive through dependency injection and are stored as given. The
        /// controller keeps no other per-instance state, so every action works only through these
        /// managers.
        /// </summary>
        public LogAgentsController(ILogger<LogAgentsController> logger, LogAgentManager logAgentManager, LogStatusCodeManager logStatusCodeManager, TagManager tagManager)
        {
            _tagManager = tagManager;
            _logger = logger;
            _logAgentManager = logAgentManager;
            _logStatusCodeManager = logStatusCodeManager;
        }

        /// <summary>
        /// Return all LogAgents available.
        /// </summary>
        /// <param name="includeDeleted">Should deleted LogAgentSources be returned?</param>
        /// <param name="numberOfItems">Number of LogAgentSources per page.</param>
        /// <param name="page">Page number.</param>
        /// <param name="filter">Filter LogAgents matching this string.</param>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogAgent>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", long? logAgentValueId = null, string orderBy = null, string tagIds = null)
        {
            // The try covers the counts as well as the page query, so a failure in either becomes
            // the 500 response below.
            try
            {
                // tagIds arrives as one query string and GetIntListFromString turns it into a list
                // of ints. The same list goes to both the count and the page query, so the total
                // and the items are filtered alike.
                var tags = Other.GetIntListFromString(tagIds);

                // Starts as an empty list, so a page the pagination check rejects still yields a
                // valid, empty response.
                IEnumerable<LogAgent> logAgents = new List<LogAgent>();
                int totalNumberOfItems = 0;
                var unfilteredCount = 0;

                // Only an explicit true takes the path that includes deleted agents; null and
                // false both list active agents only.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // Counts with the same filter, value id and tags as the page query, so the
                    // pagination total describes the filtered set.
                    totalNumberOfItems = _logAgentManager.CountAll(filter, logAgentValueId, tags);
                    unfilteredCount = string.IsNullOrEmpty(tagIds) ? UnfilteredCount(true, filter, logAgentValueId, totalNumberOfItems) : _logAgentManager.CountAll();

                    // If ValidPaginationGetAll rejects this mix of total, page size and page, the
                    // page query is skipped. logAgents then stays empty and the response is a 200
                    // with no items but the real total.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        logAgents = _logAgentManager.GetAll(numberOfItems, page, filter, logAgentValueId, orderBy, tags);
                    }
                }
                else
                {
                    // Same steps as above, but counting and reading only active agents.
                    totalNumberOfItems = _logAgentManager.CountAllActive(filter, logAgentValueId, tags);
                    unfilteredCount = string.IsNullOrEmpty(tagIds) ? UnfilteredCount(false, filter, logAgentValueId, totalNumberOfItems) : _logAgentManager.CountAllActive();

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        logAgents = _logAgentManager.GetAllActive(numberOfItems, page, filter, logAgentValueId, orderBy, tags);
                    }
                }

                // The extra header X-Unfiltered-Number-Of-Items carries the count from
                // UnfilteredCount. With 40 active agents and a filter that matches 3, the
                // pagination total is 3 and the header is "40".
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents.ToList(),
                                                                           new Pagination(totalNumberOfItems, page, numberOfItems),
                                                                           new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                return apiCollection;
            }
            catch (Exception ex)
            {
                // The error collection is built first, so the same message is both logged and
                // returned to the caller.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Error while listing LogAgents", ex);

                // The placeholder names are unique to this action, so its log entries can be told
                // apart from other actions' entries. The request URI is logged with the error.
                _logger.LogError(ex, "Uri: '{LogAgents_List_RequestUri}', {LogAgents_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Return a LogAgent by its Id.
        /// </summary>
        /// <param name="id">Unique identifier for LogAgent object.</param>
        [ProducesResponseType(200, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // No try here, so an exception from the manager is not caught by this action and goes
            // on to the ASP.NET Core pipeline. A null result is the only case that becomes a 404.
            var logAgent = _logAgentManager.GetById(id);

            if (logAgent == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                return NotFound(apiCollection);
            }

            var apiCollectionOK = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgent);
            return apiCollectionOK;
        }

        /// <summary>
        /// Get documents (e.g count) classified as generated by this LogAgent.
        /// </summary>
        /// <param name="id">Unique identifier for LogAgent object.</param>
        [ProducesResponseType(200, Type = typeof(LogAgentGeneratedDocuments))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet("{id:int}/GeneratedDocuments")]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetGeneratedDocuments(int id)
        {
            try
            {
                // A null result for the id becomes a 404. A non-integer id never reaches this
                // action because of the {id:int} route constraint.
                var logAgent = _logAgentManager.GetGeneratedDocuments(id);

                if (logAgent == null)
                {
                    return NotFound(ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources."));
                }

                return ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgent);
            }
            catch (Exception ex)
            {
                var apiCollection =
                        ApiCollectionHelper.GetApiCollection(500, "Could not count the generated documents of the Log Agent", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_GeneratedDocuments_RequestUri}', {LogAgents_GeneratedDocuments_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Return a LogAgent by its name.
        /// </summary>
        /// <param name="name">Name of the LogAgent.</param>
        [ProducesResponseType(200, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet("GetByName/{name}")]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // The name comes from the route segment and is passed on unchanged. There is no catch,
            // as in Get.
            var logAgents = _logAgentManager.GetByName(name);

            // 404 NotFound
            if (logAgents == null)
            {
                var apiCollection =
                    ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided log agent source name '{name}' does not match with any of the existing log agent sources.");
                return NotFound(apiCollection);
            }

            // 200 Ok
            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents);
            return apiCollectionOk;
        }

        /// <summary>
        /// Get LogAgent by its LogAgentValueId.
        /// </summary>
        /// <param name="logAgentValueId">LogAgent LogAgentValueId</param>
        [ProducesResponseType(200, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet("GetByValueId")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetByValueId(long logAgentValueId)
        {
            // Unlike the other reads, this action needs only the "Authenticated" policy. The value
            // id comes from the query string, and a null result is the only 404 case.
            var logAgents = _logAgentManager.GetByLogAgentValueId(logAgentValueId);

            // 404 NotFound
            if (logAgents == null)
            {
                var apiCollection =
                    ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided log agent value id '{logAgentValueId}' does not match with any of the existing log agent sources.");
                return NotFound(apiCollection);
            }

            // 200 Ok
            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, logAgents);
            return apiCollectionOk;
        }

        /// <summary>
        /// Delete a LogAgent.
        /// </summary>
        /// <param name="id">Unique identifier for LogAgent object.</param>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                // A new correlation id is made for each request, so everything the manager does
                // for this delete shares one id.
                var correlationId = SequentialGuid.NewSequentialGuid();

                // Only LogAgentId is set on the object handed to the manager. There is no
                // existence check here, so the response is 200 whenever the manager does not
                // throw.
                _logAgentManager.Delete(new LogAgent { LogAgentId = id }, correlationId);

                // The payload is the text of ActionStatus.Success, wrapped in a 200 response.
                var apiCollectionStatusOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());
                return Ok(apiCollectionStatusOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Log Agent: {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_Delete_RequestUri}', {LogAgents_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Updates an existing LogAgent.
        /// </summary>
        /// <remarks>
        /// The route path 'id' contains the unique identifier of the LogAgent object to update.
        /// The request body contains the new status of the LogAgent object.
        /// </remarks>
        /// <returns>An object containing information if the tracking was successfully updated or not.</returns>
        /// <param name="id">Unique identifier for LogAgent object.</param>
        /// <param name="data">LogAgent collection_json data</param>
        [ProducesResponseType(200, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, LogAgent data)
        {
            try
            {
                // Loads the stored agent so the incoming name and value id can be compared with
                // its current ones.
                var logAgent = _logAgentManager.GetById(id);

                if (logAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                    return NotFound(notFoundCollection);
                }

                // The route id overwrites any id in the body, so the body cannot point the save at
                // another agent.
                data.LogAgentId = id;

                // Field errors from ValidateItem are collected first. The uniqueness errors below
                // are added to the same list, so one 400 response reports every problem together.
                var validationErrors = ValidationHelper.ValidateItem(data);

                // Ensure name is free if changed
                var availableName = string.Compare(logAgent.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0 ||
                                    _logAgentManager.IsNameAvailable(data.Name);

                // A value id equal to the stored one is accepted without a lookup. A changed one
                // must not be held by any agent, according to
                // ProvateToCore_IsLogAgentValueIdAvailable.
                var availableValueId = logAgent.LogAgentValueId == data.LogAgentValueId ||
                                       ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId);

                // availableName is true when the name is unchanged apart from case under the
                // current culture, for example "Orders" to "ORDERS". In that case IsNameAvailable
                // is not called, so keeping the agent's own name never counts as a clash.
                if (!availableName)
                {
                    validationErrors.Add(new Error()
                    {
                        Title = "Log Agent Source name",
                        Message = "Log Agent Source name already in use on another Log Agent Source"
                    });
                }

                if (!availableValueId)
                {
                    validationErrors.Add(new Error()
                    {
                        Title = "Log Agent Value Id",
                        Message = "Log Agent Value Id already in use on another Log Agent Source"
                    });
                }

                // Any error, field or uniqueness, returns the 400 before Save, so nothing is
                // written.
                if (validationErrors.Count > 0)
                {
                    var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", validationErrors);
                    return BadRequest(badRequestCollection);
                }

                var correlationId = SequentialGuid.NewSequentialGuid();
                // The value Save returns is not used here; Add uses it.
                _logAgentManager.Save(data, correlationId);

                // Answers 200 with the text of ActionStatus.Created, not the saved agent.
                var apiCollectionStatusOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Created.ToString());
                return Ok(apiCollectionStatusOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to edit Log Agent: {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_Edit_RequestUri}', {LogAgents_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Add a new LogAgent.
        /// </summary>
        /// <returns>Created LogAgent object.</returns>
        /// <param name="data">LogAgent collection_json data</param>
        [ProducesResponseType(201, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        [ActionName("Add")]
        public ActionResult<ApiCollection> Add(LogAgent data)
        {
            try
            {
                // Same collect-then-reject approach as Edit: field errors first, then uniqueness
                // errors added to one list.
                var validationErrors = ValidationHelper.ValidateItem(data);

                // A new agent has no stored name to exempt, so any agent already holding the name
                // blocks creation.
                if (!_logAgentManager.IsNameAvailable(data.Name))
                {
                    validationErrors.Add(new Error()
                    {
                        Title = "Log Agent Source name",
                        Message = "Log Agent Source name already in use on another Log Agent Source"
                    });
                }

                // Likewise, any agent that already holds the value id blocks creation.
                if (!ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId))
                {
                    validationErrors.Add(new Error()
                    {
                        Title = "Log Agent Value Id",
                        Message = "Log Agent Value Id already in use on another Log Agent Source"
                    });
                }

                if (validationErrors.Count > 0)
                {
                    var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", validationErrors);
                    return BadRequest(badRequestCollection);
                }

                var correlationId = SequentialGuid.NewSequentialGuid();
                // Save returns the stored agent, which becomes the body of the 201 response.
                var newLogAgent = _logAgentManager.Save(data, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, newLogAgent);
                // Created produces a 201 whose Location header is the Href of the collection the
                // helper built for this request.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to add Log Agent Source", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_Add_RequestUri}', {LogAgents_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Restore a deleted LogAgent.
        /// </summary>
        /// <param name="id">Unique identifier for LogAgent object.</param>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();

                // Unlike Delete, which sends only the id, Restore hands the manager the full agent
                // loaded by id.
                var logAgent = _logAgentManager.GetById(id);

                _logAgentManager.Restore(logAgent, correlationId);

                // Answers 200 with the text of ActionStatus.Created, the same as Edit.
                var apiCollectionStatusOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Created.ToString());
                return Ok(apiCollectionStatusOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Log Agent {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_Restore_RequestUri}', {LogAgents_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Batch-apply include/exclude tags on many Log Agents in one request. One entity failing never aborts the others.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // TagChangeActions.ForItemType ties the tag manager to ConfigItemTypes.LogAgentSource,
            // so tags are changed on this item type. The helper's Task is returned without await
            // and becomes the action's result.
            return this.RunTagChangeBatchAsync(request, "Log Agent", _logger, TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.LogAgentSource));
        }

        /// <summary>
        /// Batch-delete (soft delete) many Log Agents in one request. One entity failing never aborts the others.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Delete/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // Each id goes through the same call as single Delete, a LogAgent with only LogAgentId
            // set and the correlation id from the helper. ActionStatus.Success is the status
            // handed to the helper, the same as single Delete.
            return this.RunBatch(request, "Log Agent", _logger, ActionStatus.Success,
                                 (id, correlationId) => _logAgentManager.Delete(new LogAgent { LogAgentId = id }, correlationId));
        }

        /// <summary>
        /// Batch-restore many soft-deleted Log Agents in one request. One entity failing never aborts the others.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Restore/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // Like single Restore, each id is loaded with GetById before Restore is called.
            // ActionStatus.Created is handed to the helper.
            return this.RunBatch(request, "Log Agent", _logger, ActionStatus.Created,
                                 (id, correlationId) => _logAgentManager.Restore(_logAgentManager.GetById(id), correlationId));
        }

        /// <summary>
        /// Checks if LogAgent name is available.
        /// </summary>
        /// <param name="name">Name of LogAgent.</param>
        /// <param name="id">Id of LogAgent.</param>
        /// <returns>True if name is available; Otherwise False.</returns>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name returns 400 before any lookup. A name made only of spaces
                // passes this check.
                if (string.IsNullOrEmpty(name))
                {
                    var apiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Name must be set");
                    return BadRequest(apiCollection);
                }

                var isAvailable = false;

                // Through the {id}/IsNameAvailable route, id names the agent being edited, so its
                // own name can be exempted.
                if (id != null)
                {
                    // An unknown id returns 404 instead of a true or false answer.
                    var logAgent = _logAgentManager.GetById((int)id);

                    if (logAgent == null)
                    {
                        var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                        return NotFound(apiCollection);
                    }

                    // Check if name is used on same object.
                    if (string.Compare(logAgent.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        // The agent's own name counts as free when only case differs under the
                        // current culture, which matches Edit. With agent 7 named "Orders", name
                        // "orders" and id 7 give true without asking the manager.
                        isAvailable = true;
                    }
                }

                // With no id, or with a name that differs from the agent's own, the manager alone
                // decides.
                if (!isAvailable)
                {
                    isAvailable = _logAgentManager.IsNameAvailable(name);
                }

                // The answer goes in a 200 body either way, so a taken name is a 200 carrying
                // false, not an error status.
                var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

                return Ok(apiCollectionOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Error while checking if LogAgent is available", ex);

                _logger.LogError(ex, "Uri: '{LogAgents_IsNameAvailable_RequestUri}', {LogAgents_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Checks if LogAgent valueId is available.
        /// </summary>
        /// <param name="valueId">LogAgent valueId of LogAgent.</param>
        /// <param name="id">Id of LogAgent.</param>
        /// <returns>True if LogAgent valueId is available; Otherwise False.</returns>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(LogAgent))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("IsValueIdAvailable")]
        [Route("{id:int}/IsValueIdAvailable")]
        [ActionName("IsValueIdAvailable")]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> IsValueIdAvailable(long? valueId, int? id = null)
        {
            try
            {
                // valueId is nullable so that a missing query value can be detected and answered
                // with 400.
                if (valueId == null)
                {
                    var apiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Value Id must be set");
                    return BadRequest(apiCollection);
                }

                var isAvailable = false;

                // Same pattern as IsNameAvailable: an id exempts that agent's own value id, and an
                // unknown id returns 404.
                if (id != null)
                {
                    var logAgent = _logAgentManager.GetById((int)id);

                    if (logAgent == null)
                    {
                        var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                        return NotFound(apiCollection);
                    }

                    // Check if value id is used on same object.
                    if (logAgent.LogAgentValueId == valueId)
                    {
                        // The agent's current value id counts as free for itself. With agent 7
                        // holding value id 1001, valueId 1001 and id 7 give true.
                        isAvailable = true;
                    }
                }

                if (!isAvailable)
                {
                    // The cast cannot fail, because a null valueId has already returned 400 above.
                    isAvailable = ProvateToCore_IsLogAgentValueIdAvailable((long)valueId);
                }

                // As with names, a taken value id is a 200 carrying false.
                var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

                return Ok(apiCollectionOk);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Error while checking if LogAgent is available", ex);

                _logger.LogError(ex, "Uri: '{LogAgents_IsValueIdAvailable_RequestUri}', {LogAgents_IsValueIdAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Returns LogStatusCodes for LogAgent by logAgent id and optionally by logStatus.
        /// </summary>
        /// <param name="id">LogAgent Id</param>
        /// <param name="logStatus">LogAgent LogStatus</param>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogStatusCode>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/LogStatusCodes")]
        [HttpGet]
        [ActionName("LogStatusCodes")]
        [Authorize(Policy = "Administrator | Repository")]
        public ActionResult<ApiCollection> GetLogStatusCodesByLogAgent(int id, long? logStatus = null)
        {
            // Checks that the agent exists first, so an unknown id gives 404 and not an empty
            // list.
            var logAgent = _logAgentManager.GetById(id);

            if (logAgent == null)
            {
                var logAgentNotFoundCollection =
                    ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
                return NotFound(logAgentNotFoundCollection);
            }

            // ToList fetches all of the agent's status codes into one list, so the filter below
            // and the counts work on data in memory.
            var logStatusCodes = _logStatusCodeManager.GetByLogAgent(id).ToList();

            if (logStatus != null)
            {
                // The logStatus filter runs in memory after the fetch, so every code for the agent
                // is loaded whether or not a filter is given.
                logStatusCodes = logStatusCodes.Where(lsc => lsc.LogStatus == logStatus).ToList();
            }

            // The collection is built by hand, one Item per status code with Data set to the
            // model, and not through GetOkApiCollection.
            var apiCollection = new Collection();

            var items = new List<Item>();

            foreach (var model in logStatusCodes)
            {
                items.Add(new Item() { Data = model });
            }

            apiCollection.Items = items;
            apiCollection.Href = HttpContext.GetBaseRequestUri();
            // Everything is one page. For example, 5 codes filtered down to 2 give Page 1,
            // NumberOfItems 2 and TotalNumberOfItemsAvailable 2.
            apiCollection.Pagination = new Pagination
            {
                Page = 1,
                NumberOfItems = logStatusCodes.Count,
                TotalNumberOfItemsAvailable = logStatusCodes.Count
            };

            // The helper turns the prepared collection into the response. There is no catch in
            // this action, as in Get.
            var apiCollectionOk = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, apiCollection);

            return apiCollectionOk;
        }

        /// <summary>
        /// Returns the impact of permanently deleting the specified LogAgent.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(LogAgentHardDeleteImpact))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/HardDeleteImpact")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> HardDeleteImpact(int id)
        {
            try
            {
                // The manager's result goes back as it is. This action only adds the 500 handling
                // for failures.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, _logAgentManager.HardDeleteImpact(id)));
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to count the impact of permanently deleting Log Agent {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_HardDeleteImpact_RequestUri}', {LogAgents_HardDeleteImpact_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Returns the Log Views that reference the specified LogAgent.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogAgentHardDeleteLogView>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/HardDeleteLogViews")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> HardDeleteLogViews(int id)
        {
            try
            {
                // Same pass-through as HardDeleteImpact, returning the manager's list of Log Views
                // for this id.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, _logAgentManager.HardDeleteLogViews(id)));
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to list the Log Views affected by permanently deleting Log Agent {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_HardDeleteLogViews_RequestUri}', {LogAgents_HardDeleteLogViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Returns the Transport Contracts that would survive if the specified LogAgent were permanently deleted. Paged.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogAgentHardDeleteTransportContract>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/HardDeleteSurvivingTransportContracts")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> HardDeleteSurvivingTransportContracts(int id, int numberOfItems = 25, int page = 1, string filter = null)
        {
            try
            {
                // The manager returns one page and reports the full count through the out
                // parameter. That count is used to build Pagination, so page and total come from
                // one call. filter defaults to null here, not "" as in List.
                var transportContracts = _logAgentManager.HardDeleteSurvivingTransportContracts(id, numberOfItems, page, filter, out var totalNumberOfItems);

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, transportContracts,
                                                                 new Pagination(totalNumberOfItems, page, numberOfItems)));
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to list the Transport Contracts that would survive permanently deleting Log Agent {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_HardDeleteSurvivingTransportContracts_RequestUri}', {LogAgents_HardDeleteSurvivingTransportContracts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Permanently deletes a LogAgent.
        /// </summary>
        /// <remarks>
        /// The optional request body carries the transport-contract scoping decision (transportContractIds, allSurvivingTransportContracts);
        /// a body-less call resolves to the plain permanent delete.
        /// </remarks>
        [ProducesResponseType(200, Type = typeof(HardDeleteOutcome))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/HardDelete")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> HardDelete(int id, [FromBody] LogAgentHardDeleteRequestDto request = null)
        {
            try
            {
                // The body is optional. A missing body is replaced by a default DTO, so a call
                // without a body follows the plain permanent-delete path.
                request = request ?? new LogAgentHardDeleteRequestDto();
                // A null id list becomes an empty list, so the manager never gets null for
                // TransportContractIds.
                var transportContractIds = request.TransportContractIds ?? new System.Collections.Generic.List<int>();
                var allSurvivingTransportContracts = request.AllSurvivingTransportContracts;

                // One correlation id is used for the whole permanent delete.
                var correlationId = SequentialGuid.NewSequentialGuid();

                // The single id is wrapped in an array because the manager's HardDelete takes a
                // set of ids. The call runs inside HardDeleteResponse.RunAsync with the logger and
                // a label, and whatever outcome it returns becomes the 200 body. The catch below
                // sees only exceptions that RunAsync lets through.
                var outcome = await HardDeleteResponse.RunAsync(() => _logAgentManager.HardDelete(new[] { id }, transportContractIds, allSurvivingTransportContracts, correlationId), _logger, $"Permanently delete Log Agent {id}");
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, outcome));
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to permanently delete Log Agent {id}", ex);
                _logger.LogError(ex, "Uri: '{LogAgents_HardDelete_RequestUri}', {LogAgents_HardDelete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Checks that no LogAgent uses the given LogAgentValueId.
        /// </summary>
        /// <param name="logAgentValueId">LogAgent LogAgentValueId</param>
        /// <returns>True if the value id is available; Otherwise False.</returns>
        private bool ProvateToCore_IsLogAgentValueIdAvailable(long logAgentValueId)
        {
            // Any agent found with this value id makes it taken, whichever agent that is. Callers
            // that must exempt the agent being edited, Edit and IsValueIdAvailable, compare its
            // own value id first.
            var logStatusNamedEvent = _logAgentManager.GetByLogAgentValueId(logAgentValueId);

            if (logStatusNamedEvent == null)
            {
                // True only when the lookup finds no agent at all.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the unpaginated size of the collection for the given filter: the request's totalNumberOfItems when no filter applies,
        /// otherwise a fresh unfiltered count.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, long? logAgentValueId, int totalNumberOfItems)
        {
            // With no filter text and no value id, the filtered total is already the unfiltered
            // size and is reused without a second query. Otherwise a fresh CountAll or
            // CountAllActive runs, for example 3 matches reported against 40. Tags are not passed
            // here; List runs a fresh unfiltered count itself when tag ids are given.
            return string.IsNullOrEmpty(filter) && logAgentValueId == null
                ? totalNumberOfItems
                : includeDeleted ? _logAgentManager.CountAll() : _logAgentManager.CountAllActive();
        }
    }
}
