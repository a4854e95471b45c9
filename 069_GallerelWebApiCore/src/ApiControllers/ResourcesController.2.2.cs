using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Constants;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.UpdateOperations;
using Gallerel.Libraries.DAL.Operations.Db;
using Gallerel.Libraries.DAL.Operations.Rest;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.ApiControllers;

/// <summary>
///     API Controller for Resources resources.
///     Used to fetch Resource information from database.
///     DELETE (Requires Admin permission)
///     PUT (Requires Admin permission) Body contains Resource
///     GET Metrics (Requires Authenticated) Requires Monitor View permission
/// </summary>
public partial class ResourcesController : ControllerBase
{
    /// <summary>
    ///     Update a resource.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="data"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    [ProducesResponseType(typeof(Resource), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator")]
    [Route("{id:int}")]
    [HttpPut]
    public ActionResult<ApiCollection> Edit(int id, Resource data, Guid? correlationId = null)
    {
        try
        {
            // One correlation id is used for the save. When the caller gives none, a new
            // sequential id is generated.
            correlationId = correlationId ?? SequentialGuid.NewSequentialGuid();

            // Get existing resource to verify it's the correct type
            var existingResource = _resourceManager.GetById(id);

            // Resource does not exist
            if (existingResource == null)
            {
                var notFoundResponse = ApiCollectionHelper.GetApiCollection(
                    (int)HttpStatusCode.NotFound,
                    $"The provided Resource id '{id}' does not match with any of the existing Resource"
                );
                return NotFound(notFoundResponse);
            }

            // Validate input data
            var validationErrors = ValidationHelper.ValidateItem(data);
            // Validation runs before the id and name are overwritten, so it checks the body
            // exactly as the client sent it.
            if (validationErrors.Count > 0)
            {
                var badRequestResponse = ApiCollectionHelper.GetApiCollection(
                    (int)HttpStatusCode.BadRequest,
                    "Bad Request. Input error(s)",
                    validationErrors
                );
                return BadRequest(badRequestResponse);
            }

            // Set resource ID
            data.ResourceId = id;

            // Preserve the original name
            data.Name = existingResource.Name;

            // Save resource
            _resourceManager.Save(data, correlationId.Value);

            // Fetch updated resource directly from manager
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext,
                _resourceManager.GetById(id)
            );

            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            // Any failure, including one from the lookup or the save, becomes a 500 with the
            // resource id in the message. The same error text is written to the log.
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                (int)HttpStatusCode.InternalServerError,
                $"Edit Resource with Id: {id}",
                e
            );
            _logger.LogError(
                e,
                "Uri: '{ResourcesController_Edit_RequestUri}', {ResourcesController_Edit_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                apiCollectionError.GetErrorMessageForLog()
            );

