/*
 * Serves an authorized REST API under Service/Monitoring for this monitoring service: testing an
 * alarm plugin, describing its callable actions, reporting host information, reading and switching
 * maintenance mode, triggering a sync with one monitoring agent, and running option migrations.
 * Every endpoint wraps its payload in an ApiCollection built by ApiCollectionHelper. Most handlers
 * catch any exception, log it with the request URI and return a 500 collection. Maintenance mode
 * is shared state held by the injected MaintenanceModeInformation and by the
 * AgentSynchronizerService singleton, whose background services it pauses or resumes.
 * SyncMonitorAgent reads that singleton and refuses to sync while the source synchronizer is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Core;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.ApiController
{
    /// <summary>
    /// Monitoring Service controller for the REST API
    /// </summary>
    [Route("Service/Monitoring")]
    [ApiController]
    [Authorize]
    public class MonitoringServiceController : ControllerBase
    {
        /// <summary>
        /// Used by the error paths of the handlers. ExecuteTest passes its message through
        /// LogHelper.CleanString before logging it; the other handlers log through structured
        /// placeholders.
        /// </summary>
        private readonly ILogger<MonitoringServiceController> _logger;
        /// <summary>
        /// Only the two MigrateSpecificOptions endpoints use this. Each call creates its own scope,
        /// so the scoped migration service and anything it resolves are disposed when that call's
        /// using block ends.
        /// </summary>
        private readonly IServiceScopeFactory _servicesFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringServiceController"/> class.
        /// </summary>
        /// <param name="logger">logger is a <see cref="ILogger{TCategoryName}"/></param>
        /// <param name="servicesFactory">Factory class for MonitoringService</param>
        public MonitoringServiceController(ILogger<MonitoringServiceController> logger, IServiceScopeFactory servicesFactory)
        {
            _logger = logger;
            _servicesFactory = servicesFactory;
        }

        /// <summary>
        /// Test Alarm Plugin
        /// </summary>
        /// <param name="testAlarmPluginHelper">Helper class to test the alarm plugin</param>
        /// <param name="testAlarmDto">TestAlarmDto is a dto with alarm and status</param>        
        /// <returns>A message describing the outcome of the alarm plugin test</returns>
        /// <response code="200">Ok, The alarm plugin test was successfully executed</response>
        /// <response code="500">Internal Server Error, Failed to execute the alarm plugin test, See fault message in the Collection.error for more information!</response>
        [HttpPost]
        [Route("ExecuteTest")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        [Consumes("application/json")]
        public async Task<ActionResult<ApiCollection>> ExecuteTest([FromServices] TestAlarmPluginHelper testAlarmPluginHelper, TestAlarmDto testAlarmDto)
        {
            // Both values come from the request body DTO. The checks below run in a fixed order
            // (alarm present, alarm has an id, status is a declared enum member), and the first
            // one that fails decides the 400 message.
            var alarm = testAlarmDto.alarm;
            var status = testAlarmDto.status;

            try
            {
                // A body without an alarm object ends here with 400, before the plugin helper is
                // ever called.
                if (alarm == null)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter alarm must be set as an Alarm object");
                    return BadRequest(badRequest);
                }

                // AlarmId is nullable, so an alarm object sent without an id is rejected with its
                // own, more specific message.
                if (!alarm.AlarmId.HasValue)
                {
                    var badRequestAlarmId = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter alarm must be set as an Alarm object with an AlarmId");
                    return BadRequest(badRequestAlarmId);
                }

                // Enum.IsDefined accepts only declared members. A number such as 9 cast to
                // MonitorStatusCode fails if the enum declares only 0–4, as the Actions
                // description lists, and gets a 400.
                if (!Enum.IsDefined(typeof(MonitorStatusCode), status))
                {
                    var badRequestStatusCode = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter status must be set to a correct MonitorStatusCode Enum value");
                    return BadRequest(badRequestStatusCode);
                }

                // The request-aborted token is passed in, so a client disconnect can cancel the
                // test. A null result is allowed and is treated as success below.
                var alarmDistribution = testAlarmPluginHelper.TestAlarmPlugin(alarm, status, HttpContext.RequestAborted);
                // Stays null when there is no distribution or its history is empty, so the success
                // and error messages then carry no extra lines.
                string? alarmDistributionLogTextConcatenated = null;
                if (alarmDistribution != null)
                {
                    // The Count > 0 guard matters because Aggregate without a seed throws on an
                    // empty sequence. With two entries the result is "[Name1] text1\r\n[Name2]
                    // text2". A status code the enum does not declare gives a null name and
                    // renders as "[] text".
                    if (alarmDistribution.History != null && alarmDistribution.History.Count > 0)
                    {
                        // History Count > 0
                        alarmDistributionLogTextConcatenated = alarmDistribution.History.Select(h => $"[{Enum.GetName(typeof(Libraries.Plugins.Core.Alarms.Models.AlarmHistoryStatusCode), h.StatusCode)}] {h.LogText}").Aggregate((current, next) => current + "\r\n" + next);
                    }
                }

                // Success means either no distribution came back at all or the distribution
                // recorded no exception. The history is still appended either way.
                if (alarmDistribution == null || alarmDistribution.Exception == null)
                {
                    var message = "Alarm execution was successful";
                    if (alarmDistributionLogTextConcatenated != null)
                    {
                        // The history lines follow the fixed sentence after a CRLF, so the caller
                        // sees the outcome first and the plugin's log after it.
                        message = message + "\r\n" + alarmDistributionLogTextConcatenated;
                    }

                    // Returned as a 200 collection whose payload is the combined message string.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, message);
                    return Ok(apiCollection);
                }
                else
                {
                    // Error
                    var message = "An error occurred while testing the Alarm Plugin";
                    if (alarmDistribution != null)
                    {
                        if (alarmDistributionLogTextConcatenated != null)
                        {
                            message = message + "\r\n" + alarmDistributionLogTextConcatenated;
                        }

                        // The message is cleaned only for the log entry. The uncleaned message and
                        // the distribution's exception go into the 500 response.
                        _logger.LogError(alarmDistribution.Exception, LogHelper.CleanString(message));
                        // The plugin's own exception is attached, so the response error carries
                        // its details rather than a generic fault.
                        var apiCollection = ApiCollectionHelper.GetApiCollection(500, message, alarmDistribution.Exception);
                        return StatusCode(500, apiCollection);
                    }
                    else
                    {
                        _logger.LogError(message);
                        var apiCollection = ApiCollectionHelper.GetApiCollection(500, message);
                        return StatusCode(500, apiCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown by the validation, the plugin helper or the history
                // formatting, and always answers with the same generic 500 text plus the
                // exception.
                _logger.LogError(ex, "Failed to execute a test of the Alarm Plugin!");
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while testing the Alarm Plugin", ex);
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Get Actions that can be performed against this API           
        /// </summary>        
        /// <returns>List of Actions</returns>
        /// <response code="200">OK</response>
        /// <response code="500">Internal Server Error, See fault message in the Collection.error for more information!</response>
        [HttpGet]
        [Route("Actions")]
        [ProducesResponseType(typeof(Libraries.Models.Generic.Mustache.Actions.Action), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Actions()
        {
            // Builds a static self-description. Href echoes the current request URI and Version
            // comes from the executing assembly, so the response changes only between builds.
            var collection = new Collection()
            {
                Href = HttpContext.GetRequestUri(),
                Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion()
            };

            // Only ExecuteTest and SyncMonitorAgent are described here. The maintenance and
            // migration endpoints of this controller are not listed.
            collection.Items = new List<Item>(2)
            {
                new Item()
                {
                    // The ActionId values are fixed GUID literals, so a client sees the same
                    // identifier for an action on every call. Name matches the route segment of
                    // the endpoint it describes.
                    Data = new Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("9598fca9-1ae5-47b1-871d-1db4dce2d910"),
                        Name = "ExecuteTest",
                        DisplayName = "Execute Test",
                        Description = "Invoke the alarm plugin and send a test message according to the specified settings",
                        Method = "POST",
                        Fields = new List<Libraries.Models.Generic.Mustache.Fields.Field>(2)
                        {
                            new Libraries.Models.Generic.Mustache.Fields.Field()
                            {
                                // Field names match the properties ExecuteTest reads from
                                // TestAlarmDto, alarm and status.
                                Name = "alarm",
                                FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.String,
                                Description = "alarm is the Alarm object",
                            },
                            new Libraries.Models.Generic.Mustache.Fields.Field()
                            {
                                Name = "status",
                                FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.Int,
                                Description = "status is a int of enum MonitorStatusCode OK = 0, WARNING = 1, ERROR = 2, UNAVAILABLE = 3, CONNECTION_ERROR = 4",
                            }
                        }
                    }
                },
                new Item()
                {
                    Data = new Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("5842c091-93d7-4058-8da9-39e9af3b86cc"),
                        Name = "SyncMonitorAgent",
                        DisplayName = "Sync Monitoring Agent",
                        Description = "Synchronize the monitoring state with the Monitoring Agent and reset the interval timer.",
                        Method = "POST",
                        Fields = new List<Libraries.Models.Generic.Mustache.Fields.Field>(2)
                        {
                            new Libraries.Models.Generic.Mustache.Fields.Field()
                            {
                                // Matches the monitorAgentId property that SyncMonitorAgent reads
                                // from its DTO.
                                Name = "monitorAgentId",
                                FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.Int,
                                Description = "The id of the Monitoring Agent in this action",
                            },
                            new Libraries.Models.Generic.Mustache.Fields.Field()
                            {
                                Name = "timeout",
                                FieldType = Libraries.Models.Generic.Mustache.Fields.FieldType.Int,
                                Description = "The number of seconds to wait for the synchronization to complete or leave it to run in the background",
                            }
                        }
                    }
                },
            };

            // The helper wraps the finished collection for the response. Nothing here can fail on
            // input, which is why this action has no try/catch.
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Get Monitoring Service (self) information
        /// </summary>
        /// <param name="systemParameterManager">Manager class for System Parameters</param>
        /// <param name="cache">Cache holding the information per request uri</param>
        /// <returns>Information about this webapi</returns>
        /// <response code="200">Ok</response>
        /// <response code="500">Internal Server Error, See fault message in the Collection.error for more information!</response>
        [HttpGet]
        [Route("Information")]
        [ProducesResponseType(typeof(Information), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public async Task<ActionResult<ApiCollection>> Information([FromServices] SystemParameterManager systemParameterManager, ICacheService cache)
        {
            // Any failure, including from the cache service or the system parameter lookup, is
            // turned into a 500 by the catch below.
            try
            {
                // The key is the full request URI string, so requests that differ only in query
                // string are stored under separate entries.
                var cacheKey = HttpContext.GetRequestUriString().ToString();

                // The lambda builds the Information stored under this key. It completes
                // synchronously through ValueTask.FromResult and does not use the token it is
                // given.
                var collectionData = await cache.GetOrCreateAsync(cacheKey, (ct) =>
                {
                    // Properties starts empty and each key below is added exactly once.
                    // Dictionary.Add throws on a duplicate key, so adding a key twice would
                    // surface as a 500.
                    var information = new Information() { Type = ArtifactType.CONFIGURATION, Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(), Properties = new Dictionary<string, string>() };

                    // A missing value becomes empty, which gives "Gallerel  Monitoring Service"
                    // with two spaces.
                    var environment = systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName).Value ?? "";

                    // The same composed name fills both ServiceName and DisplayName.
                    string serviceName = $"Gallerel {environment} Monitoring Service";
                    _logger.LogTrace("Construct serviceName based on Env name, serviceName: {serviceName}", serviceName);

                    information.Properties.Add("ServiceName", serviceName);
                    information.Properties.Add("DisplayName", serviceName);
                    // Environment.UserName reports the account the process is running under.
                    information.Properties.Add("ServiceAccount", Environment.UserName);
                    // PathName comes from the entry assembly, the host executable.
                    // InstallationPath below comes from the assembly containing this controller,
                    // so the two can differ if they are loaded from different folders.
                    information.Properties.Add("PathName", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()!.Location)!);
                    // Passing the location through Uri.LocalPath yields a plain local file-system
                    // path before the directory part is taken.
                    string assemblyLocation = new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location).LocalPath;
                    information.Properties.Add("InstallationPath", System.IO.Path.GetDirectoryName(assemblyLocation)!);
                    information.Properties.Add("MachineName", Environment.MachineName);
                    // Product version attribute of the executing assembly, distinct from the
                    // numeric Version set on the Information object.
                    information.Properties.Add("BuildInformation", Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyProductVersion());

                    return ValueTask.FromResult(information);
                });

                // Unlike Actions, Href here is the base request URI rather than the full URI that
                // was used as the cache key.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, new Collection()
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Items = new List<Item>(1)
                    {
                        new Item()
                        {
                            Data = collectionData
                        }
                    }
                });

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The error collection is built first so the same message text goes into both the
                // log entry and the 500 response.
                var error = ApiCollectionHelper.GetApiCollection(500, "Error while trying to get the information for monitoring service", ex);

                _logger.LogError(ex, "Uri: '{MonitoringServiceController_Information_RequestUri}', {MonitoringServiceController_Information_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }

        /// <summary>
        /// Get Mainenance Mode (self) information
        /// </summary>
        /// <param name="maintInfo">Holder of the current Maintenance Mode state</param>
        /// <returns>True is Maintenance Mode Is ON</returns>
        /// <response code="200">Ok</response>
        /// <response code="500">Internal Server Error, See fault message in the Collection.error for more information!</response>
        [HttpGet]
        [Route("MaintenanceMode")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        [OutputCache(PolicyName = "NoCache")]
        public ActionResult<ApiCollection> MaintenanceMode([FromServices] MaintenanceModeInformation maintInfo)
        {
            // Reads the flag held by the shared MaintenanceModeInformation service that the PUT
            // overload sets. This action opts into the output-cache policy named NoCache, while
            // Information relies on its own cache instead.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, maintInfo.IsInMaintenance));
        }

        /// <summary>
        /// Turn Mainenance Mode On or OFF
        /// </summary>
        /// <param name="maintInfo">Holder of the current Maintenance Mode state</param>
        /// <param name="isMaintenance">True to turn Maintenance Mode ON, false to turn it OFF</param>
        /// <returns>True is Maintenance Mode Is ON</returns>
        /// <response code="200">Ok</response>
        /// <response code="500">Internal Server Error, See fault message in the Collection.error for more information!</response>
        [HttpPut]
        [Route("MaintenanceMode")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public async Task<ActionResult<ApiCollection>> MaintenanceMode([FromServices] MaintenanceModeInformation maintInfo, bool isMaintenance)
        {
            try
            {
                // The background services are switched before the flag is stored. If enabling or
                // disabling throws, the catch returns 500 and IsInMaintenance keeps its previous
                // value.
                if (isMaintenance)
                {
                    _logger.LogDebug("isMaintenance: {isMaintenance}. Disable All background services", isMaintenance);
                    // An empty string is passed as the name to exclude.
                    await AgentSynchronizerService.Instance.DisableAllExceptAsync(string.Empty);
                }
                else
                {
                    _logger.LogDebug("isMaintenance: {isMaintenance}. Enable All background services", isMaintenance);
                    await AgentSynchronizerService.Instance.EnableAllExceptAsync(string.Empty);
                }

                // Stored on the injected holder, which the GET overload reads back.
                maintInfo.IsInMaintenance = isMaintenance;

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, new Collection()
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Items = new List<Item>(1)
                    {
                        new Item()
                        {
                            // The response echoes the flag as stored, so a successful call always
                            // returns the requested value.
                            Data = maintInfo.IsInMaintenance
                        }
                    }
                });

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, "An error occurred while trying to set Maintenance Mode within monitoring service", ex);

                _logger.LogError(ex, "Uri: '{MonitoringServiceController_MaintenanceMode_RequestUri}', {MonitoringServiceController_MaintenanceMode_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(500, error);
            }
        }


        /// <summary>
        /// Invoke MonitoringServiceCore to execute a synchronization request against a Monitoring Agents Api resource
        /// </summary>
        /// <param name="monitorAgentManager">Manager class for Monitoring Agents</param>
        /// <param name="sourceSyncer">Syncer performing the synchronization</param>
        /// <param name="monitorAgentDto">monitorAgentDto contains the MonitorAgentId</param>
        /// <param name="cancellationToken">Token to cancel the synchronization</param>
        [Route("SyncMonitorAgent")]
        [Route("SyncSource")]
        [HttpPost]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(Error), 500)]
        public async Task<ActionResult<ApiCollection>> SyncMonitorAgent([FromServices] MonitorAgentManager monitorAgentManager, [FromServices] SourceSyncer sourceSyncer, SyncMonitorAgentDto monitorAgentDto, CancellationToken cancellationToken)
        {
            // The action answers on both SyncMonitorAgent and SyncSource. Any failure in the
            // lookup, the status check or the sync itself becomes a 500 that names the requested
            // id.
            try
            {
                var agent = monitorAgentManager.GetById(monitorAgentDto.monitorAgentId, true);

                // An unknown id, or a record without an id, gives 404 rather than 400.
                if (agent == null || !agent.MonitorAgentId.HasValue)
                {
                    var notFoundResponse = ApiCollectionHelper.GetApiCollection(404, $"Not Found,The specified MonitorAgentId '{monitorAgentDto.monitorAgentId}' does not exist");
                    return NotFound(notFoundResponse);
                }

                // A record that exists but is flagged deleted is a 400, not a 404, and the message
                // names the agent.
                if (agent.IsDeleted)
                {
                    var badRequestAgent = ApiCollectionHelper.GetApiCollection(400, "Bad Request, The Monitoring Agent " + agent.Name + " is deleted");
                    return BadRequest(badRequestAgent);
                }

                // The source synchronizer background service is looked up by its type name. Item1
                // is used as its enabled flag: while that service is disabled, a manual sync is
                // refused with the paused message.
                var status = await AgentSynchronizerService.Instance.GetStatusAsync(nameof(Gallerel.Service.MonitoringServiceCore.BackgroundServices.SourceSynchronizerBackgroundService));

                if (!status.Item1)
                {
                    // Disabled
                    var monitoringBackgroundServiceDisabled = ApiCollectionHelper.GetApiCollection(400, $"Monitoring is paused, The Gallerel Monitoring Service has paused synchronization with Monitoring Agent with Id '{monitorAgentDto.monitorAgentId}'");
                    return BadRequest(monitoringBackgroundServiceDisabled);
                }

                // Runs in the request, awaited under the action's cancellation token, so the 200
                // below is sent only after the sync has finished.
                await sourceSyncer.Sync(agent, cancellationToken);

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, new Collection()
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Items = new List<Item>(1)
                    {
                        new Item()
                        {
                            // The success text uses the agent's name, while the failure text in
                            // the catch uses the numeric id.
                            Data = "The request to synchronize with the Monitoring Agent " + agent.Name + " was successful"
                        }
                    }
                });

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The exception is attached to the response and also logged with the request URI.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to synchronize with the Monitoring Agent: {monitorAgentDto.monitorAgentId}", ex);
                _logger.LogError(ex, "Uri: '{MonitoringServiceController_SyncMonitorAgent_RequestUri}', {MonitoringServiceController_SyncMonitorAgent_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }


        /// <summary>
        /// Migrate all controlled Options based on existing config in MonitorAgent.ConfigSource
        /// </summary>
        /// <param name="onlyNotMigrated">if Options (in csmONPremApi) file has EventLogSource already set or if name is overriden (migration) true</param>
        /// <response code="200">Success</response>
        /// <response code="401">Invalid ApiKey, Authorization has been denied for this request!</response>
        /// <response code="500">Error, See Message for details!</response>        
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("MigrateSpecificOptions")]
        [HttpPost]
        public ActionResult<ApiCollection> MigrateSpecificOptions(bool onlyNotMigrated = true)
        {
            try
            {
                // The using block disposes the scope even when MigrateAll throws, before the catch
                // builds its response.
                using (IServiceScope scope = _servicesFactory.CreateScope())
                {
                    MigrateSpecificOptions migrateSpecificOptions = scope.ServiceProvider.GetRequiredService<MigrateSpecificOptions>();
                    // Each run gets a new sequential GUID. onlyNotMigrated defaults to true when
                    // the query omits it.
                    migrateSpecificOptions.MigrateAll(SequentialGuid.NewSequentialGuid(), onlyNotMigrated);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The exception is not attached here, so the client receives only this fixed text.
                // The details go to the log below.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to migrate specific options");
                // Error is set by GetApiCollection for a 500 collection, so its Message is the
                // fixed text above.
                _logger.LogError(ex, "Uri: '{MonitoringService_MigrateSpecificOptions_RequestUri}', {MonitoringService_MigrateSpecificOptions_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.Collection.Error!.Message);
                return StatusCode(500, apiCollection);
            }
        }


        /// <summary>
        /// Migrate all controlled Options based on existing config in MonitorAgent.ConfigSource
        /// </summary>
        /// <param name="monitorViewId">Unique ViewId</param>
        /// <param name="forceOverride">Optional parameter to force overwriting</param>
        /// <param name="onlyNotMigrated">if Options (in csmONPremApi) file has EventLogSource already set or if name is overriden (migration) true</param>        
        /// <response code="200">Success</response>
        /// <response code="401">Invalid ApiKey, Authorization has been denied for this request!</response>
        /// <response code="500">Error, See Message for details!</response>        
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("MigrateSpecificOptions/{monitorViewId:int}")]
        [HttpPost]
        public ActionResult<ApiCollection> MigrateSpecificOptions(int monitorViewId, bool forceOverride = false, bool onlyNotMigrated = true)
        {
            try
            {
                // As in the overload above, one scope per request gives the migration service a
                // lifetime bounded by this call.
                using (IServiceScope scope = _servicesFactory.CreateScope())
                {
                    MigrateSpecificOptions migrateSpecificOptions = scope.ServiceProvider.GetRequiredService<MigrateSpecificOptions>();
                    // Migrates a single monitor view from the route id. forceOverride defaults to
                    // false and onlyNotMigrated to true when they are absent from the query.
                    migrateSpecificOptions.MigrateMonitorView(monitorViewId, SequentialGuid.NewSequentialGuid(), forceOverride, onlyNotMigrated);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Same fixed message and logging as the all-views overload, so the response does
                // not show which view failed; the URI in the log carries the id.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to migrate specific options");
                _logger.LogError(ex, "Uri: '{MonitoringService_MigrateSpecificOptions_RequestUri}', {MonitoringService_MigrateSpecificOptions_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.Collection.Error!.Message);
                return StatusCode(500, apiCollection);
            }
        }
    }
}
