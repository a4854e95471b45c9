/*
 * Answers four actions for one Azure resource group and returns each result as a pair of an
 * ApiCollectionDto and an HTTP status code. Details and Statistics resolve the group through the
 * base helper CommonActionsResourceGroup, load the matching subscription and resource group rows
 * from the database, read timestamps and locations from Azure, and wrap a view model in a
 * collection with a named template. Save and Inactivate change the settings object held in
 * _settings and write it back with SaveSettingsFile, and Inactivate first clears the Active flag
 * on the database row. GetWorkflowsChangedList builds the per-workflow rows shown by Details.
 * Every public action catches exceptions, logs them and returns a 500 response instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

using Gallerel.Libraries.Common.Generic;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions
{
    /// <summary>
    /// Action strategy for resource groups; it overrides the Details, Statistics, Save and
    /// Inactivate hooks of ActionStrategyBase and relies on the base for settings, data access,
    /// Azure calls, templates and the standard error responses.
    /// </summary>
    public class ResourceGroupsActions : Strategy.ActionStrategyBase
    {
     
        /// <summary>
        /// Used only by Details, to read the web sites of a resource group and detect stopped ones.
        /// </summary>
        private readonly IWebSitesDataAccess _webSitesDataAccess;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResourceGroupsActions(Microsoft.Extensions.Options.IOptionsSnapshot<Models.Settings.SettingsModel> settings
            , Core.Services.IViewRenderService viewRenderService
            , AzureApiService azureApiService
            , ISubscriptionsDataAccess subscriptionsDataAccess
            , IResourceGroupsDataAccess resourceGroupsDataAccess
            , IWorkflowsDataAccess workflowsDataAccess
            , IWorkflowRunsDataAccess workflowRunsDataAccess
            , Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment
            , IWebSitesDataAccess webSitesDataAccess, ISettingsProtectionService<Models.Settings.SettingsModel> settingsProtectionService, ILogger<ResourceGroupsActions> logger)
            : base(settings, viewRenderService, azureApiService, subscriptionsDataAccess, resourceGroupsDataAccess, workflowsDataAccess, workflowRunsDataAccess, webHostEnvironment,settingsProtectionService, logger)
        {
       
            // Every dependency except the web sites data access is handed to the base class, which
            // exposes them as the protected fields used below.
            _webSitesDataAccess = webSitesDataAccess;
        }

        /// <summary>
        /// Builds the detail page for one resource group: database rows, Azure created and changed
        /// times, configured settings, the location display name, per-workflow rows and stopped web
        /// site detection, sorted and wrapped with the "ResourceGroupDetails" template.
        /// </summary>
        public override async Task<(ApiCollectionDto, HttpStatusCode)> Details(string resourceName, string categoryName, string applicationName, Uri uri)
        {
            // The outer try turns any exception thrown below, including the ThrowIfNull for
            // missing settings, into a logged 500 response.
            try
            {
                (ApiCollectionDto? apiCollectionDto, HttpStatusCode? httpStatusCode) = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings subscriptionSettings, out _, out var resourceGroupName);

                // The base helper signals an early answer, such as a not-found, by returning both
                // a DTO and a status; only when both are present is that response passed straight
                // through.
                if (apiCollectionDto is not null && httpStatusCode.HasValue)
                {
                    return (apiCollectionDto, httpStatusCode.Value);
                }

                // The database subscription is looked up by the Azure id taken from the configured
                // subscription settings.
                var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);

                if (dbSubscription is null)
                {
                    // A missing database subscription ends the request with a 404 whose message
                    // names the lookup method and the Azure id.
                    return Response_NotFound("404", "Not Found (DBSUB)", $"Response from Db is null. {nameof(_subscriptionsDataAccess.SelectByUniqueKeyAsync)}, AzureId: {subscriptionSettings.GetAzureId}", uri);
                }

                // The resource group key is the pair of the database subscription id and the
                // resource group name from the helper.
                var dbResourceGroup = await _resourceGroupsDataAccess.SelectByUniqueKeyAsync(dbSubscription.SubscriptionId, resourceGroupName);

                if (dbResourceGroup is null)
                {
                    return Response_NotFound("404", "Not Found (DBRG)", "Response from Db is null. The provided information does not match any of the Resource Groups for the Azure subscription specified,SubscriptionId: {SubscriptionId, ResourceGroup: } ", uri);
                }

                // These defaults stay visible whenever Azure returns no resource group object.
                string createdTimeFormatted = "N/A";
                string changedTimeFormatted = "N/A";

                // Find ResourceGroup
                try
                {
                    // Azure is asked for the live resource group to get its created and changed
                    // timestamps, which the database rows here do not supply.
                    var resourceGroupAzure = await _azureApiService.GetResourceGroupByNameFromAzure(subscriptionSettings, resourceGroupName);

                    if (resourceGroupAzure is not null)
                    {
                        // Both timestamps are converted to the server's local time before being
                        // formatted with the configured culture.
                        createdTimeFormatted = resourceGroupAzure.CreatedTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                        changedTimeFormatted = resourceGroupAzure.ChangedTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike Statistics, which answers 404 for this failure, Details treats any
                    // error from the Azure lookup as a 500.
                    _logger.LogError(ex, "There is a problem to get details about the Resource Group: {resourceName}", resourceName);

                    return Response_InternalServerError("500", "Internal Server Error", "There is a problem to get details about the Resource Group: " + resourceName, uri);
                }

                // The configured resource group is matched by name ignoring case, so "RG-Prod" in
                // the URL finds "rg-prod" in settings.
                var resourceGroupSettings = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => rg.Name.Compare(resourceGroupName, true));

                // When no settings entry matches, the exception is caught by the outer catch and
                // the caller gets a 500, not a 404.
                ArgumentNullException.ThrowIfNull(resourceGroupSettings, "Failed to find a Resource Group that matches the provided information. SubscriptionName: " + subscriptionSettings.Name + ", ResourceGroupName: " + resourceGroupName);

                var logSettings = subscriptionSettings.Log;

                // The settings view model combines the resource group entry with the
                // subscription-wide log settings.
                var resourceGroupSettingsViewModel = new ResourceGroupSettingsViewModel(resourceGroupSettings, logSettings);

                // Azure location records are fetched so the stored location name can be shown by
                // its display name.
                var locations = await _azureApiService.GetSubscriptionLocationsFromAzure(subscriptionSettings);

                // ResourceGroupLocation falls back to the raw stored location when no Azure
                // location has a matching name; UseGlobalLogging is true only when the entry has
                // UseResourceGroupSettings set to false.
                ResourceGroupViewModelDetails resourceViewModel = new()
                {
                    Name = dbResourceGroup.GetName(),
                    LinkToAzurePortal = dbResourceGroup.LinkToDetails,
                    TenantId = subscriptionSettings.TenantId,
                    SubscriptionId = dbSubscription.AzureId,
                    SubscriptionName = dbSubscription.AzureName,
                    ResourceGroupLocation = locations.FirstOrDefault(l => l.Name.Compare(dbResourceGroup.Location))?.DisplayName ?? dbResourceGroup.Location,
                    CreatedTimeFormatted = createdTimeFormatted,
                    ChangedTimeFormatted = changedTimeFormatted,
                    ShowDisableInConfig = dbResourceGroup.InternalStatus == InternalStatus.ActiveInConfig,
                    Description = resourceGroupSettings.Description,
                    UseGlobalLogging = resourceGroupSettings?.UseResourceGroupSettings == false,
                    ResourceGroupSettings = resourceGroupSettingsViewModel
                };

                // UseGlobalLogging, if "enabledLogging" = false, then we want to hide the flag "EnabledLogging"
                if (subscriptionSettings.Log.Enabled)
                {
                    // Reached only when subscription logging is on; the flag is true only when the
                    // entry explicitly enables logging, otherwise EnableLogging is left unassigned
                    // here.
                    resourceViewModel.EnableLogging = resourceGroupSettings?.EnableLogging == true ? true : false;
                }

                // Adds one row per active workflow of the group; this call throws when the
                // workflow query returns null, which the outer catch turns into a 500.
                resourceViewModel.ChangedViewModel.AddRange(await GetWorkflowsChangedList(subscriptionSettings, dbResourceGroup));

                // HasWebSiteName turns on when at least one row has a non-blank web site name.
                resourceViewModel.HasWebSiteName = resourceViewModel.ChangedViewModel.Any(ws => !string.IsNullOrWhiteSpace(ws.WebSiteName));
                // HasConsumption is derived from rows that carry a formatted Azure created time.
                resourceViewModel.HasConsumption = resourceViewModel.ChangedViewModel.Any(ws => !string.IsNullOrWhiteSpace(ws.Created));

                var dbWebsites = await _webSitesDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId);

                if (dbWebsites is not null)
                {
                    // The State comparison ignores case, so "stopped" and "STOPPED" both count.
                    resourceViewModel.HasStoppedWebSites = dbWebsites.Any(ws => ws.State.Compare("Stopped", true));
                }

                // This sort replaces the changed-time order produced by GetWorkflowsChangedList.
                if (resourceViewModel.ChangedViewModel.Count > 0)
                {
                    if (resourceViewModel.HasWebSiteName)
                    {
                        // When any row has a web site, rows are grouped by web site name and then
                        // ordered by workflow name within each site.
                        resourceViewModel.ChangedViewModel = resourceViewModel.ChangedViewModel.OrderBy(a => a.WebSiteName).ThenBy(b => b.Name).ToList();
                    }
                    else
                    {
                        resourceViewModel.ChangedViewModel = resourceViewModel.ChangedViewModel.OrderBy(a => a.Name).ToList();
                    }
                }

                // The response holds a single item whose data is the whole view model.
                var apiResourceGroupCollectionDto = new ApiCollectionDto()
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto> {
                            new ItemDto{
                                // The rendering template is looked up by name, and Version is the
                                // file version of the assembly that defines the runtime type.
                                Data = resourceViewModel,
                            }
                        },
                        Template = GetTemplate("ResourceGroupDetails"),
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
                    }
                };

                return (apiResourceGroupCollectionDto, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Logs the exception with the resource and application names so the 500 response
                // can be traced in the diagnostics file.
                _logger.LogError(ex, "There is a problem to present details for the Resource Group: '" + resourceName + "', Application: " + applicationName);

                return Response_InternalServerError("500", "Exception",
                       $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
            }
        }
      
        /// <summary>
        /// Builds per-workflow run statistics for one resource group, flags the top workflows for
        /// several measures, appends workflows with no statistics, and wraps the result with the
        /// "ResourceGroupStatistics" template.
        /// </summary>
        public override async Task<(ApiCollectionDto, HttpStatusCode)> Statistics(string resourceName, string categoryName, string applicationName, Uri uri)
        {
            try
            {
                (ApiCollectionDto? feedDto, HttpStatusCode? httpStatusCode) = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings? subscriptionSettings, out _, out var resourceGroupName);

                // Same early-return contract as in Details: both parts from the helper means that
                // response is final.
                if (feedDto is not null && httpStatusCode.HasValue)
                {
                    return (feedDto, httpStatusCode.Value);
                }

                var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);

                if (dbSubscription is null)
                {
                    // Unlike Details, these not-found messages leave out the Azure id and the
                    // resource group name.
                    return Response_NotFound("404", "Not Found (DBSUB)", "The provided information does not match any of the Subscriptions in the database", uri);
                }

                var dbResourceGroup = await _resourceGroupsDataAccess.SelectByUniqueKeyAsync(dbSubscription.SubscriptionId, resourceGroupName);

                if (dbResourceGroup is null)
                {
                    return Response_NotFound("404", "Not Found (DBRG)", "The provided information does not match any of the Resource Groups for the Azure subscription specified", uri);
                }

                string createdTimeFormatted = "N/A";
                string changedTimeFormatted = "N/A";

                // Find ResourceGroup
                try
                {
                    // Only the Azure timestamps are taken from this call; a null result keeps both
                    // values at "N/A".
                    var resourceGroupAzure = await _azureApiService.GetResourceGroupByNameFromAzure(subscriptionSettings, resourceGroupName);

                    if (resourceGroupAzure is not null)
                    {
                        createdTimeFormatted = resourceGroupAzure.CreatedTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                        changedTimeFormatted = resourceGroupAzure.ChangedTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "There is a problem to get details about the Resource Group: " + resourceName);

                    // A failing Azure lookup is reported as 404 here, on the basis that the group
                    // may not exist in Azure.
                    return Response_NotFound("404", "Not Found (AZURE-RG)", "The provided information does not match any of the Resource Groups for the Azure subscription specified", uri);
                }

                // The description stays null when the resource group has no settings entry;
                // Statistics, unlike Details, keeps going without one.
                string? description = null;

                // Like Details, this lookup matches resourceGroupName ignoring case.
                var resourceGroupSettings = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => rg.Name.Compare(resourceGroupName, true));

                if (resourceGroupSettings is not null)
                {
                    description = resourceGroupSettings.Description;
                }

                // Location display names come from Azure in the same way as in Details.
                var locations = await _azureApiService.GetSubscriptionLocationsFromAzure(subscriptionSettings);

                // UseGlobalLogging evaluates to false when no settings entry exists, because a
                // null compared with false is false.
                var resourceGroupStatisticsViewModel = new ResourceGroupStatisticsViewModel()
                {
                    Name = dbResourceGroup.GetName(),
                    LinkToAzurePortal = dbResourceGroup.LinkToDetails,
                    TenantId = subscriptionSettings.TenantId,
                    SubscriptionId = dbSubscription.AzureId,
                    SubscriptionName = dbSubscription.AzureName,
                    ResourceGroupLocation = locations.FirstOrDefault(l => l.Name.Compare(dbResourceGroup.Location))?.DisplayName ?? dbResourceGroup.Location,
                    CreatedTimeFormatted = createdTimeFormatted,
                    ChangedTimeFormatted = changedTimeFormatted,
                    ShowDisableInConfig = dbResourceGroup.InternalStatus == InternalStatus.ActiveInConfig,
                    Description = description,
                    UseGlobalLogging = resourceGroupSettings?.UseResourceGroupSettings == false
                };

                // UseGlobalLogging, if "enabledLogging" = false, then we want to hide the flag "EnabledLogging"
                if (subscriptionSettings.Log.Enabled)
                {
                    // As in Details, EnableLogging is set only while subscription logging is on.
                    resourceGroupStatisticsViewModel.EnableLogging = resourceGroupSettings?.EnableLogging == true ? true : false;
                }

                // The statistics query returns several rows per workflow, one for each run status,
                // each with counts, durations and first and last run times.
                var workflowsWithStatistics = await _resourceGroupsDataAccess.SelectStatisticsAsync(dbSubscription.SubscriptionId, dbResourceGroup.ResourceGroupId);

                // Grouping by ShortName merges the status rows of one workflow; a group always
                // holds at least one row, so First, Min and Max below cannot fail on an empty
                // sequence.
                foreach (var wf in workflowsWithStatistics.GroupBy(a => a.ShortName))
                {
                    // The per-status AvgDuration values are weighted by their run counts; for rows
                    // averaging 1000 ms over 1 run and 3000 ms over 3 runs the result is 2500. The
                    // cast truncates toward zero, so 1999.9 becomes 1999.
                    var totalExecutions = wf.Sum(w => (double)w.ExecutionCount);
                    // When every row has an execution count of zero, the plain mean of AvgDuration
                    // is used instead, which avoids dividing by zero.
                    int executionCount = totalExecutions > 0 ? (int)(wf.Sum(w => w.AvgDuration * w.ExecutionCount) / totalExecutions) : (int)wf.Select(w => w.AvgDuration).Average();

                    // Every group overwrites this single property, so the value left after the
                    // loop is the web site name of the last group processed.
                    resourceGroupStatisticsViewModel.WebSiteName = wf.First()?.WebSiteName;
                    // Per-workflow thresholds are matched on ShortName ignoring case, and only
                    // ShortName is compared here.
                    ExecutionAndDurationSettings? specificWorkflowSettings = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(w => w.ShortName.Compare(wf.Key, true));

                    // Without a specific entry the subscription-wide workflow settings supply the
                    // thresholds, as they also serve as ExecutionAndDurationSettings.
                    specificWorkflowSettings ??= subscriptionSettings.Workflows;

                    // Status code 7 is the success row: ExecutionCount is its count, or 0 without
                    // such a row, and FailedExecutionCount sums the counts of all other statuses,
                    // so rows of 5 successes and 2 failures give 5 and 2.
                    resourceGroupStatisticsViewModel.Workflows.Add(new Models.ViewModels.WorkflowStatisticsRowViewModel
                    {
                        AzureId = wf.First().AzureId,
                        Name = wf.Key,
                        ExecutionCount = wf.FirstOrDefault(w => w.StatusCode == 7 /* Success*/)?.ExecutionCount == null ? 0 : wf.FirstOrDefault(w => w.StatusCode == 7 /* Success*/)!.ExecutionCount,
                        MaxInvocationCount = wf.Max(w => w.MaxInvocationCount),
                        TotalInvocationCount = wf.Sum(w => w.TotalInvocationCount),
                        FailedExecutionCount = wf.Where(w => w.StatusCode != 7 /* Success*/).Sum(w => w.ExecutionCount),
                        MaxDurationMilliseconds = wf.Max(w => w.MaxDuration),
                        MinDurationMilliseconds = wf.Min(w => w.MinDuration),
                        AvgDuration = $"{executionCount}".TryToReadableString(),
                        FirstRun = wf.Min(w => w.FirstRun).ToFormattedDateTime(_settings.CultureInfo),
                        FirstRunDateTime = wf.Min(w => w.FirstRun),
                        LastRun = wf.Max(w => w.LastRun).ToFormattedDateTime(_settings.CultureInfo),
                        LastRunDateTime = wf.Max(w => w.LastRun),
                        LookbackTimeSpan = specificWorkflowSettings.LookbackTimeSpan,
                        DurationError = specificWorkflowSettings.DurationError,
                        DurationWarning = specificWorkflowSettings.DurationWarning,
                        MaxExecutionCountError = specificWorkflowSettings.MaxExecutionCountError,
                        MaxExecutionCountWarning = specificWorkflowSettings.MaxExecutionCountWarning,
                        MinExecutionCountError = specificWorkflowSettings.MinExecutionCountError,
                        MinExecutionCountWarning = specificWorkflowSettings.MinExecutionCountWarning,
                        MaxInvocationCountError = specificWorkflowSettings.MaxInvocationCountError,
                        MaxInvocationCountWarning = specificWorkflowSettings.MaxInvocationCountWarning
                    });
                }

                // Each marker below picks one row for its measure; MaxBy and MinBy return the
                // first row on a tie, so only one workflow gets each flag.
                if (resourceGroupStatisticsViewModel.WorkflowCount > 0)
                {
                    // Max InvocationCount
                    var maxInvocationCountWorkflow = resourceGroupStatisticsViewModel.Workflows.MaxBy(x => x.MaxInvocationCount);
                    // Always true here, since the enclosing check ensures the list is not empty.
                    if (maxInvocationCountWorkflow is not null)
                    {
                        maxInvocationCountWorkflow.IsMaxInvocationCount = true;
                    }

                    // Update the TotalInvocationCount for the correct Workflow with the isMax
                    var maxTotalInvocationCountWorkflow = resourceGroupStatisticsViewModel.Workflows.MaxBy(x => x.TotalInvocationCount);
                    if (maxTotalInvocationCountWorkflow is not null)
                    {
                        maxTotalInvocationCountWorkflow.IsMaxTotalInvocationCount = true;
                    }

                    // Update the HighestFailedExecutionCount for the correct Workflow with the isMax
                    var highestFailedExecutionCountWorkflow = resourceGroupStatisticsViewModel.Workflows.MaxBy(x => x.FailedExecutionCount);
                    if (highestFailedExecutionCountWorkflow is not null)
                    {
                        highestFailedExecutionCountWorkflow.IsHighestFailedExecutionCount = true;
                    }

                    // Update the OldestFirstRun for the correct Workflow with the isMax
                    var oldestFirstRunWorkflow = resourceGroupStatisticsViewModel.Workflows.MinBy(x => x.FirstRunDateTime);
                    // The oldest first run is the smallest FirstRunDateTime, hence MinBy instead
                    // of MaxBy.
                    if (oldestFirstRunWorkflow is not null)
                    {
                        oldestFirstRunWorkflow.IsOldestFirstRun = true;
                    }

                    // Update the NewestLastRun for the correct Workflow with the isMax
                    var newestLastRunWorkflow = resourceGroupStatisticsViewModel.Workflows.MaxBy(x => x.LastRunDateTime);
                    if (newestLastRunWorkflow is not null)
                    {
                        newestLastRunWorkflow.IsNewestLastRun = true;
                    }

                    // Update the Slowest for the correct Workflow with the isMax
                    var slowestWorkflow = resourceGroupStatisticsViewModel.Workflows.Where(x => x.MaxDurationMilliseconds > 0).MaxBy(x => x.MaxDurationMilliseconds);
                    // Only rows with a positive maximum duration were considered, so workflows
                    // without recorded durations cannot be marked slowest.
                    if (slowestWorkflow is not null)
                    {
                        slowestWorkflow.IsSlowest = true;
                    }

                    // Update the Fastest for the correct Workflow
                    var fastestWorkflow = resourceGroupStatisticsViewModel.Workflows.Where(x => x.MinDurationMilliseconds > 0).MinBy(x => x.MinDurationMilliseconds);
                    // Zero minimum durations were excluded, so durations of 0, 120 and 80 ms mark
                    // the 80 ms workflow as fastest.
                    if (fastestWorkflow is not null)
                    {
                        fastestWorkflow.IsFastest = true;
                    }

                    // Update the ExecutionCount for the correct Workflow with the isMax
                    var highestExecutionCountWorkflow = resourceGroupStatisticsViewModel.Workflows.MaxBy(x => x.ExecutionCount);
                    if (highestExecutionCountWorkflow is not null)
                    {
                        highestExecutionCountWorkflow.IsHighestExecutionCount = true;
                    }

                    // The return value of GetType is discarded; only the read of each row's Icon
                    // property matters here.
                    resourceGroupStatisticsViewModel.Workflows.ForEach(a => { a.Icon.GetType(); }); // Set Icon-emojis...
                    // The sort runs before the workflows without statistics are appended below, so
                    // those rows end up after the sorted ones in database order.
                    resourceGroupStatisticsViewModel.Workflows.Sort((a, b) => a.Name.CompareTo(b.Name)); // Order by Ascending Name
                }

                // The database list of workflows in the group is compared with the statistics rows
                // to find workflows that have not run.
                var dbWorkflows = await _workflowsDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId);

                // workflowsWithStatistics holds one row per status, so the All check below decides
                // which workflows have no statistics.
                if (dbWorkflows is not null)
                {
                    // Add Workflows that have no statistics
                    var notIncludedWorkflows = dbWorkflows.Where(w => workflowsWithStatistics.All(fs => fs.ShortName != w.ShortName));

                    // A workflow counts as missing when no statistics row of any status shares its
                    // ShortName.
                    foreach (var workflow in notIncludedWorkflows) // Create a new WorkflowStatisticsRowViewModel for each
                    {
                        // Rows without statistics show "N/A" run times and take their thresholds
                        // from the subscription-wide settings, never from a specific workflow
                        // entry.
                        WorkflowStatisticsRowViewModel workflowToAdd = new()
                        {
                            Name = workflow.ShortName,
                            FirstRun = "N/A",
                            LastRun = "N/A",
                            LookbackTimeSpan = subscriptionSettings.Workflows.LookbackTimeSpan,
                            MaxExecutionCountError = subscriptionSettings.Workflows.MaxExecutionCountError,
                            MaxExecutionCountWarning = subscriptionSettings.Workflows.MaxExecutionCountWarning,
                            DurationError = subscriptionSettings.Workflows.DurationError,
                            DurationWarning = subscriptionSettings.Workflows.DurationWarning,
                            MaxInvocationCountError = subscriptionSettings.Workflows.MaxInvocationCountError,
                            MaxInvocationCountWarning = subscriptionSettings.Workflows.MaxInvocationCountWarning,
                            MinExecutionCountError = subscriptionSettings.Workflows.MinExecutionCountError,
                            MinExecutionCountWarning = subscriptionSettings.Workflows.MinExecutionCountWarning
                        };

                        resourceGroupStatisticsViewModel.Workflows.Add(workflowToAdd);
                    }
                }
                
                // The statistics view model, including the appended rows, is returned as the
                // single item of the collection.
                var apiResourceGroupCollectionDto = new ApiCollectionDto()
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto> {
                            new ItemDto{
                                Data = resourceGroupStatisticsViewModel,
                            }
                        },
                        Template = GetTemplate("ResourceGroupStatistics"),
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
                    },
                };

                return (apiResourceGroupCollectionDto, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Logs the failure; the message text returned to the caller mentions details, not
                // statistics.
                _logger.LogError(ex, "There is a problem to present statistics for the Resource Group: '" + resourceName + "', Application: " + applicationName);

                return Response_InternalServerError("500", "Exception", 
                    $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
            }
        }

        /// <summary>
        /// Updates the configured description of one resource group from a JSON body and writes the
        /// settings file; only Description is taken from the body.
        /// </summary>
        public override async Task<(ApiCollectionDto, HttpStatusCode)> Save(string resourceName, string categoryName, string applicationName, string data, Uri uri)
        {
            try
            {
                // The subscription is chosen by an exact, case-sensitive match of its Name against
                // the application name, without the base helper used by the other actions.
                var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name == applicationName);

                if (subscriptionSettings is null)
                {
                    return Response_NotFound("404", "Not found", "Failed to match the Subscription from the Application Name: '" + applicationName + "'", uri);
                }

                // The resource group name also has to match exactly, so "rg1" does not find a
                // configured "RG1" here.
                var resourceGroup = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => rg.Name == resourceName);

                if (resourceGroup is null)
                {
                    return Response_NotFound("404", "Not found", "Failed to match the Resource Group from the Resource Name: '" + resourceName + "'", uri);
                }

                // Malformed JSON throws here and a JSON body of null yields null; both end in the
                // catch block as a 500.
                var resourceGroupData = JsonSerializer.Deserialize<ResourceGroupData>(data);
                
                ArgumentNullException.ThrowIfNull(resourceGroupData, nameof(resourceGroupData));
                
                // The description is written into the settings object that SaveSettingsFile
                // persists next.
                resourceGroup.Description = resourceGroupData.Description;

                // The whole settings model is written out, not just this resource group.
                await SaveSettingsFile(_settings);

                var apiResourceGroupCollectionDto = new ApiCollectionDto()
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto> {
                            new ItemDto{
                                // Success is reported only as an ExecutedActionMessage with
                                // StatusOk set, and no template is attached.
                                Data = new ExecutedActionMessage{ StatusOk = true },
                            }
                        },
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
                    }
                };

                return (apiResourceGroupCollectionDto, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "There is a problem to save the Resource Group: '" + resourceName + "', Application: " + applicationName);

                return Response_InternalServerError("500", "Exception",
                    $"There is a problem to save the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
            }
        }

        /// <summary>
        /// Deactivates a resource group in two places: it clears the Active flag on the database
        /// row and disables the matching entry in the settings file.
        /// </summary>
        public override async Task<(ApiCollectionDto, HttpStatusCode)> Inactivate(string resourceName, string categoryName, string applicationName, Uri uri)
        {
            try
            {
                (ApiCollectionDto? apiCollectionDto, HttpStatusCode? httpStatusCode) = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, uri, out SubscriptionSettings subscriptionSettings, out _, out var resourceGroupName);

                if (apiCollectionDto is not null && httpStatusCode.HasValue)
                {
                    return (apiCollectionDto, httpStatusCode.Value);
                }

                var dbSubscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);

                if (dbSubscription is null)
                {
                    return Response_NotFound("404", "Not Found (DB-SUB)", "Failed to match the Subscription from the Application Name: '" + applicationName + "'", uri);
                }

                var dbResourceGroup = await _resourceGroupsDataAccess.SelectByUniqueKeyAsync(dbSubscription.SubscriptionId, resourceGroupName);

                if (dbResourceGroup is null)
                {
                    return Response_NotFound("404", "Not Found (DB-RG)", "The provided information does not match any of the Resource Groups for the Azure subscription specified", uri);
                }

                // Clearing only the Active bit keeps any other flags; a row that has Active and
                // ActiveInConfig set keeps ActiveInConfig.
                dbResourceGroup.InternalStatus &= ~InternalStatus.Active;

                // Inactivate ResourceGroup in SQL
                await _resourceGroupsDataAccess.UpdateAsync(dbResourceGroup);

                // Disable ResourceGroup in appsettings.json
                // Find the right one in config, and inactivate it
                var resourceGroup = subscriptionSettings.ResourceGroups.FirstOrDefault(r => r.Name.Compare(resourceGroupName, true));

                // The database row is updated before this check, so when no settings entry
                // matches, only the database change takes effect and the file is not written.
                if (resourceGroup is not null)
                {
                    // The entry stays in the configuration with Enabled set to false.
                    resourceGroup.Enabled = false;
                    await SaveSettingsFile(_settings);
                }

                var apiResourceGroupCollectionDto = new ApiCollectionDto()
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto> {
                            new ItemDto{
                                // The success text is sent as an ErrorDto rendered through the
                                // "Execute" template, with "Success" as its title.
                                Data = new ErrorDto{ Title = "Success", Message = $"The Resource Group '{dbResourceGroup.Name}' is now inactive in the agent database and no longer exists in the monitoring configuration." },
                            }
                        },
                        Template = GetTemplate("Execute"),
                        Href = uri,
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion,
                    }
                };

                // Reached only after the database update and, when an entry matched, the settings
                // write have both completed.
                return (apiResourceGroupCollectionDto, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "There is a problem to inactivate the Resource Group: '" + resourceName + "', Application: " + applicationName);

                return Response_InternalServerError("500", "Exception",
                    $"There is a problem to inactivate the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        private async Task<List<DateTimeCreatedChangedViewModel>> GetWorkflowsChangedList(SubscriptionSettings subscriptionSettings, DbResourceGroup dbResourceGroup)
        {
            // Builds one display row per active workflow of the given resource group, with Azure
            // times, a monitoring icon, diagnostics status and event hub names.
            List<DateTimeCreatedChangedViewModel> changedViewModel = new();

            // A null result from the data layer is turned into an exception instead of an empty
            // list; callers see it as a failed request.
            var dbWorkflows = await _workflowsDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId)
                ?? throw new ArgumentNullException("dbWorkflows");

            // Rows are produced newest change first, although Details sorts the list again by
            // name.
            dbWorkflows = dbWorkflows.OrderByDescending(w => w.Changed).ToList();

            // HasFlag keeps workflows whose InternalStatus includes the Active bit, whatever other
            // bits are set.
            var dbWorkflowsActive = dbWorkflows.Where(wf => wf.InternalStatus.HasFlag(InternalStatus.Active));

            foreach (DbWorkflow dbWorkflow in dbWorkflowsActive)
            {
                // Each row starts from the pessimistic state: no run-time diagnostics, event hub
                // found, and the global monitoring configuration.
                DateTimeCreatedChangedViewModel entry = new()
                {
                    Name = dbWorkflow.AzureName,
                    LinkToAzurePortal = dbWorkflow.LinkToDetails,
                    Description = "TODO: Not yet implemented",
                    DiagnosticsIcon = "<i class=\"fal fa-fw fa-times-circle text-danger\"></i>",
                    DiagnosticsTitleText = "There are no Diagnostic entries with the Workflow run-time enabled. The Logging of the Workflow run-time to Gallerel is not possible",
                    EventHubNameFound = true,
                    WebSiteName = dbWorkflow.WebSiteName,
                    MonitoringIcon = "<i class=\"fal fa-fw fa-globe text-primary\"> </i>",
                    MonitoringTitle = "This Workflow is using the global Monitoring configuration"
                };

                // Check if a SpecificWorkflowSetting exists for this workflow
                var specificWorkflowSetting = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(wf => wf.ShortName.EqualsTo(dbWorkflow.ShortName) && wf.ResourceGroupName.EqualsTo(dbResourceGroup.Name)
                    && (wf.WebSite.EqualsTo(dbWorkflow.WebSiteName) || (string.IsNullOrEmpty(wf.WebSite) && string.IsNullOrEmpty(dbWorkflow.WebSiteName))));

                // A matching specific setting needs the same ShortName and resource group name,
                // plus either the same web site or an empty web site on both sides, so a workflow
                // with no web site matches an entry with none.
                if (specificWorkflowSetting is not null)
                {
                    entry.MonitoringIcon = "<i class=\"fal fa-fw fa-sliders-v text-primary\"> </i>";
                    entry.MonitoringTitle = "This Workflow is using a specific Monitoring configuration";
                }

                // Changed and Created stay unset when Azure did not provide the time, which keeps
                // such rows out of HasConsumption in Details.
                if (dbWorkflow.AzureChangedTime.HasValue)
                {
                    entry.Changed = dbWorkflow.AzureChangedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                }

                if (dbWorkflow.AzureCreatedTime.HasValue)
                {
                    entry.Created = dbWorkflow.AzureCreatedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                }

                try
                {
                    // Diagnostic settings are loaded per workflow and may fail for workflows
                    // removed from Azure; that failure is logged and the row keeps its defaults.
                    var diagnostics = await GetDiagnosticsListAsync(subscriptionSettings, dbResourceGroup, dbWorkflow);

                    // Aggregate throws on an empty sequence, so the names are joined only when at
                    // least one diagnostic exists; hubs "a" and "b" become "a, b".
                    if (diagnostics.Count > 0)
                    {
                        entry.EventHubNames = diagnostics.Select(d => d.EventHubName).Aggregate((current, next) => current + ", " + next);
                    }

                    // The success icon appears as soon as one diagnostic setting has the run-time
                    // enabled, and the title reports how many do.
                    if (diagnostics.Any(d => d.WorkflowRuntimeEnabled))
                    {
                        entry.DiagnosticsIcon = "<i class=\"fal fa-fw fa-check-square text-success\"></i>";
                        entry.DiagnosticsTitleText = $"{diagnostics.Count(d => d.WorkflowRuntimeEnabled)} diagnostic settings exist with the workflow run-time enabled";
                    }

                    // A single diagnostic without a found event hub name is enough to mark the row
                    // as not found.
                    if (diagnostics.Count() != diagnostics.Count(d => d.EventHubNameFound))
                    {
                        entry.EventHubNameFound = false;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so one failing workflow does not
                    // stop the rest of the list.
                    _logger.LogError(ex, $"There is a problem to load the diagnostics for workflow: {entry.Name}. It may have been deleted in Azure");
                }
                finally
                {
                    // This suffix is added to whichever title was set, including after a failed
                    // lookup, so the text always mentions the 15-minute cache.
                    entry.DiagnosticsTitleText += ". Information about the diagnostics setting stays in cache for 15 minutes for performance reasons. If you make changes in Azure, either wait a while, or restart the agent to update the cache immediately";

                    // Adding in finally makes every active workflow appear in the list, whether or
                    // not its diagnostics loaded.
                    changedViewModel.Add(entry);
                }
            }

            // The list holds one row per active workflow in changed-time order and may be empty
            // when none are active.
            return changedViewModel;
        }
    }
}
