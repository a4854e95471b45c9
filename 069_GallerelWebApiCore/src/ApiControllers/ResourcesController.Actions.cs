/*
 * Forwards graph requests for Resources to the Monitor Agent that hosts them and returns the
 * agent's answer to the caller in ApiCollection form. Both actions follow the same path: look up
 * the Resources through the managers, check that the user may see them, require an authenticated
 * agent, probe it with IsAlive, then send the action, deserialize the body and rewrite its Href
 * and pagination. Errors that the agent puts inside the body come back as 500, and any exception
 * is logged and also returned as 500. Graph caches agent responses for ten seconds.
 * GetMonitoringService and ForceSyncMonitorAgent reach the central Monitoring Service and ask it
 * to resync one agent, returning an error result or null.
 */
using System.Diagnostics;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebAPICore.ApiControllers;

public partial class ResourcesController
{
    /// <summary>
    ///     Gets the response time graph for a specific Resource identified by its unique ID.
    /// </summary>
    /// <param name="id">The unique identifier of the Resource.</param>
    /// <returns>The response time graph data for the specified Resource.</returns>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/ResponseGraph")]
    [HttpGet]
    [ActionName("ResponseGraph")]
    [Authorize(Policy = APIPolicies.APIPolicy_Authenticated)]
    public async Task<ActionResult<ApiCollection>> ResponseGraph(int id)
    {
        // Any exception from the lookups, the agent call or deserialization falls to the catch
        // below, which logs it and returns a 500 ApiCollection.
        try
        {
            // Try to find the Resource
            var resource = _resourceManager.GetById(id);

            // GetById gives null for an unknown id, which is answered with a 404 in the same
            // ApiCollection error format as the other failures.
            if (resource == null)
            {
                var errorMessage = $"The provided Resource id '{id}' does not match with any of the existing Resource";

                var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(404, errorMessage);

                return NotFound(apiCollectionErrorMessage);
            }

            // A resource on no Monitor View that grants ViewMetrics to the user is refused.
            if (_monitorViewService.FirstResourceWithoutViewMetrics(new List<int> { id }) is not null)
            {
                // The check is given a one-element list, so a non-null result can only mean this
                // Resource; the 403 goes through StatusCode because no shortcut helper is used for
                // it.
                var notAllowed = ApiCollectionHelper.GetApiCollection(403, $"You are not allowed to view Metrics for this Resource");
                return StatusCode(403, notAllowed);
            }

            // The agent is loaded again by id through the manager instead of using the navigation
            // object on the Resource; if MonitorAgentId holds no value, Value throws and the catch
            // turns it into a 500.
            var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);

            // Requests go out only to agents that use an authentication key, so an agent without
            // authentication gets a 400 before any network call is made.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var errorMessage = $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication";

                var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, errorMessage);

                return BadRequest(apiCollectionError);
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // A new connection is built for each request from the shared HttpClient factory, the
            // agent's service URL and its authentication key.
            var apiConnectionAgent =
                new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // The liveness probe runs first, so an offline agent produces the 400 at the end
            // rather than a failed GET.
            var isAlive = await apiConnectionAgent.IsAlive();

            if (isAlive)
            {
                // Names are escaped with Uri.EscapeDataString, and a missing category or
                // application is sent as an empty value; for example, Resource "Disk C" with no
                // category and application "Web" gives
                // resourceName=Disk%20C&categoryName=&applicationName=Web.
                ApiResponseCore apiResponse =
                    await apiConnectionAgent.GetAction("ResponseGraph", $"resourceName={Uri.EscapeDataString(resource.Name)}&categoryName={(resource.Category == null ? "" : Uri.EscapeDataString(resource.Category.Name))}&applicationName={(resource.Application == null ? "" : Uri.EscapeDataString(resource.Application.Name))}");

                // Create API collection
                var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                // The agent reports failures inside the body's collection, so a present Error is
                // passed on as a 500 that carries the agent's message.
                if (apiCollection.Collection.Error != null)
                {
                    var errorMessage = $"Error: {apiCollection.Collection.Error.Message}";
                    var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + errorMessage);

                    return StatusCode(500, apiCollectionErrorMessage);
                }

                var collection = apiCollection.Collection;

                collection.Href = HttpContext.GetBaseRequestUri(); // Remove Query and paging parameters from href
                // The graph is treated as one item, so pagination is fixed at page 1 of 1 whatever
                // the agent sent.
                collection.Pagination = new Pagination { Page = 1, NumberOfItems = 1, TotalNumberOfItemsAvailable = 1 };

                var apiCollectionResult = ApiCollectionHelper.GetApiCollectionFromCollection(Request.HttpContext, collection);

