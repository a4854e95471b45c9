/*
 * Builds the statistics view for one Azure resource group and returns it as an API collection
 * response. The resource group's row is found in the monitor database. Its creation and change
 * times come from the Azure management API through a 15-minute cache. Per-status workflow
 * statistics rows are merged into one row per workflow, with thresholds from the configuration,
 * and the rows holding the extreme values are flagged. Workflows with no statistics rows are then
 * appended with default values. Errors become a 400, 404 or 500 response.
 */
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Abstract;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using LazyCache;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


namespace Gallerel.Agent.AzureLogicApps
{
    /// <inheritdoc cref="IAzureLogicAppsContract"/>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        /// <summary>
        /// Returns an OK collection on success, or an error response built by the shared helper or
        /// the catch blocks below; all failures end up as a response object, not a thrown
        /// exception.
        /// </summary>
        protected ApiCollection ResourceGroupStatistics(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // A non-null result is an error response to hand back unchanged; otherwise the out
                // values (subscription settings and the resource group unique key) drive every
                // lookup that follows.
                var response = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string dbResourceGroupUniqueKey);

                if (response != null)
                    return response;

                // Find subscription in SQL using the AzureId (Guid) from the Settings config file.
                var dbSubscription =
                    new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString)
                        .SelectByUniqueKey(Guid.Parse(subscriptionSettings.AzureId));

                // Try to find Resource Group in Monitor Agent Database using the unique key.
                var resourceGroupsDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
                // The resource group is looked up by the database subscription id plus the unique
                // key from the shared helper; a missing row ends the request with a 400 below.
                var dbResourceGroup = resourceGroupsDataAccess.SelectByUniqueKey(dbSubscription.SubscriptionId, dbResourceGroupUniqueKey);

                if (dbResourceGroup == null)
                    return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Resource Groups for the Azure subscription specified");

                // Get meta-data using Rest Api
                IAzureApiConnection apiConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };
                var sm = new SubscriptionsManager(apiConnection);

                // Policy:
                var waitAndRetryPolicy = Policy
                    .Handle<ApiResponseException>()
                    .WaitAndRetry(new List<TimeSpan>
                    {
                        TimeSpan.FromSeconds(1), //  1st try      
                        TimeSpan.FromSeconds(3), //  2nd        
                        TimeSpan.FromSeconds(6) //  3rd  try    
                    });

                // Both stay "N/A" when the metadata call fails or returns null;
                // locationDisplayName carries the formatted creation time into
                // CreatedTimeFormatted.
                var locationDisplayName = "N/A";
                var changedTimeDisplay = "N/A";

                // Failures here are caught locally, so missing Azure metadata only leaves the two
                // time fields at "N/A" and does not fail the whole response. The cache key
                // combines subscription id and resource group name, and GetOrAdd only calls the
                // API on a miss within the 15-minute absolute expiry.
                try
                {
                    // CreatedTime and ChangedTime
                    var resourceGroupMeta = _cache.GetOrAdd(
                       $"GetResourceGroup-{subscriptionSettings.AzureId}_{resourceName}",
                       () => sm.GetResourceGroup(subscriptionSettings.AzureId, resourceName), DateTimeOffset.UtcNow.AddMinutes(15)); // 15 minutes lifetime

                    if (resourceGroupMeta != null)
                    {
                        // The API times are converted to the server's local time zone before being
                        // formatted with the configured culture.
                        locationDisplayName = DateTimes.ToFormattedDateTime(resourceGroupMeta.CreatedTime.ToLocalTime(), _settings.CultureInfo);
                        changedTimeDisplay = DateTimes.ToFormattedDateTime(resourceGroupMeta.ChangedTime.ToLocalTime(), _settings.CultureInfo);
                    }
                }
                catch (ApiResponseException e)
                {
                    if (e.Response.StatusCode == HttpStatusCode.NotFound)
                        LogError($"({e.Response.StatusCode}): There is a problem to get details about the Resource Group: {resourceName}", e);
                }
                catch (Exception e)
                {
                    LogError($"There is a problem to get details about the Resource Group: {resourceName}", e);
                }

                #region Description

                string description = null;
                ResourceGroupSettings resourceGroupSettings = null;

                if (subscriptionSettings != null)
                {
                    // The match on the configured resource group name is case-sensitive, and the
                    // first matching entry wins; with no match, description and the logging
                    // settings stay unset.
                    resourceGroupSettings = subscriptionSettings.ResourceGroups.FirstOrDefault(x => x.Name.Equals(resourceName));

                    if (resourceGroupSettings != null)
                        description = resourceGroupSettings.Description;

                }



                #endregion

                #region Build view model


                // UseGlobalLogging is true only when a matching resource group entry exists and
                // its UseResourceGroupSettings is false; a null entry yields false because null ==
                // false is false.
                var viewModel = new ResourceGroupStatisticsViewModel
                {
                    Name = dbResourceGroup.GetName(),
                    LinkToAzurePortal = dbResourceGroup.LinkToDetails,
                    TenantId = subscriptionSettings.TenantId,
                    SubscriptionId = dbSubscription.AzureId,
                    SubscriptionName = dbSubscription.AzureName,
                    ResourceGroupLocation = GetLocationDisplayName(subscriptionSettings, dbResourceGroup.Location),
                    CreatedTimeFormatted = locationDisplayName,
                    ChangedTimeFormatted = changedTimeDisplay,
                    ShowDisableInConfig = dbResourceGroup.InternalStatus == InternalStatus.ActiveInConfig,
                    Description = description,
                    UseGlobalLogging = resourceGroupSettings?.UseResourceGroupSettings == false
                };


                // EnableLogging is only assigned when subscription logging is on; otherwise the
                // view model keeps its default.
                if (subscriptionSettings.Log.Enabled)
                {
                    viewModel.EnableLogging = resourceGroupSettings?.EnableLogging ?? false;
                }


                // Each statistics row carries a workflow name and a status code, so one workflow
                // can have several rows. Grouping on the lower-cased name merges them, and also
                // merges names that differ only in case.
                var workflows = resourceGroupsDataAccess.SelectStatistics(dbSubscription.SubscriptionId, dbResourceGroup.ResourceGroupId);

                // Transform dbWorkflowStatistics list to group by Workflow
                var groupedByWorkflow = workflows.GroupBy(x => x.Name.ToLower());

                if (workflows.Count != 0)
                {
                    foreach (var wf in groupedByWorkflow)
                    {
                        // The per-status averages are weighted by their run counts and truncated
                        // to whole milliseconds by the int cast. For example, 1500, 2000 and
                        // 2501 ms over one run each average to 2000.33, which becomes 2000.
                        // A group is never empty, so Average cannot throw here.
                        var totalExecutions = wf.Sum(s => (double)s.ExecutionCount);
                        // When every run count in the group is zero, a plain mean of the
                        // per-status averages is used instead; for example, 1000 and 3000 ms give
                        // 2000.
                        var avg = totalExecutions > 0 ? (int)(wf.Sum(s => s.AvgDuration * s.ExecutionCount) / totalExecutions) : (int)wf.Select(s => s.AvgDuration).Average();


                        // Each group assigns this, so the value from the last group processed is
                        // the one kept.
                        viewModel.WebSiteName = wf.First()?.WebSiteName;

                        // A workflow-specific entry is matched ignoring case against the
                        // lower-cased group key; when there is none, the subscription-wide
                        // workflow settings supply the thresholds.
                        ExecutionAndDurationSettings workflowSettings = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(x => x.Name != null && x.Name.Equals(wf.Key, StringComparison.InvariantCultureIgnoreCase));

                        if (workflowSettings == null)
                            workflowSettings = subscriptionSettings.Workflows;

                        // ExecutionCount is the Succeeded row's count only, and
                        // FailedExecutionCount sums every other status. For example, Succeeded 8,
                        // Failed 2 and Cancelled 1 give 8 and 3. Invocation, duration and run-time
                        // values are taken across all status rows of the workflow.
                        viewModel.Workflows.Add(
                            new WorkflowStatisticsRowViewModel
                            {

                                AzureId = wf.First().AzureId,
                                Name = wf.Key,

                                ExecutionCount = wf.FirstOrDefault(x => x.StatusCode == (int)Models.Database.WorkflowRunStatus.Succeeded)?.ExecutionCount ?? 0,

                                MaxInvocationCount = wf.Max(x => x.MaxInvocationCount),
                                TotalInvocationCount = wf.Sum(x => x.TotalInvocationCount),

                                FailedExecutionCount = wf.Where(x => x.StatusCode != (int)Models.Database.WorkflowRunStatus.Succeeded).Sum(x => x.ExecutionCount),

                                MaxDurationMilliseconds = wf.Max(x => x.MaxDuration),
                                MinDurationMilliseconds = wf.Min(x => x.MinDuration),
                                AvgDuration = TryToReadableString(avg.ToString()),
                                FirstRun = DateTimes.ToFormattedDateTime(wf.Min(x => x.FirstRun), _settings.CultureInfo, false),
                                FirstRunDateTime = wf.Min(x => x.FirstRun),
                                LastRun = DateTimes.ToFormattedDateTime(wf.Max(x => x.LastRun), _settings.CultureInfo, false),
                                LastRunDateTime = wf.Max(x => x.LastRun),

                                LookbackTimeSpan = (Models.Settings.Workflow.LookBackTimeSpanEnum)workflowSettings.LookbackTimeSpan,

                                DurationError = workflowSettings.DurationError,
                                DurationWarning = workflowSettings.DurationWarning,
                                MaxExecutionCountError = workflowSettings.MaxExecutionCountError,
                                MaxExecutionCountWarning = workflowSettings.MaxExecutionCountWarning,
                                MinExecutionCountError = workflowSettings.MinExecutionCountError,
                                MinExecutionCountWarning = workflowSettings.MinExecutionCountWarning,
                                MaxInvocationCountError = workflowSettings.MaxInvocationCountError,
                                MaxInvocationCountWarning = workflowSettings.MaxInvocationCountWarning
                            });
                    }
                }

                #region Meta states

                // Each flag goes to the first row after ordering. LINQ ordering is stable, so on a
                // tie the row added earliest gets the flag and the other tied rows do not.
                if (viewModel.WorkflowCount > 0)
                {
                    // Highest single MaxInvocationCount across the workflows.
                    var maxInvocationCount = viewModel.Workflows.OrderByDescending(x => x.MaxInvocationCount).FirstOrDefault();
                    if (maxInvocationCount != null)
                        maxInvocationCount.IsMaxInvocationCount = true;

                    // Highest TotalInvocationCount, which is the sum over each workflow's status
                    // rows.
                    var maxTotalInvocationCount = viewModel.Workflows.OrderByDescending(x => x.TotalInvocationCount).FirstOrDefault();
                    if (maxTotalInvocationCount != null)
                        maxTotalInvocationCount.IsMaxTotalInvocationCount = true;

                    // Most failed runs, counting all non-succeeded statuses together.
                    var mostFailed = viewModel.Workflows.OrderByDescending(x => x.FailedExecutionCount).FirstOrDefault();
                    if (mostFailed != null)
                        mostFailed.IsHighestFailedExecutionCount = true;

                    // Earliest FirstRunDateTime, using the unformatted value so the comparison
                    // does not depend on the display format.
                    var oldestFirstRun = viewModel.Workflows.OrderBy(x => x.FirstRunDateTime).FirstOrDefault();
                    if (oldestFirstRun != null)
                        oldestFirstRun.IsOldestFirstRun = true;

                    // Latest LastRunDateTime, again compared on the raw value.
                    var newestLastRun = viewModel.Workflows.OrderByDescending(x => x.LastRunDateTime).FirstOrDefault();
                    if (newestLastRun != null)
                        newestLastRun.IsNewestLastRun = true;

                    // Rows with a zero duration are left out of the slowest and fastest ranking.
                    // If every row is zero, neither flag is set.
                    var max = viewModel.Workflows.Where(x => x.MaxDurationMilliseconds > 0)
                                .OrderByDescending(x => x.MaxDurationMilliseconds).FirstOrDefault();
                    // Only the one row with the largest positive MaxDurationMilliseconds is
                    // marked.
                    if (max != null)
                        max.IsSlowest = true;

                    var min = viewModel.Workflows.Where(x => x.MinDurationMilliseconds > 0)
                                .OrderBy(x => x.MinDurationMilliseconds).FirstOrDefault();
                    // Only the one row with the smallest positive MinDurationMilliseconds is
                    // marked.
                    if (min != null)
                        min.IsFastest = true;

                    // Highest ExecutionCount, which here means succeeded runs only.
                    var maxExecution = viewModel.Workflows.OrderByDescending(x => x.ExecutionCount).FirstOrDefault();
                    if (maxExecution != null)
                        maxExecution.IsHighestExecutionCount = true;

                    // Reading Icon sets each row's LogText from its thresholds.
                    viewModel.Workflows.ForEach(x => x.Icon.GetType());

                    // This sort runs after the flags are set, so the flags are not affected by it.
                    viewModel.Workflows.Sort((x, y) => x.Name.CompareTo(y.Name));
                }

                #endregion

                #region Add workflows without execution history into the statistics for the last 7 days.

                // These rows are added after the flags and the name sort, so they appear at the
                // end in database order and never receive a flag.
                var workflowsAll = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByResourceGroupId(dbResourceGroup.ResourceGroupId);

                // The count comparison is a quick check before the per-workflow scan. Statistics
                // rows are counted per status while workflowsAll has one row per workflow, so the
                // counts can differ even when every workflow has history.
                if (workflowsAll != null && workflows.Count != workflowsAll.Count)
                {
                    // ShortName is compared case-sensitively with the statistics row names; a
                    // workflow whose ShortName differs only in case from its statistics name is
                    // therefore added again as a row without history.
                    var lackingHistory = workflowsAll.Where(x => !workflows.Any(a => x.ShortName.Equals(a.Name)));

                    foreach (var item in lackingHistory)
                    {
                        // Rows without history use the subscription-wide thresholds even when a
                        // workflow-specific entry exists. Counts, durations and run times stay at
                        // their defaults, and the run columns show "N/A".
                        var template = new WorkflowStatisticsRowViewModel
                        {
                            Name = item.ShortName,
                            FirstRun = "N/A",
                            LastRun = "N/A",

                            LookbackTimeSpan = (Models.Settings.Workflow.LookBackTimeSpanEnum)subscriptionSettings.Workflows.LookbackTimeSpan,
                            MaxExecutionCountError = subscriptionSettings.Workflows.MaxExecutionCountError,
                            MaxExecutionCountWarning = subscriptionSettings.Workflows.MaxExecutionCountWarning,

                            DurationError = subscriptionSettings.Workflows.DurationError,
                            DurationWarning = subscriptionSettings.Workflows.DurationWarning,
                            MaxInvocationCountError = subscriptionSettings.Workflows.MaxInvocationCountError,
                            MaxInvocationCountWarning = subscriptionSettings.Workflows.MaxInvocationCountWarning,

                            MinExecutionCountError = subscriptionSettings.Workflows.MinExecutionCountError,
                            MinExecutionCountWarning = subscriptionSettings.Workflows.MinExecutionCountWarning,
                        };


                        viewModel.Workflows.Add(template);
                    }

                }
                #endregion End of Add workflows without execution history into the statistics for the last 7 days.

                #endregion

                // Wraps the single view model in a collection, then attaches the
                // "ResourceGroupStatistics" template so the client knows how to render it.
                var collection = CreateCollection_SingleOk(viewModel);

                collection.Template = GetTemplate("ResourceGroupStatistics");

                return Response_Ok(collection);
            }
            catch (ApiResponseException fe)
            {
                // API errors that escape the inner metadata catch land here, for example from the
                // shared helper or the data access calls, and are always logged first.
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", fe);

                // A 404 is returned only when the response is NotFound and carries an inner
                // exception whose message is included; every other API error becomes a 500.
                if (fe.Response != null && fe.Response.Exception != null && fe.Response.StatusCode == HttpStatusCode.NotFound)
                    return Response_NotFound(fe.Response.StatusCode.ToString(), "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}, Exception Message: {fe.Response.Exception.Message}\r\nPlease review the diagnostics file for additional information");

                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
            catch (Exception e)
            {
                // Any other failure, such as a null row or an invalid subscription Guid, is logged
                // and reported as a generic 500 without its message.
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", e);

                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
        }
    }
}
