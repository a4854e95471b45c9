using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Authentication.Authorization;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Services;
using System.Diagnostics;
using System.Web;

namespace Gallerel.WebAPICore.ApiControllers;

/// <summary>
/// Controller for Resources
/// </summary>
public partial class ResourcesController : ControllerBase
{
    /// <summary>
    /// Execute action on Resource.
    /// </summary>
    /// <param name="data">The execute action.</param>
    /// <param name="id">The Resource id.</param>
    /// <param name="monitorViewId">The Monitor View Id where the user have access</param>
    /// <returns>
    /// Returns the result of the action.
    /// </returns>
    /// <remarks>
    /// Example:<br />
    ///
    /// POST v2/Resources/2451/ExecuteAction?monitorViewId=1<br />
    /// {<br />
    /// "Name": "StopResource"<br />
    /// }<br />
    ///
    /// Valid operations for Metrics (monitorViewId=3):<br />
    /// Metrics<br />
    /// Metrics_Graph<br />
    /// Metrics_Get_All_Measure<br />
    /// Metrics_Get_Message_Count<br />
    /// Metrics_Get_Message_Count_Status<br />
    /// Metrics_Get_Total_Message_Count<br />
    /// Metrics_Get_Total_Message_Size<br />
    /// Metrics_Get_Single_Measure<br />
    /// Metrics_Get_Message_Count_Since_Last_Execution
    ///
    /// Hints:<br />
    /// - A list of Monitor Views can be obtained using method ListMonitorViews<br />
    /// - A list of valid actions can be obtained using method ListResourceActions (remote actions require that authentication is enabled)<br />
    /// - Remote actions are dynamically compiled and supported by query-strings: api/Resources/2451/ExecuteAction?monitorViewId=1&name=StopResource&query=mq_force=true&header=X-AdditionalHeaderKey:AdditionalHeaderValue&header=X-AdditionalHttpHeaderKey:AdditionalHttpHeaderValue<br />
    ///
    /// An action can be made up by three segments:<br />
    /// [action name]<br />
    /// [...]?[url query]<br />
    /// HTTP POST <payload><br />
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk55Monitor):<br />
    /// AllOperationsProcessed<br />
    /// Bizunit<br />
    /// EnlistedOrchestrations<br />
    /// Errorcategory<br />
    /// HostThrottling<br />
    /// NumberOfInstancesInControlledHostImbalance<br />
    /// NumberOfSuspendedMessages<br />
    /// NumberOfSuspendedMessagesDownload<br />
    /// PathfinderDownload<br />
    /// PerformanceCounterMessagePublished<br />
    /// Performancecounters<br />
    /// SuspendedServiceInstances<br />
    /// SuspendedOrchestrations<br />
    /// Doct<br />
    /// Downloaderrorreport<br />
    /// GetErrors<br />
    /// GetExceptions<br />
    /// GetInstanceCount<br />
    /// NumberOfSuspendedMessages<br />
    /// Healthy<br />
    /// HostCountCheck<br />
    /// Twolineerrorreport<br />
    /// LogErrorReport<br />
    /// Messagecounters<br />
    /// MEPErrors<br />
    /// Messageflow<br />
    /// MessageflowByMessageType<br />
    /// ResourceGroupReport<br />
    /// ResourceReferenceCheck<br />
    /// ResourceStatusUpDown<br />
    /// Start<br />
    /// Stop<br />
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk60Monitor):<br />
    /// Start<br />
    /// Stop<br />
    /// BizTalkOperationalMonitoring<br />
    /// ManagementPackReport<br />
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk2010Monitor):<br />
    /// Start
    /// Stop
    /// BizTalkOperationalMonitoring
    /// ManagementPackReport.
    ///
    /// Valid operations for BizTalk Server X AIM (GallerelBizTalkAIMMonitor)<br />
    /// Default<br />
    /// GetErrorList<br />
    /// GetCaseInfo
    ///
    /// Valid operations for Azure Blob Storage Monitor (Container) (GallerelAzureBlobMonitor)<br />
    /// BlobContainerMetaData<br />
    /// BlobList<br />
    /// BlobMetaData<br />
    /// BlobListV2
    ///
    /// Valid operations for Azure Queue Storage Monitor (Queue) (GallerelAzureQueueMonitor)<br />
    /// List_Messages<br />
    /// List_Queued_Messages<br />
    /// Put_Message<br />
    /// Get_Message<br />
    /// Peek_Message<br />
    /// GET_QueueAuthorizations<br />
    /// PUT_QueueAuthorizations<br />
    /// GET_QueueAttributes<br />
    /// PUT_QueueAttributes<br />
    ///
    /// Valid operations for Azure Service Bus Monitor (Service Bus Queue)  (GallerelAzureServiceBusMonitor)<br />
    /// List_Messages<br />
    /// Put_Single_Message<br />
    /// Put_Multiple_Messages<br />/// Put_Multiple_Batched_Messages<br />
    /// Generate_Batched_Messages
    ///
    /// Valid operations for Azure Service Bus (Topics - Subscription)  (GallerelAzureServiceBusMonitor)<br />
    /// List_Messages (How query-string: "?peeklockmessages=false&max=2&timeout=10")<br />
    /// Send_Message (How query-string: "?subject=Gallerel%20Subject&sessionid=BEF0E274-AF53-43D7-B3DC-67B67EDB00AC")<br />
    ///
    /// Valid operations for Microsoft Windows Service Monitor  (MicrosoftWindowsService2003Monitor)<br />
    /// Default<br />
    /// Start<br />
    /// Stop<br />
    /// Logon<br />
    /// OperatorOverride<br />
    /// VerifyWindowsIntegratedLogin<br />
    ///
    /// Valid operations for Custom Eventlog/Textfile Monitor (GenericEvent2008R2Monitor)<br />
    /// CreateDummyEventLogRecord<br />
    /// CreateDummyFileLogRecord<br />
    /// Logon<br />
    /// OperatorOverride<br />
    ///
    /// Valid operations for Collector (CollectorMonitor)<br />
    /// Default<br />
    /// Start<br />
    /// Stop
    ///
    /// Valid operations for (Microsoft SQL Server 2008 (SQLServer2008Monitor)
    /// Start<br />
    /// Stop<br />
    /// Operational
    ///
    /// Valid operations for (AdfsMonitor)<br />
    /// Monitor
    ///
    /// Valid operations for (MicrosoftBizTalk2013Monitor)<br />
    /// Default<br />
    /// DisableSendPort<br />
    /// EnableSendPort
    /// </remarks>
    [HttpPost]
    [ActionName("ExecuteDownloadAction")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("{id:int}/ExecuteDownloadAction")]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> ExecuteDownloadAction(int id, int monitorViewId, ExecuteAction data)
    {
        // Every audit entry of one request shares this correlation id, so Started, Completed and
        // Failed entries can be joined. The timer starts before any check so the recorded duration
        // covers the whole request.
        var logAuditHelper = new LogAuditHelper("Web API", "Execute Download Action", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };
        logAuditHelper.StartTimer();

        try
        {
            // Check so Resource exist
            var resource = this._resourceManager.GetById(id);
            if (resource == null)
            {
                var responseModel = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");
                return this.NotFound(responseModel);
            }

            // Validate MonitorView access
            var (statusCode, errorMessage, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);
            if(monitorView == null)
            {
                // The view service supplies both the status code and the message, so the caller
                // receives whatever code it chose, for example 403 or 404, with a plain message
                // rather than an ApiCollection.
                return StatusCode(statusCode, errorMessage);
            }
            // Check so MonitorView is permitted

            if (!monitorView.IsPermitted(PermissionObjectTypes.ResourceExecuteAction))
            {
                var responseModel = ApiCollectionHelper.GetApiCollection(403, "Actions are not allowed for you in this Monitor View");
                return StatusCode(403, responseModel);
            }

            // Agent lookup runs only after the resource, view and permission checks have passed.
            // It dereferences MonitorAgent.MonitorAgentId.Value, so a resource with no agent id
            // throws here and lands in the outer catch as a 500.
            var monitorAgent = this._monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);
            // Remote actions are forwarded with the agent's authentication key. An agent without
            // authentication is refused with 400 before any audit entry or outbound call is made.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var responseModel = ApiCollectionHelper.GetApiCollection(400, $"Authentication is required to list actions, The provided Resource id '{id}' is on a source that is not secured with authentication");
                return this.BadRequest(responseModel);
            }

            var watch = new Stopwatch();
            watch.Start();

            // Execute in Monitoring Agent using Web API
            var body = data.Body != null ? data.Body:string.Empty;
            var query = data.Query != null ? data.Query:string.Empty;

            // The Started audit entry is written before the liveness probe. An offline agent
            // therefore still leaves a Started/Completed pair under the same correlation id.
            var logOperation = this.CreateLogMessage(data, resource, monitorView, monitorAgent, body, query);
            this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Started, LogAuditLevel.Verbose));

            var apiConnectionAgent = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            var isMonitorAgentAlive = await apiConnectionAgent.IsAlive();

            if (isMonitorAgentAlive)
            {
                // The stream returned below is empty and never written, and this value is not read
                // again. The 200 answer carries a Content-Type of text/plain with no content from
                // the agent.
                var name = data.Name + "?" + data.Query;
                var stream = new MemoryStream();
                logOperation = $"The executed action '{data.Name}' completed for Resource '{resource.Name}', ResourceId: '{resource.ResourceId.Value}', MonitorViewId: {monitorViewId}";
                this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Completed, LogAuditLevel.Verbose));

                // The header is set before Ok so the response goes out as text/plain instead of
                // the negotiated type.
                this.Response.Headers["Content-Type"] = "text/plain";
                // Return the stream to the caller.
                return this.Ok(stream);
            }
            else
            {
                // return Bad Request
                logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: {resource.ResourceId.Value}). Monitoring Agent '{monitorAgent.Name}' (ID: {monitorAgent.MonitorAgentId}) is off-line. Start to enable the use of Remote Actions!";
                // The offline case is audited as Failed at Warning level, as in ExecuteAction.
                this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Warning));

                var responseModel = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");
                return this.BadRequest(responseModel);
            }
        }
        catch (Exception ex)
        {
            // Any exception after the try begins, including a null resource agent, ends here. It
            // is logged, audited as Failed at Error level and answered with 500 and the
            // exception attached.
            var logStatus = $"Unable to execute action: '{data.Name}', ResourceId: {id}, MonitorViewId: {monitorViewId}'.";
            this._logger.LogError(ex, LogHelper.CleanString(logStatus));
            this._auditManager.Save(logAuditHelper.CreateLog(logStatus, LogAuditStatus.Failed, LogAuditLevel.Error));

            var responseModel = ApiCollectionHelper.GetApiCollection(500, $"Internal Server Error. {logStatus} Please review the diagnostics file for additional information.", ex);
            return this.StatusCode(500, responseModel);
        }
    }

    /// <summary>
    /// Execute action on Resource.
    /// </summary>
    /// <param name="data">The execute action.</param>
    /// <param name="id">The Resource id.</param>
    /// <param name="monitorViewId">The Monitor View Id where the user have access</param>
    /// <returns>Returns the result of the action.</returns>
    /// <remarks>
    /// Example:<br/>
    ///
    /// POST v2/Resources/2451/ExecuteAction?monitorViewId=1<br/>
    /// {<br/>
    /// "Name": "StopResource"<br/>
    /// }<br/>
    ///
    /// Valid operations for Metrics (monitorViewId=3):<br/>
    /// Metrics<br/>
    /// Metrics_Graph<br/>
    /// Metrics_Get_All_Measure<br/>
    /// Metrics_Get_Message_Count<br/>
    /// Metrics_Get_Message_Count_Status<br/>
    /// Metrics_Get_Total_Message_Count<br/>
    /// Metrics_Get_Total_Message_Size<br/>
    /// Metrics_Get_Single_Measure<br/>
    /// Metrics_Get_Message_Count_Since_Last_Execution
    ///
    /// Hints:<br/>
    /// - A list of Monitor Views can be obtained using method ListMonitorViews<br/>
    /// - A list of valid actions can be obtained using method ListResourceActions (remote actions require that authentication is enabled)<br/>
    /// - Remote actions are dynamically compiled and supported by query-strings: api/Resources/2451/ExecuteAction?monitorViewId=1&name=StopResource&query=mq_force=true&header=X-AdditionalHeaderKey:AdditionalHeaderValue&header=X-AdditionalHttpHeaderKey:AdditionalHttpHeaderValue<br/>
    ///
    /// An action can be made up by three segments:<br/>
    /// [action name]<br/>
    /// [...]?[url query]<br/>
    /// HTTP POST &lt;payload&gt;<br/>
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk55Monitor):<br/>
    /// AllOperationsProcessed<br/>
    /// Bizunit<br/>
    /// EnlistedOrchestrations<br/>
    /// Errorcategory<br/>
    /// HostThrottling<br/>
    /// NumberOfInstancesInControlledHostImbalance<br/>
    /// NumberOfSuspendedMessages<br/>
    /// NumberOfSuspendedMessagesDownload<br/>
    /// PathfinderDownload<br/>
    /// PerformanceCounterMessagePublished<br/>
    /// Performancecounters<br/>
    /// SuspendedServiceInstances<br/>
    /// SuspendedOrchestrations<br/>
    /// Doct<br/>
    /// Downloaderrorreport<br/>
    /// GetErrors<br/>
    /// GetExceptions<br/>
    /// GetInstanceCount<br/>
    /// NumberOfSuspendedMessages<br/>
    /// Healthy<br/>
    /// HostCountCheck<br/>
    /// Twolineerrorreport<br/>
    /// LogErrorReport<br/>
    /// Messagecounters<br/>
    /// MEPErrors<br/>
    /// Messageflow<br/>
    /// MessageflowByMessageType<br/>
    /// ResourceGroupReport<br/>
    /// ResourceReferenceCheck<br/>
    /// ResourceStatusUpDown<br/>
    /// Start<br/>
    /// Stop<br/>
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk60Monitor):<br/>
    /// Start<br/>
    /// Stop<br/>
    /// BizTalkOperationalMonitoring<br/>
    /// ManagementPackReport<br/>
    ///
    /// Valid actions for Microsoft BizTalk Server (MicrosoftBizTalk2010Monitor):<br/>
    /// Start
    /// Stop
    /// BizTalkOperationalMonitoring
    /// ManagementPackReport.
    ///
    /// Valid operations for BizTalk Server X AIM (GallerelBizTalkAIMMonitor)<br/>
    /// Default<br/>
    /// GetErrorList<br/>
    /// GetCaseInfo
    ///
    /// Valid operations for Azure Blob Storage Monitor (Container) (GallerelAzureBlobMonitor)<br/>
    /// BlobContainerMetaData<br/>
    /// BlobList<br/>
    /// BlobMetaData<br/>
    /// BlobListV2
    ///
    /// Valid operations for Azure Queue Storage Monitor (Queue) (GallerelAzureQueueMonitor)<br/>
    /// List_Messages<br/>
    /// List_Queued_Messages<br/>
    /// Put_Message<br/>
    /// Get_Message<br/>
    /// Peek_Message<br/>
    /// GET_QueueAuthorizations<br/>
    /// PUT_QueueAuthorizations<br/>
    /// GET_QueueAttributes<br/>
    /// PUT_QueueAttributes<br/>
    ///
    /// Valid operations for Azure Service Bus Monitor (Service Bus Queue)  (GallerelAzureServiceBusMonitor)<br/>
    /// List_Messages<br/>
    /// Put_Single_Message<br/>
    /// Put_Multiple_Messages<br/>/// Put_Multiple_Batched_Messages<br/>
    /// Generate_Batched_Messages
    ///
    /// Valid operations for Azure Service Bus (Topics - Subscription)  (GallerelAzureServiceBusMonitor)<br/>
    /// List_Messages (How query-string: "?peeklockmessages=false&max=2&timeout=10")<br/>
    /// Send_Message (How query-string: "?subject=Gallerel%20Subject&sessionid=BEF0E274-AF53-43D7-B3DC-67B67EDB00AC")<br/>
    ///
    /// Valid operations for Microsoft Windows Service Monitor  (MicrosoftWindowsService2003Monitor)<br/>
    /// Default<br/>
    /// Start<br/>
    /// Stop<br/>
    /// Logon<br/>
    /// OperatorOverride<br/>
    /// VerifyWindowsIntegratedLogin<br/>
    ///
    /// Valid operations for Custom Eventlog/Textfile Monitor (GenericEvent2008R2Monitor)<br/>
    /// CreateDummyEventLogRecord<br/>
    /// CreateDummyFileLogRecord<br/>
    /// Logon<br/>
    /// OperatorOverride<br/>
    ///
    /// Valid operations for Collector (CollectorMonitor)<br/>
    /// Default<br/>
    /// Start<br/>
    /// Stop
    ///
    /// Valid operations for (Microsoft SQL Server 2008 (SQLServer2008Monitor)
    /// Start<br/>
    /// Stop<br/>
    /// Operational
    ///
    /// Valid operations for (AdfsMonitor)<br/>
    /// Monitor
    ///
    /// Valid operations for (MicrosoftBizTalk2013Monitor)<br/>
    /// Default<br/>
    /// DisableSendPort<br/>
    /// EnableSendPort
    /// </remarks>
    [HttpPost]
    [ActionName("ExecuteAction")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(403, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("{id:int}/ExecuteAction")]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public async Task<ActionResult<ApiCollection>> ExecuteAction([FromBody] ExecuteAction data, int id, int monitorViewId)
    {
        var logAuditHelper = new LogAuditHelper("Web API", "Execute Action", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
        {
            CorrelationId = SequentialGuid.NewSequentialGuid()
        };
        logAuditHelper.StartTimer();

        try
        {
            // Check so Resource exist
            var resource = this._resourceManager.GetById(id);
            if (resource == null)
            {
                var responseModel = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");

                return this.NotFound(responseModel);
            }

            // Validate MonitorView access using centralized validation service
            var (statusCode, errorMessage, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccessAndMatchesResource(monitorViewId, resource);
            if (monitorView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // Check so MonitorView is permitted for the appropriate operation type
            var isMetricsOperation = false;
            // Only the exact, case-sensitive name "Metrics_Graph" is checked against MetricsRead.
            // Every other name, including the other Metrics_* operations, needs
            // ResourceExecuteAction.
            if (data.Name == "Metrics_Graph")
            {
                // Metrics operations require the metrics permission
                isMetricsOperation = true;
                if (!monitorView.IsPermitted(PermissionObjectTypes.MetricsRead))
                {
                    var responseModel = ApiCollectionHelper.GetApiCollection(403, "Metrics are not allowed for you in this Monitor View");
                    return StatusCode(403, responseModel);
                }
            }
            else
            {
                // All other operations require ResourceExecuteAction permission
                if (!monitorView.IsPermitted(PermissionObjectTypes.ResourceExecuteAction))
                {
                    var responseModel = ApiCollectionHelper.GetApiCollection(403, "Actions are not allowed for you in this Monitor View");
                    return StatusCode(403, responseModel);
                }
            }

            var watch = new Stopwatch();
            watch.Start();

            // The agent is fetched only after the permission checks pass. A resource whose
            // MonitorAgentId is null throws on .Value and is answered with 500 by the outer catch.
            var monitorAgent = this._monitorAgentManager.GetById(resource.MonitorAgent.MonitorAgentId.Value, true);

            // The agent is refused unless it uses authentication, because the call below sends
            // monitorAgent.AuthenticationKey. No audit entry is written for this rejection.
            if (!monitorAgent.AuthenticationEnabled)
            {
                var responseModel = ApiCollectionHelper.GetApiCollection(400, $"Authentication is required to list actions. The provided Resource id '{id}' is on a source that is not secured with authentication.");
                return this.BadRequest(responseModel);
            }

            // Execute in Monitoring Agent using Web API
            var body = data.Body ?? string.Empty;
            var query = data.Query ?? string.Empty;

            // The Started entry is saved before the liveness check, so every attempt that reaches
            // an agent is audited even if the agent turns out to be offline.
            var logOperation = this.CreateLogMessage(data, resource, monitorView, monitorAgent, body, query);
            this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Started, LogAuditLevel.Verbose));

            var apiConnectionAgent = new ApiConnectionManagerCore(this._httpClientFactory, monitorAgent.ServiceURL, monitorAgent.AuthenticationKey);

            // The probe decides between forwarding and an immediate 400. An exception thrown by
            // the probe itself is handled by the outer catch, not the inner one.
            var isMonitorAgentAlive = await apiConnectionAgent.IsAlive();

            if (isMonitorAgentAlive)
            {
                ApiResponseCore response = null;
                ApiCollection result;

                try
                {
                    // Method matching is exact and case-sensitive. Any value other than "POST",
                    // "PUT" or "DELETE", including null or "post", falls through to GET.
                    if (data.Method == "POST")
                    {
                        // The POST body must be valid JSON, or empty, which deserializes to null.
                        // Malformed JSON throws and is reported through the inner catch as a 500.
                        response = await apiConnectionAgent.PostAction(data.Name, data.Query, JsonConvert.DeserializeObject(body));
                        result = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                        // Sync. after doing a Resource change (AddOrRemoveResource*)
                        var forceSyncResult = this.ForceSyncMonitorAgent(resource.MonitorAgent.MonitorAgentId.Value);
                    }
                    else if (data.Method == "PUT")
                    {
                        // PUT forwards the raw data.Body, which may be null, not the defaulted
                        // body, and it sends no query string.
                        response = await apiConnectionAgent.PutAction(data.Name, data.Body);
                        result = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                    else if (data.Method == "DELETE")
                    {
                        response = await apiConnectionAgent.DeleteAction(data.Name, data.Query);
                        result = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                    else
                    {
                        response = await apiConnectionAgent.GetAction(data.Name, data.Query);
                        result = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                    }
                }
                catch (Exception ex)
                {
                    var logStatus = $"Unable to execute action: '{data.Name}', Resource: '{resource.Name}', ResourceId: {resource.ResourceId.Value}, MonitorViewId: {monitorViewId}.";
                    // The agent response is logged only if the call itself returned. A failure
                    // inside the call leaves response null, and it is logged as "null".
                    var logResponse = response != null ? JsonConvert.SerializeObject(response):"null";
                    this._logger.LogError(ex, LogHelper.CleanString(logStatus + ", Response: " + logResponse));

                    // The failure text is appended to the Started message, so the audit row shows
                    // both what was requested and why it failed.
                    this._auditManager.Save(logAuditHelper.CreateLog(logOperation + logStatus, LogAuditStatus.Failed, LogAuditLevel.Error));

                    var responseModel = ApiCollectionHelper.GetApiCollection(500, $"{logStatus} Please review the diagnostics file for additional information.", ex);
                    return this.StatusCode(500, responseModel);
                }

                // Check for Error
                if (result?.Collection.Error != null)
                {
                    var error = "Error: " + result.Collection.Error.Message;

                    logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: {resource.ResourceId.Value}). Exception: {error}";
                    this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Error));

                    // The agent's error message is passed to the caller verbatim after the "Error:
                    // " prefix.
                    var responseModel = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error, " + error);
                    return this.StatusCode(500, responseModel);
                }

                logOperation = $"The executed action '{data.Name}' completed for Resource '{resource.Name}' (ID: {resource.ResourceId.Value})";
                this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Completed, LogAuditLevel.Verbose));

                var collection = result.Collection;
                // The agent's Href is replaced with this API's own base request URI, so clients
                // never see the agent's address.
                collection.Href = this.HttpContext.GetBaseRequestUri();

                // Create pagination
                collection.Pagination = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination
                {
                    Page = 1,
                    NumberOfItems = 1,
                    TotalNumberOfItemsAvailable = 1,
                };

                // Return result
                var list = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, null);
                return this.Ok(list);
            }
            else
            {
                // return Bad Request
                logOperation = $"The executed action '{data.Name}' failed for Resource '{resource.Name}' (ID: '{resource.ResourceId.Value}'), the Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!";
                // Unlike ExecuteDownloadAction, an offline agent is audited here as Failed. The
                // caller receives 400, not 503.
                this._auditManager.Save(logAuditHelper.CreateLog(logOperation, LogAuditStatus.Failed, LogAuditLevel.Warning));

                var responseModel = ApiCollectionHelper.GetApiCollection(400, $"Monitoring Agent '{monitorAgent.Name}' is not available, Monitoring Agent '{monitorAgent.Name}' is off-line. Start to enable the use of Remote Actions!");
                return this.BadRequest(responseModel);
            }
        }
        catch (Exception ex)
        {
            // data may be null here, for example when the request body is missing, so the name is
            // read with ?. to keep the error path itself from throwing.
            var errorMessage = $"Unable to execute action: '{data?.Name}', ResourceId {id}, MonitorViewId: {monitorViewId}.";
            this._logger.LogError(ex, LogHelper.CleanString(errorMessage));

            this._auditManager.Save(logAuditHelper.CreateLog(errorMessage, LogAuditStatus.Failed, LogAuditLevel.Error));

            var responseModel = ApiCollectionHelper.GetApiCollection(500, $"{errorMessage} Please review the diagnostics file for additional information.", ex);

            // A second structured log entry records the request URI and the error message of the
            // response model alongside the exception.
            this._logger.LogError(ex, "Uri: '{ResourcesController_ExecuteAction_RequestUri}', {ResourcesController_ExecuteAction_ErrorMessage}", this.HttpContext.GetRequestUriString(), responseModel.GetErrorMessageForLog());
            return this.StatusCode(500, responseModel);
        }
    }
}