                return Ok(apiCollectionResult);
            }

            {
                // Reached only when IsAlive returned false, because the branch above always
                // returns; the braces only mark a plain block.
                string errorMessage = $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!";

                var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, errorMessage);

                return BadRequest(apiCollectionError);
            }
        }
        catch (Exception ex)
        {
            // The exception is passed to the helper so the error collection carries its details,
            // and that same collection is both logged and returned.
            var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, $"Get Response Graph for Resource by Id: {id}", ex);

            // The structured log placeholders are named after this action so its entries can be
            // told apart from those of Graph.
            _logger.LogError(ex, "Uri: '{ResourcesController_ResponseGraph_RequestUri}', {ResourcesController_ResponseGraph_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionErrorMessage.GetErrorMessageForLog());

            return StatusCode(500, apiCollectionErrorMessage);
        }
    }

    /// <summary>
    ///     Gets the performance graph for one or more Resources.
    /// </summary>
    /// <param name="resourceIds">Comma separated list of Resource IDs.</param>
    /// <param name="graphType">Graph type as defined in <see cref="GraphType" />.</param>
    /// <param name="options">JSON encoded graph options.</param>
    /// <returns>The performance graph data for the specified Resources.</returns>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Graph")]
    [HttpGet]
    [ActionName("Graph")]
    [Authorize(Policy = APIPolicies.APIPolicy_Authenticated)]
    public async Task<ActionResult<ApiCollection>> Graph(
        string resourceIds,
        GraphType graphType,
        string options)
    {
        // Every failure below returns its own error result, and any exception is caught at the end
        // and returned as a logged 500.
        try
        {
            // Input validation

            var inputErrors = new List<Error>();

            // A null or empty list from parsing the text becomes an input error; only this check
            // feeds the list, which lets the response carry titled errors.
            var ids = resourceIds.GetIntListFromString();

            if (ids == null || !ids.Any())
            {
                inputErrors.Add(new Error { Title = nameof(resourceIds), Message = $"{nameof(resourceIds)} should be a comma separated list containing only available resourceIds" });
            }

            // Any collected input error stops the request with a 400 before the database is
            // touched.
            if (inputErrors.Count > 0)
            {
                var apiCollectionErrorMessageInput = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", inputErrors);

                return BadRequest(apiCollectionErrorMessageInput);
            }

            // Try to find the Resources
            var resources = _resourceManager.GetByIds(ids);

            // Check if all requested Resources were found
            if (ids.Count != resources.Count)
            {
                // A count mismatch means some requested ids were not loaded; each requested id is
                // looked for among the loaded Resources to find which ones.
                var missingIds = ids.Where(id => !resources.Any(r => r.ResourceId == id)).ToList();

                var message = string.Empty;

                // Past ten missing ids only the count is reported, for example "12 of the Resource
                // IDs…"; with ten or fewer they are listed, for example "5,8".
                if (missingIds.Count > 10)
                {
                    message = $"{missingIds.Count} of the Resource IDs provided do not match any existing Resource";
                }
                else
                {
                    message = $"The following Resource IDs do not match any existin Resource: {string.Join(",", missingIds)}";
                }

                return NotFound(
                    ApiCollectionHelper.GetApiCollection(404, message));
            }

            // Get Monitor Agent - they must all be on the same Monitor Agent - take it from the Resource already fetched - check that they are all on the same Monitor Agent
            MonitorAgent? monitorAgent = null;

            // The first Resource sets the reference agent, and each later one is compared to it by
            // MonitorAgentId; the first mismatch returns a 400 naming that Resource.
            foreach (var resource in resources)
            {
                if (monitorAgent == null)
                {
                    monitorAgent = resource.MonitorAgent;
                }

                if (monitorAgent.MonitorAgentId != resource.MonitorAgent.MonitorAgentId)
                {
                    return BadRequest(
                        ApiCollectionHelper.GetApiCollection(400, $"All resources must have the same Monitor Agent. The provided Resource id '{resource.ResourceId}' is on a different Monitor Agent than the others."));
                }
            }

            // The loop leaves monitorAgent null only if no Resource supplied one, so this guard
            // keeps the calls below from dereferencing null.
            if (monitorAgent == null)
            {
                var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(400, "The provided Resources are not linked to any Monitor Agent, this should not be possible.");

                return BadRequest(apiCollectionErrorMessage);
            }

            // Here the agent comes from the loaded Resource rather than being fetched again, and
            // an agent without authentication is refused before any network call.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var errorMessage = "Authentication is required to list actions, The provided Resource IDs are on a Monitor Agent that is not secured with authentication";
                var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(400, errorMessage);

                return BadRequest(apiCollectionErrorMessage);
            }

            // Check if user has permission to view the monitor views the Resources are on
            if (_userService.CurrentUserIsAdministrator() == false)
            {
                // Monitor Views each Resources are on, key is ResourceId, then we use TempMonitorViews to cache loaded Monitor Views
                var monitorViewIdsPerResource = _monitorViewManager.GetMonitorViewIdsByResources(ids);

                // Each distinct Monitor View is loaded once with only its id and the current
                // user's permissions; for example, Resources 1→[10,11] and 2→[11] fetch
                // permissions for views 10 and 11 once each.
                var tempMonitorViews = monitorViewIdsPerResource
                    .SelectMany(kv => kv.Value)
                    .Distinct()
                    .ToDictionary(
                        id => id,
                        id => new Libraries.Model.Config.MonitorView
                        {
                            MonitorViewId = id,
                            UserPermissions = _monitorViewService.GetUserPermissionsForMonitorView(id),
                        });

                // Each Resource needs at least one of its views to grant both MonitorViewView and
                // ResourceViewExecute; the first Resource without one gets a 401 with a plain
                // string body instead of an ApiCollection.
                foreach (var (resourceId, monitorViewIds) in monitorViewIdsPerResource)
                {
                    var hasPermission = false;

                    foreach (var monitorViewId in monitorViewIds)
                    {
                        if (!tempMonitorViews.TryGetValue(monitorViewId, out var monitorView))
                        {
                            continue;
                        }

                        if (monitorView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.MonitorViewView) &&
                            monitorView.IsPermitted(Libraries.Model.Config.Permissions.PermissionObjectTypes.ResourceViewExecute))
                        {
                            hasPermission = true;
                            // One permitting view is enough, so the search for this Resource stops
                            // here.
                            break;
                        }
                    }

                    if (!hasPermission)
                    {
                        return Unauthorized($"You do not have permission to execute Actions for the Resource ID '{resourceId}' on any of the Monitor Views you can view it on.");
                    }
                }
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            var apiConnectionAgent =
                new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // The liveness probe runs before the cache lookup, so an offline agent gives a 400
            // even when a cached answer exists.
            var isAlive = await apiConnectionAgent.IsAlive();

            if (isAlive)
            {
                // The key joins the raw query values, so the same ids in a different order or
                // different options text make separate entries; for example, resourceIds "1,2"
                // with empty options gives "ResourceGraph1,2" followed by the graph type name.
                var cacheKey = $"ResourceGraph{resourceIds}{graphType}{options}";

                // On a miss the LazyCache Get returns null; on a hit the agent call is skipped,
                // but the permission checks above still run for each request.
                var apiCollection = _cache.Get<ApiCollection>(cacheKey);

                if (apiCollection == null)
                {
                    // Resources are identified to the agent by their names, and a missing category
                    // or application is sent as an empty string.
                    var controlResources = resources.Select(r => new ControlResource
                    {
                        Name = r.Name,
                        CategoryName = r.Category != null ? r.Category.Name : string.Empty,
                        ApplicationName = r.Application != null ? r.Application.Name : string.Empty,
                    }).ToList();

                    // Blank options leave Options null, while malformed JSON makes Newtonsoft
                    // throw, and the catch below returns that as a 500.
                    var graphOptions = string.IsNullOrWhiteSpace(options)
                        ? null
                        : JsonConvert.DeserializeObject<GraphOptions?>(options);

                    var graphAction = new GraphAction
                    {
                        GraphType = graphType,
                        Resources = controlResources,
                        Options = graphOptions,
                    };

                    ApiResponseCore apiResponse = await apiConnectionAgent.PostAction("Graph", JsonConvert.SerializeObject(graphAction));

                    // Create API collection
                    apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                    // A body that deserializes to null is answered at once and is never cached.
                    if (apiCollection == null)
                    {
                        return StatusCode(500, ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, The response body for Resource Graph is null"));
                    }

                    // Store in cache for 10 seconds
                    _cache.Add(cacheKey, apiCollection, DateTimeOffset.Now.AddSeconds(10));
                }
                
                // The error check runs after caching, so a response that carries an agent error is
                // also cached and returned as a 500 for up to ten seconds.
                if (apiCollection.Collection.Error != null)
                {
                    var errorMessage = $"Error: {apiCollection.Collection.Error.Message}";
                    var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + errorMessage);

                    return StatusCode(500, apiCollectionErrorMessage);
                }
                

                var collection = apiCollection.Collection;

                collection.Href = HttpContext.GetBaseRequestUri(); // Remove Query and paging parameters from href
                // As in ResponseGraph, the graph is presented as a single item on page 1.
                collection.Pagination = new Pagination { Page = 1, NumberOfItems = 1, TotalNumberOfItemsAvailable = 1 };

                var apiCollectionResult = ApiCollectionHelper.GetApiCollectionFromCollection(Request.HttpContext, collection);

                return Ok(apiCollectionResult);
            }

            {
                // Reached only when the agent failed the liveness probe.
                string errorMessage = $"Monitoring Agent '{monitorAgent.Name}' is not available, or offline. Start it to enable the use of Remote Actions!";

                var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(400, errorMessage);

                return BadRequest(apiCollectionErrorMessage);
            }
        }
        catch (Exception ex)
        {
            // The raw resourceIds text is put into the message so the log shows exactly which
            // request failed.
            var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, $"Get Graph for Resource by Id: {resourceIds}", ex);

            _logger.LogError(ex, "Uri: '{ResourcesController_Graph_RequestUri}', {ResourcesController_Graph_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionErrorMessage.GetErrorMessageForLog());

            return StatusCode(500, apiCollectionErrorMessage);
        }
    }

    /// <summary>
    ///     helper method to get a connection to the Monitoring Service.
    /// </summary>
    /// <returns>returns a connection to the Monitoring Service.</returns>
    private ApiConnectionManagerCore GetMonitoringService()
    {
        // The Monitoring Service location is read from the ProductArtifactsPath system parameter,
        // whose value is JSON, by taking its MonitoringService artifact.
        var systemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);

        var monitoringServiceInfo = systemParameter.Value.GetArtifactFromJsonString(Gallerel.Libraries.Model.Core.ArtifactTypes.MonitoringService);

        // Unlike the agent connections, this one is built from the artifact info alone, with no
        // separate authentication key.
        var apiConnectionMonitoring =
            new ApiConnectionManagerCore(_httpClientFactory, monitoringServiceInfo);

        return apiConnectionMonitoring;
    }

    /// <summary>
    ///     Helper method to force the Monitoring Service to update it's list of Resources.
    /// </summary>
    /// <param name="monitorAgentId">Monitor Agent Id</param>
    /// <returns>An error result when the synchronization failed, otherwise null.</returns>
    private async Task<ActionResult<ApiCollection>?> ForceSyncMonitorAgent(int monitorAgentId)
    {
        // A new Monitoring Service connection is resolved from the system parameter on each call.
        var apiConnectionMonitoring = GetMonitoringService();

        var monitoringServiceIsAlive = await apiConnectionMonitoring.IsAlive();

        // If the service fails the liveness probe, nothing is sent and the method returns null,
        // the same as a sync that raised no exception.
        if (monitoringServiceIsAlive)
        {
            // The payload is an anonymous object holding the agent id and an hours value of 5.
            ApiResponseCore apiResponseForceSync = await apiConnectionMonitoring.PostAction("SyncMonitorAgent", new { monitorAgentId, hours = 5 });

            // Only a response that carries an Exception counts as a failure; any other response
            // falls through to null.
            if (apiResponseForceSync.Exception != null)
            {
                // Without a body, the message is built from the exception's message and, when
                // present, its inner exception's message.
                if (apiResponseForceSync.Body == null)
                {
                    var errorMessage = $"Exception: '{apiResponseForceSync.Exception.Message}'";

                    if (apiResponseForceSync.Exception.InnerException != null)
                    {
                        errorMessage += $", InnerException: '{apiResponseForceSync.Exception.InnerException.Message}'";
                    }

                    var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + errorMessage);

                    _logger.LogError(apiResponseForceSync.Exception, "Uri: '{ResourcesController_ForceSyncMonitorAgent_RequestUri}', {ResourcesController_ForceSyncMonitorAgent_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionErrorMessage.GetErrorMessageForLog());

                    return StatusCode(500, apiCollectionErrorMessage);
                }

                // With a body, the service's own error message is read from it; any failure while
                // reading, such as invalid JSON or a missing Collection or Error, falls to the
                // catch.
                try
                {
                    var apiCollectionFromService = JsonConvert.DeserializeObject<ApiCollection>(apiResponseForceSync.Body);

                    // Create API collection
                    var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, apiCollectionFromService.Collection.Error.Message);

                    return StatusCode(500, apiCollectionErrorMessage);
                }
                catch (Exception)
                {
                    // Create API collection
                    var apiCollectionErrorMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + apiResponseForceSync.Body);

                    // Unlike the logging above, this call passes no exception object, so the log
                    // entry holds only the message.
                    _logger.LogError("Uri: '{ResourcesController_ForceSyncMonitorAgent_RequestUri}', {ResourcesController_ForceSyncMonitorAgent_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollectionErrorMessage.GetErrorMessageForLog());

                    return StatusCode(500, apiCollectionErrorMessage);
                }
            }
        }

        // Null tells the caller that no error result was produced and it may continue.
        return null;
    }
}
