/*
 * Serves four actions on failed Logic App workflow runs: paging through them, clearing all of them
 * for one workflow, clearing a chosen set by id, and saving a comment on one run. Each action
 * first calls the inherited CommonActionsWorkflows helper, which either fills out the subscription
 * settings and workflow identifiers or hands back a ready error response. The action then looks
 * the workflow up in the agent database before reading or changing its runs. Results are wrapped
 * in an ApiCollectionDto stamped with the request URI and this assembly's file version, and any
 * exception is logged and returned as a 500 response.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using PaginationViewModel = Gallerel.Agent.AzureLogicApps.Models.ViewModels.PaginationViewModel;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core.Services;
using System.Net;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions
{
    /// <summary>
    /// Adds no state of its own; every dependency goes straight to ActionStrategyBase, and the
    /// actions use the data-access fields, logger and response helpers it exposes.
    /// </summary>
    public class LogicAppsFailedRunsActions : ActionStrategyBase
    {
        public LogicAppsFailedRunsActions(IOptionsSnapshot<SettingsModel> settings, IViewRenderService viewRenderService, AzureApiService azureApiService, ISubscriptionsDataAccess subscriptionsDataAccess, IResourceGroupsDataAccess resourceGroupsDataAccess, IWorkflowsDataAccess workflowsDataAccess, IWorkflowRunsDataAccess workflowRunsDataAccess, IWebHostEnvironment webHostEnvironment, ISettingsProtectionService<SettingsModel> settingsProtectionService, ILogger<LogicAppsFailedRunsActions> logger) : base(settings, viewRenderService, azureApiService, subscriptionsDataAccess, resourceGroupsDataAccess, workflowsDataAccess, workflowRunsDataAccess, webHostEnvironment, settingsProtectionService, logger)
        {
        }

        /// <summary>
        /// Builds one item whose anonymous Data object carries the workflow, subscription and
        /// resource group links, logging settings, pagination and up to 25 failed-run rows,
        /// rendered with the ManageFailedWorkflowRuns template.
        /// </summary>
        public async override Task<(ApiCollectionDto, HttpStatusCode)> ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, int page, Uri uri)
        {
            try
            {
                // Out-of-range page numbers are clamped rather than rejected, so a page of 0 or -3
                // is served as page 1.
                if (page <= 0)
                {
                    page = 1;
                }
                var (payload, statusCode) = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings subscriptionSettings, out string name, out string resourceGroupName, out string webSiteResourceName, out string? webSiteName);

                // The helper signals a problem only when both values are set; in that case its
                // payload and status are returned unchanged and no database lookup happens.
                if (payload != null && statusCode != null)
                {
                    return (payload, statusCode.Value);
                }

                // The four out values are passed in the same order the helper produced them, so
                // the workflow is matched by name, resource group and the optional web site
                // values.
                var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(name, resourceGroupName, webSiteResourceName, webSiteName);

                if (dbWorkflow == null)
                {
                    return Response_NotFound("404", "Not Found (DBWF)", $"There is a problem with matching the Logic App with the current Azure subscription", uri);
                }

                // The resource group is looked up separately because its portal link goes into the
                // response, and a missing row stops the request with its own 404 text.
                var dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);

                if (dbResourceGroup == null)
                {
                    return Response_NotFound("404", "Not Found (RG)", $"There is a problem with matching the Resource Group with the current Azure subscription", uri);
                }

                var runs = new List<object>();

                // Runs are counted before they are fetched, so the paged query is skipped entirely
                // when the workflow has no failed runs and the list stays empty.
                int totalNumberOfItems = await _workflowRunsDataAccess.CountByWorkflowIdAsync(dbWorkflow.WorkflowId, WorkflowRunsStatus.FAILED.StatusCode);

                if (totalNumberOfItems > 0)
                {
                    // The page size 25 here must match the 25 given to PaginationViewModel below,
                    // or the page links would not line up with the rows returned; at 25 per page,
                    // 60 failed runs span three pages.
                    var items = await _workflowRunsDataAccess.SelectByWorkflowIdAsync(dbWorkflow.WorkflowId, WorkflowRunsStatus.FAILED.StatusCode, 25, page);

                    for (int i = 0; i < items.Count; i++)
                    {
                        // The loop index is passed along with each run, giving every row its
                        // position within the current page.
                        runs.Add(CreateRunRow(items[i], i, webSiteName));
                    }
                }

                var pagination = new PaginationViewModel(totalNumberOfItems, page, 25);
                // Pages are generated here, after the total and current page are known, so the
                // view receives a ready list of page links.
                pagination.GeneratePages();

                var payloadSuccessful = new ApiCollectionDto()
                {
                    Collection = new CollectionDto()
                    {
                        Items = new List<ItemDto>()
                        {
                            new ItemDto()
                            {
                                // An anonymous type is used, so property names such as runHistory
                                // and isStateless are the keys the template sees; renaming one
                                // changes the rendered output.
                                Data = new
                                {
                                    workflowName = dbWorkflow.GetName(),
                                    logicAppsUrl = dbWorkflow.LinkToDetails,
                                    subscriptionName = subscriptionSettings.Name,
                                    subscriptionUrl = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
                                    resourceGroupName = resourceGroupName,
                                    resourceGroupUrl = dbResourceGroup?.LinkToDetails,
                                    isLoggingEnabled = subscriptionSettings.Log.Enabled,
                                    logAgentId= subscriptionSettings.Log.LogAgentId,
                                    pagination = pagination,
                                    runHistory = runs,
                                    hasWebSite = !String.IsNullOrWhiteSpace(webSiteName),
                                    kind = dbWorkflow.Kind,
                                    isStateless = Strings.Compare(dbWorkflow.Kind, "Stateless", ignoreCase: true)
                                }
                            }
                        },
                        Template = GetTemplate("ManageFailedWorkflowRuns"),
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };

                // Reaching this line means every lookup succeeded, even if the page holds no runs.
                return (payloadSuccessful, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // The resource name is logged as a structured property rather than interpolated,
                // so it can be searched in the log store.
                _logger.LogError(ex, "Encountered error while executing ListFailedWorkflowRuns Action on {resourceName}", resourceName);

                return Response_InternalServerError("500", "Internal Server Error", $"Encountered error while executing {nameof(ListFailedWorkflowRuns)} Action on {resourceName}. Please review the diagnostics file for additional information", uri);
            }
        }

        /// <summary>
        /// Acts on every run of the matched workflow at once, with no list of ids from the caller.
        /// </summary>
        public async override Task<(ApiCollectionDto, HttpStatusCode)> ClearAllFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, Uri uri)
        {
            try
            {
                var (payload, statusCode) = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings settings, out string subscriptionName, out string name, out string resourceGroupName, out string? webSiteName);

                if (payload != null && statusCode != null)
                {
                    return (payload, statusCode.Value);
                }

                // When no workflow matches, nothing is changed and the 404 names the subscription,
                // so the caller can see which subscription was searched.
                DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, name, resourceGroupName, webSiteName);

                if (dbWorkflow == null)
                {
                    // This can happen if we have new data in Azure that is not saved to the agent database yet
                    return Response_NotFound("404", "Not Found (DBWF)", $"The submitted information does not match any of the Logic Apps stored in the Agent database for the Azure subscription: '{subscriptionName}'", uri);
                }

                // One call sets the deleted flag to true for the workflow's runs; the success
                // message then tells the caller those runs are gone from the list.
                await _workflowRunsDataAccess.UpdateIsDeletedByWorkflowAsync(dbWorkflow.WorkflowId, true);

                payload = new ApiCollectionDto()
                {
                    Collection = new CollectionDto()
                    {
                        Items = new List<ItemDto>()
                        {
                            new ItemDto()
                            {
                                // ErrorDto is reused as a plain title and message pair, here with
                                // the title Success, so the client shows the outcome the same way
                                // it shows errors.
                                Data = new ErrorDto()
                                {
                                    Title = "Success", Message = $"The clear operation is successful. Historical failed runs for Logic App: '{resourceName}' are no longer in the list"
                                }
                            }
                        },
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };

                // The result is 200 whenever the update call completes; an exception from it goes
                // to the catch block instead.
                return (payload, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Encountered error while executing ClearAllFailedWorkflowRuns Action on {resourceName}", resourceName);

                return Response_InternalServerError("500", "Error to clear Failed Run", $"Encountered error while executing {nameof(ClearAllFailedWorkflowRuns)} Action on {resourceName}", uri);
            }
        }

        /// <summary>
        /// Expects data to hold a JSON array of objects with an Id property, naming the runs to
        /// mark as deleted.
        /// </summary>
        public async override Task<(ApiCollectionDto, HttpStatusCode)> ClearWorkflowRuns(string resourceName, string categoryName, string applicationName, string data, Uri uri)
        {
            try
            {
                var (payload, statusCode) = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings settings, out string subscriptionName, out string name, out string resourceGroupName, out string? webSiteName);

                if (payload != null && statusCode != null)
                {
                    return (payload, statusCode.Value);
                }

                var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, name, resourceGroupName, webSiteName);

                if (dbWorkflow == null)
                {
                    return Response_NotFound("404", "Not Found (DBWF)", $"There is a problem with matching the Logic App with the current Azure subscription", uri);
                }

                // Remove leading and trailing characters that can end up in this string
                data = data.Trim('"');

                // Replace backslash with an empty string
                data = data.Replace(@"\", "");

                // With the quotes and backslashes removed, input such as "[{\"Id\":\"…\"}]"
                // becomes [{"Id":"…"}]. JSON that still fails to parse throws, which leads to the
                // 500 response, while the literal null deserializes to null.
                var listOfIds = JsonSerializer.Deserialize<List<GuidId>>(data);

                // An empty array is rejected with 400 as well, so the update below always receives
                // at least one id.
                if (listOfIds == null || listOfIds.Count == 0)
                {
                    return Response_BadRequest("400", "Bad Request", $"The submitted workflow runs are are invalid. Failed to Deserialize the list of ids or no ids found", uri);
                }

                // Only the Id of each parsed entry is passed on, and the whole list is flagged
                // deleted in one call.
                await _workflowRunsDataAccess.UpdateIsDeletedAsync(listOfIds != null ? listOfIds.Select(o => o.Id).ToList() : null, true);

                payload = new ApiCollectionDto()
                {
                    Collection = new CollectionDto()
                    {
                        Items = new List<ItemDto>()
                        {
                            new ItemDto()
                            {
                                // The message carries the resource name as given in the request,
                                // not the stored workflow name.
                                Data = new ErrorDto()
                                {
                                    Title = "Cleared Logic App Failed Runs",
                                    Message = $"Cleared failed runs for Logic App '{resourceName}' these runs will no longer be evaluate"
                                }
                            }
                        },
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };


                // The response does not report how many runs were changed, only that the call
                // completed.
                return (payload, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Encountered error while executing ClearWorkflowRuns Action on {resourceName}", resourceName);

                return Response_InternalServerError("500", "Error to clear Failed Run.", $"Encountered error while executing {nameof(ClearWorkflowRuns)} Action on {resourceName}. Please review the diagnostics file for additional information", uri);
            }
        }

        /// <summary>
        /// Expects data to be a JSON object with WorkflowRunId and Comment, and returns the updated
        /// run record itself.
        /// </summary>
        public async override Task<(ApiCollectionDto, HttpStatusCode)> UpdateWorkflowRunDetails(string resourceName, string categoryName, string applicationName, string data, Uri uri)
        {
            try
            {
                var (payload, statusCode) = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings settings, out string subscriptionName, out string name, out string resourceGroupName, out string? webSiteName);

                if (payload != null && statusCode != null)
                {
                    return (payload, statusCode.Value);
                }

                var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, name, resourceGroupName, webSiteName);

                if (dbWorkflow == null)
                {
                    return Response_NotFound("404", "Input data incorrect", $"There is a problem with matching the Logic App with the current Azure subscription", uri);
                }

                // Invalid JSON throws and is reported as 500; only the literal null reaches the
                // 400 branch below.
                var workflowRunEditModel = JsonSerializer.Deserialize<WorkflowRunEditModel>(data);

                if (workflowRunEditModel == null)
                {
                    return Response_BadRequest("400", $"Input data incorrect", $"There is a problem with matching the Logic App with the current Azure subscription", uri);
                }

                // The run is found by its own id alone; the workflow lookup above only confirms
                // that the request names a known Logic App.
                var dbWorkflowRun = await _workflowRunsDataAccess.UpdateRunDetailsAsync(workflowRunEditModel.WorkflowRunId, workflowRunEditModel.Comment);

                // A null result means no run matched the id, which is reported as 404 rather than
                // as bad input.
                if (dbWorkflowRun == null)
                {
                    return Response_NotFound("404", "Not Found (DBWFRUN)", $"There is a problem with matching the Logic App run with the current Azure subscription", uri);
                }

                payload = new ApiCollectionDto()
                {
                    Collection = new CollectionDto()
                    {
                        Items = new List<ItemDto>()
                        {
                            new ItemDto()
                            {
                                // The run returned by the update is sent as is, so the client
                                // receives the stored comment without a second query.
                                Data = dbWorkflowRun
                            }
                        },
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                    }
                };
                // Successful updates always return 200 with a single item.
                return (payload, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Each catch block logs its own action name, so log entries can be told apart even
                // though the response format is shared.
                _logger.LogError(ex, "Encountered error while executing UpdateWorkflowRunDetails Action on {resourceName}", resourceName);

                return Response_InternalServerError("500", "Error to update Workflow Run Details", $"Encountered error while executing {nameof(UpdateWorkflowRunDetails)} Action on {resourceName}. Please review the diagnostics file for additional information", uri);
            }
        }
    }
}
