/*
 * Serves the workflow-run endpoints of the Logic Apps monitoring service. They show paged run
 * history from the agent database, build a portal link to one run, resubmit runs through Azure,
 * and mark runs or a workflow as cleared or commented. Each endpoint first calls
 * CommonActionsWorkflows and returns its response whenever that is non-null. It then looks up the
 * stored workflow by subscription, resource group and workflow name, and answers a bad request
 * when none matches. A non-blank logic app name selects the Standard manager, otherwise the
 * consumption manager is used.
 */
using Flurl;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Actions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.EditModel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        #region Workflow Runs - Get

        /// <summary>
        /// History for Azure Logic App Workflow Runs
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public ApiCollection WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom, string dateTimeTo, string statusCodeIds)
        {
            // CommonActionsWorkflows resolves settings, subscription, resource group, workflow
            // name and logic app name. The ref arguments let it adjust the incoming names, and a
            // non-null return is a ready-made error response that ends the request.
            var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out var settings, out var subscription, out var resourceGroup, out var workflowName, out var logicAppName);

            if (response != null)
                return response;

            // Any page below 1 is treated as the first page, so page 0 or -3 both become 1 before
            // paging in the database and in the pagination model.
            if (page <= 0)
                page = 1;

            var tmpWorkflowRunsStatusCodeIds = new List<int>();

            // Stays DateTime.MinValue and is handed to the view unchanged as nextRunDateTime.
            var tmpNextRunDateTime = DateTime.MinValue;

            // The workflow row supplies the WorkflowId used by every run query below, plus the
            // name, link, state and clear time shown in the view.
            var workFlow = DataAccessHelper
                    .TryGetWorkflowDataAccess(_settings.MonitorAgentConnectionString)
                    .SelectByName(subscription, resourceGroup, workflowName);

            // A workflow that is not stored in the agent database for this subscription and
            // resource group cannot have history, so the request is rejected before any run query.
            if (workFlow == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
            }

            var dataAccess = DataAccessHelper
                .TryGetWorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);

            // The resource group row is used only for its details link; the view reads it with ?.
            // so a missing row just leaves resourceNameLink null.
            var dbResourceGroup = DataAccessHelper
                .TryGetResourceGroupDataAccess(_settings.MonitorAgentConnectionString)
                    .SelectByName(settings.GetAzureId, resourceGroup);

            var runs = new List<object>();


            var tmpWorkflowRunsDateTimeFrom = DateTime.MinValue;
            var tmpWorkflowRunsDateTimeTo = DateTime.MinValue;

            // From time to search
            tmpWorkflowRunsDateTimeFrom = string.IsNullOrEmpty(dateTimeFrom) ? DateTime.UtcNow.AddMonths(-3) : TryParseUTCDateTimeToSearch(dateTimeFrom, true);

            // To time to search
            tmpWorkflowRunsDateTimeTo = string.IsNullOrEmpty(dateTimeTo) ? DateTime.UtcNow : TryParseUTCDateTimeToSearch(dateTimeTo, false);

            // Workflow statuses to search
            tmpWorkflowRunsStatusCodeIds = TryParseStatusCodeIds(statusCodeIds);

            // The count uses exactly the same workflow, date window and status filter as the page
            // query, so the total given to pagination matches the rows that paging can reach. An
            // empty dateTimeFrom defaults to three months before now (UTC), and an empty
            // dateTimeTo defaults to now.
            var runCount = dataAccess.CountWorkflowRuns(
                workFlow.WorkflowId,
                    tmpWorkflowRunsDateTimeFrom,
                        tmpWorkflowRunsDateTimeTo,
                            tmpWorkflowRunsStatusCodeIds);

            // Page size is fixed at 20 here and must stay equal to the 20 passed to
            // PaginationViewModel, or page links and fetched rows drift apart. A null result
            // becomes an empty list, so the loop below runs zero times.
            var tmpRunsAllInColumn = dataAccess.SelectWorkflowRuns(
                                        workFlow.WorkflowId,
                                            20,
                                                page,
                                                    tmpWorkflowRunsDateTimeFrom,
                                                        tmpWorkflowRunsDateTimeTo,
                                                            tmpWorkflowRunsStatusCodeIds) ?? new List<DbWorkflowRun>();


            // The loop index is the row's position within the current page, not within the whole
            // history, and CreateRunRow receives it together with the logic app name.
            for (var i = 0; i < tmpRunsAllInColumn.Count; i++)
            {
                runs.Add(CreateRunRow(tmpRunsAllInColumn[i], i, logicAppName));
            }

            // Built from the filtered total, the requested page and the same page size of 20 used
            // for the query.
            var pagination = new Gallerel.Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel(runCount, page, 20);

            // GeneratePages must run after construction so the page list reflects the size of 20.
            pagination.GeneratePages(); //To regenerate pages with the pageSize = 20

            // Format clear time for Workflow evaluation
            string tmpClearTime = null;
            // The stored clear time is converted to local time and formatted with the configured
            // culture; when it is unset, ClearTime stays null in the view.
            if (workFlow.ClearTime.HasValue)
            {
                tmpClearTime = workFlow.ClearTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
            }

            //Check if the state is disabled. 
            var tmpEvaluationIcon = "<i class=\"far fa-fw fa-play-circle text-success\"></i>";
            var tmpEvaluationText = "This workflow is Enabled";
            // Only a state matching "Disabled" switches to the stop icon and text; every other
            // state value keeps the enabled defaults set just above.
            if (workFlow.State.Compare("Disabled", true))
            {
                tmpEvaluationIcon = "<i class=\"far fa-fw fa-stop-circle text-danger\"></i>";
                tmpEvaluationText = "This workflow is Disabled";
            }

            // Anonymous view model rendered by the ViewHistoryWorkflowRuns template. Runs are
            // sorted newest first by startTime, but only within the fetched page of 20, since
            // sorting happens after paging. IsStandard is true whenever a logic app name was
            // resolved.
            var result = new
            {
                applicationName = workFlow.GetName(),
                applicationNameLink = workFlow.LinkToDetails,
                ResourceGroupName = settings.AzureName,
                ResourceGroupNameLink = "https://portal.azure.com/#resource/subscriptions/" + settings.AzureId + "/",
                resourceName = resourceGroup,
                resourceNameLink = dbResourceGroup?.LinkToDetails,
                Logging = settings.Log.Enabled,
                LoggingAgentId = settings.Log.LogAgentId,
                pagination,
                StatusCodes = Models.ViewModels.WorkflowRunsStatus.GetWorkflowRunsStatus().OrderBy(run => run.Status),
                ClearTime = tmpClearTime,
                ClearTimeIcon = tmpEvaluationIcon,
                ClearTimeText = tmpEvaluationText,
                runs = SortDesc(runs, "startTime"),
                nextRunDateTime = tmpNextRunDateTime,
                WorkflowRunsStatusCodeIds = tmpWorkflowRunsStatusCodeIds,
                WorkflowRunsDateTimeFrom = tmpWorkflowRunsDateTimeFrom,
                WorkflowRunsDateTimeTo = tmpWorkflowRunsDateTimeTo,
                IsStandard = !string.IsNullOrWhiteSpace(logicAppName),
            };

            //Create Collection
            var collection = CreateCollection_SingleOk(result);
            // The template is attached to the collection so the client renders the history with
            // this view.
            collection.Template = GetTemplate("ViewHistoryWorkflowRuns");

            return Response_Ok(collection);
        }

        //Sorts the items in descending order by the value of the given property
        public List<dynamic> SortDesc(List<dynamic> input, string property)
        {
            // Reads the named property by reflection from each item's runtime type, so items of
            // different anonymous types can be sorted together. If an item lacks that property,
            // GetProperty returns null and GetValue throws a NullReferenceException. The values
            // must be mutually comparable for OrderByDescending to order them.
            return input.OrderByDescending(p => p.GetType().GetProperty(property).GetValue(p, null)).ToList();
        }

        #endregion

        #region Logic Apps - Get

        /// <summary>
        /// Open Azure Logic App Run in Portal
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public ApiCollection GoToAzurePortal(string resourceName, string categoryName, string applicationName, string identifier)
        {
            // Declared outside the try so the link built inside it can be returned after the
            // try/catch completes.
            var tmpUrl = string.Empty;
            try
            {
                // The error response from the shared resolution is returned as is; only exceptions
                // thrown later reach the catch block.
                var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out var settings, out var subscription, out var resourceGroup, out var workflowName, out var logicAppName);

                if (response != null)
                    return response;

                // Get access manager
                var tmpLogicAppManager = new LogicAppsManagerStandard(GetAzureApiConnection(settings), settings.AzureId, resourceGroup, settings.AzureName);

                // Get Neccessary information
                var tmpWorkFlow = DataAccessHelper
                    .TryGetWorkflowDataAccess(_settings.MonitorAgentConnectionString)
                    .SelectByName(subscription, resourceGroup, workflowName);

                // Without the stored workflow there is no Azure id or location to build the portal
                // path from.
                if (tmpWorkFlow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                // Search for a Logic App Workflow Run, a consumption workflow's (no logic app name) through the consumption manager
                var tmpWorkFlowRun = string.IsNullOrWhiteSpace(logicAppName)
                    ? new LogicAppsManager(GetAzureApiConnection(settings), settings.AzureId, resourceGroup, settings.AzureName).GetWorkflowRun(tmpWorkFlow.AzureName, identifier, true)
                    : tmpLogicAppManager.GetWorkflowRun(logicAppName, tmpWorkFlow.AzureName, identifier, true);

                // The run is fetched live from Azure, not from the agent database. A blank logic
                // app name goes through the consumption manager with just the workflow name, and a
                // Standard app also passes the logic app name.
                if (tmpWorkFlowRun == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem to open - view the requested Logic App run with the current Azure subscription. work flow Run does not exist");
                }

                // The run's properties are serialized to JSON and embedded in the portal path. The
                // workflow id, location and run id are URL-encoded the same way, with spaces as
                // %20 rather than '+'.
                var RunProperties = Newtonsoft.Json.JsonConvert.SerializeObject(tmpWorkFlowRun.Properties);

                // Get link to the run
                tmpUrl = "https://portal.azure.com/#view/Microsoft_Azure_EMA/WorkflowMonitorBlade/id/" +
                    Url.Encode(tmpWorkFlow.AzureId, false) +
                    "/location/" +
                    Url.Encode(tmpWorkFlow.Location, false) +
                    "/resourceId/" +
                    Url.Encode(tmpWorkFlowRun.Id, false) +
                    "/runProperties~/" +
                    Url.Encode(RunProperties, false) +
                    "/isReadOnly~/false";
            }
            catch (Exception exception)
            {
                // Any exception is logged with its details, but the client only gets a generic 500
                // message without the exception text.
                LogError("Encountered error while trying to open - view Logic App run in Azure Portal", exception);

                return Response_InternalServerError("500", "Error to open Logic App run", $"Encountered error while trying to open - view Logic App run in Azure Portal");
            }

            // The response carries a single item whose data is the portal link, for the client to
            // open.
            return Response_Ok(new Collection() { Items = new List<Item> { new Item { Data = new { Link = tmpUrl } } } });
        }

        #endregion

        #region Workflow - Post

        /// <summary>
        /// Resubmit Azure Logic Apps Standard Workflow Runs
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public ApiCollection ResubmitWorkflowRuns(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // Common actions
                // Get user, application and subscription
                var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out var settings, out var subscription, out var resourceGroup, out var workflowName, out var logicAppName);

                if (response != null)
                    return response;

                // Get workflow
                var workFlow = DataAccessHelper
                    .TryGetWorkflowDataAccess(_settings.MonitorAgentConnectionString)
                    .SelectByName(subscription, resourceGroup, workflowName);

                if (workFlow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                // data
                var guids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GuidId>>(data);
                var stuff = DataAccessHelper.TryGetWorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);

                // Only the ids from the posted JSON are used. If data deserializes to null, the
                // null-conditional passes null to SelectByIds.
                var workFlowRuns = stuff.SelectByIds(guids?.Select(o => o.Id).ToList());

                // Get client factory
                var apiClientWrapper = GetAzureApiConnection(settings);

                // This empty list is replaced by whichever manager's ResubmitRuns result is used
                // below.
                var result = new List<Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRunResult>();

                // Set TriggerName to default trigger if empty
                DbWorkflowRunExtensions.SetDefaultTriggerNameIfEmpty(workFlowRuns);

                // Resubmit agains the right azure handler
                if (!string.IsNullOrWhiteSpace(logicAppName))
                {
                    // The Standard manager needs both the logic app name and the workflow name to
                    // address the workflow inside the app.
                    var logicApp = new LogicAppsManagerStandard(apiClientWrapper, settings.AzureId, resourceGroup, settings.AzureName);

                    // Each stored run is sent by its Azure run name and trigger name; missing
                    // trigger names were filled with the default just before.
                    var workflowRun = workFlowRuns.Select(wr => new Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRun(wr.AzureName, wr.TriggerName)).ToList();
                    result = logicApp.ResubmitRuns(logicAppName, workflowName, workflowRun);
                }
                else
                {
                    var workflowRun = workFlowRuns.Select(wr => new Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRuns.Resubmit.ResubmitWorkflowRun(wr.AzureName, wr.TriggerName)).ToList();
                    var logicApp = new LogicAppsManager(apiClientWrapper, settings.AzureId, resourceGroup, settings.AzureName);
                    // Consumption workflows are addressed by workflow name alone, with the same
                    // run and trigger pairs.
                    result = logicApp.ResubmitRuns(workflowName, workflowRun);
                }

                // Result
                var hasResult = new List<Guid>();
                if (result != null && result.Count > 0)
                {
                    //Exception handling
                    foreach (var item in result)
                    {
                        // The first Forbidden response throws, which jumps to the catch block and
                        // returns a 500 with the role hint. Because this happens before
                        // UpdateIsResubmitted, no run has its resubmitted flag set in that case,
                        // even those already counted.
                        if (item.ApiResponse != null && item.ApiResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            throw new Exception($"Forbidden: The Client '{settings.ClientId}' is not allowed to perform this Action. Please validate membership with the 'Logic App Contributor' role", item.ApiResponse.Exception);
                        }

                        //Store which runs that succeeded
                        if (item.Resubmitted)
                        {
                            // Maps the Azure run id back to the stored run by AzureName. First
                            // throws if no loaded run matches, and that exception also ends in the
                            // catch block.
                            hasResult.Add(workFlowRuns.First(i => i.AzureName.Compare(item.Id)).WorkflowRunId);
                        }
                    }

                    //Update
                    stuff.UpdateIsResubmitted(hasResult, true);
                }

                // Success requires every returned result to be resubmitted. For example, 3 results
                // with 2 resubmitted give "Success rate: 2 of 3", while 0 of 3 takes the
                // all-failed branch. An empty result list counts as full success because both
                // counts are zero.
                if (hasResult.Count == result.Count)
                {
                    // Return
                    return Response_Ok(CreateCollection_SingleOk(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Success", Message = $"Successfully resubmitted all selected runs for Logic App '{resourceName}'" }));
                }
                else if (hasResult.Count == 0)
                {
                    // No run succeeded, so nothing was flagged as resubmitted in the database.
                    return Response_InternalServerError("500", "Error", $"There is a failure to resubmit the runs. All failed, no action was taken");
                }
                else
                {
                    // Partial success: the successful runs are already flagged as resubmitted, and
                    // only the failed ones remain unflagged.
                    return Response_InternalServerError("500", "Error", $"There is a failure to resubmit one or more Runs. Success rate: {hasResult.Count} of {result.Count}");
                }
            }
            catch (Exception e)
            {
                // The exception message is included in the response returned to the client, not
                // only in the log.
                var error = $"Error occurred when trying to resubmit runs for Logic App '{resourceName}', Error: {e.Message}";
                LogError(error, e);

                return Response_InternalServerError("500", "Error", error);
            }
        }

        /// <summary>
        /// Clear ALL Failed Workflow Runs. Removes all Failed Runs from the TimeLine and Grid - they will not be evaluated anymore.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public ApiCollection ClearAllFailedWorkflowRuns(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Settings and logic app name are discarded because this operation only touches
                // the agent database, never Azure.
                var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out _, out var subscription, out var resourceGroup, out var workflowName, out _);

                if (response != null)
                    return response;

                // Get logic app workflow
                var workFlow = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscription, resourceGroup, workflowName);

                // The message names the subscription so the caller can see which subscription the
                // lookup used.
                if (workFlow == null)
                {
                    return Response_BadRequest("1", "Input data is incorrect", $"The submitted information does not match any of the Logic Apps stored in the Agent database for the Azure subscription: '{subscription}'");
                }

                // To disable the Failed run in Grid and State Chart
                new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString).UpdateIsDeletedByWorkflow(workFlow.WorkflowId, true);

                // The update is keyed by WorkflowId alone, so it affects whatever runs
                // UpdateIsDeletedByWorkflow selects for this workflow, with no ids from the
                // caller.
                return Response_Ok(CreateCollection_SingleOk(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Success", Message = $"The clear operation is successful. Historical failed runs for Logic App: '{resourceName}' are no longer in the list" }));
            }
            catch (Exception e)
            {
                var error = $"There is a problem to clear the failed runs for Logic App: '{resourceName}'. Error: {e.Message}";
                LogError(error, e);

                return Response_InternalServerError("500", $"There is an error performing the 'Clear all Failed Runs' operation", error);
            }
        }

        /// <summary>
        /// Clear Failed Workflow Runs. Removes failed Runs from the TimeLine and Grid - they will not be evaluated anymore.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public ApiCollection ClearWorkflowRuns(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // As with the other database-only operations, no Azure connection is created here.
                var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out _, out var subscription, out var resourceGroup, out var workflowName, out _);

                if (response != null)
                    return response;

                // Check is Workflow exists
                var workFlow = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscription, resourceGroup, workflowName);

                // The workflow is only checked for existence; the run ids below are applied as
                // posted.
                if (workFlow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                // data
                var guids = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GuidId>>(data);

                // set property IsDeleted to True (do not evaluate or show in Grid
                var workflowRunsDataAccess = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);
                // If data deserializes to null, Select throws an ArgumentNullException, which the
                // catch turns into a 500 response.
                workflowRunsDataAccess.UpdateIsDeleted(guids.Select(o => o.Id).ToList(), true);

                //Return
                return Response_Ok(CreateCollection_SingleOk(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Cleared Logic App Failed Runs", Message = $"Cleared failed runs for Logic App '{resourceName}' these runs will no longer be evaluate" }));
            }
            catch (Exception e)
            {
                // Failures are logged, and the exception message is also returned to the caller.
                var error = $"Error occurred when try to clear failed runs for Logic App '{resourceName}', Error: {e.Message}";
                LogError(error, e);

                return Response_InternalServerError("500", "Error to clear Failed Run", error);
            }
        }

        /// <summary>
        /// TimeLine - will set a new Zero date (DateTime.Now) in the Timeline. All Failed Runs before this date will have a special colour.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        public ApiCollection IgnoreEvaluation(string resourceName, string categoryName, string applicationName)
        {
            // There is no try/catch here, so the exceptions thrown below and any data-access
            // failure propagate to the caller instead of becoming a 500 collection response.
            var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out _, out var subscription, out var resourceGroup, out var workflowName, out _);

            if (response != null)
                return response;

            // The same data-access instance performs both the lookup and the update of the row.
            var dataAccess = DataAccessHelper.TryGetWorkflowDataAccess(_settings.MonitorAgentConnectionString);

            // Check is workflow exists
            var logicApp = dataAccess.SelectByName(subscription, resourceGroup, workflowName);
            if (logicApp == null)
            {
                return Response_BadRequest("1", "Input data is incorrect", $"The submitted information does not match any of the Logic Apps stored in the Agent database for the Azure subscription: '{subscription}'");
            }

            // Set new clearTime
            logicApp.ClearTime = DateTime.UtcNow;
            // The clear time is stored in UTC; the history view converts it to local time for
            // display. Update returns the stored row, and a null row or a row without a clear time
            // is treated as a failed update.
            var updateLogicApp = dataAccess.Update(logicApp);

            // Evaluate result
            if (updateLogicApp == null)
            {
                throw new Exception($"Encountered error while trying to update clear time for logic app: {resourceName}. result from Db Update action is null");
            }

            if (!updateLogicApp.ClearTime.HasValue)
            {
                throw new Exception($"Encountered error while trying to update clear time for logic app: {resourceName}. Clear time is null after update");
            }

            return Response_Ok(CreateCollection_SingleOk(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Success", Message = $"The clear time updated successfully. Threshold evaluation for Logic App: '{resourceName}' will use clear time as part of its evaluation" }));
        }

        #endregion

        #region Workflow - Posts

        /// <summary>
        /// Update detailed information about the Workflow Run
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public ApiCollection UpdateWorkFlowRunDetails(string resourceName, string categoryName, string applicationName, string data)
        {
            // Only the subscription, resource group and workflow name are needed, to confirm the
            // workflow is monitored before a run is edited.
            var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out _, out var subscription, out var resourceGroup, out var workflowName, out _);

            if (response != null)
                return response;

            var dataAccessWorkflow = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscription, resourceGroup, workflowName);

            //If not Logic App that we are monitoring
            if (dataAccessWorkflow == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
            }

            // The posted JSON supplies the run id and comment.
            var WorkflowRunDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkflowRunEditModel>(data);

            // The run is updated by its own id alone. UpdateRunDetails returns the updated run, or
            // null when no run was updated.
            var workFlowRun = DataAccessHelper
                .TryGetWorkflowRunsDataAccess(_settings.MonitorAgentConnectionString)
                .UpdateRunDetails(WorkflowRunDetails.WorkflowRunId, WorkflowRunDetails.Comment);

            // Error code "2" distinguishes an unknown run from the unknown workflow reported with
            // code "1".
            if (workFlowRun == null)
            {
                return Response_BadRequest("2", "Input data incorrect", "There is a problem with matching the Logic App run with the current Azure subscription");
            }

            // The updated run itself is returned so the client can show the saved comment.
            return Response_Ok(CreateCollection_SingleOk(workFlowRun));
        }

        #endregion
    }
}
