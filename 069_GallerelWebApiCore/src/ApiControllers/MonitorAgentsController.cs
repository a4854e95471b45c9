/*
 * Exposes HTTP endpoints for monitoring agent records and for remote operations on the agents
 * themselves. Record operations such as listing, reading, saving, deleting, restoring, name checks
 * and resource listings go straight to the manager classes and return their results wrapped by
 * ApiCollectionHelper. Remote operations build an ApiConnectionManagerCore from the agent's
 * ServiceURL and AuthenticationKey. Most configuration actions follow one order: load the agent,
 * require AuthenticationEnabled, probe it through ProbeMonitorAgent, and only then call the agent.
 * The injected IAppCache is shared state that holds alive probes and service/contract lookups for
 * IsAliveCacheSeconds. Configuration saves and restores both go through
 * ManageMonitorAgentConfiguration, which writes only when the version in the new settings matches
 * the version currently on the agent.
 */
namespace Gallerel.WebApiCore.ApiControllers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using Gallerel.Libraries.AspNetCore.Api;
    using Gallerel.Libraries.AspNetCore.Extensions;
    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Api.v1_0;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Types;
    using Gallerel.Libraries.Model.Core;
    using Gallerel.Libraries.Model.Log;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Models.Generic.Artifacts;
    using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.File;
    using Gallerel.Libraries.Utils.Helpers;
    using Gallerel.WebAPICore.Helpers;
    using Gallerel.WebAPICore.Models;
    using Gallerel.WebAPICore.Services;
    using Gallerel.WebApiCore.ApiControllers.Dtos;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;
    using LazyCache;

    /// <summary>
    /// Web API controller for MonitorAgent CRUD operations
    /// </summary>
    [ApiController]
    [Route("api/MonitorAgents")]
    public class MonitorAgentsController : ControllerBase
    {
        /// <summary>
        /// Route segment that matches the controller's "api/MonitorAgents" attribute route. It is a
        /// static, non-readonly string, so every instance of the controller shares the same value.
        /// </summary>
        internal static string RoutePrefix = "MonitorAgents";

        private readonly ILogger<MonitorAgentsController> _logger;
        /// <summary>
        /// LazyCache cache used by GetByServiceIdsOrContractIds and ProbeIsAliveCached. Each of
        /// their entries is given an absolute expiry IsAliveCacheSeconds after it is created.
        /// </summary>
        private readonly IAppCache _cache;
        /// <summary>
        /// Handed to every ApiConnectionManagerCore this controller builds, so each outbound call
        /// to an agent or to the monitoring service gets its HTTP client from this factory.
        /// </summary>
        private readonly global::System.Net.Http.IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Main store for agent records: lookups by id, counts, paged lists, saves, deletes,
        /// restores, name-availability checks and the light lookups used by the batch endpoints.
        /// </summary>
        private readonly Libraries.Core.MonitorAgentManager _monitorAgentManager;
        /// <summary>
        /// Store for the configuration snapshots that CreateConfigurationBackup writes and that
        /// Backups and RestoreConfiguration read back.
        /// </summary>
        private readonly Libraries.Core.MonitorAgentConfigurationBackupManager _monitorAgentConfigurationBackupManager;
        /// <summary>
        /// Supplies the filtered and unfiltered resource counts, the resource pages and the monitor
        /// view counts for the Resources endpoint.
        /// </summary>
        private readonly Libraries.Core.ResourceManager _resourceManager;
        /// <summary>
        /// Read only by SyncMonitorAgent, which uses it to find the monitoring service's artifact
        /// description.
        /// </summary>
        private readonly Libraries.Core.SystemParameterManager _systemParameterManager;
        private readonly Libraries.Core.AutoHealingManager _autoHealingManager;
        /// <summary>
        /// Turns the customMetaDataFiltersJson query value into the filter objects that the
        /// resource manager accepts.
        /// </summary>
        private readonly CustomMetaDataService _customMetaDataService;
        /// <summary>
        /// Receives audit entries, written only from ManageMonitorAgentConfiguration, for both
        /// successful and rejected configuration saves.
        /// </summary>
        private readonly Libraries.Core.AuditManager _auditManager;
        /// <summary>
        /// Passed to TagChangeActions.ForItemType so that batch tag changes are bound to the
        /// MonitorAgent item type.
        /// </summary>
        private readonly TagManager _tagManager;

        /// <summary>
        /// Number of seconds a cached IsAlive probe result is reused before the next caller re-probes.
        /// </summary>
        private const int IsAliveCacheSeconds = 10;

        /// <summary>
        /// A single batch call checks at most this many monitoring agents.
        /// </summary>
        private const int MaxIsAliveBatchSize = 100;

        /// <summary>
        /// Message returned to callers when a Monitoring Agent is offline.
        /// </summary>
        private const string MonitorAgentUnavailableMessage = "Monitoring Agent Unavailable. The Monitoring Agent is not available at the moment.";

        /// <summary>
        /// ASP.NET Core resolves every parameter from the service container when it creates the
        /// controller, and the constructor stores each one unchanged in its readonly field.
        /// </summary>
        public MonitorAgentsController(
            ILogger<MonitorAgentsController> logger,
            IAppCache cache,
            global::System.Net.Http.IHttpClientFactory httpClientFactory,
            Libraries.Core.MonitorAgentManager monitorAgentManager,
            Libraries.Core.MonitorAgentConfigurationBackupManager monitorAgentConfigurationBackupManager,
            Libraries.Core.ResourceManager resourceManager,
            Libraries.Core.SystemParameterManager systemParameterManager,
            Libraries.Core.AutoHealingManager autoHealingManager,
            CustomMetaDataService customMetaDataService,
            Libraries.Core.AuditManager auditManager,
            TagManager tagManager)
        {
            this._logger = logger;
            this._cache = cache;
            this._httpClientFactory = httpClientFactory;
            this._monitorAgentManager = monitorAgentManager;
            this._monitorAgentConfigurationBackupManager = monitorAgentConfigurationBackupManager;
            this._resourceManager = resourceManager;
            this._systemParameterManager = systemParameterManager;
            this._autoHealingManager = autoHealingManager;
            this._customMetaDataService = customMetaDataService;
            this._auditManager = auditManager;
            this._tagManager = tagManager;
        }

        /// <summary>
        /// Gets all of the Monitoring Agents from the system
        /// </summary>
        /// <param name="includeDeleted">Whether or not to include deleted Monitoring Agents</param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="agentType"></param>
        /// <param name="orderBy"></param>
        /// <param name="basicModel">When <c>true</c>, the basic model of the Monitoring Agents is returned.</param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agents successfully returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(typeof(IEnumerable<MonitorAgent>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [HttpGet]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string agentType = "", string orderBy = null, bool basicModel = false)
        {
            // Returns one page of agents together with the total count for the chosen scope. The
            // counts are always computed, even when the page itself is rejected.
            try
            {
                var de = new List<MonitorAgent>();
                var totalNumberOfMonitorAgents = 0;
                var unfilteredNumberOfMonitorAgents = 0;

                // A null or false includeDeleted both take the active-only branch, so only an
                // explicit true includes deleted agents.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The filtered total is taken before the page is fetched, because the
                    // pagination check and the Pagination object both depend on it.
                    totalNumberOfMonitorAgents = this._monitorAgentManager.CountAll(filter, agentType);
                    // Passing the filtered total lets UnfilteredCount skip a second query when no
                    // text filter is given.
                    unfilteredNumberOfMonitorAgents = this.UnfilteredCount(true, filter, totalNumberOfMonitorAgents);

                    // When the requested page does not fit the total, de stays an empty list. The
                    // response is still 200 and still carries the counts.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfMonitorAgents, numberOfItems, page))
                    {
                        de = this._monitorAgentManager.GetAll(numberOfItems, page, filter, agentType, basicModel, orderBy);
                    }
                }
                else
                {
                    totalNumberOfMonitorAgents = this._monitorAgentManager.CountAllActive(filter, agentType);
                    unfilteredNumberOfMonitorAgents = this.UnfilteredCount(false, filter, totalNumberOfMonitorAgents);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfMonitorAgents, numberOfItems, page))
                    {
                        de = this._monitorAgentManager.GetAllActive(numberOfItems, page, filter, agentType, basicModel, orderBy);
                    }
                }

                // The X-Unfiltered-Number-Of-Items header lets clients show both numbers. For
                // example, 4 agents may match "web" out of 30 in total, while Pagination carries
                // the filtered 4.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, de, new Pagination(totalNumberOfMonitorAgents, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfMonitorAgents.ToString() } });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not list sources", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_List_RequestUri}', {MonitorAgentsController_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets a specific Monitoring Agents
        /// </summary>
        /// <param name="id"></param>
        /// <param name="basicModel">When <c>true</c>, the basic model of the Monitoring Agent is returned.</param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent successfully returned</response>
        /// <response code="404">Monitoring Agent not found</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(MonitorAgent), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id, bool basicModel = false)
        {
            try
            {
                // basicModel is passed through to the manager, which decides how much of the agent
                // it loads.
                var monitorAgent = this._monitorAgentManager.GetById(id, basicModel);

                // A null from the manager is the only not-found signal here, and it becomes a 404
                // that names the requested id.
                if (monitorAgent == null)
                {
                    var apicollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(apicollection);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgent);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Monitoring Agent with id={id}", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Get_RequestUri}', {MonitorAgentsController_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets Monitor Agents by Service IDs or Contract IDs
        /// </summary>
        /// <param name="serviceIds"></param>
        /// <param name="contractIds"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        /// <response code="200">Monitor Agents successfully returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(List<MonitorAgent>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByServiceIdsOrContractIds")]
        [ActionName("GetByServiceIdsOrContractIds")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int numberOfItems = -1, int page = -1, string filter = "")
        {
            try
            {
                // Every query argument goes into the key. For example, serviceIds "1,2", empty
                // contractIds, -1, -1 and an empty filter give "1,2__-1_-1_", so only identical
                // queries share a cached entry.
                var cacheKey = string.Join("_", serviceIds?.ToString(), contractIds?.ToString(), numberOfItems.ToString(), page.ToString(), filter);
                // The factory runs only when no live entry exists. Its result is then reused until
                // IsAliveCacheSeconds after creation, so an agent change made in that window is
                // not visible to this endpoint.
                var collection = this._cache.GetOrAdd(
                    "MonitorAgents_GetByServiceIdsOrContractIds_" + cacheKey,
                    () =>
                    {
                        // Pagination is given the number of items returned, not a separate total.
                        // With numberOfItems -1 and page -1, both defaults are passed to the
                        // manager and into Pagination unchanged.
                        var monitorAgents = this._monitorAgentManager.GetAllByServiceIdsOrContractIds(Other.GetIntListFromString(serviceIds), Other.GetIntListFromString(contractIds), numberOfItems, page, filter);
                        var cachedCollection = new Libraries.Models.Generic.Api.Collection_Json.Collection()
                        {
                            Items = monitorAgents.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext) }).ToList(),
                            Href = HttpContext.GetRequestUri(),
                            Pagination = new Pagination(monitorAgents.Count, page, numberOfItems)
                        };
                        // The cached Collection keeps the Href and item links built from the
                        // request that filled the cache. Later requests with the same key receive
                        // those links as they are.
                        return cachedCollection;
                    },
                    DateTimeOffset.UtcNow.AddSeconds(IsAliveCacheSeconds));

                // The cached Collection is wrapped freshly for each request, so only the
                // Collection itself comes from the cache.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Both raw id strings are placed in the error message, so the client can see which
                // combination failed.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get monitor agents by service or contract ids: " + serviceIds + "; " + contractIds, ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetByServiceIdsOrContractIds_RequestUri}', {MonitorAgentsController_GetByServiceIdsOrContractIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Adds a new MonitorAgent
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isQuickAdd"></param>
        /// <param name="machineName"></param>
        /// <returns></returns>
        /// <response code="200">MonitorAgent successfully saved</response>
        /// <response code="201">MonitorAgent successfully inserted</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="400">Bad Request</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(MonitorAgent), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(MonitorAgent data, bool isQuickAdd = false, string machineName = null)
        {
            try
            {
                // Quick add overwrites three fields before validation, so the generated name is
                // checked like any other name.
                if (isQuickAdd)
                {
                    // Builds the name from the agent type and the machine name. For example,
                    // AgentType "Windows" and machineName "HOST01" give "Windows on HOST01", and a
                    // null machineName leaves the name ending in " on ".
                    data.Name = data.AgentType + " on " + machineName;
                    data.AuthenticationKey = "<agent-authentication-key>";
                    data.AuthenticationEnabled = true;
                }

                // Validation errors and the name conflict are collected together, so a single 400
                // response can report both problems.
                var errorList = ValidationHelper.ValidateItem<MonitorAgent>(data);

                // The name must be free among existing agents. Edit relaxes this rule when an
                // agent keeps its own name.
                if (!this._monitorAgentManager.IsNameAvailable(data.Name))
                {
                    errorList.Add(new Error { Title = "Monitoring Agent name", Message = "Monitoring Agent name already in use on another Monitoring Agent" });
                }

                if (errorList.Count > 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);
                    return this.BadRequest(errorCollection);
                }

                // A new sequential GUID is created for each write and passed with it. Edit,
                // Restore, Delete, CreateConfigurationBackup and this method all do the same.
                var sequentialGuid = SequentialGuid.NewSequentialGuid();
                var monitorAgent = this._monitorAgentManager.Save(data, sequentialGuid);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgent);
                // Answers 201 with a Location equal to the Href of the collection built from the
                // saved agent.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to save Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Add_RequestUri}', {MonitorAgentsController_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Edits information for a source
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent successfully edited</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="400">Bad Request</response>
        /// <response code="404">Monitoring Agent not found</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(MonitorAgent), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, MonitorAgent data)
        {
            try
            {
                // The agent is loaded first, both to return 404 for an unknown id and to compare
                // the stored name with the new one.
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // The id from the route overwrites any id in the body, so a body cannot redirect
                // the save to a different agent.
                data.MonitorAgentId = id;
                var errorList = ValidationHelper.ValidateItem<MonitorAgent>(data);

                // If Strings.Compare reports the stored name and the new name as matching, the
                // availability lookup is skipped. This way an agent that keeps its own name is not
                // rejected as a duplicate of itself.
                var ok = Strings.Compare(monitorAgent.Name, data.Name, true) || this._monitorAgentManager.IsNameAvailable(data.Name);

                if (!ok)
                {
                    errorList.Add(new Error { Title = "Monitoring Agent name", Message = "Monitoring Agent name already in use on another Monitoring Agent" });
                }

                if (errorList.Count > 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);
                    return this.BadRequest(errorCollection);
                }

                var sequentialGuid = SequentialGuid.NewSequentialGuid();
                // The saved agent returned by the manager replaces the loaded copy, and that saved
                // agent is what the response carries.
                monitorAgent = this._monitorAgentManager.Save(data, sequentialGuid);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgent);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to save Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Edit_RequestUri}', {MonitorAgentsController_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Restore a deleted object
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent restored</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var sequentialGuid = SequentialGuid.NewSequentialGuid();
                // The manager alone decides what happens to the id, including an unknown one. Any
                // exception it throws becomes the 500 below.
                this._monitorAgentManager.Restore(id, sequentialGuid);

                // On success the payload is just the name of ActionStatus.Success, not the
                // restored agent.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to restore Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Restore_RequestUri}', {MonitorAgentsController_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Deletes an item
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent successfully deleted</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                var sequentialGuid = SequentialGuid.NewSequentialGuid();
                // As with Restore, the id is not looked up first. The manager call determines the
                // outcome, and an exception becomes a 500.
                this._monitorAgentManager.Delete(id, sequentialGuid);

                // On success the payload is the name of ActionStatus.Deleted, not the agent.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to delete Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Delete_RequestUri}', {MonitorAgentsController_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets the alive status of a MonitorAgent
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(typeof(MonitorAgentStatus), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Status")]
        [HttpGet]
        [ActionName("Status")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetAliveStatus(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // The connection is built from the agent's own address and key. No timeout is set
                // here, unlike in GetIsAlive.
                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
                var status = new Libraries.Model.Api.v1_0.MonitorAgentStatus();

                // Calls the agent's IsAlive action directly instead of using IsAlive(), so that
                // the raw body and status code can be checked.
                ApiResponseCore result = await apiConnectionManager.GetAction("IsAlive");
                var jsonResult = result;
                // The agent counts as alive only when the status is 200 and the body is exactly
                // "true" under a case-sensitive comparison. A body of "True", "\"true\"" or null
                // makes IsAlive false.
                status.IsAlive = string.Compare(jsonResult.Body, "true") == 0 && jsonResult.StatusCode == HttpStatusCode.OK;

                // The manager receives the probe result and returns the LastPing value that is
                // reported back to the client.
                status.LastPing = this._monitorAgentManager.AliveStatus(monitorAgent, status.IsAlive);

                // The probe result is copied onto the loaded agent, and the response returns the
                // whole agent rather than the MonitorAgentStatus object.
                monitorAgent.LastPing = status.LastPing;
                monitorAgent.IsAlive = status.IsAlive;

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgent);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Monitoring Agent status", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetAliveStatus_RequestUri}', {MonitorAgentsController_GetAliveStatus_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets if a MonitorAgent is alive
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/IsAlive")]
        [HttpGet]
        [ActionName("IsAlive")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetIsAlive(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // Uses the agent's own Timeout and falls back to 5 when it has none. The result is
                // not cached, unlike in the batch endpoint.
                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey) { Timeout = monitorAgent.Timeout ?? 5 };
                var status = new Libraries.Model.Api.v1_0.MonitorAgentStatus
                {
                    MonitorAgentId = id,
                    IsAlive = await apiConnectionManager.IsAlive()
                };

                // Only the bool is returned. The MonitorAgentStatus built above serves just to
                // hold it.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, status.IsAlive);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check alive of Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetIsAlive_RequestUri}', {MonitorAgentsController_GetIsAlive_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Batch-apply include/exclude tags on many Monitoring Agents in one request. One entity failing never aborts the others.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // Hands the work to the shared batch tag runner, together with the display label, the
            // logger and tag actions bound to ConfigItemTypes.MonitorAgent.
            return this.RunTagChangeBatchAsync(request, "Monitoring Agent", _logger, TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.MonitorAgent));
        }

        /// <summary>
        /// Returns whether each requested Monitoring Agent is alive, as one alive status per Monitoring
        /// Agent id. All probes run in parallel, making the time required to check a number of Monitoring
        /// Agents roughly equal to the slowest probe rather than a sum of the timeouts.
        /// </summary>
        /// <param name="ids">The Monitoring Agent ids, e.g. "1,2,3"</param>
        /// <returns></returns>
        [ProducesResponseType(typeof(IEnumerable<MonitorAgentStatus>), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpGet("IsAlive/Batch")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetIsAliveBatch(string ids)
        {
            try
            {
                var errorList = new List<Error>();
                // Duplicates are removed before the size check. For example, "1,1,2" becomes [1,
                // 2], and 150 ids of which 60 repeat leave 90, which is under the limit.
                var monitorAgentIds = Other.VerifyInputIdList(ids, nameof(ids), errorList).Distinct().ToList();

                if (errorList.Count > 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);
                    return this.BadRequest(errorCollection);
                }

                // The limit applies to distinct ids. With 101 distinct ids the response is 400,
                // and the message states both the limit and the count requested.
                if (monitorAgentIds.Count > MaxIsAliveBatchSize)
                {
                    var sizeError = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. At most {MaxIsAliveBatchSize} Monitoring Agents can be checked in one call, {monitorAgentIds.Count} were requested.");
                    return this.BadRequest(sizeError);
                }

                var statuses = new List<MonitorAgentStatus>();

                // An empty id list skips the lookup and returns an empty list with 200.
                if (monitorAgentIds.Count > 0)
                {
                    // Deleted agents are included in the lookup. The response has one entry for
                    // each agent the manager returns, so an id with no matching agent has no
                    // entry.
                    var monitorAgents = this._monitorAgentManager.GetLightByMonitorAgentIds(monitorAgentIds, true);

                    // All probes start before any is awaited, so the total time is about that of
                    // the slowest probe. Task.WhenAll returns the results in the same order as
                    // monitorAgents.
                    var probeResults = await Task.WhenAll(monitorAgents.Select(async monitorAgent => new MonitorAgentStatus
                    {
                        MonitorAgentId = monitorAgent.MonitorAgentId.Value,
                        IsAlive = await this.ProbeIsAliveCached(monitorAgent)
                    }));

                    // MonitorAgentId.Value expects every returned agent to have an id. A missing
                    // id throws, and the whole batch then ends in the 500 branch.
                    statuses.AddRange(probeResults);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, statuses);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check alive of Monitoring Agents", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetIsAliveBatch_RequestUri}', {MonitorAgentsController_GetIsAliveBatch_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Returns whether a Monitoring Agent is alive. The probe result is cached for
        /// <see cref="IsAliveCacheSeconds"/> seconds so that concurrent callers share a single probe.
        /// A failing probe is reported as not alive.
        /// </summary>
        private Task<bool> ProbeIsAliveCached(MonitorAgent monitorAgent)
        {
            // The key holds only the agent id. Every caller asking about the same agent within the
            // window, including parallel probes in one batch, gets the same result from a single
            // probe.
            return this._cache.GetOrAddAsync(
                $"MonitorAgentIsAlive_{monitorAgent.MonitorAgentId}",
                async () =>
                {
                    try
                    {
                        // A named HTTP client is used for these probes. Timeout is set to
                        // IsAliveCacheSeconds, which is the same number, 10, as the cache
                        // lifetime.
                        var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey)
                        {
                            HttpClientName = "MonitorAgentProbeClient",
                            Timeout = IsAliveCacheSeconds
                        };

                        return await apiConnectionManager.IsAlive();
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged only at debug level and turned into false. Because
                        // the factory does not throw, that false is cached for the full window,
                        // just like a real answer.
                        this._logger.LogDebug(ex, "IsAlive probe failed for Monitoring Agent {MonitorAgentId}", monitorAgent.MonitorAgentId);
                        return false;
                    }
                },
                DateTimeOffset.Now.AddSeconds(IsAliveCacheSeconds));
        }

        /// <summary>
        /// Pings the agent via <paramref name="isAlive"/> and returns a 503 ObjectResult when the
        /// agent is offline. <paramref name="onProbeFailed"/> is invoked when the probe itself throws.
        /// </summary>
        /// <returns>
        /// null when the agent is alive (caller proceeds with the real work);
        /// non-null 503 ObjectResult when the agent is unavailable.
        /// </returns>
        public static async Task<ObjectResult> ProbeMonitorAgentAvailability(
            Func<Task<bool>> isAlive,
            string unavailableMessage,
            Action<Exception> onProbeFailed)
        {
            // The caller's delegate is invoked here, so the probe runs now and not when the
            // delegate was created.
            try
            {
                var isAgentAlive = await isAlive();

                // A null result means "proceed". Callers test for null and do the real work only
                // in that case.
                if (isAgentAlive)
                {
                    return null;
                }

                // An agent that answers false gets a 503 carrying the caller's message, without
                // exception details.
                var offlineCollection = ApiCollectionHelper.GetApiCollection(503, unavailableMessage);
                return new ObjectResult(offlineCollection) { StatusCode = 503 };
            }
            catch (Exception ex)
            {
                // The callback runs before the 503 is built, so the caller can log the failure.
                // The exception is then attached to the 503 collection as well.
                onProbeFailed(ex);

                var offlineCollection = ApiCollectionHelper.GetApiCollection(503, unavailableMessage, ex);
                return new ObjectResult(offlineCollection) { StatusCode = 503 };
            }
        }

        /// <summary>
        /// Binds the connection's IsAlive method and a debug-log callback for this agent to the
        /// static helper. Callers pass their own unavailable message or accept the standard one.
        /// </summary>
        private Task<ObjectResult> ProbeMonitorAgent(ApiConnectionManagerCore apiConnectionManager, MonitorAgent monitorAgent, string unavailableMessage = MonitorAgentUnavailableMessage)
        {
            return ProbeMonitorAgentAvailability(
                apiConnectionManager.IsAlive,
                unavailableMessage,
                ex => this._logger.LogDebug(ex, "IsAlive probe failed for Monitoring Agent {MonitorAgentId}", monitorAgent.MonitorAgentId));
        }

        /// <summary>
        /// Gets the configuration of a Monitoring Agent
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(typeof(RemoteConfiguration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [Route("{id:int}/Configuration")]
        [HttpGet]
        [ActionName("Configuration")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> MonitorAgentConfiguration(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // Configuration calls require AuthenticationEnabled. Without it, the request stops
                // with 500 before any contact with the agent.
                if (!monitorAgent.AuthenticationEnabled)
                {
                    var authMissingCollection = ApiCollectionHelper.GetApiCollection(500, "Authentication. Authentication must be enabled for the Monitoring Agent to allow configuration.");
                    return this.StatusCode(500, authMissingCollection);
                }

                // No timeout is set on this connection, so both the probe and the configuration
                // call use the connection manager's default.
                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                // The agent is probed before the configuration request. When the agent is offline,
                // the 503 from the probe is returned directly.
                var offlineResult = await this.ProbeMonitorAgent(apiConnectionManager, monitorAgent);

                if (offlineResult != null)
                {
                    return offlineResult;
                }

                try
                {
                    // Only a WebException is handled locally. Any other exception from this call
                    // reaches the outer catch.
                    var result = await apiConnectionManager.Configuration();
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
                    return Ok(apiCollection);
                }
                catch (WebException ex)
                {
                    // A WebException with a 401 response is answered with 401 and an
                    // authentication-key message. A missing response or any other status falls
                    // through to the rethrow.
                    var response = (HttpWebResponse)ex.Response;

                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var unauthorizedCollection = ApiCollectionHelper.GetApiCollection(401, "Unauthorized. The Monitoring Agent is not available due to wrong Authentication Key check settings and try again.");
                        return this.StatusCode(401, unauthorizedCollection);
                    }

                    // The rethrown exception lands in the outer catch, which answers 404 and does
                    // not pass the original status on.
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Every unexpected failure in this action, including a failure to load the agent,
                // is answered with a generic 404 and logged with the full exception.
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, "Not Found. Unable to get Monitoring Agent Remote Configuration");
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_MonitorAgentConfiguration_RequestUri}', {MonitorAgentsController_MonitorAgentConfiguration_ErrorMessage}", this.HttpContext.GetRequestUriString(), notFoundCollection.GetErrorMessageForLog());
                return this.NotFound(notFoundCollection);
            }
        }

        /// <summary>
        /// Gets the configuration version of a Monitoring Agent
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [Route("{id:int}/ConfigurationVersion")]
        [HttpGet]
        [ActionName("ConfigurationVersion")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> MonitorAgentConfigurationVersion(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                if (!monitorAgent.AuthenticationEnabled)
                {
                    var authMissingCollection = ApiCollectionHelper.GetApiCollection(500, "Authentication. Authentication must be enabled for the Monitoring Agent to allow configuration.");
                    return this.StatusCode(500, authMissingCollection);
                }

                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                var offlineResult = await this.ProbeMonitorAgent(apiConnectionManager, monitorAgent);

                if (offlineResult != null)
                {
                    return offlineResult;
                }

                string result;
                try
                {
                    // The version is read from the agent's exported configuration rather than from
                    // a dedicated endpoint, so the whole configuration text is downloaded.
                    result = await apiConnectionManager.ExportConfiguration();
                }
                catch (WebException ex)
                {
                    var response = (HttpWebResponse)ex.Response;

                    // Uses the same 401 mapping as MonitorAgentConfiguration. Every other
                    // WebException is rethrown and ends as the 404 below.
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var unauthorizedCollection = ApiCollectionHelper.GetApiCollection(401, "Unauthorized. The Monitoring Agent is not available due to wrong Authentication Key check settings and try again.");
                        return this.StatusCode(401, unauthorizedCollection);
                    }

                    throw;
                }

                // A null export raises an exception, so the client receives the 404 instead of a
                // null version.
                if (result == null)
                {
                    throw new Exception("ExportConfiguration API call returned null value");
                }

                // Only the Version field of the exported JSON is read. A literal "null"
                // deserializes to null and is rejected by the next check.
                var versionResult = JsonConvert.DeserializeObject<ConfigVersion>(result);

                if (versionResult == null)
                {
                    throw new Exception("Unable to deserialize remoteConfiguration to ConfigVersion");
                }

                // The response carries only the version, not the configuration itself.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, versionResult.Version);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Every failure is reported as 404 and includes the agent id in the message.
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. Error getting Monitoring Agent Remote Configuration Version, Id={id}");
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_MonitorAgentConfigurationVersion_RequestUri}', {MonitorAgentsController_MonitorAgentConfigurationVersion_ErrorMessage}", this.HttpContext.GetRequestUriString(), notFoundCollection.GetErrorMessageForLog());
                return this.NotFound(notFoundCollection);
            }
        }

        /// <summary>
        /// Saves the configuration of a Monitoring Agent
        /// </summary>
        /// <param name="id"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent successfully saved</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Monitoring Agent not found</response>
        /// <response code="500">Internal Server Error</response>
        /// <response code="503">Monitoring Agent unavailable</response>
        [ProducesResponseType(typeof(RemoteConfiguration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [Route("{id:int}/SaveConfiguration")]
        [HttpPut]
        [ActionName("SaveConfiguration")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> SaveConfiguration(int id, [FromBody] string settings)
        {
            try
            {
                // The body's settings JSON is passed as-is with isRestore false. Any exception
                // that escapes the helper, including one it rethrows, becomes the 500 below.
                var apiCollection = await this.ManageMonitorAgentConfiguration(id, settings);
                return apiCollection;
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to save Monitoring Agent Configuration", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_SaveConfiguration_RequestUri}', {MonitorAgentsController_SaveConfiguration_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets a the configuration backups for a monitor agent
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent list returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(IEnumerable<MonitorAgentConfigurationBackup>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Backups")]
        [HttpGet]
        [ActionName("Backups")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Backups(int id, int numberOfItems = 25, int page = 1, string orderBy = null)
        {
            try
            {
                var listOfBackups = new List<MonitorAgentConfigurationBackup>();
                var totalNumberOfItems = 0;
                // The count is limited to this agent through the single-id list and excludes
                // deleted backups. The same arguments are used for the page query, so the count
                // and the page agree.
                totalNumberOfItems = this._monitorAgentConfigurationBackupManager.CountAll(false, null, new List<int> { id });

                // When the page is out of range, an empty list is returned with the count still
                // set.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    listOfBackups = this._monitorAgentConfigurationBackupManager.GetAll(false, numberOfItems, page, null, new List<int> { id }, orderBy);
                }

                // The unfiltered header repeats the total, because this endpoint has no filters.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, listOfBackups, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", totalNumberOfItems.ToString() } });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitoring Agent Configuration Backups", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Backups_RequestUri}', {MonitorAgentsController_Backups_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Restores a Monitoring Agent Configuration
        /// </summary>
        /// <param name="id"></param>
        /// <param name="monitorAgentBackupConfigurationId"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent configuration retrieved and returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Monitoring Agent Configuration Backup or identified Monitoring Agent not found, or backup not found</response>
        /// <response code="500">Internal Server Error</response>
        /// <response code="503">Monitoring Agent unavailable</response>
        [ProducesResponseType(typeof(RemoteConfiguration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [Route("{id:int}/RestoreConfiguration")]
        [HttpPut]
        [ActionName("RestoreConfiguration")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> RestoreConfiguration(int id, [FromBody] int monitorAgentBackupConfigurationId)
        {
            // Declared outside the try so that the null or empty test later still applies when the
            // backup has no bytes.
            string backupConfiguration = null;
            try
            {
                // The backup is looked up by its own id first. The route's agent id is only
                // compared afterwards.
                var monitorAgentBackupConfiguration = this._monitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(monitorAgentBackupConfigurationId);

                if (monitorAgentBackupConfiguration == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent Configuration Backup id '{monitorAgentBackupConfigurationId}' does not match with any of the existing Monitoring Agent Configuration Backups.");
                    return this.NotFound(notFoundCollection);
                }

                // The backup must belong to the agent in the route, otherwise 400. The check reads
                // MonitorAgent from the backup, so a backup loaded without it throws and ends in
                // the 500 branch.
                if (monitorAgentBackupConfiguration.MonitorAgent.MonitorAgentId != id)
                {
                    var backupNotBelongCollection = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. The monitoring agent backup configuration id '{monitorAgentBackupConfigurationId}' does not belong to this monitor agent.");
                    return this.BadRequest(backupNotBelongCollection);
                }

                // Convert backup to string
                if (monitorAgentBackupConfiguration.Configuration != null && monitorAgentBackupConfiguration.Configuration.Length > 0)
                {
                    // The stored bytes are decoded with Encoding.Default, and the resulting text
                    // is what gets sent to the agent.
                    backupConfiguration = Encoding.Default.GetString(monitorAgentBackupConfiguration.Configuration);
                    // Removes the platform's newline sequence, "\r\n" on Windows and "\n"
                    // elsewhere, so a two-line JSON text becomes one line before it is sent.
                    backupConfiguration = backupConfiguration.Replace(Environment.NewLine, string.Empty);
                }

                // Only non-empty text is sent. The helper is called with isRestore true, and its
                // result, including a 503, 400 or 401, is returned unchanged.
                if (!string.IsNullOrEmpty(backupConfiguration))
                {
                    var apiCollection = await this.ManageMonitorAgentConfiguration(id, backupConfiguration, true);
                    return apiCollection;
                }

                // A backup with null or zero-length content, or content that is only newlines,
                // ends here with 404.
                var backupUnavailableCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. No monitoring agent backup configuration available for the provided Monitoring Agent Configuration Backup id '{monitorAgentBackupConfigurationId}'.");
                return this.NotFound(backupUnavailableCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to restore Monitoring Agent Configuration", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_RestoreConfiguration_RequestUri}', {MonitorAgentsController_RestoreConfiguration_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Creates a backup of the current configuration of a Monitoring Agent
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent configuration retrieved and returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Monitoring Agent not found</response>
        /// <response code="500">Internal Server Error</response>
        /// <response code="503">Monitoring Agent unavailable</response>
        [ProducesResponseType(typeof(RemoteConfiguration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [Route("{id:int}/CreateConfigurationBackup")]
        [HttpPost]
        [ActionName("CreateConfigurationBackup")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> CreateConfigurationBackup(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var monitorAgentNotFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(monitorAgentNotFoundCollection);
                }

                if (!monitorAgent.AuthenticationEnabled)
                {
                    var configMissingAuthCollection = ApiCollectionHelper.GetApiCollection(500, "Authentication. Authentication must be enabled for the Monitoring Agent to allow configuration.");
                    return this.StatusCode(500, configMissingAuthCollection);
                }

                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

                var offlineResult = await this.ProbeMonitorAgent(apiConnectionManager, monitorAgent);

                if (offlineResult != null)
                {
                    return offlineResult;
                }

                // Runs only after the probe reports the agent alive. A failure here goes to the
                // catch and becomes a 500.
                var result = await apiConnectionManager.ExportConfiguration();

                // Save as a backup when the agent returned a configuration
                if (result != null && !string.IsNullOrEmpty(result))
                {
                    // The text is stored as UTF-8 bytes, and Size is the byte count, not the
                    // character count. For example, "abc" gives 3 while "é" gives 2.
                    var byteListOfFile = Encoding.UTF8.GetBytes(result);
                    // The loaded agent is attached to the backup, so it is linked to the agent in
                    // the route.
                    var backupMonitorAgentConfiguration = new MonitorAgentConfigurationBackup() { MonitorAgent = monitorAgent, Configuration = byteListOfFile, Size = byteListOfFile.LongLength };

                    this._monitorAgentConfigurationBackupManager.Insert(backupMonitorAgentConfiguration, SequentialGuid.NewSequentialGuid());
                }

                // The exported text is returned even when it is empty, in which case no backup is
                // inserted.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to restore Monitoring Agent Configuration", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_RestoreConfiguration_RequestUri}', {MonitorAgentsController_RestoreConfiguration_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets monitoring agent diagnostics
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">Monitoring Agent diagnostics returned</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Monitoring Agent not found</response>
        /// <response code="500">Internal Server Error</response>
        /// <response code="503">Monitoring Agent unavailable</response>
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [ProducesResponseType(typeof(Error), 503)]
        [HttpGet("{id:int}/DiagnosticsDownload")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> DiagnosticsDownload(int id)
        {
            // This action has no try/catch of its own, so exceptions from the lookup, the remote
            // call or the decompression leave the action unhandled here.
            var monitorAgent = this._monitorAgentManager.GetById(id, true);

            if (monitorAgent == null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                return this.NotFound(notFoundCollection);
            }

            if (!monitorAgent.AuthenticationEnabled)
            {
                var configMissingAuthCollection = ApiCollectionHelper.GetApiCollection(500, "Authentication. Authentication must be enabled for the Monitoring Agent to allow configuration.");
                return this.StatusCode(500, configMissingAuthCollection);
            }

            var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // Supplies a custom offline message that names the agent twice, instead of the
            // standard unavailable message.
            var offlineResult = await this.ProbeMonitorAgent(apiConnectionManager, monitorAgent, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");

            if (offlineResult != null)
            {
                return offlineResult;
            }

            // Fetches diagnostics through the generic GetAction call. The body is expected to be
            // an ApiCollection JSON that wraps a Transfer.
            var response = await apiConnectionManager.GetAction("DiagnosticsDownload");

            // Deserializes the body as it is. A null body or a body of another shape fails here or
            // at ToObject.
            var rootObject = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
            var transfer = rootObject.ToObject<Transfer>();

            // The transfer content is treated as compressed bytes and expanded into a new stream
            // with Streams.Decompress.
            var outputAsMemoryStream = Streams.Decompress(new MemoryStream(transfer.Content));
            // Rewinds the decompressed stream, so the file result sends it from the first byte
            // whatever position decompression left.
            outputAsMemoryStream.Position = 0;

            // Returns the raw file with the content type and file name supplied by the agent, not
            // an ApiCollection.
            return this.File(outputAsMemoryStream, transfer.ContentType, transfer.Name);
        }

        /// <summary>
        /// Get monitor agent diagnostics
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">Information returned</response>
        /// <response code="404">Monitoring Agent or diagnostics not found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("{id:int}/GetDiagnosticsDownload")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetDiagnosticsDownload(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);
                // Uses the agent's timeout, or 5 when the agent has none. There is no
                // AuthenticationEnabled check and no probe before the download.
                apiConnectionManager.Timeout = monitorAgent.Timeout ?? 5;

                // Uses the connection manager's DiagnosticsDownload call. Unlike
                // DiagnosticsDownload, the resulting Transfer is returned as JSON data and not as
                // a file.
                var transfer = await apiConnectionManager.DiagnosticsDownload();

                // A null transfer becomes a 404 that names the agent. Any other failure goes to
                // the 500 branch.
                if (transfer == null)
                {
                    var agentDiagNotFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Monitoring Agent '{monitorAgent.Name}' diagnostics files are not available! logFile is empty/null");
                    return this.StatusCode(404, agentDiagNotFoundCollection);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, transfer);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to download diagnostics for Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetDiagnosticsDownload_RequestUri}', {MonitorAgentsController_GetDiagnosticsDownload_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return this.StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets information on the product.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("{id:int}/Information")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetInformation(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // A fixed timeout of 9 is used here, not the agent's own Timeout.
                var apiConnection = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey) { Timeout = 9 };

                // Information is requested only after IsAlive returns true. A false result falls
                // through to the throw below.
                if (await apiConnection.IsAlive())
                {
                    var result = await apiConnection.Information();

                    return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result));
                }

                // An unreachable agent therefore produces the same 500 as any other failure, with
                // this message attached.
                throw new Exception("Unable to establish connection to agent.");
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get information for Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetInformation_RequestUri}', {MonitorAgentsController_GetInformation_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return this.StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets information on the product.
        /// </summary>
        /// <param name="agentUri"></param>
        /// <returns></returns>
        [HttpGet("Information")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetInformation(string agentUri)
        {
            try
            {
                // Targets an address given by the caller instead of a stored agent, so it can
                // check an agent that is not yet registered. The key is a fixed string rather than
                // a per-agent key.
                var conManager = new ApiConnectionManagerCore(this._httpClientFactory, agentUri, "<agent-authentication-key>");

                if (await conManager.IsAlive())
                {
                    var result = await conManager.Information();
                    return this.Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result));
                }
                else
                {
                    throw new Exception("Unable to establish connection to agent.");
                }
            }
            catch (Exception ex)
            {
                // Every failure returns 400 from BadRequest, while the collection inside is built
                // with 502 and carries the exception's message.
                return BadRequest(ApiCollectionHelper.GetApiCollection(502, ex.Message, ex));
            }
        }

        /// <summary>
        /// Alive check against an address supplied by the caller, with the same fixed key and the
        /// same error mapping as the Information overload above.
        /// </summary>
        [HttpGet("IsAlive")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> GetIsAlive(string agentUri)
        {
            try
            {
                var conManager = new ApiConnectionManagerCore(this._httpClientFactory, agentUri, "<agent-authentication-key>");

                var isAlive = await conManager.IsAlive();

                return this.Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, isAlive));
            }
            catch (Exception ex)
            {
                // A thrown probe becomes a 400 response whose collection holds 502. A plain false
                // from IsAlive is still a 200 with false.
                return BadRequest(ApiCollectionHelper.GetApiCollection(502, ex.Message, ex));
            }
        }

        /// <summary>
        /// Gets a the resources for a specific monitor agent
        /// </summary>
        /// <param name="id"></param>
        /// <param name="includeDeleted"></param>
        /// <param name="numberOfItems"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="categoryIds"></param>
        /// <param name="applicationIds"></param>
        /// <param name="statusCode"></param>
        /// <param name="includeMonitorViewsCount"></param>
        /// <param name="orderBy"></param>
        /// <param name="autoHealingState"></param>
        /// <param name="customMetaDataFiltersJson"></param>
        /// <returns></returns>
        /// <response code="200">Resources successfully returned</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [ProducesResponseType(typeof(IEnumerable<Resource>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Resources")]
        [HttpGet]
        [ActionName("Resources")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Resources(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string categoryIds = "", string applicationIds = "", int? statusCode = null, bool includeMonitorViewsCount = false, string orderBy = null, int? autoHealingState = null, string customMetaDataFiltersJson = null)
        {
            try
            {
                // One shared error list collects the parse errors for both id lists, so a single
                // 400 can report problems in categoryIds and in applicationIds.
                var errorList = new List<Error>();
                // The route id is the only agent filter, which limits every count and query below
                // to this agent.
                var monitorAgentIds = new List<int>() { id };
                var categories = Other.VerifyInputIdList(categoryIds, nameof(categoryIds), errorList);
                var applications = Other.VerifyInputIdList(applicationIds, nameof(applicationIds), errorList);

                var statusCodes = new List<MonitorStatusCode>();

                var autoHealingStates = new List<AutoHealingState>();

                // Custom metadata filters are parsed before validation is checked, so an exception
                // here goes to the 500 branch, not to the 400 list.
                var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // The status code and the auto-healing state are cast straight to their enums
                // without a range check. For example, statusCode 2 becomes (MonitorStatusCode)2.
                if (statusCode.HasValue)
                {
                    statusCodes.Add((MonitorStatusCode)statusCode.Value);
                }

                if (autoHealingState.HasValue)
                {
                    autoHealingStates.Add((AutoHealingState)autoHealingState.Value);
                }

                if (errorList.Count > 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", errorList);
                    return this.BadRequest(errorCollection);
                }

                var resources = new List<Resource>();
                var totalNumberOfResources = 0;

                // A missing includeDeleted is fixed to false here, so every .Value below is safe.
                if (includeDeleted == null)
                {
                    includeDeleted = false;
                }

                // The filtered total uses every filter, including custom metadata. The unfiltered
                // count and the pagination check both depend on it.
                totalNumberOfResources = this._resourceManager.CountAll(includeDeleted.Value, filter, statusCodes, monitorAgentIds, categories, applications, autoHealingStates, customMetaDataFilters, null, null, null, null, true);
                // Custom metadata filters also count as filtering for the unfiltered count.
                var unfilteredNumberOfResources = this.UnfilteredResourceCount(id, includeDeleted.Value, string.IsNullOrEmpty(customMetaDataFiltersJson) ? filter : customMetaDataFiltersJson, statusCodes, categories, applications, autoHealingStates, totalNumberOfResources);

                // An out-of-range page leaves the resource list empty but keeps both count
                // headers.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfResources, numberOfItems, page))
                {
                    resources = this._resourceManager.GetAll(includeDeleted.Value, numberOfItems, page, filter, statusCodes, monitorAgentIds, categories, applications, autoHealingStates, customMetaDataFilters, null, null, null, null, orderBy, true);
                }

                // Monitor view counts are added only on request and only when there are resources.
                // The manager returns the list that replaces the page.
                if (includeMonitorViewsCount && resources.Count > 0)
                {
                    // fetch monitor views associated to the queried resources
                    resources = this._resourceManager.MonitorViewsCount(resources);
                }

                // The auto-healing count uses the same filters as the resource query except custom
                // metadata, for which null is passed. It is sent in the X-Number-Of-AutoHealings
                // header.
                var autoHealingsCount = _autoHealingManager.CountByResource(
                    includeDeleted.GetValueOrDefault(),
                    filter,
                    statusCodes,
                    monitorAgentIds,
                    categories,
                    applications,
                    autoHealingStates,
                    null);

                // Two headers travel with the page: the unfiltered resource count for this agent
                // and the auto-healing count.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, resources, new Pagination(totalNumberOfResources, page, numberOfItems), new Dictionary<string, string>() { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfResources.ToString() }, { "X-Number-Of-AutoHealings", autoHealingsCount.ToString() } });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to list Resources", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_Resources_RequestUri}', {MonitorAgentsController_Resources_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Checks if a proposed monitoring agent name is available
        /// If id is provided, it will check the availability of the new name excluding the current name on the monitoring agent with that id.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected with 400 before any lookup. A name made of
                // spaces still passes this check.
                if (name == null || name.Length == 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, name must be set");
                    return this.BadRequest(errorCollection);
                }

                var available = false;

                // With an id, the agent must exist, otherwise 404. Without an id, the check falls
                // straight through to the manager.
                if (id.HasValue)
                {
                    var monitorAgent = this._monitorAgentManager.GetById(id.Value, true);
                    if (monitorAgent == null)
                    {
                        var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agent.");
                        return this.NotFound(notFoundCollection);
                    }

                    // A name that equals the agent's current name under a case-insensitive,
                    // current-culture comparison counts as available. For example, "Agent-1"
                    // against "agent-1" for its own agent returns true.
                    if (string.Compare(monitorAgent.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        available = true;
                    }
                }

                // In every other case the manager decides, so renaming to a name held by another
                // agent returns false.
                if (!available)
                {
                    available = this._monitorAgentManager.IsNameAvailable(name);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check name for Monitoring Agent", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_IsNameAvailable_RequestUri}', {MonitorAgentsController_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Sync a monitor agent
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [HttpPost]
        [Route("{id:int}/Sync")]
        [ActionName("Sync")]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> SyncMonitorAgent(int id)
        {
            try
            {
                var monitorAgent = this._monitorAgentManager.GetById(id, true);

                if (monitorAgent == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                    return this.NotFound(notFoundCollection);
                }

                // Deleted agents are refused with 400 before the monitoring service is contacted.
                if (monitorAgent.IsDeleted)
                {
                    var isDeletedCollection = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. The Monitoring Agent with id '{id}' is deleted.");
                    return this.BadRequest(isDeletedCollection);
                }

                #region Get monitor agent by id from monitoring service, using artifacts path

                // The monitoring service's address comes from the ProductArtifactsPath system
                // parameter, whose value is a JSON artifact description.
                var monitorServicePath = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
                // Selects the MonitoringService artifact from that JSON, and the connection below
                // is built from it instead of from the agent.
                var monitorServiceArtifact = ArtifactExtension.GetArtifactFromJsonString(monitorServicePath.Value, ArtifactTypes.MonitoringService);
                var apiConnectionMonitoring = new ApiConnectionManagerCore(this._httpClientFactory, monitorServiceArtifact);

                // TryGetIsAlive turns exceptions into false. An unreachable service and one that
                // answers not-alive therefore both produce the 400 below.
                bool isAlive = await this.TryGetIsAlive(apiConnectionMonitoring);

                if (!isAlive)
                {
                    var monitoringsServiceUnavailableCollection = ApiCollectionHelper.GetApiCollection(400, "The Monitoring Service is not available. Gallerel Monitoring Service is offline/stopped/unavailable, failed to perform the synchronization.");
                    return this.BadRequest(monitoringsServiceUnavailableCollection);
                }

                // Sends this single agent id to the service's SyncMonitorAgent action under the
                // property name monitorAgentIds.
                ApiResponseCore response = await apiConnectionMonitoring.PostAction("SyncMonitorAgent", new { monitorAgentIds = id });

                #endregion

                // An exception recorded on the response selects the error path. Its body decides
                // between the generic message, the parsed error and the raw text.
                if (response.Exception != null)
                {
                    // Without a body there is nothing to parse, so the recorded exception is
                    // logged and attached to a 500.
                    if (response.Body == null)
                    {
                        var emptyBodyCollection = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. Failed to perform synchronization of the Monitoring Agent", response.Exception);
                        this._logger.LogError(response.Exception, "Uri: '{MonitorAgentsController_SyncMonitorAgent_RequestUri}', {MonitorAgentsController_SyncMonitorAgent_ErrorMessage}", this.HttpContext.GetRequestUriString(), emptyBodyCollection.GetErrorMessageForLog());
                        return this.StatusCode(500, emptyBodyCollection);
                    }

                    try
                    {
                        // Attempts to read the service's error as an ApiCollection. Failures while
                        // parsing or while reading it fall through to the catch below.
                        var responseError = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                        // Returns 500 with a plain string made from the service's title and
                        // message. For example, "Sync failed" and "timeout" give "Sync failed,
                        // timeout", and a null parse gives ", ".
                        return this.StatusCode(500, responseError?.Collection.Error.Title + ", " + responseError?.Collection.Error.Message);
                    }
                    catch
                    {
                        // A body that cannot be read as an ApiCollection is placed in the message
                        // as raw text.
                        var unparsedCollection = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. Failed to perform synchronization of the Monitoring Agent, " + response.Body);
                        this._logger.LogError(response.Exception, "Uri: '{MonitorAgentsController_SyncMonitorAgent_RequestUri}', {MonitorAgentsController_SyncMonitorAgent_ErrorMessage}", this.HttpContext.GetRequestUriString(), unparsedCollection.GetErrorMessageForLog());
                        return this.StatusCode(500, unparsedCollection);
                    }
                }

                // On success, the body is expected to be an ApiCollection that wraps a string, and
                // that string is the only payload returned.
                ApiCollection monitorAgetResult = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                var result = monitorAgetResult?.ToObject<string>();

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"There is a problem to synchronize with the Monitoring Agent with Id: '{id}'", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_SyncMonitorAgent_RequestUri}', {MonitorAgentsController_SyncMonitorAgent_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return this.StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gets the by monitor agent ids.
        /// </summary>
        /// <param name="monitorAgentIds">The monitor agent ids.</param>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <returns></returns>
        [ProducesResponseType(typeof(IEnumerable<MonitorAgent>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByMonitorAgentIds")]
        [ActionName("GetByMonitorAgentIds")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByMonitorAgentIds([FromQuery] List<int> monitorAgentIds, bool includeDeleted = false)
        {
            try
            {
                // Returns light agent models, and deleted ones only when requested.
                var collection = this._monitorAgentManager.GetLightByMonitorAgentIds(monitorAgentIds, includeDeleted);
                // The whole result is presented as a single page. For example, 7 agents give
                // Pagination(7, 1, 7), and none give Pagination(0, 1, 0).
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, collection, new Pagination(collection.Count(), 1, collection.Count()));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Monitor Agents", ex);
                this._logger.LogError(ex, "Uri: '{MonitorAgentsController_GetByMonitorAgentIds_RequestUri}', {MonitorAgentsController_GetByMonitorAgentIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Gives the count shown as unfiltered for List. Only the text filter triggers a separate
        /// count, while agentType is not treated as a filter here.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfMonitorAgents)
        {
            var unfiltered = 0;

            // With no text filter, the already computed total is reused. When only agentType was
            // given, that total still reflects the agent type.
            if (string.IsNullOrEmpty(filter))
            {
                unfiltered = totalNumberOfMonitorAgents;
            }
            else
            {
                // With a filter, the whole active set is counted again, or the whole set including
                // deleted agents, using a null filter and an empty agentType. For example, 4
                // matching agents out of 30 give 30.
                unfiltered = includeDeleted == true ? this._monitorAgentManager.CountAll(null, "") : this._monitorAgentManager.CountAllActive(null, "");
            }

            return unfiltered;
        }

        /// <summary>
        /// Returns the unfiltered number of resources for a given monitoring agent. Uses
        /// <paramref name="totalNumberOfResources"/> (the already-computed filtered count)
        /// when no filters are applied, and never returns less than that count.
        /// </summary>
        private int UnfilteredResourceCount(int monitorAgentId, bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<int> categories, List<int> applications, List<AutoHealingState> autoHealingStates, int totalNumberOfResources)
        {
            int unfiltered;

            // Only when every filter is empty is the filtered total reused. The filter argument
            // here may hold the custom metadata JSON, as passed by Resources.
            if (string.IsNullOrEmpty(filter) && statusCodes.Count == 0 && categories.Count == 0 && applications.Count == 0 && autoHealingStates.Count == 0)
            {
                unfiltered = totalNumberOfResources;
            }
            else
            {
                // The includeDeleted flag selects between counting every resource of the agent and
                // counting only its active resources.
                if (includeDeleted == true)
                {
                    unfiltered = this._resourceManager.CountByMonitorAgentId(monitorAgentId);
                }
                else
                {
                    unfiltered = this._resourceManager.CountActiveByMonitorAgentId(monitorAgentId);
                }
            }

            // The unfiltered count is never lower than the filtered count.
            return Math.Max(unfiltered, totalNumberOfResources);
        }

        /// <summary>
        /// Checks if the monitoring agent service API is alive
        /// </summary>
        /// <param name="apiConnectionMonitoring"></param>
        /// <returns></returns>
        private async Task<bool> TryGetIsAlive(ApiConnectionManagerCore apiConnectionMonitoring)
        {
            try
            {
                // Any exception from the probe is logged and reported as false, so callers only
                // have to handle a bool.
                bool response = await apiConnectionMonitoring.IsAlive();
                return response;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Is Alive Failed");
                return false;
            }
        }

        /// <summary>
        /// Saves a configuration on a Monitoring Agent, provided that its version matches the
        /// version of the configuration currently on the agent.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="settings"></param>
        /// <param name="isRestore"></param>
        /// <returns></returns>
        private async Task<ActionResult<ApiCollection>> ManageMonitorAgentConfiguration(int id, string settings, bool isRestore = false)
        {
            // Loads the agent for both save and restore. An unknown id returns 404 as an
            // ActionResult and does not throw.
            var monitorAgent = this._monitorAgentManager.GetById(id, true);

            if (monitorAgent == null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Monitoring Agent id '{id}' does not match with any of the existing Monitoring Agents.");
                return this.NotFound(notFoundCollection);
            }

            if (!monitorAgent.AuthenticationEnabled)
            {
                var authMissingCollection = ApiCollectionHelper.GetApiCollection(500, "Authentication. Authentication must be enabled for the Monitoring Agent to allow configuration.");
                return this.StatusCode(500, authMissingCollection);
            }

            #region Save/update configuration

            // One audit helper per call supplies the controller and method names for the success
            // entry and for every failure entry below.
            var helper = new LogAuditHelper("MonitorAgentsController", "ManageMonitorAgentConfiguration");

            var apiConnectionManager = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // The probe runs before any export or save. An offline agent returns the 503 at once,
            // with no audit entry.
            var offlineResult = await this.ProbeMonitorAgent(apiConnectionManager, monitorAgent);

            if (offlineResult != null)
            {
                return offlineResult;
            }

            try
            {
                // Fetch the current configuration from the agent in order to get the version
                var resultConfig = await apiConnectionManager.ExportConfiguration();
                // Both the agent's current configuration and the new settings are read only for
                // their Version field. A failure to parse either text is not an
                // ApiResponseExceptionCore, so it reaches the caller's catch and becomes a 500.
                var currentConfiguration = JsonConvert.DeserializeObject<ConfigVersion>(resultConfig);
                var newConfiguration = JsonConvert.DeserializeObject<ConfigVersion>(settings);

                // The configuration version must match in order for the agent to process this request.
                if (currentConfiguration != null && currentConfiguration.Version != null && newConfiguration != null && newConfiguration.Version != null && string.Equals(currentConfiguration.Version, newConfiguration.Version))
                {
                    // The settings text is sent to the agent unchanged, with the flag telling the
                    // agent whether this is a restore.
                    var result = await apiConnectionManager.SaveConfiguration(settings, isRestore);

                    // The audit entry is written after the agent accepts the save, so a failing
                    // save leaves no success entry.
                    this._auditManager.Save(helper.CreateLog($"Edited a Monitor Agent Configuration. MonitorAgentId: {monitorAgent.MonitorAgentId}", LogAuditStatus.Success, LogAuditLevel.Information));

                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);
                    return Ok(apiCollection);
                }
                else
                {
                    // Missing versions and unequal versions are both rejected. The match is an
                    // ordinal, case-sensitive string comparison, so versions "3" and "4" produce a
                    // 400 that shows both values.
                    var versionMismatchCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. The specified configuration setting's version does not match the current agent configuration version (" + currentConfiguration?.Version + " != " + newConfiguration?.Version);

                    // The rejection is audited at the Critical2 level with both versions, before
                    // the 400 is returned.
                    this._auditManager.Save(helper.CreateLog($"Failed to edit Monitor Agent Configuration due to differing configuration version numbers. MonitorAgentId: {monitorAgent.MonitorAgentId}, currentVersion: {currentConfiguration?.Version}, newVersion: {newConfiguration?.Version}", LogAuditStatus.Failure, LogAuditLevel.Critical2));

                    return this.BadRequest(versionMismatchCollection);
                }
            }
            catch (ApiResponseExceptionCore ex)
            {
                // Maps an agent error response to a client response. Anything that fails inside
                // this mapping ends in the generic 500 below, which carries the agent's raw body.
                try
                {
                    this._auditManager.Save(helper.CreateLog($"Failed to edit Monitor Agent Configuration due to error. MonitorAgentId: {monitorAgent.MonitorAgentId}, Error: {ex}", LogAuditStatus.Failure, LogAuditLevel.Critical2));

                    // A 400 or 500 from the agent with a body is passed back as a 400. A 400 or
                    // 500 without a body moves on to the 401 check.
                    if (ex.Response.StatusCode == HttpStatusCode.BadRequest || ex.Response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        if (ex.Response.Body != null)
                        {
                            // The agent's body is parsed as an ApiCollection and its error list is
                            // extracted from it.
                            var jsonResult = JsonConvert.DeserializeObject<ApiCollection>(ex.Response.Body);
                            List<Error> errors = jsonResult.ToObject<List<Error>>();
                            // The collection's items are replaced with a single item that holds
                            // the error list, or with no items when the list could not be read.
                            jsonResult.Collection.Items = errors != null ? new List<Item>(1) { new Item { Data = errors } } : new List<Item>();
                            return this.BadRequest(jsonResult);
                        }
                    }

                    // Expects the recorded exception to be a WebException. Any other type fails
                    // the cast, which sends control to the catch and its 500.
                    var response = (HttpWebResponse)((WebException)ex.Response.Exception).Response;
                    if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        var unauthorizedCollection = ApiCollectionHelper.GetApiCollection(401, "Unauthorized. The Monitoring Agent is not available due to wrong Authentication Key, check settings and try again.");
                        return this.StatusCode(401, unauthorizedCollection);
                    }
                }
                catch
                {
                    // Used for every failure inside the mapping. It logs the error and includes
                    // the agent's response body in the message.
                    var unhandledCollection = ApiCollectionHelper.GetApiCollection(500, "Save Monitoring Agent Remote Configuration, Body response from server: " + ex.Response.Body, ex);
                    this._logger.LogError(ex, "Uri: '{MonitorAgentsController_ManageMonitorAgentConfiguration_RequestUri}', {MonitorAgentsController_ManageMonitorAgentConfiguration_ErrorMessage}", this.HttpContext.GetRequestUriString(), unhandledCollection.GetErrorMessageForLog());
                    return this.StatusCode(500, unhandledCollection);
                }

                // Errors that are neither mapped nor 401 rethrow the underlying exception, which
                // the calling action's catch turns into a 500.
                throw ex.Response.Exception;
            }

            #endregion
        }
    }
}
