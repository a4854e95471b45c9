/*
 * Serves the HTTP API for log agents: listing with paging, reading by id, name or value id,
 * adding, editing, deleting, restoring, checking whether a name or value id is free, and listing
 * the log status codes tied to an agent. Each action calls LogAgentManager (or
 * LogStatusCodeManager for status codes), then wraps the outcome in an ApiCollection through
 * ApiCollectionHelper. Add and Edit collect every validation and uniqueness error before saving,
 * and every write passes a freshly generated sequential GUID to the manager. List, Delete, Edit,
 * Add, Restore and both availability checks turn any exception into a logged 500 response; the
 * other actions let exceptions propagate.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// Log Agents.
  /// </summary>
  [ApiController]
  [Route("api/LogAgents")]
  public class LogAgentsController : ControllerBase
  {
    /// <summary>
    /// Holds the route segment that also appears in the controller's attribute route; being static,
    /// it is shared across all instances rather than set per request.
    /// </summary>
    internal static string RoutePrefix = "LogAgents";

    private readonly ILogger<LogAgentsController> _logger;
    private readonly LogAgentManager _logAgentManager;
    private readonly LogStatusCodeManager _logStatusCodeManager;

    /// <summary>
    /// Receives its three dependencies from the caller, normally the dependency injection
    /// container, and stores them as they are with no null checks.
    /// </summary>
    public LogAgentsController(ILogger<LogAgentsController> logger, LogAgentManager logAgentManager, LogStatusCodeManager logStatusCodeManager)
    {
      _logger = logger;
      _logAgentManager = logAgentManager;
      _logStatusCodeManager = logStatusCodeManager;
    }

    /// <summary>
    /// Get Log Agents.
    /// </summary>
    [HttpGet]
    [Route("")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<LogAgent>))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", long? logAgentValueId = null, string orderBy = null)
    {
      // Any exception thrown while counting, paging or wrapping the result is caught below and
      // reported as a 500 with the request URI logged.
      try
      {
        // Starts as an empty list so that, when the page and size are rejected below, the response
        // still carries counts and pagination but no items.
        IEnumerable<LogAgent> result = new List<LogAgent>();

        var totalNumberOfItems = 0;
        var unfilteredCount = 0;

        // A null or false includeDeleted takes the active-only branch, so deleted agents appear
        // only when the caller explicitly asks for them.
        if (includeDeleted.HasValue && includeDeleted.Value)
        {
          // This count applies the same filter and logAgentValueId as the page fetch, so the
          // pagination total matches the items that can actually be paged through.
          totalNumberOfItems = _logAgentManager.CountAll(filter, logAgentValueId);

          // The count ignoring filter and logAgentValueId is computed separately and sent back as
          // a header, so a client can show "x of y" next to a search.
          unfilteredCount = UnfilteredCount(includeDeleted: true, filter, logAgentValueId, totalNumberOfItems);

          // Valid Pagination?
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            // Runs only when ValidationHelper accepts the page and size for this total; otherwise
            // result stays empty rather than producing an error.
            result = _logAgentManager.GetAll(numberOfItems, page, filter, logAgentValueId, orderBy);
          }
        }
        else
        {
          // Same as the branch above but limited to active agents, keeping the count and the page
          // on the same set of records.
          totalNumberOfItems = _logAgentManager.CountAllActive(filter, logAgentValueId);

          unfilteredCount = UnfilteredCount(includeDeleted: false, filter, logAgentValueId, totalNumberOfItems);

          // Valid Pagination?
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            // Uses the active-only fetch so the items match the active-only count computed above.
            result = _logAgentManager.GetAllActive(numberOfItems, page, filter, logAgentValueId, orderBy);
          }
        }

        // Pagination is built from the requested page and size even when the page was rejected,
        // and the extra header carries the unfiltered count computed earlier.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
            HttpContext,
            result.ToList(),
            new Pagination(totalNumberOfItems, page, numberOfItems),
            new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

        return apiCollection;
      }
      catch (Exception ex)
      {
        // The exception is embedded in the 500 collection, and its formatted error message is what
        // gets logged next.
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Error while listing LogAgents", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_List_RequestUri}', {LogAgents_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Get Log Agent by Id.
    /// </summary>
    [HttpGet]
    [Route("{id:int}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> Get(int id)
    {
      // No try/catch here, so a failure inside the manager reaches the framework's own error
      // handling instead of the Error body used elsewhere.
      var result = _logAgentManager.GetById(id);

      // A null lookup means no agent has this id, which becomes a 404 that echoes the id back.
      if (result == null)
      {
        var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
        return NotFound(apiError);
      }

      // The found agent is wrapped as the single item of an ApiCollection and returned with status
      // 200 through the ActionResult conversion.
      var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

      return apiCollection;
    }

    /// <summary>
    /// Get Log Agent by name.
    /// </summary>
    [HttpGet]
    [Route("GetByName/{name}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> GetByName(string name)
    {
      // The name comes from the route segment; whether the match ignores case is decided by the
      // manager, not here.
      var result = _logAgentManager.GetByName(name);

      if (result == null)
      {
        // The message repeats the name exactly as the caller sent it in the route.
        var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source name '{name}' does not match with any of the existing log agent sources.");
        return NotFound(apiError);
      }

      var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

      return apiCollection;
    }

    /// <summary>
    /// Get Log Agent by logAgentValueId.
    /// </summary>
    [HttpGet("GetByValueId")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetByValueId(long logAgentValueId)
    {
      // The route has no placeholder, so logAgentValueId binds from the query string; this action
      // also uses the broader "Authenticated" policy rather than the administrator policy the
      // other actions require.
      var result = _logAgentManager.GetByLogAgentValueId(logAgentValueId);

      if (result == null)
      {
        // Null from the manager means no agent carries this value id, giving a 404.
        var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent value id '{logAgentValueId}' does not match with any of the existing log agent sources.");
        return NotFound(apiError);
      }

      var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

      return apiCollection;
    }

    /// <summary>
    /// Delete Log Agent.
    /// </summary>
    [HttpDelete]
    [Route("{id:int}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> Delete(int id)
    {
      try
      {
        // A new sequential GUID is generated for each delete and handed to the manager together
        // with the change.
        var loggedInEvent = SequentialGuid.NewSequentialGuid();

        // Only LogAgentId is set on the entity passed in, and no lookup comes first, so what
        // happens for an unknown id depends on the manager; a thrown exception becomes a 500
        // below.
        _logAgentManager.Delete(new LogAgent() { LogAgentId = id }, loggedInEvent);
        // The body is the text of ActionStatus.Deleted rather than the deleted entity.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

        return Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to delete Log Agent: {id}", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_Delete_RequestUri}', {LogAgents_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Update Log Agent.
    /// </summary>
    [HttpPut]
    [Route("{id:int}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> Edit(int id, LogAgent data)
    {
      try
      {
        // The stored agent is loaded first, both to return a 404 and to compare its current name
        // and value id with the incoming ones.
        var dbItem = _logAgentManager.GetById(id);

        if (dbItem == null)
        {
          var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
          return NotFound(apiError);
        }

        // The id from the route overrides any id in the body, so the save always targets the
        // record named in the URL.
        data.LogAgentId = id;

        // The list returned here is extended with uniqueness errors below, so the client gets
        // every problem in one 400 response.
        var validationErrors = ValidationHelper.ValidateItem(data);

        // An unchanged name, compared ignoring case under the current culture, counts as
        // available; for example, renaming "Agent" to "agent" skips the lookup and does not clash
        // with itself.
        var isNameAvailable = string.Compare(dbItem.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0 || _logAgentManager.IsNameAvailable(data.Name);
        // Likewise, keeping the same value id skips the lookup, which would otherwise find this
        // very agent and report the id as taken.
        var isValueIdAvailable = dbItem.LogAgentValueId == data.LogAgentValueId || ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId);

        if (!isNameAvailable)
        {
          validationErrors.Add(new Error() { Title = "Log Agent Source name", Message = "Log Agent Source name already in use on another Log Agent Source" });
        }

        if (!isValueIdAvailable)
        {
          validationErrors.Add(new Error() { Title = "Log Agent Value Id", Message = "Log Agent Value Id already in use on another Log Agent Source" });
        }

        // Any collected error stops the save; format errors and duplicate errors are reported
        // together.
        if (validationErrors.Count > 0)
        {
          // Return 400 Bad Request.
          var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationErrors);

          return BadRequest(apiCollectionError);
        }

        // Update Log Agent
        var loggedInEvent = SequentialGuid.NewSequentialGuid();
        // Save's return value is ignored here, and the response carries only the Ok status text.
        _logAgentManager.Save(data, loggedInEvent);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Ok.ToString());

        return Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to edit Log Agent: {id}", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_Edit_RequestUri}', {LogAgents_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Add Log Agent.
    /// </summary>
    [HttpPost]
    [Route("")]
    [ActionName("Add")]
    [ProducesResponseType(StatusCodes.Status201Created, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> Add(LogAgent data)
    {
      try
      {
        // Validation errors from the model and the two uniqueness checks below are gathered into
        // one list.
        var validationErrors = ValidationHelper.ValidateItem(data);

        // There is no existing record to exclude, so any agent already using the name makes it
        // unavailable.
        if (_logAgentManager.IsNameAvailable(data.Name) == false)
        {
          validationErrors.Add(new Error() { Title = "Log Agent Source name", Message = "Log Agent Source name already in use on another Log Agent Source" });
        }

        // The helper returns false whenever any agent already holds this value id.
        if (!ProvateToCore_IsLogAgentValueIdAvailable(data.LogAgentValueId))
        {
          validationErrors.Add(new Error() { Title = "Log Agent Value Id", Message = "Log Agent Value Id already in use on another Log Agent Source" });
        }

        if (validationErrors.Count > 0)
        {
          // Return 400 Bad Request.
          var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s)", validationErrors);

          return BadRequest(apiCollectionError);
        }

        // Add Log Agent
        var loggedInEvent = SequentialGuid.NewSequentialGuid();
        // Unlike Edit, the entity returned by Save is kept and becomes the response body.
        LogAgent dbItem = _logAgentManager.Save(data, loggedInEvent);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, dbItem);

        // The Href that the helper built for the collection is used as the Location header of the
        // 201 response.
        return Created(apiCollection.Collection.Href, apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to add Log Agent Source", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_Add_RequestUri}', {LogAgents_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Restore a Log Agent Source.
    /// </summary>
    [HttpPut]
    [Route("{id:int}/Restore")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> Restore(int id)
    {
      try
      {
        var loggedInEvent = SequentialGuid.NewSequentialGuid();
        // The result is passed to Restore without a null check, so an unknown id is handled by the
        // manager, and any exception it throws becomes a 500.
        var item = _logAgentManager.GetById(id);

        _logAgentManager.Restore(item, loggedInEvent);

        // A successful restore answers with the Ok status text, not with the restored agent.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Ok.ToString());

        return Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to restore Log Agent {id}", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_Restore_RequestUri}', {LogAgents_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Check if Log Agent Source name is available.
    /// </summary>
    [HttpGet]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
      // Two routes reach this action; id comes from the path on the second one and can come from
      // the query string on the first.
      try
      {

        // An empty or missing name is rejected with 400 before any lookup.
        if (string.IsNullOrEmpty(name))
        {
          // Return 400 Bad Request.
          var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Name must be set");

          return BadRequest(apiCollectionError);
        }

        // Starts false so that, unless the agent's own name matches, the manager's check decides.
        var available = false;

        // With an id, the check is made from the point of view of that agent, as an edit form
        // would need.
        if (id != null)
        {
          // An id that matches no agent produces a 404 instead of an answer.
          var item = _logAgentManager.GetById(id.Value);

          if (item == null)
          {
            var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
            return NotFound(apiError);
          }

          // Did we get the Id?
          if (string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
          {
            // The agent's current name, ignoring case, is treated as free for that agent; for
            // example, id 5 named "Alpha" queried with "ALPHA" returns true without asking the
            // manager.
            available = true;
          }
        }

        if (!available)
        {
          // Otherwise the manager decides; for example, id 5 queried with "Beta" returns whatever
          // IsNameAvailable("Beta") reports.
          available = _logAgentManager.IsNameAvailable(name);
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);

        return Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Error while checking if LogAgent is available", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_IsNameAvailable_RequestUri}', {LogAgents_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Check if Log Agent Source Value Id is available.
    /// </summary>
    [HttpGet]
    [Route("IsValueIdAvailable")]
    [Route("{id:int}/IsValueIdAvailable")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(LogAgent))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [ActionName("IsValueIdAvailable")]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> IsValueIdAvailable(long? valueId, int? id = null)
    {
      try
      {
        // valueId is nullable so that a missing query value yields a 400 rather than silently
        // being checked as 0.
        if (!valueId.HasValue)
        {
          // Return 400 Bad Request.
          var apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Value Id must be set");

          return BadRequest(apiCollectionError);
        }

        var available = false;

        if (id != null)
        {
          // As in IsNameAvailable, an id supplied but not found returns 404.
          var item = _logAgentManager.GetById(id.Value);

          if (item == null)
          {
            var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
            return NotFound(apiError);
          }

          // Did we get the Id?
          if (item.LogAgentValueId == valueId)
          {
            // The agent's own current value id counts as available for that agent.
            available = true;
          }
        }

        if (!available)
        {
          // Otherwise the private helper answers, true only when no agent holds the value id.
          available = ProvateToCore_IsLogAgentValueIdAvailable(valueId.Value);
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);

        return Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var apiColjson = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Error while checking if LogAgent is available", ex);

        _logger.LogError(ex, "Uri: '{LogAgents_IsValueIdAvailable_RequestUri}', {LogAgents_IsValueIdAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiColjson.GetErrorMessageForLog());

        return StatusCode(StatusCodes.Status500InternalServerError, apiColjson);
      }
    }

    /// <summary>
    /// Get Log Status Codes for the specified Log Agent Source Id.
    /// </summary>
    [HttpGet]
    [Route("{id:int}/LogStatusCodes")]
    [ActionName("LogStatusCodes")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<LogStatusCode>))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
    [Authorize(Policy = "Administrator | Repository")]
    public ActionResult<ApiCollection> GetLogStatusCodesByLogAgent(int id, long? logStatus = null)
    {
      // The agent is looked up only to return a 404 for an unknown id; the status codes are then
      // fetched by the id itself.
      var logAgent = _logAgentManager.GetById(id);

      if (logAgent == null)
      {
        var apiError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided log agent source id '{id}' does not match with any of the existing log agent sources.");
        return NotFound(apiError);
      }

      // List LogStatusCodes
      var logStatusCodes = _logStatusCodeManager.GetByLogAgent(id).ToList();

      // The optional logStatus filter is applied in memory after all codes for the agent have been
      // loaded.
      if (logStatus.HasValue)
      {
        logStatusCodes = logStatusCodes.Where(lsc => lsc.LogStatus == logStatus.Value).ToList();
      }

      // Wrap result in Collection+Json
      var resultCollection = new Collection();
      // Each status code becomes one Collection+JSON item carrying the code as its data.
      var items = new List<Item>();
      foreach (var item in logStatusCodes)
      {
        items.Add(new Item { Data = item });
      }

      resultCollection.Items = items;
      // The collection link is the base request URI of the current request.
      resultCollection.Href = HttpContext.GetBaseRequestUri();
      // Everything is returned as one page; for example, 12 codes filtered down to 4 gives Page 1,
      // NumberOfItems 4 and TotalNumberOfItemsAvailable 4.
      resultCollection.Pagination = new Pagination { Page = 1, NumberOfItems = logStatusCodes.Count, TotalNumberOfItemsAvailable = logStatusCodes.Count };

      // Wrap in Api Collection
      ApiCollection result = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, resultCollection);

      // The ApiCollection converts implicitly to the ActionResult and is sent with status 200.
      return result;
    }

    #region Private Helper Methods

    /// <summary>
    /// Used by Add, Edit and IsValueIdAvailable; a value id counts as available exactly when the
    /// manager finds no agent with it, deleted or not as the manager decides.
    /// </summary>
    private bool ProvateToCore_IsLogAgentValueIdAvailable(long logAgentValueId)
    {
      var result = _logAgentManager.GetByLogAgentValueId(logAgentValueId);

      if (result == null)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Supplies the X-Unfiltered-Number-Of-Items header value for List.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, long? logAgentValueId, int totalNumberOfItems)
    {
      var result = 0;

      // With no filter and no value id, the filtered total already is the unfiltered total, so it
      // is reused and no second query runs.
      if (string.IsNullOrEmpty(filter) && !logAgentValueId.HasValue)
      {
        result = totalNumberOfItems;
      }
      else
      {
        // Otherwise it recounts with both criteria null, honouring includeDeleted; for example,
        // filter "x" matching 3 of 40 active agents gives a header of 40.
        result = includeDeleted ? _logAgentManager.CountAll(null, null) : _logAgentManager.CountAllActive(null, null);
      }

      return result;
    }

    #endregion
  }
}