            return StatusCode((int)HttpStatusCode.InternalServerError, apiCollectionError);
        }
    }

    /// <summary>
    ///     Restore a soft-deleted resource.
    /// </summary>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator")]
    [Route("{id:int}/Restore")]
    [HttpPut]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
    {
        try
        {
            // When no correlation id is supplied, a new sequential one is generated for this
            // restore.
            _resourceManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(
                HttpContext,
                ActionStatus.Restored.ToString()
            );

            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                (int)HttpStatusCode.InternalServerError,
                $"Restore Resource with Id: {id}",
                e
            );
            _logger.LogError(
                e,
                "Uri: '{ResourcesController_Restore_RequestUri}', {ResourcesController_Restore_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                apiCollectionError.GetErrorMessageForLog()
            );

            return StatusCode((int)HttpStatusCode.InternalServerError, apiCollectionError);
        }
    }

    /// <summary>
    ///     Delete a resource.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator")]
    [Route("{id:int}")]
    [HttpDelete]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
    {
        // Only the id is filled in. The manager is given just enough to find the resource to
        // soft-delete.
        var resource = new Resource { ResourceId = id };

        // This call is not inside a try block. Any exception it throws leaves this action
        // unhandled.
        _resourceManager.Delete(resource, correlationId ?? SequentialGuid.NewSequentialGuid());

        // The result reports SUCCESS as a plain string inside the collection.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.SUCCESS.ToString());

        return Ok(apiCollection);
    }

    /// <summary>
    /// Permanently deletes Resources.  Cannot be undone.
    /// </summary>
    /// <param name="request">list of resource ids</param>
    /// <returns>
    /// Returns an <see cref="Object"/> (<see cref="ApiCollection"/>) containing the result for all given Resources,
    /// in the order of the given ids.
    /// <para>&#8226; SUCCESS: the Resource was permanently deleted.</para>
    /// <para>&#8226; OTHER: the reason the permanent delete was refused.</para>
    /// </returns>
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator")]
    [Route("HardDelete/Batch")]
    [HttpPost]
    public ActionResult<ApiCollection> HardDeleteBatch([FromBody] IdListRequestDto request)
    {
        var resourceIds = request?.Ids;
        // A missing body, a null list and an empty list are all rejected with 400 before the
        // manager is called, so HardDelete never runs with nothing to do.
        if (resourceIds == null || resourceIds.Count <= 0)
        {
            // The error collection is built with the literal status code 400 to match the
            // BadRequest result.
            return BadRequest(
                ApiCollectionHelper.GetApiCollection(400, "No Resource ids were given.")
            );
        }

        try
        {
            // HardDelete returns only the refusals, so every id not in this dictionary counts as
            // deleted. ToDictionary throws if the manager reports the same id twice, and that
            // surfaces as a 500.
            var refusals = _resourceManager
                .HardDelete(request.Ids, SequentialGuid.NewSequentialGuid())
                .ToDictionary(r => r.Id, r => r.Reason);

            // The response lists one entry per requested id, in request order. An id with no
            // refusal maps to SUCCESS, and a refused id maps to its reason text. For example, ids
            // [4, 7, 9] with only 7 refused give [SUCCESS, reason for 7, SUCCESS]. If an id is
            // sent twice, it gets two entries, both showing the same outcome.
            var results = request.Ids.Select(id =>
                refusals.TryGetValue(id, out var reason) ? reason : ActionStatus.SUCCESS.ToString()
            ).ToList();

            // The results list is wrapped as the OK collection payload, one string per requested
            // id.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, results));
        }
        catch (Exception e)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                500,
                "Permanently delete Resources", e
            );

            _logger.LogError(
                e,
                "Uri: '{ResourcesController_HardDeleteBatch_RequestUri}', {ResourcesController_HardDeleteBatch_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                apiCollectionError.GetErrorMessageForLog()
            );

            return StatusCode((int)HttpStatusCode.InternalServerError, apiCollectionError);
        }
    }

    /// <summary>
    ///     Returns metrics information about given Resource (Resource must exist in any Monitor View)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="monitorViewId">
    ///     Id of the Monitor View the metrics are requested from.  The user must have access to the
    ///     Monitor View and the Resource must be part of the Monitor View.
    /// </param>
    /// <param name="httpClientFactory"></param>
    /// <returns></returns>
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [ActionName("Metrics")]
    [Authorize(Policy = "Authenticated")]
    [Route("{id:int}/Metrics")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> GetMetrics(
        int id,
        int monitorViewId,
        [FromServices] IHttpClientFactory httpClientFactory
    )
    {
        try
        {
            // The lookup comes before any permission check. An unknown id therefore gives 404
            // regardless of which view was requested.
            var resource = _resourceManager.GetById(id);

            // Resource does not exist
            if (resource == null)
            {
                var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                    404,
                    $"The provided Resource id '{id}' does not match with any of the existing Resource"
                );

                return NotFound(apiCollectionError);
            }

            // Monitoring Agent does not support metrics
            if (!resource.MonitorAgent.IsSupportingMetrics)
            {
                // This check uses the agent data embedded in the resource and runs before the
                // user's view access is checked.
                var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Monitoring Agent '{resource.MonitorAgent.Name}' does not support the use of metrics, Monitoring Agent '{resource.MonitorAgent.Name}' is offline and/or does not support metrics"
                );

                return BadRequest(apiCollectionError);
            }

            // The service returns a null view together with the status code and message to send
            // back. This covers both a view the user cannot open and a view that does not contain
            // this resource, so the reason is decided there, not here.
            var (statusCode, errorMessage, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);
            if (monitorView is null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // The calling user must be permitted to view Metrics in the requested Monitor View
            if (!monitorView.IsPermitted(PermissionObjectTypes.MonitorModuleAccess, null))
            {
                var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                    403,
                    $"You are not allowed to view Metrics in this Monitor View"
                );

                return StatusCode(403, apiCollectionError);
            }

            // Get authentication details
            var monitorAgent = _monitorAgentManager.GetById(
                resource.MonitorAgent.MonitorAgentId!.Value,
                true
            );

            // Authentication must be enabled on the Monitoring Agent to list metrics
            if (!monitorAgent.AuthenticationEnabled)
            {
                var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                    400,
                    $"Authentication is required to list metrics, The provided Resource id '{id}' is on a source that is not secured with authentication"
                );

                return BadRequest(apiCollectionError);
            }

            // Create connection to the Monitoring Agent of the resource
            var apiConnectionMonitoring = new ApiConnectionManagerCore(httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // Check the Monitoring Agent is running and listening
            var isAlive = await apiConnectionMonitoring.IsAlive();

            // Monitoring Agent is available
            if (isAlive)
            {
                string? categoryName = null;
                // A resource without a category passes null, so the agent is queried without a
                // category filter.
                if (resource.Category != null)
                {
                    categoryName = resource.Category.Name;
                }

                // Gets the metrics for the agent, that the resource is monitored by, optionally filtered by a category
                var actions = await apiConnectionMonitoring.Metrics(categoryName);

                var items = new List<Item>();

                // Each metric action becomes one collection item, in the order the agent returned
                // them.
                foreach (var action in actions)
                {
                    items.Add(new Item { Data = action });
                }

                // All metrics are returned as a single page, so the item count and the total
                // available are both the size of the returned list.
                var collection = new Collection
                {
                    Href = HttpContext.GetRequestUri(),
                    Items = items,
                    Pagination = new Pagination
                    {
                        Page = 1,
                        NumberOfItems = actions.Count,
                        TotalNumberOfItemsAvailable = actions.Count
                    }
                };

                // Gets an ApiCollection with a serialized given Collection JSON object.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }

            var apiCollectionErrorAgent = ApiCollectionHelper.GetApiCollection(
                400,
                $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is offline and must be started, to allow metrics"
            );

            return BadRequest(apiCollectionErrorAgent);
        }
        catch (Exception e)
        {
            // Errors from the agent call or the managers become a 500 naming the resource id, and
            // the same message is logged.
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(
                500,
                $"Get Metrics for Resource by Id: {id}",
                e
            );
            _logger.LogError(
                e,
                "Uri: '{ResourcesController_GetMetrics_RequestUri}', {ResourcesController_GetMetrics_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                apiCollectionError.GetErrorMessageForLog()
            );

            return StatusCode((int)HttpStatusCode.InternalServerError, apiCollectionError);
        }
    }

}
