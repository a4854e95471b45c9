/*
 * Two authenticated GET endpoints for a Resource: one lists the custom Actions that the Resource's
 * monitoring agent offers, and the other runs one of those Actions on the agent and streams back
 * the file it returns. Both endpoints run the same checks in the same order: the Resource must
 * exist (404), the monitor view must grant access and action permission (403), the agent must have
 * authentication enabled (400), and the agent must answer IsAlive (400 when offline). Only then is
 * the agent called through an ApiConnectionManagerCore built from its ServiceURL and
 * AuthenticationKey. GetActions also lets an administrator skip the monitor view, while the
 * download endpoint always needs one and records audit entries that share one correlation id.
 * Unexpected exceptions become 500 responses, built by ApiCollectionHelper, and are logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Extensions.YourNamespace.Extensions;
using Gallerel.WebAPICore.Services;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Newtonsoft.Json;

namespace Gallerel.WebAPICore.ApiControllers;
/// <summary>
/// The API controller for Resources.
/// </summary>
public partial class ResourcesController : ControllerBase
{
    #region HTTP GET
    /// <summary>
    /// Gets all custom Actions for Resource by Id.
    /// </summary>
    /// <param name="id">The Resource Id.</param>
    /// <param name="monitorViewId">The Monitor View Id (optional) to verify user permissions.</param>
    [ProducesResponseType(statusCode: 200, Type = typeof(IEnumerable<Action>))]
    [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 403, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 400, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 404, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
    [Route("{id:int}/Actions")]
    [HttpGet]
    [ActionName("Actions")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> GetActions(int id, int? monitorViewId = null)
    {
        // The whole body is in one try, so any exception becomes a logged 500. This includes the
        // InvalidOperationException that MonitorAgentId.Value throws when the Resource has no
        // agent id.
        try
        {
            // Check if the Resource exists
            var resource = _resourceManager.GetById(id);

            // Existence is checked first, because the monitor view check below compares the view
            // against this Resource object.
            if (resource == null)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(statusCode: 404, errorMessage: $"The provided Resource id '{id}' does not match any existing resource");
                return NotFound(apiCollection);
            }

            // MonitorView provided? Validate permissions from MonitorView
            if (monitorViewId.HasValue)
            {
                // A null view means access was refused or the view does not match this Resource.
                // The service's status code and message are returned as they are, not wrapped in
                // an ApiCollection.
                var (statusCode, errorMessage, monitorView) = _monitorViewService
                    .GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId.Value, resource);

                // Only the view decides the outcome here. statusCode and errorMessage are used
                // only on this refusal path.
                if (monitorView == null)
                {
                    return StatusCode(statusCode, errorMessage);
                }

                // Check Action permission in MonitorView
                var hasActionPermission = monitorView.IsPermitted(PermissionObjectTypes.MessageflowExecuteAction);
                // Access to the view is not enough. The view must also grant
                // MessageflowExecuteAction, otherwise the request gets a 403 even though the user
                // can see the view.
                if (!hasActionPermission)
                {
                    ApiCollection apiCollectionForbidden = ApiCollectionHelper.GetApiCollection(statusCode: 403, errorMessage: "You do not have permission to execute Actions in this Monitor View");
                    return StatusCode(403, apiCollectionForbidden);
                }
            }
            // No MonitorView? Validate Admin permissions
            else if (!_userService.CurrentUserIsAdministrator())
            {
                // Without a monitor view, only administrators may list actions. Everyone else gets
                // a 401 here, not the 403 used on the view path.
                ApiCollection apiCollectionUnauthorized = ApiCollectionHelper.GetApiCollection(statusCode: 401, errorMessage: "You are not authorized to edit this Resource");
                return StatusCode(401, apiCollectionUnauthorized);
            }

            // Check if MonitorAgent is secured with authentication
            var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);
            // Actions are listed only from agents that have authentication enabled. The agent's
            // ServiceURL and AuthenticationKey are what the connection below is built from.
            if (!monitorAgent.AuthenticationEnabled)
            {
                ApiCollection apiCollectionUnauthorizedNoAuthentication = ApiCollectionHelper.GetApiCollection(statusCode: 400, errorMessage: $"Authentication is required to list actions, the provided Resource id '{id}' is on a Monitor Agent that is not secured with authentication");
                return BadRequest(apiCollectionUnauthorizedNoAuthentication);
            }

            // Check if WebAPI is online on MonitorAgent
            ApiConnectionManagerCore apiConnectionMonitoring = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
            // IsAlive is awaited before any action call, so an offline agent gives a 400 that
            // names the agent rather than an exception from the Actions call.
            var isAlive = await apiConnectionMonitoring.IsAlive();

            if (isAlive)
            {
                // The category name stays null when the Resource has no category, and it is passed
                // to Actions as null.
                string categoryName = null;
                if (resource.Category != null)
                {
                    categoryName = resource.Category.Name;
                }
                List<Action> actions = await apiConnectionMonitoring.Actions(categoryName);

                // Build Collection
                List<Item> items = new List<Item>();

                // Each Action becomes the Data of one Item, in the order the agent returned them.
                foreach (Action action in actions)
                {
                    items.Add(new Item() { Data = action });
                }

                // There is no paging. The whole list is page 1, and both counts equal the number
                // of actions, so 3 actions give Page 1, NumberOfItems 3 and
                // TotalNumberOfItemsAvailable 3.
                Collection collection = new Collection()
                {
                    Href = this.HttpContext.GetRequestUri(),
                    Items = items,
                    Pagination = new Pagination() { Page = 1, NumberOfItems = actions.Count, TotalNumberOfItemsAvailable = actions.Count }
                };

                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(httpContext: HttpContext, collection: collection, metadata: null);

                return Ok(apiCollection!);
            }

            ApiCollection apiCollectionOffline = ApiCollectionHelper.GetApiCollection(statusCode: 400, errorMessage: "Monitoring Agent '" + monitorAgent.Name + "' is offline and must be started");
            return BadRequest(apiCollectionOffline);
        }
        catch (Exception ex)
        {
            // The 500 body carries the exception through the helper. The log entry below uses the
            // request URI and the helper's log form of the message, under structured property
            // names specific to this action.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: $"Get Actions for Resource by Id: {id}", ex);

            _logger.LogError(ex, "Uri: '{ResourcesController_GetActions_RequestUri}', {ResourcesController_GetActions_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }
    /// <summary>
    /// Execute custom Action and Download file.
    /// </summary>
    /// <param name="id">The Resource Id.</param>
    /// <param name="monitorViewId">The Monitor View Id to verify user permissions.</param>
    /// <param name="actionName">The Action to execute.</param>
    /// <param name="identifier">Identifier for the Message.</param>
    [ProducesResponseType(statusCode: 200)]
    [ProducesResponseType(statusCode: 401, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 403, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 404, Type = typeof(Error))]
    [ProducesResponseType(statusCode: 500, Type = typeof(Error))]
    [Route("{id:int}/ExecuteDownloadAction")]
    [HttpGet]
    [ActionName("ExecuteDownloadAction")]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> GetExecuteDownloadAction(int id, int monitorViewId, string actionName, string identifier = "")
    {
        // The audit helper is created before the try, so the outer catch can still write its Fatal
        // entry. A single sequential GUID links every audit entry written for this request.
        LogAuditHelper logAuditHelper = new LogAuditHelper
            (sourceName: "Web API", categoryName: "Execute Download Action", message: "IP-address: " + this.HttpContext.Connection.RemoteIpAddress?.ToString())
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };

        // The timer starts before any check, so it covers the whole request handled by this
        // method.
        logAuditHelper.StartTimer();

        try
        {
            // Check if the Resource exists
            var resource = _resourceManager.GetById(id);

            if (resource == null)
            {
                ApiCollection apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(statusCode: 404, errorMessage: $"The provided Resource id '{id}' does not match with any of the existing Resource");
                return NotFound(apiCollectionNotFound);
            }

            // Validate MonitorView and permissions
            var (statusCode, errorMessage, monitorView) = _monitorViewService
                .GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);

            // Unlike GetActions, monitorViewId is required here, so there is no administrator
            // path. A refused or mismatched view returns the service's status code and plain
            // message.
            if (monitorView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // Check Action permission in MonitorView
            var hasActionPermission = monitorView.IsPermitted(PermissionObjectTypes.MessageflowExecuteAction);
            if (!hasActionPermission)
            {
                ApiCollection apiCollectionForbidden = ApiCollectionHelper.GetApiCollection(statusCode: 403, errorMessage: "Actions are not allowed for you in this Monitor View");
                return StatusCode(403, apiCollectionForbidden);
            }

            // Check if MonitorAgent is secured with authentication
            var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);
            // The same authentication rule as the listing endpoint applies: no action runs on an
            // agent without authentication enabled.
            if (!monitorAgent.AuthenticationEnabled)
            {
                ApiCollection apiCollectionUnauthorizedNoAuthentication = ApiCollectionHelper.GetApiCollection(statusCode: 400, errorMessage: $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication");
                return BadRequest(apiCollectionUnauthorizedNoAuthentication);
            }

            Stopwatch stopWatch = new Stopwatch();

            stopWatch.Start();

            // Create log statement regarding what action is taken on specific messages (ServiceRevive)
            string message = CreateLogMessage(identifier, actionName, resource, monitorView, monitorAgent);

            // Save
            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Informational, LogAuditLevel.Normal));

            // Check if WebAPI is online on Agent
            ApiConnectionManagerCore apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
            // The Informational audit entry built by CreateLogMessage has already been saved at
            // this point, so an attempt is recorded even when the agent turns out to be offline.
            var isAlive = await apiConnectionAgent.IsAlive();

            if (isAlive)
            {
                // Create query string for call
                string actionQuery = $"{Uri.EscapeDataString(actionName ?? "")}?resourceName={Uri.EscapeDataString(resource.Name ?? "")}&categoryName={(resource.Category == null || resource.Category.Name == null ? "" : Uri.EscapeDataString(resource.Category.Name))}&applicationName={(resource.Application == null || resource.Application.Name == null ? "" : Uri.EscapeDataString(resource.Application.Name))}&identifier={Uri.EscapeDataString(identifier ?? "")}";

                // In the query above, the action name becomes the path segment, each value is
                // escaped with Uri.EscapeDataString, and a missing name becomes an empty string.
                // For example, action "Export", Resource "Orders", no category or application and
                // identifier "42" give
                // "Export?resourceName=Orders&categoryName=&applicationName=&identifier=42".
                ApiResponseCore apiResponse = null;

                // Failures thrown by GetAction are caught here rather than by the outer catch. The
                // 500 then names the action, agent and identifier, and no Fatal audit entry is
                // written for this path.
                try
                {
                    // Execute Action
                    apiResponse = await apiConnectionAgent.GetAction(actionQuery);
                }
                catch (Exception ex)
                {
                    var actionErrorMessage = $"Unable to execute action: '{actionName}' for ResourceId: {id}. Monitoring Agent: '{monitorAgent.Name}'. Identifier: '{identifier}'.";
                    _logger.LogError(ex, message: LogHelper.CleanString(actionErrorMessage));
                    ApiCollection apiCollectionError = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: actionErrorMessage + REVIEW_DIAG, exception: ex);
                    return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionError);
                }

                // A non-null Exception on the response marks a failed action. The fallbacks below
                // are tried in order: the agent's own error, then a timeout, then a missing body,
                // then the raw body.
                if (apiResponse != null && apiResponse.Exception != null)
                {
                    // Try to deserialize the response to get all details from Action, Exceptions are eaten in purpose...
                    try
                    {
                        // The agent's body is first read as an ApiCollection. If it parses and has
                        // a Collection, its Error is returned with the agent's status code and
                        // this request's Href. Parse errors are swallowed by the empty catch so
                        // that the fallbacks still run.
                        if (!string.IsNullOrEmpty(apiResponse.Body))
                        {
                            var apiCollectionResponse = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                            if (apiCollectionResponse != null && apiCollectionResponse.Collection != null)
                            {
                                Error error = apiCollectionResponse.Collection.Error;
                                Collection collectionExceptionResponse = new Collection
                                {
                                    Error = error,
                                    Href = this.HttpContext.GetRequestUri(),
                                };

                                ApiCollection apiCollectionExceptionResponse = new ApiCollection
                                {
                                    Collection = collectionExceptionResponse
                                };

                                return StatusCode((int)apiResponse.StatusCode, apiCollectionExceptionResponse);
                            }
                        }
                    }
                    catch { }

                    // The type is compared exactly, so only a WebException itself, not a subclass,
                    // with Status Timeout is reported as a timeout.
                    if (apiResponse.Exception.GetType() == typeof(WebException) && ((WebException)apiResponse.Exception).Status == WebExceptionStatus.Timeout)
                    {
                        ApiCollection apiCollectionTimeOut = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: "Request time out. The process toke more time than expected, request timed out");
                        return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionTimeOut);
                    }

                    // A null body would have nothing to embed in the iframe below, so it gets a
                    // fixed message instead.
                    if (apiResponse.Body == null)
                    {
                        ApiCollection apiCollectionNoResponseFailure = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: "No response body. The response body is null");
                        return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionNoResponseFailure);
                    }

                    // Return error message from API Controller
                    var iframeContent = "<iframe src=\"data:text/html;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(apiResponse.Body)) + "\" height=\"100%\" width=\"100%\"></iframe> ";

                    // Otherwise the raw body is UTF-8 encoded, base64 encoded and placed in a
                    // text/html data URL inside an iframe string. That string is the error
                    // message, so a client can render the agent's error page as it was sent.
                    ApiCollection apiCollectionFailure = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: iframeContent);
                    return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionFailure);
                }

                // On the success path the agent's body is read as an ApiCollection, and its data
                // is converted to a Transfer that supplies the file's Name, ContentType and
                // Content bytes.
                var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
                Transfer documentByteString = apiCollection.ToObject<Transfer>();

                // Log the results
                if (documentByteString != null)
                {
                    // Create log statement regarding what action is taken on specific messages to report (ServiceRevive)
                    var reportMessage = $"The executed action '{actionName}' completed for Resource '{resource.Name}', Id: '{resource.ResourceId.Value}', Identifier: '{identifier}'.";

                    // A Successful audit entry with the same correlation id is saved before the
                    // file goes out.
                    _auditManager.Save(logAuditHelper.CreateLog(reportMessage, LogAuditStatus.Successful, LogAuditLevel.Normal));

                    // Return content as stream with MIME type
                    var stream = new MemoryStream(documentByteString.Content);
                    // The position is set to 0 so that File reads the stream from its first byte.
                    stream.Position = 0;
                    bool inline = true;
                    var cd = new ContentDisposition
                    {
                        FileName = documentByteString.Name,
                        DispositionType = inline ? "attachment" : "inline"
                    };

                    // This File overload takes a download name, so ASP.NET Core sends the content
                    // as an attachment with that name. Only cd.FileName is taken from the
                    // ContentDisposition object.
                    return File(stream, documentByteString.ContentType, cd.FileName);
                }

                // A response that converts to a null Transfer carries no file, so it is reported
                // as a 500.
                ApiCollection apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: "Bad Request. The response does not contain a file");
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollectionBadRequest);

            }

            // Create log statement regarding what action is taken on specific messages
            message = $"The executed action '{actionName}' failed for Resource '{resource.Name}' with ResourceId {resource.ResourceId.Value}, the Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!";

            // Save
            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Successful, LogAuditLevel.Warning));

            // The offline branch saves a Warning audit entry before returning the 400 that names
            // the agent.
            ApiCollection apiCollectionOffline = ApiCollectionHelper.GetApiCollection(statusCode: 400, errorMessage: $"Monitoring Agent '{monitorAgent.Name}' is not available. Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");
            return BadRequest(apiCollectionOffline);
        }
        catch (Exception ex)
        {

            // Create log statement regarding the failed action
            var errorMessage = $"Unable to execute action: '{actionName}' ResourceId: {id}, MonitorViewId: {monitorViewId}, Identifier: {identifier}";

            // Save
            _auditManager.Save(logAuditHelper.CreateLog(errorMessage + " Please review the diagnostics file for additional information.", LogAuditStatus.Successful, LogAuditLevel.Fatal));

            // The log text is passed through LogHelper.CleanString together with the base request
            // URI. The response below appends the inner exception messages to the same text
            // through GetInnerExceptionMessages.
            _logger.LogError(ex, message: LogHelper.CleanString(errorMessage: $"Uri: '{this.HttpContext.GetBaseRequestUri()}', {errorMessage}"));

            // Send API response
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(statusCode: 500, errorMessage: ex.GetInnerExceptionMessages(errorMessage), exception: ex);
            // The catch saves a Fatal audit entry with the shared correlation id before logging
            // and responding, so the failure appears in both the audit trail and the application
            // log.
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }
    #endregion
}
