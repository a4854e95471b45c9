/*
 * Lists the remote actions that a monitored resource's agent offers, and runs a download action on
 * that agent to return the file it sends back. Both endpoints follow the same chain: look up the
 * resource, check access through a monitor view (or, for listing only, administrator rights), and
 * load the resource's agent. They then refuse agents without authentication, build an
 * ApiConnectionManagerCore from the agent's URL and key, and call IsAlive before anything else.
 * The download path writes audit entries through one LogAuditHelper per request and turns agent
 * failures into Collection+JSON error bodies. In both methods, an unexpected exception becomes a
 * logged 500.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebAPICore.ApiControllers
{
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Returns the agent's actions for the resource's category as a single-page Collection+JSON
        /// collection. Passing monitorViewId scopes access to that view; leaving it out requires an
        /// administrator.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>))]
        [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(400, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Authorize(Policy = "Authenticated")]
        [Route("{id:int}/Actions")]
        [HttpGet]
        [ActionName("Actions")]
        public async Task<ActionResult<ApiCollection>> GetActions(int id, int? monitorViewId = null)
        {
            // Every step, including the remote calls, runs inside this try, so any exception that
            // is not handled reaches the catch below and is returned as a 500 instead of escaping
            // the controller.
            try
            {
                var resource = _resourceManager.GetById(id);

                // A missing resource ends the request with 404 before any access check runs, so an
                // unknown id gives the same answer to every caller.
                if (resource == null)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Resource id '{id}' does not match any existing resource");
                    return NotFound(errorCollection);
                }

                if (monitorViewId != null)
                {
                    // The service returns a status code, a message and the view; a null view means
                    // access failed, and the service's own status and message are passed straight
                    // back to the client.
                    var (statusCode, responseMessage, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId.Value, resource);

                    if (monitorView is null)
                    {
                        return StatusCode(statusCode, responseMessage);
                    }
                    else if (!monitorView.IsPermitted(PermissionObjectTypes.MonitorViewRemoteAction))
                    {
                        var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "You do not have permission to execute Actions in this Monitor View");
                        return StatusCode(StatusCodes.Status403Forbidden, errorCollection);
                    }
                }
                else
                {
                    // The current user must be administrator
                    if (!_userService.CurrentUserIsAdministrator())
                    {
                        // This path answers 401, not 403, when the caller is not an administrator,
                        // unlike the monitor view branch above.
                        var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, "You are not authorized to edit this Resource");
                        return StatusCode(StatusCodes.Status401Unauthorized, errorCollection);
                    }
                }

                // If the resource has no MonitorAgentId, .Value throws InvalidOperationException,
                // and the outer catch turns it into a 500.
                var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value);

                // Agents without authentication are refused with 400 before any connection is
                // made, so no call goes to an unsecured agent.
                if (!monitorAgent.AuthenticationEnabled)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Authentication is required to list actions, the provided Resource id '{id}' is on a Monitor Agent that is not secured with authentication");
                    return BadRequest(errorCollection);
                }

                // A new connection object is built per request from the agent's service URL and
                // authentication key; nothing is cached between calls.
                var apiConnectionMonitoring = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                // The liveness probe comes first so that an offline agent gives a clear 400
                // message instead of failing inside the Actions call.
                var isAlive = await apiConnectionMonitoring.IsAlive();

                if (isAlive)
                {
                    // The category name stays null when the resource has no category, and it is
                    // passed to Actions as null.
                    string categoryName = null;

                    if (resource.Category != null)
                        categoryName = resource.Category.Name;

                    var actionsList = await apiConnectionMonitoring.Actions(categoryName);

                    var actions = actionsList;

                    // Convert to something that Monitor View Respects.
                    var newList = new List<Item>();

                    // Each action becomes the Data of one Item. The collection claims a single
                    // page whose counts both equal actions.Count, for example 7 actions gives page
                    // 1 with 7 of 7 items.
                    foreach (var action in actions)
                    {
                        newList.Add(new Item()
                        {
                            Data = action
                        });
                    }

                    // Create Collection+JSON collection.
                    var collection = new Collection()
                    {
                        Href = HttpContext.GetRequestUri(),
                        Items = newList,

                        Pagination = new Pagination()
                        {
                            Page = 1,
                            NumberOfItems = actions.Count,
                            TotalNumberOfItemsAvailable = actions.Count
                        }
                    };

                    // Create front-end response class.
                    var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                    // Remote Actions
                    return Ok(apiCollection);
                }
                else
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Monitoring Agent '{monitorAgent.Name}' is offline and must be started");
                    return BadRequest(errorCollection);
                }
            }
            catch (Exception ex)
            {
                // The exception is attached to the 500 body, and the same error text is logged
                // with the request URI as structured values.
                var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Get Actions for Resource by Id: {id}", ex);

                _logger.LogError(ex, "Uri: '{ResourcesController_GetActions_RequestUri}', {ResourcesController_GetActions_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
            }
        }

        /// <summary>
        /// Runs a named download action on the resource's agent and streams back the returned file.
        /// Unlike GetActions, monitorViewId is required, because access is always checked through a
        /// monitor view.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(401, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(403, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(404, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [ProducesResponseType(500, Type = typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error))]
        [Authorize(Policy = "Authenticated")]
        [Route("{id:int}/ExecuteDownloadAction")]
        [HttpGet]
        [ActionName("ExecuteDownloadAction")]
        public async Task<ActionResult<ApiCollection>> GetExecuteDownloadAction(int id,
                                                                                 int monitorViewId,
                                                                                 string actionName,
                                                                                 string identifier = "")
        {
            // The helper is created before the try so the outer catch can also write an audit
            // entry. It is reused for every entry this request writes. If RemoteIpAddress is null,
            // the environment is just "IP-address: ", because concatenating a null string adds
            // nothing.
            var logAuditHelper = new LogAuditHelper(source: "Web API", function: "Execute Download Action", requestSource: "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            logAuditHelper.StartTimer();

            try
            {
                var resource = _resourceManager.GetById(id);

                if (resource == null)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Resource id '{id}' does not match with any of the existing Resource");
                    return NotFound(errorCollection);
                }
                else
                {
                    // Same access rule as in GetActions: a null view returns the service's status
                    // and message, and a view without MonitorViewRemoteAction gives 403.
                    var (statusCode, responseMessage, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);

                    if (monitorView is null)
                    {
                        return StatusCode(statusCode, responseMessage);
                    }
                    else if (!monitorView.IsPermitted(PermissionObjectTypes.MonitorViewRemoteAction))
                    {
                        var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Actions are not allowed for you in this Monitor View");
                        return StatusCode(StatusCodes.Status403Forbidden, errorCollection);
                    }

                    var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value);

                    // An agent without authentication is refused with 400 before any audit entry
                    // is written.
                    if (!monitorAgent.AuthenticationEnabled)
                    {
                        var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication");
                        return BadRequest(errorCollection);
                    }

                    var stopWatch = new Stopwatch();
                    stopWatch.Start();

                    // The null-forgiving operator is sound here because the branch above already
                    // returned when monitorView was null.
                    var message = CreateLogMessage(identifier, actionName, resource, monitorView!, monitorAgent);

                    // The Executing entry is saved before the agent is contacted, so every attempt
                    // that passes the checks leaves a record. The success, offline and
                    // outer-exception paths add a Completed entry through the same helper.
                    _auditManager.Save(logAuditHelper.CreateLog(logOperation: message, logAuditStatus: LogAuditStatus.Executing, logAuditLevel: LogAuditLevel.Information));
                    var apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                    var isAlive = await apiConnectionAgent.IsAlive();

                    if (isAlive)
                    {
                        // The action name becomes the path and the resource context goes into the
                        // query string, each value escaped. A missing category or application
                        // gives an empty value. For example, action "Get Log" on resource "Web/1"
                        // with no category, application or identifier gives
                        // "Get%20Log?resourceName=Web%2F1&categoryName=&applicationName=&identifier=".
                        var actionUrl = $"{System.Uri.EscapeDataString(actionName ?? "")}?resourceName={System.Uri.EscapeDataString(resource.Name ?? "")}&categoryName={((resource.Category != null && resource.Category.Name != null) ? System.Uri.EscapeDataString(resource.Category.Name) : "")}&applicationName={(resource.Application != null && resource.Application.Name != null ? System.Uri.EscapeDataString(resource.Application.Name) : "")}&identifier={System.Uri.EscapeDataString(identifier ?? "")}";

                        // Execute Action in the Source that belongs to the Resource
                        ApiResponseCore response;

                        try
                        {
                            // An exception thrown by the call itself is handled here: it is logged
                            // and returned at once as a 500, with a message naming the action,
                            // resource id, agent and identifier.
                            response = await apiConnectionAgent.GetAction(actionUrl);
                        }
                        catch (Exception ex)
                        {
                            var message3 = $"Unable to execute action: '{actionName}' for ResourceId: {id}. Monitoring Agent: '{monitorAgent.Name}'. Identifier: '{identifier}'.";
                            _logger.LogError(ex, LogHelper.CleanString(message3));

                            var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, message3 + REVIEW_DIAG, ex);

                            return StatusCode(StatusCodes.Status500InternalServerError, error);
                        }

                        // A response that carries an Exception is an agent-side failure. The code
                        // first tries to pass on the agent's own Collection+JSON error, then
                        // checks for a timeout, then for a null body, and finally wraps the raw
                        // body.
                        if (response != null && response.Exception != null)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(response.Body))
                                {
                                    // If the body is empty, cannot be parsed, or has no
                                    // Collection, control falls through to the generic handling
                                    // below, because any exception in this block is caught and
                                    // ignored.
                                    var apiCollectionBody = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                                    if (apiCollectionBody != null && apiCollectionBody.Collection != null)
                                    {
                                        // Only the agent's Error object is kept; Href is replaced
                                        // with this request's URI so the client sees its own
                                        // endpoint.
                                        var opt = apiCollectionBody.Collection.Error;

                                        // Send back error message
                                        var collection = new Collection()
                                        {
                                            Error = opt,
                                            Href = HttpContext.GetRequestUri()
                                        };

                                        // Create front-end response class.
                                        var apiCollection = new ApiCollection
                                        {
                                            Collection = collection
                                        };

                                        // The agent's HTTP status is passed on as-is, so a 404
                                        // from the agent reaches the client as 404.
                                        return StatusCode((int)response.StatusCode, apiCollection);
                                    }
                                }
                            }
                            catch
                            {

                            }

                            // The exact-type comparison matches only a WebException itself, not
                            // subclasses, and only its Timeout status gets the dedicated message;
                            // every other status continues below.
                            if (response.Exception.GetType() == typeof(WebException))
                            {
                                var wex = (WebException)response.Exception;

                                if (wex.Status == WebExceptionStatus.Timeout)
                                {
                                    var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Request time out. The process toke more time than expected, request timed out");
                                    return StatusCode(StatusCodes.Status500InternalServerError, error);
                                }
                            }

                            // Somthing went wrong, if we get this far!
                            if (response.Body == null)
                            {
                                // A failed response with no body at all gets a plain 500 message,
                                // because there is nothing to show.
                                var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "No response body. The response body is null");
                                return StatusCode(StatusCodes.Status500InternalServerError, error);
                            }

                            // The remaining case embeds the agent's raw body as base64 in a
                            // data:text/html iframe inside the error message, so a client that
                            // renders the message shows the agent's own output.
                            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "<iframe src=\"data:text/html;base64," + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(response.Body)) + "\" height=\"100%\" width=\"100%\"></iframe> ");
                            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
                        }

                        // Everything went well (more or less)
                        // Response Value always exists but can be NULL, best case is that the '$Body' is the value that interest us!
                        var collectionFromRemote = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        // Reached only when the response has no Exception; the deserialized body
                        // is converted to a Transfer, and a null result falls to the "does not
                        // contain a file" 500 below.
                        var transferObject = collectionFromRemote.ToObject<Transfer>();

                        if (transferObject != null)
                        {
                            // Success
                            var message2 = $"The executed action '{actionName}' completed for Resource '{resource.Name}', Id: '{resource.ResourceId}', Identifier: '{identifier}'.";
                            // The Completed entry is written before the file is returned, so it is
                            // recorded even if sending the stream later fails.
                            _auditManager.Save(logAuditHelper.CreateLog(logOperation: message2, logAuditStatus: LogAuditStatus.Completed, logAuditLevel: LogAuditLevel.Information));

                            // Lets return the file and the proper filename, both of if is required
                            var stream = new MemoryStream(transferObject.Content)
                            {
                                Position = 0
                            };

                            // Use supplied filename if exists.
                            string fileDownloadName = string.IsNullOrWhiteSpace(transferObject.Name) ? "download" : transferObject.Name;

                            // The stream is built over transferObject.Content with Position 0 so
                            // the whole byte array is sent. A blank name falls back to "download",
                            // for example Name "  " gives "download", and the content type is
                            // taken from the agent unchanged.
                            return File(fileStream: stream, contentType: transferObject.ContentType, fileDownloadName: fileDownloadName);
                        }
                        else
                        {
                            // Somthing went wrong, if we get this far!
                            var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Bad Request. The response does not contain a file");
                            return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
                        }
                    }
                    else
                    {
                        // An offline agent is recorded as Failed at Warning level, which closes the
                        // earlier Executing entry, and the client receives 400 asking for the agent
                        // to be started.
                        var message2 = $"The executed action '{actionName}' failed for Resource '{resource.Name}' with ResourceId {resource.ResourceId}, the Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!";
                        _auditManager.Save(logAuditHelper.CreateLog(logOperation: message2, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Warning));

                        var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Monitoring Agent '{monitorAgent.Name}' is not available. Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");
                        return BadRequest(errorCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not handled above, such as a failed lookup, audit save or
                // deserialization, lands here. It writes an Error-level audit entry with the
                // request's context, logs it with the base request URI, and returns 500 with the
                // exception's messages.
                var message = $"Unable to execute action: '{actionName}' ResourceId: {id}, MonitorViewId: {monitorViewId}, Identifier: {identifier}";

                _auditManager.Save(logAuditHelper.CreateLog(logOperation: message + " " + REVIEW_DIAG, logAuditStatus: LogAuditStatus.Failed, logAuditLevel: LogAuditLevel.Error));
                _logger.LogError(ex, LogHelper.CleanString($"Uri: '{HttpContext.GetBaseRequestUri()}', {message}"));

                var errorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, ex.GetInnerExceptionMessages(message), ex);
                return StatusCode(StatusCodes.Status500InternalServerError, errorCollection);
            }
        }
    }
}
