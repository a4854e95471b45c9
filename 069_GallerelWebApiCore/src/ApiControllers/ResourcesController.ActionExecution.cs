/*
 * Two authenticated POST endpoints run a named remote action for a resource on the monitoring
 * agent that owns it. Each request passes the same gates in order: the resource must exist (404),
 * the monitor view service must grant access to a view matching the resource (its status is passed
 * back), the view must permit the action (403), and the agent must have authentication enabled
 * (400). Only after these gates does a request save a Started audit entry, probe the agent, and
 * then record a Succeded or Failed entry under one correlation id. ExecuteAction sends the call
 * with the verb given in the request and rewraps the agent's reply for this API. Unexpected
 * exceptions become a 500 with an Error audit entry.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Services;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using ApiCollectionExtensions = Gallerel.Libraries.AspNetCore.Extensions.ApiCollectionExtensions;

namespace Gallerel.WebAPICore.ApiControllers;

/// <summary>
/// Controller for Resources
/// </summary>
public partial class ResourcesController : ControllerBase
{
    /// <summary>
    /// Executes a Resource Action for Instruction.
    /// </summary>
    /// <param name="id">The Resource id</param>
    /// <param name="monitorViewId">The Monitor View Id, via where Action is executed</param>
    /// <param name="data">Action information</param>
    /// <returns></returns>
    /// <response code="500">Internal Exception. (Error)</response>
    /// <response code="404">Resource for provided id not found. (Error)</response>
    /// <response code="401">Not Authorized. (Error)</response>
    /// <response code="403">Forbidden. (Error)</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/ExecuteDownloadAction")]
    [HttpPost]
    [ActionName("ExecuteDownloadAction")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> ExecuteDownloadAction(int id, int monitorViewId, ExecuteAction data)
    {
        // One helper per request; its new sequential correlation id is shared by every audit entry
        // this request saves, and the caller's remote IP is recorded as the request source.
        var logAuditHelper = new LogAuditHelper(source: "Web API", function: "Execute Download Action", requestSource: "IP-address: " + HttpContext.Connection.RemoteIpAddress) { CorrelationId = SequentialGuid.NewSequentialGuid() };

        logAuditHelper.StartTimer();

        // Anything thrown below, including from the agent connection, lands in the outer catch and
        // is answered with 500.
        try
        {
            var resource = _resourceManager.GetById(id);

            // A missing resource returns 404 before any audit entry is written.
            if (resource == null)
            {
                var notFoundResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Resource id '{id}' does not match with any of the existing Resource");

                return NotFound(notFoundResultCollection);
            }

            // The service returns a status code and message along with the view; a null view means
            // access was refused or the view does not match the resource.
            var (statuscode, message, monitorViewBase) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);

            if (monitorViewBase is null)
            {
                // The service's message is returned as the body as it is, not wrapped in an
                // ApiCollection like the other errors here.
                return StatusCode(statuscode, message);
            }

            MonitorView monitorView = monitorViewBase;

            // Downloads are gated by the MonitorViewItemActions permission of this view.
            if (!monitorView.IsPermitted(PermissionObjectTypes.MonitorViewItemActions))
            {
                var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Actions are not allowed for you in this Monitor View");

                return StatusCode(StatusCodes.Status403Forbidden, errorResultCollection);
            }

            // The null-forgiving Value throws InvalidOperationException if the resource has no
            // agent id, which the outer catch turns into 500.
            var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId!.Value, useCache: true);

            // Only agents with authentication enabled are contacted, since the connection below
            // carries the agent's AuthenticationKey.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication");

                return BadRequest(errorResultCollection);
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Null Body and Query become empty strings so the audit text is built from non-null
            // values.
            string body = data.Body != null ? data.Body : string.Empty;
            string query = data.Query != null ? data.Query : string.Empty;
            string logOperation = CreateLogMessage(data, resource, monitorView, monitorAgent, body, query);

            // The Started entry is saved only after all gates pass, so rejected requests leave no
            // audit entry.
            _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Started));

            // A fresh connection is built for each request from the agent's service URL and key.
            var apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // A false liveness result leads to the offline branch (400 with a Warning entry)
            // instead of an exception.
            var isMonitoringAgentAlive = await apiConnectionAgent.IsAlive();

            if (isMonitoringAgentAlive)
            {
                string downloadedFilename = data.Name + "?" + data.Query;
                
                MemoryStream memoryStreamFile = new();

                // The success entry also carries the MonitorViewId, at Information level.
                logOperation = $"The executed action '{data.Name}' completed for Resource '{resource.Name}', ResourceId: '{resource.ResourceId}', MonitorViewId: {monitorViewId}";

                _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Succeded, logAuditLevel: LogAuditLevel.Information));

                Response.Headers["Content-Type"] = "text/plain";

                return Ok(memoryStreamFile);
            }
            else
            {
                // The failure entry names the offline agent and its id so the operator knows which
                // agent to start.
                logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: {resource.ResourceId}). Monitoring Agent '{monitorAgent.Name}' (ID: {monitorAgent.MonitorAgentId}) is off-line. Start to enable the use of Remote Actions!";

                _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Warning));

                var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");

                return BadRequest(errorResultCollection);
            }
        }
        catch (Exception ex)
        {
            // Built only from route values and the action name, because the failure may have
            // happened before the resource was loaded.
            string logOperation = $"Unable to execute action: '{data.Name}', ResourceId: {id}, MonitorViewId: {monitorViewId}'.";

            // CleanString is applied to the text sent to the logger; the audit entry below gets
            // the text unchanged.
            _logger.LogError(ex, LogHelper.CleanString(logOperation));

            _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Error));

            // The exception is passed to the helper along with the message for the 500 body.
            var resultCollection = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. " + logOperation + " Please review the diagnostics file for additional information.", ex);

            return StatusCode(StatusCodes.Status500InternalServerError, resultCollection);
        }
    }
    
    /// <summary>
    /// Executes a Resource Action.
    /// </summary>
    /// <param name="id">The Resource id</param>
    /// <param name="monitorViewId">The Monitor View Id, via where Action is executed</param>
    /// <param name="data">Action information</param>
    /// <returns></returns>
    /// <response code="500">Internal Exception. (Error)</response>
    /// <response code="404">Resource for provided id not found. (Error)</response>
    /// <response code="401">Not Authorized. (Error)</response>
    /// <response code="403">Forbidden. (Error)</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 403)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/ExecuteAction")]
    [HttpPost]
    [ActionName("ExecuteAction")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> ExecuteAction([FromBody] ExecuteAction data, int id, int monitorViewId)
    {
        // The function name "Execute Action" keeps these audit entries apart from the download
        // endpoint's.
        var logAuditHelper = new LogAuditHelper(source: "Web API", function: "Execute Action", requestSource: "IP-address: " + HttpContext.Connection.RemoteIpAddress) { CorrelationId = SequentialGuid.NewSequentialGuid() };

        logAuditHelper.StartTimer();

        try
        {
            var resource = _resourceManager.GetById(id);

            if (resource == null)
            {
                var notFoundResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Resource id '{id}' does not match with any of the existing Resource");

                return NotFound(notFoundResultCollection);
            }

            // Same access check as the download endpoint: a null view means the returned status
            // code is sent back.
            var (statuscode, message, monitorViewBase) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);

            if (monitorViewBase is null)
            {
                return StatusCode(statuscode, message);
            }

            var isMetricsView = false;
            var isAllowedAccess = false;

            // Only the exact name "Metrics_Graph" is checked against GraphView; every other name
            // needs MonitorViewItemActions. For example, a user holding GraphView but not
            // MonitorViewItemActions may run Metrics_Graph but gets 403 for any other action.
            if (data.Name == "Metrics_Graph")
            {
                isMetricsView = true;
                isAllowedAccess = monitorViewBase.IsPermitted(PermissionObjectTypes.GraphView);
            }
            else
            {
                isAllowedAccess = monitorViewBase.IsPermitted(PermissionObjectTypes.MonitorViewItemActions);
            }

            MonitorView monitorView = monitorViewBase;
 
            if (!isAllowedAccess)
            {
                // isMetricsView only chooses which 403 message is returned.
                if (isMetricsView)
                {
                    var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Metrics are not allowed for you in this Monitor View");

                    return StatusCode(StatusCodes.Status403Forbidden, errorResultCollection);
                }
                else
                {
                    var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Actions are not allowed for you in this Monitor View");

                    return StatusCode(StatusCodes.Status403Forbidden, errorResultCollection);
                }
            }

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // As in the download endpoint, a resource without an agent id makes Value throw, which
            // leads to the outer 500.
            var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId!.Value, useCache: true);

            // Checked after the permission gates, so a forbidden user gets 403 even on an
            // unauthenticated agent.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Authentication is required to list actions. The provided Resource id '{id}' is on a source that is not secured with authentication.");

                return BadRequest(errorResultCollection);
            }

            string body = data.Body != null ? data.Body : string.Empty;
            string query = data.Query != null ? data.Query : string.Empty;
            // This text is kept and reused as the prefix of the failure entry if the agent call
            // throws.
            string logOperation = CreateLogMessage(data, resource, monitorView, monitorAgent, body, query);

            _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Started));

            var apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // Not alive leads to the offline branch at the end with a 400 and a Warning entry.
            var isMonitoringAgentAlive = await apiConnectionAgent.IsAlive();

            if (isMonitoringAgentAlive)
            {
                // Declared outside the try so the catch can serialize whatever the agent returned,
                // e.g. when the call succeeded but its body was not valid ApiCollection JSON.
                ApiResponseCore? response = null;
               
                ApiCollection? collection;

                try
                {
                    // Method is compared by exact, case-sensitive string; anything else, such as
                    // "post", "get" or null, falls through to GetAction.
                    if (data.Method == "POST")
                    {
                        // The body string is parsed as JSON before sending; invalid JSON throws
                        // here and is answered with 500 by the catch below.
                        response = await apiConnectionAgent.PostAction(data.Name, data.Query, JsonConvert.DeserializeObject(body));
                        collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        // Request the Monitoring Agent to sync, without waiting for it
                        _ = ForceSyncMonitorAgent(resource.MonitorAgent.MonitorAgentId!.Value);
                    }
                    else if (data.Method == "PUT")
                    {
                        // PUT sends the raw data.Body string and no query, while DELETE and GET
                        // send only the query.
                        response = await apiConnectionAgent.PutAction(data.Name, data.Body);
                        collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                    else if (data.Method == "DELETE")
                    {
                        response = await apiConnectionAgent.DeleteAction(data.Name, data.Query);
                        collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                    else
                    {
                        response = await apiConnectionAgent.GetAction(data.Name, data.Query);
                        collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the outer catch, this message can name the resource because it is
                    // already loaded.
                    string errorMessage = $"Unable to execute action: '{data.Name}', Resource: '{resource.Name}', ResourceId: {resource.ResourceId}, MonitorViewId: {monitorViewId}.";
                    // response is still null when the agent call itself threw, so "null" is logged
                    // in that case.
                    var responseString = response is not null ? JsonConvert.SerializeObject(response) : "null";

                    _logger.LogError(ex, LogHelper.CleanString(errorMessage + ", Response: " + responseString));
                     
                    // The Started text is prefixed so the failure entry shows the full request
                    // details as well as the error.
                    _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation + errorMessage, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Error));

                    var resultCollectionError = ApiCollectionHelper.GetApiCollection(500, errorMessage +  " Please review the diagnostics file for additional information.", ex);
                     
                    return StatusCode(StatusCodes.Status500InternalServerError, resultCollectionError);
                }

                // An error reported inside the agent's collection is turned into a 500 carrying
                // that error's message. A null collection skips this block, and the dereference at
                // the collection below then throws into the outer catch.
                if (collection?.Collection.Error is not null)
                {
                    var exception = "Error: " + collection.Collection.Error!.Message;

                    logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: {resource.ResourceId}). Exception: {exception}";

                    _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Error));
                    
                    var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,  "Internal Server Error, " + exception);
                    
                    return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
                }

                // A success entry is saved only when the agent replied and reported no error.
                logOperation = $"The executed action '{data.Name}' completed for Resource '{resource.Name}' (ID: {resource.ResourceId})";
                _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Succeded, logAuditLevel: LogAuditLevel.Information));

                var col = collection.Collection;
                // Href is replaced with this API's request URI so the client sees the URL it
                // called rather than the agent's.
                col.Href = HttpContext.GetBaseRequestUri();
                // Pagination is fixed to one page of one item, whatever the agent returned; e.g. a
                // reply listing five items still reports TotalNumberOfItemsAvailable = 1.
                col.Pagination = new Pagination() { Page = 1, NumberOfItems = 1, TotalNumberOfItemsAvailable = 1 };
                // The agent's collection is rewrapped in a fresh ApiCollection built for this
                // request's HttpContext.
                var apiCollections = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, col, null);
                
                return Ok(apiCollections);
            }
            else
            {
                // Offline agent: saved as Failed at Warning level, and the client gets 400 rather
                // than 500.
                logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: '{resource.ResourceId}'), the Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!";

                _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Warning));

                var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");

                return BadRequest(errorResultCollection);
            }
        }
        catch (Exception ex)
        {
            // data?.Name keeps message building from throwing when the bound body is null.
            string logOperation = $"Unable to execute action: '{data?.Name}', ResourceId {id}, MonitorViewId: {monitorViewId}.";

            // The cleaned message goes to the logger, and the same text in full goes to the audit
            // entry below.
            _logger.LogError(ex, LogHelper.CleanString(logOperation));

            _auditManager.Save(logAuditHelper.CreateLog(logOperation: logOperation, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Error));

            var resultCollection = ApiCollectionHelper.GetApiCollection(500,  logOperation + " Please review the diagnostics file for additional information.", ex);

            // A second structured log entry adds the request URI and the error text taken from the
            // result collection.
            _logger.LogError(ex, "Uri: '{ResourcesController_ExecuteAction_RequestUri}', {ResourcesController_ExecuteAction_ErrorMessage}", HttpContext.GetRequestUriString(), resultCollection.GetErrorMessageForLog());

            return StatusCode(500, resultCollection);
        }
    }
}
