/*
 * Serves two authenticated graph endpoints that pass a request for one or more monitored resources
 * to the monitor agent those resources belong to, then reshape the agent's reply into this API's
 * collection format. Both actions follow the same path: load the resources, check metric-viewing
 * rights through the monitor view service, confirm the agent requires authentication, probe it
 * with IsAlive, then call it and turn any error inside its reply into a 500. Graph results are
 * held in the shared cache for ten seconds under a key built from the raw query values. Two
 * private helpers locate the monitoring service from a system parameter and ask it to
 * resynchronise an agent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;

namespace Gallerel.WebAPICore.ApiControllers
{
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Returns the response-time graph for one resource. The checks run in a fixed order, so a
        /// caller sees only the first one that fails: 404 for an unknown id, 403 without view
        /// rights, 400 for an unauthenticated or offline agent, and 500 for an agent-reported error
        /// or any exception.
        /// </summary>
        [ProducesResponseType(200)] //Success
        [ProducesResponseType(401, Type = typeof(Error))] //Unauthorized
        [ProducesResponseType(403, Type = typeof(Error))] 
        [ProducesResponseType(404, Type = typeof(Error))] 
        [ProducesResponseType(500, Type = typeof(Error))] //Internal Server Error
        [Route("{id:int}/ResponseGraph")]
        [HttpGet]
        [ActionName("ResponseGraph")]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult<ApiCollection>> ResponseGraph(int id)
        {
            try
            {
                // A null result is the only not-found signal, and the id is not validated in any
                // other way before the lookup.
                var resource = _resourceManager.GetById(id);     
                
                if (resource == null)
                {
                    var proposalNotFoundResult = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");                
                    return NotFound(proposalNotFoundResult);
                }

                // First, check if any resource is the Monitor View exclude list and does not have ViewMetrics rights.
                if (_monitorViewService.FirstResourceWithoutViewMetrics(new List<int> { id }) is not null)
                {
                    // The service is given a single-element list, so any non-null result means
                    // this resource itself is blocked.
                    var notAllowed = ApiCollectionHelper.GetApiCollection(403, $"You are not allowed to view Metrics for this Resource");
                    return StatusCode(403, notAllowed);                    
                }

                // The agent is loaded by the resource's agent id; if that id has no value, .Value
                // throws and the request ends in the outer catch as a 500.
                var monitorAgent = _monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);

                // Agents without authentication are refused with 400 before any network call is
                // made.
                if (monitorAgent.AuthenticationEnabled == false)
                {
                    var authenticationRequiredResult = ApiCollectionHelper.GetApiCollection(400, $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication");
                    return BadRequest(authenticationRequiredResult);
                }

                var sw = new Stopwatch();
                sw.Start();

                // A new connection manager is built for each request from the agent's service URL
                // and key, using the injected HTTP client factory.
                var apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                // Probing first lets an offline agent produce the descriptive 400 below, instead
                // of a connection exception that would turn into a 500.
                var isAlive = await apiConnectionAgent.IsAlive();

                if (isAlive)
                {                    
                    // Each name is percent-escaped so that spaces or ampersands cannot break the
                    // query, and a missing category or application is sent as an empty value; for
                    // example, resource "Order Queue" with no category gives
                    // resourceName=Order%20Queue&categoryName=&applicationName=.
                    var response = await apiConnectionAgent.GetAction("ResponseGraph", 
                        $"resourceName={Uri.EscapeDataString(resource.Name)}&categoryName={(resource.Category == null ? "" : Uri.EscapeDataString(resource.Category.Name))}&applicationName={(resource.Application == null ? "" : Uri.EscapeDataString(resource.Application.Name))}");

                    // The agent answers in the same ApiCollection shape this API returns; a body
                    // that fails to parse, or has no Collection, ends in the outer catch as a 500.
                    var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                    // An agent-side failure arrives as a normal response with Collection.Error
                    // set, so it is wrapped again as a 500 that carries the agent's message.
                    if (apiCollection.Collection.Error is not null)
                    {
                        var getError = "Error: " + apiCollection.Collection.Error.Message;
                        var internalServerError = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + getError);

                        return StatusCode(500, internalServerError);
                    }

                    var collection = apiCollection.Collection;

                    // Href is replaced with this API's base request URI so that links point here
                    // rather than at the agent.
                    collection.Href = HttpContext.GetBaseRequestUri();
                    // The graph is a single item, so pagination is fixed at page 1 of 1.
                    collection.Pagination = new Pagination
                    {
                        Page = 1,
                        NumberOfItems = 1,
                        TotalNumberOfItemsAvailable = 1,
                    };

                    var returnCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                    return Ok(returnCollection);
                }
                else
                {
                    var apiResult = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");

                    return BadRequest(apiResult);
                }
            }
            catch (Exception ex)
            {
                // The exception is kept in the error collection and logged with the request URI as
                // structured fields, then returned as a 500.
                var apiResult = ApiCollectionHelper.GetApiCollection(500, $"Get Response Graph for Resource by Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{ResourcesController_ResponseGraph_RequestUri}', {ResourcesController_ResponseGraph_ErrorMessage}", HttpContext.GetRequestUriString(), apiResult.GetErrorMessageForLog());

                return StatusCode(500, apiResult);
            }
        }

        /// <summary>
        /// Returns one graph of the given type covering several resources that must share a monitor
        /// agent; resourceIds is a comma-separated id list, and options, when given, is
        /// GraphOptions JSON.
        /// </summary>
        [Authorize(Policy = "Authenticated")]
        [ProducesResponseType(200)] //Success
        [ProducesResponseType(401, Type = typeof(Error))] //Unauthorized 
        [ProducesResponseType(404, Type = typeof(Error))] 
        [ProducesResponseType(500, Type = typeof(Error))] //Internal Server Error
        [Route("Graph")]
        [HttpGet]
        [ActionName("Graph")]
        public async Task<ActionResult<ApiCollection>> Graph(string resourceIds, GraphType graphType, [FromQuery] string options)
        {
            try
            {
                var errorMessages = new List<Error>();

                // A null or empty parse result is treated as an input error rather than thrown, so
                // bad input gets a 400.
                var resourceIdsList = Other.GetIntListFromString(resourceIds);

                if (resourceIdsList is null || !resourceIdsList.Any())
                {
                    errorMessages.Add(new Error
                    {
                        Title = "resourceIds",
                        Message = "resourceIds should be a comma separated list containing only available resourceIds"
                    });
                }

                // Errors are gathered in a list so that several input problems can be returned
                // together in one 400.
                if (errorMessages.Count > 0)
                {
                    var inputError = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorMessages);
                    return BadRequest(inputError);
                }

                var resources = _resourceManager.GetByIds(resourceIdsList);

                // A count mismatch means some ids had no resource. This check runs before any
                // agent or permission check.
                if (resourceIdsList.Count != resources.Count)
                {
                    // Find the missing resourceIds
                    var missingIds = resourceIdsList.Where(id => !resources.Any(r => r.ResourceId == id)).ToList();

                    var missingResourceMessage = string.Empty;

                    // Long lists are summarised by count: 12 missing ids give "12 of the Resource
                    // IDs...", while missing ids 4 and 7 give the list "4,7".
                    if (missingIds.Count > 10)
                    {
                        missingResourceMessage = $"{missingIds.Count} of the Resource IDs provided do not match any existing Resource";
                    }
                    else
                    {
                        missingResourceMessage = $"The following Resource IDs do not match any existin Resource: " + string.Join(",", missingIds);
                    }

                    var notFoundResult = ApiCollectionHelper.GetApiCollection(404, missingResourceMessage);

                    return NotFound(notFoundResult);
                }

                // If the resourceIds list is not equal to the resources list, it means that one or more of the provided resourceIds does not exist in the database. 
                MonitorAgent monitorAgent = null;

                // The first resource's agent becomes the reference, and every later resource is
                // compared to it by MonitorAgentId; for resources on agents 2, 2 and 5, the loop
                // returns 400 naming the third resource.
                foreach (var item in resources)
                {
                    if (monitorAgent is null)
                    {
                        monitorAgent = item.MonitorAgent;
                    }

                    if (monitorAgent.MonitorAgentId != item.MonitorAgent.MonitorAgentId)
                    {
                        return BadRequest(ApiCollectionHelper.GetApiCollection(400, $"All resources must have the same Monitor Agent. The provided Resource id '{item.ResourceId}' is on a different Monitor Agent than the others."));
                    }
                }
                
                // Guards the use of the agent below in case the loop left no reference agent.
                if(monitorAgent is null)
                {
                    var noMonitorAgentResult = ApiCollectionHelper.GetApiCollection(400, $"The provided Resources are not linked to any Monitor Agent, this should not be possible.");
                    return BadRequest(noMonitorAgentResult);
                }

                // Unlike ResponseGraph, the agent object here comes from the resource itself
                // rather than from a fresh lookup by id.
                if (monitorAgent.AuthenticationEnabled == false)
                {
                    var authenticationRequiredResult = ApiCollectionHelper.GetApiCollection(400, $"Authentication is required to list actions, The provided Resource IDs are on a Monitor Agent that is not secured with authentication");
                    return BadRequest(authenticationRequiredResult);
                }

                // Second, check if any resource is the Monitor View exclude list and does not have ViewMetrics rights.
                var hasViewMetricsWithoutView = _monitorViewService.FirstResourceWithoutViewMetrics(resourceIdsList);
              
                // Here permission is checked after the agent checks, so an unauthenticated agent
                // is reported before missing rights. A non-null result is the id of the first
                // blocked resource, which is named in the 403.
                if (hasViewMetricsWithoutView is not null)
                {                 
                    var notAllowed = ApiCollectionHelper.GetApiCollection(403, $"You do not have permission to view Metrics for the Resource ID '{hasViewMetricsWithoutView}' on any of the Monitor Views you can view it on.");
                    return StatusCode(403, notAllowed);
                }

                var sw = new Stopwatch();
                sw.Start();

                var apiConnectionAgent = new ApiConnectionManagerCore(_httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                var isAlive = await apiConnectionAgent.IsAlive();

                if (isAlive)
                {
                    // The key joins the raw query strings, so "1,2" and "2,1", or options JSON
                    // that differs only in spacing, are cached separately. The cache is read only
                    // after the agent has answered the liveness probe.
                    var cacheKey = $"ResourceGraph{resourceIds}{graphType}{options}";
                    
                    var collection = _cache.Get<ApiCollection>(cacheKey);

                    if (collection is null)
                    {
                        // The agent identifies resources by name, category and application, not by
                        // this API's ids; a missing category or application is sent as an empty
                        // string.
                        var controlResources = resources.Select(r => new ControlResource
                        {
                            Name = r.Name,
                            CategoryName = r.Category != null ? r.Category.Name : string.Empty,
                            ApplicationName = r.Application != null ? r.Application.Name : string.Empty
                        }).ToList();

                        // Blank options send null options, while malformed JSON throws and becomes
                        // a 500 in the outer catch.
                        var graphOptions = string.IsNullOrWhiteSpace(options) ? null : JsonConvert.DeserializeObject<GraphOptions>(options);

                        var anAction = new GraphAction
                        {
                            GraphType = graphType,
                            Resources = controlResources,
                            Options = graphOptions
                        };

                        // The action is serialised to JSON and posted to the agent's Graph action.
                        var response = await apiConnectionAgent.PostAction("Graph", JsonConvert.SerializeObject(anAction));

                        collection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        // A null parse result is returned as a 500 and is not cached, so the next
                        // request calls the agent again.
                        if (collection == null)
                        {
                            return StatusCode(500, ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, The response body for Resource Graph is null"));
                        }

                        // The entry expires ten seconds after insertion. Because it is stored
                        // before the error check below, a reply that carries an agent error is
                        // also served from cache, as a 500, until it expires.
                        _cache.Add(cacheKey, collection, DateTimeOffset.Now.AddSeconds(10));
                    }

                    if (collection.Collection.Error is not null)
                    {
                        var getError = "Error: " + collection.Collection.Error.Message;
                        var internalServerError = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + getError);

                        return StatusCode(500, internalServerError);
                    }

                    // Href and pagination are set on every request, cached or not, so the returned
                    // links always match the current request.
                    var returnCollection = collection.Collection;

                    returnCollection.Href = HttpContext.GetBaseRequestUri();
                    returnCollection.Pagination = new Pagination
                    {
                        Page = 1,
                        NumberOfItems = 1,
                        TotalNumberOfItemsAvailable = 1,
                    };

                    var returnResult = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, returnCollection);

                    return Ok(returnResult);
                }

                // Reached only when IsAlive returned false.
                var apiResult = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{monitorAgent.Name}' is not available, or offline. Start it to enable the use of Remote Actions!");

                return BadRequest(apiResult);
            }
            catch (Exception ex)
            {
                // The raw resourceIds string is used in the message, since the parsed list may not
                // exist when the exception occurs.
                var apiResult = ApiCollectionHelper.GetApiCollection(500, "Get Graph for Resource by Id: " + resourceIds, ex);
                _logger.LogError(ex, "Uri: '{ResourcesController_Graph_RequestUri}', {ResourcesController_Graph_ErrorMessage}", HttpContext.GetRequestUriString(), apiResult.GetErrorMessageForLog());

                return StatusCode(500, apiResult);
            }
        }

        /// <summary>
        /// Reads the ProductArtifactsPath system parameter, whose value is JSON, extracts the
        /// MonitoringService artifact from it and builds a connection manager for that service. A
        /// new manager is created on every call.
        /// </summary>
        private ApiConnectionManagerCore GetMonitoringService()
        {
            var systemParameter = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);

            var artifact = systemParameter.Value.GetArtifactFromJsonString(ArtifactTypes.MonitoringService);

            return new ApiConnectionManagerCore(_httpClientFactory, artifact);
        }

        /// <summary>
        /// Asks the monitoring service to resynchronise one agent by posting its id with a timeout
        /// of 5. It returns a 500 result only when the post reports an exception; if the service is
        /// not alive, or the post succeeds, it returns null, so callers treat null as nothing to
        /// report.
        /// </summary>
        private async Task<ActionResult<ApiCollection>> ForceSyncMonitorAgent(int monitorAgentId)
        {
            var apiConnectionMonitoring = GetMonitoringService();

            var isAlive = await apiConnectionMonitoring.IsAlive();

            if (isAlive)
            {
                var response = await apiConnectionMonitoring.PostAction("SyncMonitorAgent", new { monitorAgentId, timeout = 5 });

                if (response.Exception is not null)
                {
                    // Without a body, the exception is the only detail available, so its message
                    // and, when present, its inner exception's message are combined into the error
                    // text.
                    if (response.Body is null)
                    {
                        var exceptionMessage = "Exception: '" + response.Exception.Message + "'";

                        if (response.Exception.InnerException is not null)
                        {
                            exceptionMessage = exceptionMessage + ", InnerException: '" + response.Exception.InnerException.Message + "'";
                        }

                        var internalServerError = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + exceptionMessage);

                        _logger.LogError(response.Exception, "Uri: '{ResourcesController_ForceSyncMonitorAgent_RequestUri}', {ResourcesController_ForceSyncMonitorAgent_ErrorMessage}", HttpContext.GetRequestUriString(), internalServerError.GetErrorMessageForLog());

                        return StatusCode(500, internalServerError);
                    }

                    try
                    {
                        // With a body, the service's own error message is preferred; if the body
                        // is not an ApiCollection or has no Error, the access throws and the catch
                        // below returns the raw body instead.
                        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        var internalServerError = ApiCollectionHelper.GetApiCollection(500, apiCollection.Collection.Error.Message);

                        return StatusCode(500, internalServerError);
                    }
                    catch
                    {
                        var internalServerError = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + response.Body);
                        // This log call passes no exception object, because the bare catch does
                        // not capture one.
                        _logger.LogError("Uri: '{ResourcesController_ForceSyncMonitorAgent_RequestUri}', {ResourcesController_ForceSyncMonitorAgent_ErrorMessage}", HttpContext.GetRequestUriString(), internalServerError.GetErrorMessageForLog());

                        return StatusCode(500, internalServerError);
                    }
                }
            }

            return null;
        }
    }
}
