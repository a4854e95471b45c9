/*
 * Builds two API responses for a monitoring agent that watches Azure Logic Apps workflows. The
 * first looks up a configured subscription and reads its details from Azure through the management
 * API. It then reads stored run statistics from the agent database and groups them into resource
 * groups and workflows. It marks the top workflow in each group for several measures and returns a
 * view model with the "SubscriptionStatistics" template. The second loads one workflow's threshold
 * settings and returns them with the "WorkflowEdit" template and an ETag.
 */
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models.Data;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        /// <summary>
        /// Returns 200 with one statistics item when a subscription matches. An
        /// ApiResponseException maps to 404 only when it carries a response with an exception and a
        /// NotFound status. Every other failure maps to 500.
        /// </summary>
        protected ApiCollection SubscriptionStatistics(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The match is an ordinal, case-sensitive compare of applicationName against each
                // configured subscription Name. If names repeat, the first entry wins.
                var subscription = _settings.Subscriptions.FirstOrDefault(s => s.Name == applicationName);
                if (subscription != null)
                {
                    // The connection uses the subscription's own tenant and client credentials
                    // plus its configured management endpoint and authority host. Each configured
                    // subscription can therefore point at a different Azure cloud.
                    var subscriptionsManager = new SubscriptionsManager(new AzureApiConnection(subscription.TenantId, subscription.ClientId, subscription.ClientSecret) { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost });

                    var azureSubscription = subscriptionsManager.GetSubscription(subscription.AzureId);
                    var resourceGroups = subscriptionsManager.GetResourceGroups(subscription.AzureId);

                    var dataAccess = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString);
                    // Guid.Parse throws FormatException when AzureId is not a GUID. The general
                    // catch below turns that into a 500.
                    var sub = dataAccess.SelectByUniqueKey(Guid.Parse(subscription.AzureId));
                    // Statistics are keyed by the database's own SubscriptionId, not by the Azure
                    // GUID used to find the row.
                    var statistics = dataAccess.SelectStatistics(sub.SubscriptionId);

                    var model = new SubscriptionStatisticsViewModel
                    {
                        SubscriptionName = azureSubscription.DisplayName,
                        DisplayName = azureSubscription.DisplayName,
                        LinkToAzurePortal = $@"https://portal.azure.com/#resource/subscriptions/{azureSubscription.SubscriptionId}/",
                        TenantId = azureSubscription.TenantId,
                        SubscriptionId = azureSubscription.SubscriptionId,
                        State = azureSubscription.State,
                        AuthorizationSource = azureSubscription.AuthorizationSource,
                        SubscriptionPolicies = new SubscriptionPoliciesViewModel()
                        {
                            LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
                            QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
                            SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
                        }
                    };

                    // Groups come only from statistics rows, so a resource group with no recorded
                    // runs does not appear in the model.
                    foreach (var rg in statistics.GroupBy(a => a.ResourceGroupName))
                    {
                        var group = new ResourceGroupsInSubscriptionStatisticsViewModel
                        {
                            Name = rg.Key,
                            LinkToAzure = ""
                        };

                        model.ResourceGroups.Add(group);

                        // One statistics row exists per workflow and status, so each group here
                        // gathers all status rows of one workflow.
                        foreach (var workflow in rg.GroupBy(a => a.ShortName))
                        {
                            // Statistics hold one row per workflow and status, so this averages
                            // the per-row averages weighted by run count and truncates toward
                            // zero: rows of 100 ms over 1 run and 251 ms over 1 run give 175.5,
                            // stored as 175. Average cannot throw here because a GroupBy group is
                            // never empty.
                            var totalExecutions = workflow.Sum(w => (double)w.ExecutionCount);
                            // If every row has a zero ExecutionCount, the weighted form would
                            // divide by zero. The code then takes the plain mean of the rows'
                            // AvgDuration values instead.
                            var averageDuration = totalExecutions > 0 ? (int)(workflow.Sum(w => w.AvgDuration * w.ExecutionCount) / totalExecutions) : (int)workflow.Select(w => w.AvgDuration).Average();

                            // AzureId comes from the group's first row, so all rows of one
                            // ShortName are assumed to share it.
                            group.Workflows.Add(new WorkflowStatisticsRowViewModel
                            {
                                AzureId = workflow.First().AzureId,
                                Name = workflow.Key,
                                MaxInvocationCount = workflow.Max(w => w.MaxInvocationCount),
                                TotalInvocationCount = workflow.Sum(w => w.TotalInvocationCount),
                                ExecutionCount = workflow.FirstOrDefault(w => w.StatusCode == (int)Models.Database.WorkflowRunStatus.Succeeded)?.ExecutionCount ?? 0,
                                FailedExecutionCount = workflow.Where(w => w.StatusCode != (int)Models.Database.WorkflowRunStatus.Succeeded).Sum(w => w.ExecutionCount),
                                MaxDurationMilliseconds = workflow.Max(w => w.MaxDuration),
                                MinDurationMilliseconds = workflow.Min(w => w.MinDuration),
                                AvgDuration = TryToReadableString($"{averageDuration}"),
                                FirstRun = workflow.Min(w => w.FirstRun).ToFormattedDateTime(_settings.CultureInfo, false),
                                FirstRunDateTime = workflow.Min(w => w.FirstRun),
                                LastRun = workflow.Max(w => w.LastRun).ToFormattedDateTime(_settings.CultureInfo, false),
                                LastRunDateTime = workflow.Max(w => w.LastRun)
                            });
                        }

                        // The guard keeps the FirstOrDefault calls below from returning null. LINQ
                        // ordering is stable, so on a tie the workflow added first to the group
                        // gets the flag.
                        if (group.WorkflowCount > 0)
                        {
                            group.Workflows.OrderByDescending(x => x.MaxInvocationCount).FirstOrDefault().IsMaxInvocationCount = true;
                            group.Workflows.OrderByDescending(x => x.TotalInvocationCount).FirstOrDefault().IsMaxTotalInvocationCount = true;
                            group.Workflows.OrderByDescending(x => x.FailedExecutionCount).FirstOrDefault().IsHighestFailedExecutionCount = true;
                            group.Workflows.OrderBy(x => x.FirstRunDateTime).FirstOrDefault().IsOldestFirstRun = true;
                            group.Workflows.OrderByDescending(x => x.LastRunDateTime).FirstOrDefault().IsNewestLastRun = true;
                            // Zero durations are left out, so a workflow without timing data is
                            // never marked slowest or fastest. If all durations are zero, neither
                            // flag is set.
                            var slowest = group.Workflows.Where(x => x.MaxDurationMilliseconds > 0).OrderByDescending(x => x.MaxDurationMilliseconds).FirstOrDefault();
                            if (slowest != null)
                            {
                                slowest.IsSlowest = true;
                            }
                            var fastest = group.Workflows.Where(x => x.MinDurationMilliseconds > 0).OrderBy(x => x.MinDurationMilliseconds).FirstOrDefault();
                            if (fastest != null)
                            {
                                fastest.IsFastest = true;
                            }
                            group.Workflows.OrderByDescending(x => x.ExecutionCount).FirstOrDefault().IsHighestExecutionCount = true;

                            // Sorting by name happens after flagging. The flags live on the row
                            // objects, so they survive the reorder. string.CompareTo uses the
                            // current culture.
                            group.Workflows.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }

                    if (model.ResourceGroups.Count > 1)
                    {
                        // Resource groups are likewise ordered by name with culture-sensitive
                        // comparison.
                        model.ResourceGroups.Sort((a, b) => a.Name.CompareTo(b.Name));
                    }

                    // The model becomes the single item of the collection, and the named template
                    // tells the client how to render it.
                    var collection = CreateCollection_SingleOk(model);
                    collection.Template = GetTemplate("SubscriptionStatistics");

                    return Response_Ok(collection);
                }

                throw new Exception("TODO");
            }
            catch (ApiResponseException rex)
            {
                // The log entry is written before the response type is chosen, so both the 404 and
                // 500 paths are recorded.
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", rex);

                if (rex.Response != null && rex.Response.Exception != null && rex.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return Response_NotFound(rex.Response.StatusCode.ToString(), "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}, Exception Message: {rex.Response.Exception.Message}\r\nPlease review the diagnostics file for additional information");
                }

                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
            catch (Exception ex)
            {
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", ex);

                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
        }

        /// <summary>
        /// Edit
        /// </summary>
        private ApiCollection EditWorkflow(string resourceName, string categoryName, string applicationName)
        {
            // The three names are passed by ref, so the values used below are the ones this call
            // leaves in them. A non-null result is a ready error response and stops the method.
            var errorResponse = PrepareWorkflowForAnyAction(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscription, out DbSubscription dbSubscription, out DbResourceGroup dbResourceGroup, out DbWorkflow dbWorkflow);

            if (errorResponse != null)
            {
                return errorResponse;
            }

            var collection = new Collection()
            {
                Items = new List<Item>()
            };

            bool hasItmProSale = false;
            string clearedTime = null;

            // Get possible overrides for workflow settings
            var workflowThresholdSettings = GetWorkflowThresholdSetting(subscription.Workflows, resourceName, dbResourceGroup.Name, dbWorkflow.WebSiteName);

            // This is true only when no entry in SpecificWorkflowSettings matches this workflow on
            // short name, resource group and website together.
            hasItmProSale = !subscription.Workflows.SpecificWorkflowSettings.Exists(wf => (wf.ShortName.Compare(resourceName, true) && wf.ResourceGroupName.Compare(dbResourceGroup.Name, true) && wf.WebSite.Compare(dbWorkflow.WebSiteName, true)));
            // A workflow that has never been cleared gets an empty string rather than a formatted
            // date.
            clearedTime = dbWorkflow.ClearTime.HasValue ? dbWorkflow.ClearTime.Value.ToFormattedDateTime(_settings.CultureInfo, false) : "";

            // The item data is an anonymous object that the "WorkflowEdit" template binds to.
            // Renaming any property changes what the client receives.
            collection.Items.Add(new Item()
            {
                Data = new
                {
                    HasItemProSale = hasItmProSale,
                    Workflow = new
                    {
                        ShortName = resourceName,
                        LinkToDetails = dbWorkflow.LinkToDetails,
                        Description = workflowThresholdSettings.Description,
                        ClearTime = clearedTime,
                        UseGlobalThresholds = workflowThresholdSettings.UseGlobalThresholds ? "checked" : ""
                    },
                    Thresholds = new WorkflowThresholds
                    {
                        MaxExecutionCountWarning = workflowThresholdSettings.MaxExecutionCountWarning,
                        MaxExecutionCountError = workflowThresholdSettings.MaxExecutionCountError,
                        MinExecutionCountWarning = workflowThresholdSettings.MinExecutionCountWarning,
                        MinExecutionCountError = workflowThresholdSettings.MinExecutionCountError,
                        DurationError = workflowThresholdSettings.DurationError,
                        DurationWarning = workflowThresholdSettings.DurationWarning,
                        MaxInvocationCountError = workflowThresholdSettings.MaxInvocationCountError,
                        MaxInvocationCountWarning = workflowThresholdSettings.MaxInvocationCountWarning,
                    },
                    LookbackIntervals = GetLookBackIntervals(workflowThresholdSettings.LookbackTimeSpan),
                    Parent = new
                    {
                        ShortName = dbSubscription.DisplayName,
                        WebSiteName = dbWorkflow.WebSiteName,
                        ResourceGroupName = dbResourceGroup.Name,
                        Description = subscription.Workflows.Description
                    }
                }
            });

            collection.Template = GetTemplate("WorkflowEdit");

            // Unlike the statistics response, this one is returned with an ETag.
            return Response_Ok_WithEtag(collection);
        }
    }
}
