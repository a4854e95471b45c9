/*
 * Builds the monitoring snapshot returned by GET source, which combines the configured Azure
 * subscriptions with rows loaded from the Agent database. The snapshot is made of applications and
 * resources. An application is a numbered grouping: a subscription, a subscription/resource group
 * pair, or a subscription/resource group/website path. Each resource carries one status: the
 * subscription's log and Event Hub configuration, the subscription itself, a resource group, a
 * Logic App workflow, or that workflow's failed runs. The private helpers each turn one database
 * row, or the settings, into a status code and log text. The response carries an ETag, and a
 * matching If-None-Match gets 304.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Services;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Application = Gallerel.Contracts.Agent.Source.ApplicationDto;
using Category = Gallerel.Contracts.Agent.Source.CategoryDto;
using Environment = System.Environment;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common.Generic;
using ResourceGroupSetting = Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings;
using ResourceType = System.ValueTuple<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.ResourceStatusCode, string>;

namespace Gallerel.Agent.AzureLogicApps.ApiControllers;

/// <summary>
/// Every action requires an authenticated caller. Each request builds the whole snapshot again from
/// settings and the database, and nothing is cached between requests.
/// </summary>
[ApiController]
[Authorize]
public class SourceController : ControllerBase
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IViewRenderService _viewRenderService;
    private readonly ILogger<SourceController> _logger;
    /// <summary>
    /// Holds the per-processor Event Hub status that GetLogConfigurationStatusCodeAndLogText reads
    /// through GetEventhubStatus.
    /// </summary>
    private readonly SourceHolder _sourceHolder;
    /// <summary>
    /// The category list is built once per controller instance and shared by reference with every
    /// Source this instance returns.
    /// </summary>
    private readonly List<Category> _categories;

    public SourceController(IServiceScopeFactory scopeFactory, IViewRenderService viewRenderService, ILogger<SourceController> logger, SourceHolder sourceHolder)
    {
        _scopeFactory = scopeFactory;
        _viewRenderService = viewRenderService;
        _logger = logger;
        _sourceHolder = sourceHolder;
        _categories = CategoryTypes.GetCategories()
            .ToList();
    }

    /// <summary>
    /// Answers with the snapshot as JSON and an ETag header, or with 304 when the client's
    /// If-None-Match equals the ETag of the freshly built snapshot.
    /// </summary>
    [HttpGet]
    [Route("source")]
    public async Task<ActionResult<Source>> GetAsync(
        [FromServices] IOptionsSnapshot<SettingsModel> settingsService,
        ISettingsProtectionService<SettingsModel> settingsProtectionService
        )
    {
        try
        {
            _logger.LogDebug("Get Source");

            // Settings are read from the options snapshot in protected form and must be
            // unprotected before GetSourceAsync uses any of their values.
            var settings = settingsProtectionService.Unprotect(settingsService.Value);

            var source = await GetSourceAsync(settings);

            var eTag = string.Empty;

            // Only the first If-None-Match value is used, and it is compared as an exact string. A
            // missing or empty header leaves eTag empty, so the 304 branch cannot be taken.
            if (HttpContext.Request.Headers.TryGetValue("If-None-Match", out var requestEtags))
            {
                eTag = requestEtags.ToArray()
                    .FirstOrDefault() ?? string.Empty;
            }

            // The ETag is computed from the built source, so the snapshot is always fully built
            // even when the answer ends up as 304.
            var createETag = source.CreateETag();

            // Example: if the client sends the same ETag it received last time and nothing in the
            // snapshot has changed since, the two strings are equal and the body is skipped.
            if (!string.IsNullOrEmpty(eTag) && createETag == eTag)
            {
                HttpContext.Response.Headers.Add("ETag", createETag);
                return StatusCode(304);
            }

            HttpContext.Response.ContentType = "application/json";
            HttpContext.Response.Headers.Add("ETag", createETag);
            return Ok(source);
        }
        catch (Exception e)
        {
            // The exception is written to the console and then rethrown unchanged, so the
            // framework's error handling still produces the response.
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Fills the application and resource lists in nested loops: enabled subscription, then enabled
    /// resource group, then workflow. Database rows are matched to settings entries by name. A
    /// database failure gives the degraded result built in the catch block below. A failure inside
    /// one resource group or one workflow is logged and skipped, so the other entries are still
    /// reported.
    /// </summary>
    private async Task<Source> GetSourceAsync(SettingsModel settings)
    {
        var applications = new List<Application>();
        var resources = new List<Resource>();
        // The Source holds these same list instances, so every Add below goes straight into the
        // returned object.
        var source = new Source
        {
            Categories = _categories,
            Applications = applications,
            Resources = resources
        };

        // The data access services are resolved from a scope created here, because the controller
        // itself only holds the scope factory. The scope is disposed when the method returns.
        using var scope = _scopeFactory.CreateScope();
        var subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        var resourceGroupsDataAccess = scope.ServiceProvider.GetRequiredService<IResourceGroupsDataAccess>();
        var workflowsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();

        var dbSubscriptions = new List<DbSubscription>();
        var dbResourceGroups = new List<DbResourceGroup>();
        var dbWorkflows = new List<DbWorkflow>();

        // Application ids are handed out in order. Each subscription takes the current id. A
        // resource group that has workflows takes the next id, and each distinct website under
        // that group takes one more. Example: subscription 1; group A gets 2; websites W1 and W2
        // get 3 and 4; group B gets 5; the next subscription gets 6.
        var applicationId = 1;

        // This query is deferred. It is enumerated either by the catch block or by the main loop,
        // never by both.
        var enabledSettingsSubscriptions =
            settings.Subscriptions.Where(subscription => subscription.Enabled);

       
        try
        {   
            // All three tables are loaded in full and filtered in memory later. If any one of
            // these loads throws, the lists loaded so far are not used.
            dbSubscriptions = await subscriptionsDataAccess.SelectAllAsync();
            dbResourceGroups = await resourceGroupsDataAccess.SelectAllAsync();
            dbWorkflows = await workflowsDataAccess.SelectAllAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "Can not connect to the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file");

            // Each enabled subscription still gets an application and a single UNAVAILABLE
            // resource, with the exception message as its description, so the caller sees which
            // subscriptions are affected.
            foreach (var settingsSubscription in enabledSettingsSubscriptions)
            {
                applications.Add(new Application
                {
                    ApplicationId = applicationId,
                    Name = settingsSubscription.Name
                });

                resources.Add(new Resource
                {
                    ApplicationId = applicationId,
                    Name = "Azure Logic Apps Agent",
                    Description = e.Message,
                    CategoryId = CategoryTypes.AZURESUBSCRIPTION.CategoryId,
                    StatusCode = ResourceStatusCode.UNAVAILABLE,
                    LogText =
                        "Can not connect to the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file",
                });

                applicationId += 1;
            }

            _logger.LogDebug("Return Source");

            // This early return happens before Version, Server, Environment and AgentType are set
            // at the end of the method.
            return source;
        }

        // The braces inside this loop hold the subscription's own resources. applicationId moves
        // to the next free number only after the whole subscription, including its resource
        // groups, has been processed.
        foreach (var settingsSubscription in enabledSettingsSubscriptions)
        {
            {
                // ** LOG Configuration Start **
                var (resourceStatusCode, logText) = GetLogConfigurationStatusCodeAndLogText(settingsSubscription);

                // The log configuration resource uses the subscription's application id and is
                // added before the database lookup below. It is therefore already in the list even
                // if that lookup throws.
                resources.Add(new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = CategoryTypes.LOGCONFIGURATION.CategoryId,
                    Name = settingsSubscription.Name,
                    StatusCode = resourceStatusCode,
                    LogText = logText
                });
                // ** LOG Configuration End **

                // ** Subscription Start **
                var dbSubscription = dbSubscriptions.Single(x => x.DisplayName.Compare(settingsSubscription.Name, true));

                // The subscription row above is found with Single, matched on display name
                // ignoring case. No match, or more than one, throws. That lookup is outside every
                // inner try, so the exception leaves GetSourceAsync and reaches the catch in
                // GetAsync, which rethrows it.
                applications.Add(new Application
                {
                    ApplicationId = applicationId,
                    Name = dbSubscription.DisplayName
                });

                // A subscription whose InternalStatus is Inactive or ActiveInAzure throws here.
                // Like the lookup above, that exception is not caught inside this method.
                var (statusCode, subscriptionLogText) = GetSubscriptionStatusCode(dbSubscription);

                resources.Add(new Resource
                {
                    ApplicationId = applicationId,
                    Name = dbSubscription.DisplayName,
                    Description = "",
                    CategoryId = CategoryTypes.AZURESUBSCRIPTION.CategoryId,
                    StatusCode = statusCode,
                    LogText = subscriptionLogText
                });
                // ** Subscription End **

                var settingsResourceGroups =
                    settingsSubscription.ResourceGroups.Where(resourceGroup => resourceGroup.Enabled).ToList();

                // The value is captured before the resource group loop, so every resource group
                // resource is attached to the subscription's application and not to the group's
                // own application.
                var rgApplicationId = applicationId;

                foreach (var settingsResourceGroup in settingsResourceGroups)
                {
                    // This try covers one resource group. A missing or duplicate group row, an
                    // unexpected status, or a failed statistics query is logged, and the loop goes
                    // on to the next group. The group row itself must match on name, ignoring
                    // case, and on the subscription id.
                    try
                    {
                        // ** ResourceGroup Start **
                        var dbResourceGroup = dbResourceGroups.Single(x =>
                            x.Name.Compare(settingsResourceGroup.Name, true) && x.Subscription.SubscriptionId == dbSubscription.SubscriptionId);

                        // A group whose InternalStatus lacks the ActiveInConfig flag is logged at
                        // information level and left out entirely: no resource and no workflows.
                        if (!dbResourceGroup.InternalStatus.HasFlag(InternalStatus.ActiveInConfig))
                        {
                            _logger.LogInformation($"Resource Group '{dbResourceGroup.Name}' is not active in the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file");
                            continue;
                        }

                        var (resourceGroupStatusCode, resourceGroupLogText) = GetResourceGroupStatusCode(dbResourceGroup);

                        // The description has two lines: the Azure subscription name, then the
                        // description from the group's settings entry.
                        resources.Add(new Resource
                        {
                            ApplicationId = rgApplicationId,
                            Name = dbResourceGroup.Name,
                            Description = $"Azure Subscription: {dbSubscription.AzureName}\r\n{settingsResourceGroup.Description}",
                            CategoryId = CategoryTypes.AZURERESOURCEGROUP.CategoryId,
                            StatusCode = resourceGroupStatusCode,
                            LogText = resourceGroupLogText
                        });
                        // ** ResourceGroup End **

                        var dbworkflows = dbWorkflows.Where(x => x.ResourceGroup.ResourceGroupId == dbResourceGroup.ResourceGroupId).ToList();

                        // Workflows are selected by the group's id. Only a group with at least one
                        // workflow gets its own application, which takes the next id.
                        if (dbworkflows.Any())
                        {
                            applicationId += 1;

                            applications.Add(new Application
                            {
                                ApplicationId = applicationId,
                                Name = $"{dbSubscription.DisplayName}/{dbResourceGroup.Name}"
                            });
                        }


                        // Workflows are batched into query parameter entries so that one
                        // statistics query covers the whole group.
                        var workflowParams = new List<WorkflowRunsStatisticsQueryParamsTableType>();

                        foreach (var dbWorkflow in dbworkflows)
                        {
                            try { 
                    
                                // A workflow that throws here is logged and left out of the
                                // statistics query. It is still processed in the second loop
                                // below, where it finds no statistics.
                                var (lookBehindPeriodInMinutes, subscriptionId, resourceGroupId, workflowName, lastClearDateTimeUTC) =
                                    GetMetricsParameters(
                                        settingsSubscription,
                                        dbSubscription.SubscriptionId,
                                        dbResourceGroup.ResourceGroupId,
                                        dbResourceGroup.Name,
                                        dbWorkflow);

                                // A workflow that is inside its clear window gets its own entry.
                                // That entry carries the clear time and no lookback period, and it
                                // is never merged with others.
                                if (lastClearDateTimeUTC.HasValue)
                                {
                                    workflowParams.Add(new WorkflowRunsStatisticsQueryParamsTableType
                                    {
                                        SubscriptionId = subscriptionId,
                                        ResourceGroupId = resourceGroupId,
                                        Names = new List<string> { workflowName },
                                        LastClearDateTimeUTC = lastClearDateTimeUTC
                                    });
                                    continue;
                                }

                                // An entry is reused when subscription, group, lookback period
                                // and clear time all match; the workflow's name is added once.
                                var existingParam = workflowParams.FirstOrDefault(p =>
                                    subscriptionId == p.SubscriptionId &&
                                    resourceGroupId == p.ResourceGroupId &&
                                    lookBehindPeriodInMinutes == p.LookBehindPeriodInMinutes && 
                                    lastClearDateTimeUTC == p.LastClearDateTimeUTC);

                                // Example: workflows a and b use the global 60-minute lookback and
                                // c has a specific 15-minute lookback. This gives two entries:
                                // {60, [a, b]} and {15, [c]}.
                                if (existingParam == null)
                                {
                                    // The lookback can be dereferenced here because
                                    // GetMetricsParameters sets it on every path that returns no
                                    // clear time.
                                    workflowParams.Add(new WorkflowRunsStatisticsQueryParamsTableType
                                    {
                                        LookBehindPeriodInMinutes = lookBehindPeriodInMinutes!.Value,
                                        SubscriptionId = subscriptionId,
                                        ResourceGroupId = resourceGroupId,
                                        Names = new List<string> { workflowName }
                                    });
                                }
                                else if (!existingParam.Names.Contains(workflowName))
                                {
                                    // Duplicate names within one entry are skipped, so a workflow
                                    // name is sent at most once per entry.
                                    existingParam.Names.Add(workflowName);
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.LogError(e,
                                    $"Encountered error while iterating over the dbWorkflow to generate metrics, DbWorkflowName: {{dbWorkflow}}",
                                    dbWorkflow.Name);
                            }
                        }

                        // The statistics come back per workflow name. The second loop matches them
                        // by name, ignoring case.
                        var workflowsStatistics = await workflowsDataAccess.SelectStatisticsAsync(workflowParams);

                        // The failed run counts are fetched once per resource group and looked up
                        // per workflow id in the loop below.
                        var resouceGroupfailedRunsCount = await workflowsDataAccess.CountFailedWorkflowRunsByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId);

                        var workflowFailedRunsCounts = resouceGroupfailedRunsCount;

                        // New website application ids count up from the group's application id.
                        var lastApplicationId = applicationId;

                        // Maps each subscription/group/website path to its application id, so that
                        // workflows on the same website share one application.
                        var uniqueWebsites = new Dictionary<string, int>();

                        // Every workflow in the group is processed, including those the first loop
                        // could not add to the query.
                        foreach (var dbWorkflow in dbworkflows)
                        {
                            try {

                                // The exclusion filters apply only at this point. An excluded
                                // workflow may already be in the statistics query, but it produces
                                // no resource.
                                if (WorkflowExclusionFilterMatch(settingsSubscription, dbWorkflow.Name))
                                {
                                    continue;
                                }

                                var workflowStatistics = workflowsStatistics.FirstOrDefault(ws => ws.WorkflowName.Compare(dbWorkflow.Name, true));

                                // A specific setting counts only when it overrides the global
                                // thresholds and matches on short name, resource group and
                                // website, all ignoring case. In every other case the
                                // subscription's workflow settings supply the thresholds.
                                ExecutionAndDurationSettings? workflowSetting = settingsSubscription.Workflows.SpecificWorkflowSettings.FirstOrDefault(f =>
                                    f.UseGlobalThresholds == false &&
                                    f.ShortName.Compare(dbWorkflow.ShortName, true) &&
                                    f.ResourceGroupName.Compare(dbResourceGroup.Name, true) &&
                                    f.WebSite.Compare(dbWorkflow.WebSiteName, true)
                                );

                                workflowSetting ??= settingsSubscription.Workflows;

                                var (workflowStatusCode, workFlowsLogText) =
                                    GetWorkflowStatusCode(dbWorkflow, workflowStatistics, workflowSetting);

                                // A workflow with a website name goes under that website's
                                // application. A workflow without one goes under the group's
                                // application, through the code after this if block.
                                if (!string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName))
                                {
                                    var websiteRootSource = $"{dbSubscription.DisplayName}/{dbResourceGroup.Name}/{dbWorkflow.WebSiteName}";

                                    // Example: the first website in the group gets the group's id
                                    // plus one. A second, different website gets the highest id
                                    // handed out so far plus one. A workflow on a website already
                                    // seen reuses that website's id.
                                    if (uniqueWebsites.ContainsKey(websiteRootSource))
                                    {
                                        lastApplicationId = uniqueWebsites[websiteRootSource];
                                    }
                                    else
                                    {
                                        // lastApplicationId may still hold a reused, lower id from
                                        // an earlier workflow. Taking the maximum keeps a new
                                        // website from getting an id that is already taken.
                                        if (uniqueWebsites.Count > 0)
                                        {
                                            lastApplicationId = uniqueWebsites.Values.Max();
                                        }

                                        lastApplicationId += 1;

                                        uniqueWebsites.Add(websiteRootSource, lastApplicationId);
                                        applications.Add(new Application
                                        {
                                            ApplicationId = lastApplicationId,
                                            Name = websiteRootSource
                                        });
                                    }

                                    resources.Add(new Resource
                                    {
                                        ApplicationId = lastApplicationId,
                                        Name = dbWorkflow.AzureName,
                                        Description =
                                            $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.AzureName}",
                                        CategoryId = CategoryTypes.LOGICAPP.CategoryId,
                                        StatusCode = workflowStatusCode,
                                        LogText = workFlowsLogText
                                    });

                                    // now check the failed runs status
                                    var dbResourceFailedRuns = workflowFailedRunsCounts.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);

                                    // No count row for the workflow gives null, and null compared
                                    // with 0 is false, so such a workflow has no failed runs.
                                    bool hasFailedRuns = dbResourceFailedRuns?.Count > 0;

                                    // Each workflow gets two resources: its state and thresholds,
                                    // then a separate failed runs resource under the same
                                    // application.
                                    var (failedRunsResourceStatusCode, failedRunsLogText) =
                                        GetFailedRunsStatusCode(dbWorkflow, hasFailedRuns, settingsSubscription);

                                    resources.Add(new Resource
                                    {
                                        ApplicationId = lastApplicationId,
                                        CategoryId = CategoryTypes.LOGICAPPFAILEDRUNS.CategoryId,
                                        Name = dbWorkflow.AzureName + " - [Failed Runs]",
                                        Description =
                                            $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                        StatusCode = failedRunsResourceStatusCode,
                                        LogText = failedRunsLogText,
                                    });
                                    // This continue skips the branch below, which would otherwise
                                    // add the workflow a second time under the group's
                                    // application.
                                    continue;

                                }

                                // Workflows without website
                                resources.Add(new Resource
                                {
                                    ApplicationId = applicationId,
                                    Name = dbWorkflow.AzureName,
                                    Description =
                                        $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.AzureName}",
                                    CategoryId = CategoryTypes.LOGICAPP.CategoryId,
                                    StatusCode = workflowStatusCode,
                                    LogText = workFlowsLogText
                                });
                                // now check the failed runs status
                                var resourceFailedRuns = workflowFailedRunsCounts.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);

                                // Same null handling as the website branch: a workflow without a
                                // count row has no failed runs.
                                var hasRunFailedRuns = resourceFailedRuns?.Count > 0;

                                var (logicAppFailedRunsResourceStatusCode, logicAppFailedRunsLogText) =
                                    GetFailedRunsStatusCode(dbWorkflow, hasRunFailedRuns, settingsSubscription);

                                resources.Add(new Resource
                                {
                                    ApplicationId = applicationId,
                                    CategoryId = CategoryTypes.LOGICAPPFAILEDRUNS.CategoryId,
                                    Name = dbWorkflow.AzureName + " - [Failed Runs]",
                                    Description =
                                        $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                    StatusCode = logicAppFailedRunsResourceStatusCode,
                                    LogText = logicAppFailedRunsLogText
                                });
                            }
                            catch (Exception e)
                            {
                                // One failing workflow is logged and skipped. The other workflows
                                // in the group are still reported.
                                _logger.LogError(e,
                                    $"Encountered error while iterating over the dbWorkflow to resources, DbWorkflowName: {{dbWorkflow}}",
                                    dbWorkflow.Name);
                            }

                        }

                        // After the group, applicationId moves to the highest website id, so the
                        // next group's application cannot reuse a website's number. Without
                        // websites it stays at the group's id.
                        applicationId = uniqueWebsites.Count > 0 ? uniqueWebsites.Values.Max() : applicationId;
                    }
                    catch (Exception resourceGroupException)
                    {
                        // The resource group's resource may already have been added before the
                        // failure. The workflows that follow the failure point are not reported.
                        _logger.LogError(resourceGroupException, $"Error getting workflows for subscription {dbSubscription.AzureName}");
                        continue;
                    }
                }
            }

            // This step gives the next subscription a fresh id above every id used by this one.
            applicationId += 1;
        }

        // If the assembly has no version, Version stays null.
        source.Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        source.Server = Environment.MachineName;
        source.Environment = settings.Environment;
        source.AgentType = "Azure Logic Apps";

        return source;
    }

    /// <summary>
    /// Returns true only when the list has at least one hub and every hub, enabled or not, has all
    /// four name and connection values set to something other than blank.
    /// </summary>
    private bool IsValidEventHubConfiguration(List<EventHubSettings> eventHubs)
    {
        if (!eventHubs.Any())
        {
            return false;
        }

        foreach (var eventHub in eventHubs)
        {
            if (string.IsNullOrWhiteSpace(eventHub.EventHubName))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(eventHub.EventHubConnectionString))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(eventHub.StorageConnectionString))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(eventHub.StorageContainerName))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The checks run in order, and later ones can change earlier results. Example: with no hubs,
    /// all three warning sentences are added one after another. A missing processor replaces any
    /// earlier text with its ERROR message. "Logging is disabled" is used only when nothing else
    /// has lowered the status from OK.
    /// </summary>
    private ResourceType GetLogConfigurationStatusCodeAndLogText(SubscriptionSettings settingsSubscription)
    {
        // OK with empty text is what is returned when every check passes and logging is enabled.
        var resourceStatusCode = ResourceStatusCode.OK;
        var logText = string.Empty;

        // all log.ehXX disabled
        if (!settingsSubscription.EventHubs.Any() || !settingsSubscription.EventHubs.Any(eh => eh.Enabled))
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "There is a problem with the Event Hub configuration. As a result, Logging and Monitoring of failed runs are currently disabled. ";
        }

        // This check runs even when the first one already fired, and it appends its sentence to
        // the earlier text.
        if (!IsValidEventHubConfiguration(settingsSubscription.EventHubs))
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText += "One or more properties in the Event Hub configuration is not set. ";
        }

        // The processor check in the else branch runs only when at least one hub is configured.
        if (!settingsSubscription.EventHubs.Any())
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText += "At least one Event Hub configuration must exist, otherwise Logging and the failed runs Monitoring is not operational. ";
        }

        else
        {
            // A hub counts as missing when the holder reports false for its processor key. Disabled
            // hubs are checked as well.
            var missingEventHubProcessors = settingsSubscription.EventHubs.Where(eh => _sourceHolder.GetEventhubStatus(eh.GetProcessorKey()) == false);
            if (missingEventHubProcessors.Any())
            {
                // ERROR takes priority over the warnings. The text is replaced, so earlier warning
                // sentences are lost.
                resourceStatusCode = ResourceStatusCode.ERROR;
                logText =
                    "There is a problem to start the connection with at least one of the Event Hubs using the current configuration. Please review the diagnostics file for additional information";
            }
        }

        // A disabled log is reported only for an otherwise healthy configuration. It never hides a
        // warning or an error.
        if (resourceStatusCode == ResourceStatusCode.OK && !settingsSubscription.Log.Enabled)
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "Logging is disabled";
        }

        return new ResourceType(resourceStatusCode, logText);
    }

    /// <summary>
    /// The Event Hub problem is checked first and outranks everything else. Next comes a workflow
    /// whose InternalStatus is exactly ActiveInConfig, which is UNAVAILABLE. After that the failed
    /// runs flag decides between ERROR and OK.
    /// </summary>
    private ResourceType GetFailedRunsStatusCode(DbWorkflow dbWorkflow, bool hasError, SubscriptionSettings settingsSubscription)
    {
        if (!settingsSubscription.EventHubs.Any() || !settingsSubscription.EventHubs.Any(ev => ev.Enabled))
        {
            return new ResourceType(ResourceStatusCode.WARNING,
                "There is a problem with the Event Hub configuration. As a result, Logging and Monitoring of failed runs are currently disabled");
        }

        // This check uses equality, not a flag test, so a status that combines ActiveInConfig with
        // other flags does not take this branch.
        if (dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
        {
            return new ResourceType(ResourceStatusCode.UNAVAILABLE, "The Logic App does not exist anymore");
        }

        return hasError
            ? new ResourceType(ResourceStatusCode.ERROR, "Failed runs exist")
            : new ResourceType(ResourceStatusCode.OK, "");
    }

    /// <summary>
    /// Any filter whose pattern matches anywhere in the name, ignoring case, excludes the workflow,
    /// and the first match ends the search. A pattern that throws, for example one that is not a
    /// valid regex, is skipped and never excludes anything.
    /// </summary>
    private static bool WorkflowExclusionFilterMatch(SubscriptionSettings subscription, string name)
    {
        var exclude = false;

        foreach (var excludeFilter in subscription.Workflows.ExcludeFilters)
        {
            try
            {
                if (Regex.Match(name, excludeFilter.Filter, RegexOptions.IgnoreCase).Success)
                {
                    exclude = true;
                    break;
                }
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        return exclude;
    }

    /// <summary>
    /// First the workflow state sets a base status. Then, unless a clear window or missing
    /// statistics stops the checks, the first threshold broken in a fixed order decides the result.
    /// A threshold of -1 is switched off. Every comparison is strict, so a value equal to a
    /// threshold passes.
    /// </summary>
    private ResourceType GetWorkflowStatusCode(DbWorkflow dbWorkflow, WorkflowRunsStatisticsTableType? workflowHistoryMetric, ExecutionAndDurationSettings workflowSetting)
    {
        ResourceStatusCode resourceStatusCode;
        var logText = string.Empty;

        // An exact ActiveInConfig status means the workflow is configured but no longer found in
        // Azure.
        if (dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
        {
            // Remove from config, Logic App not existing any more in Azure
            resourceStatusCode = ResourceStatusCode.UNAVAILABLE;
            logText = "The Logic App does not exist anymore";
        }
        else if (dbWorkflow.State.Compare("Enabled"))
        {
            resourceStatusCode = ResourceStatusCode.OK;
        }
        else
        {
            resourceStatusCode = ResourceStatusCode.ERROR;
            logText = "State is \"" + dbWorkflow.State + "\" ";
        }

        // This early return applies only to statuses ordered at or above ERROR in the enum, such
        // as the disabled state. Those are returned without looking at the thresholds.
        if (resourceStatusCode >= ResourceStatusCode.ERROR)
        {
            return new ResourceType(resourceStatusCode, logText);
        }

        // The numeric value of LookbackTimeSpan is taken as minutes. Until one lookback has passed
        // since ClearTime, the thresholds are not checked.
        if (dbWorkflow.ClearTime.HasValue)
        {
            var timeToNextSchedule = dbWorkflow.ClearTime.Value + TimeSpan.FromMinutes((int)workflowSetting.LookbackTimeSpan);

            if (DateTime.UtcNow <= timeToNextSchedule)
            {
                return new ResourceType(resourceStatusCode, logText);
            }
        }

        // A workflow with no statistics row keeps its base status, so a missing row does not
        // trigger the too-few-executions checks.
        if (workflowHistoryMetric == null)
        {
            return new ResourceType(resourceStatusCode, logText);
        }

        // Example: with a warning limit of 50, an error limit of 100 and 70 executions, the error
        // check fails and the warning check matches, giving WARNING. With 120 executions the
        // result is ERROR.
        if (workflowSetting.MaxExecutionCountError > -1 &&
            workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountError)
        {
            resourceStatusCode = ResourceStatusCode.ERROR;
            logText = "Too many executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MaxExecutionCountWarning > -1 &&
                 workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountWarning)
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "Too many executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MinExecutionCountError > -1 &&
                 workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountError)
        {
            resourceStatusCode = ResourceStatusCode.ERROR;
            logText = "Too few executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MinExecutionCountWarning > -1 &&
                 workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountWarning)
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "Too few executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.DurationError > -1 && workflowHistoryMetric.MaxDuration > workflowSetting.DurationError)
        {
            resourceStatusCode = ResourceStatusCode.ERROR;
            logText = "One or more executions took a too long time to execute within the monitoring lookback period";
        }
        else if (workflowSetting.DurationWarning > -1 &&
                 workflowHistoryMetric.MaxDuration > workflowSetting.DurationWarning)
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "One or more executions took a too long time to execute within the monitoring lookback period";
        }
        else if (workflowSetting.MaxInvocationCountError > -1 &&
                 workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountError)
        {
            resourceStatusCode = ResourceStatusCode.ERROR;
            logText = "Too many Action invocations exists within the monitoring lookback period";
        }
        else if (workflowSetting.MaxInvocationCountWarning > -1 &&
                 workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountWarning)
        {
            resourceStatusCode = ResourceStatusCode.WARNING;
            logText = "Too many Action invocations exists within the monitoring lookback period";
        }

        return new ResourceType(resourceStatusCode, logText);
    }

    /// <summary>
    /// Returns either a lookback in minutes with no clear time, or a clear time with no lookback.
    /// The two are never both set, and the caller uses this to choose between a shared query entry
    /// and a separate one.
    /// </summary>
    private (int? lookBehindPeriodInMinutes, Guid SubscriptionId, Guid ResourceGroupId, string workflowName, DateTime? lastClearDateTimeUTC)
        GetMetricsParameters(SubscriptionSettings subscriptionSettings, Guid subscriptionId, Guid resourceGroupId, string resourceGroupName, DbWorkflow dbWorkflow)
    {
        // This lookup matches the setting's ShortName against the workflow's ShortName, ignoring case.
        var specificWorkflowSetting = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(sf =>
            sf.ResourceGroupName.Compare(resourceGroupName, true) && sf.ShortName.Compare(dbWorkflow.ShortName, true));

        // Without a matching specific setting, the subscription's global lookback is used.
        if (specificWorkflowSetting == null)
        {
            return ((int)subscriptionSettings.Workflows.LookbackTimeSpan, subscriptionId, resourceGroupId,
                dbWorkflow.Name,null);
        }

        // UseGlobalThresholds on the specific setting switches back to the subscription's
        // lookback. The clear time below is still read from the specific setting.
        var lookbackPeriodInMinutes = (int)(specificWorkflowSetting.UseGlobalThresholds 
            ? subscriptionSettings.Workflows.LookbackTimeSpan 
            : specificWorkflowSetting.LookbackTimeSpan);

        // An unset clear time and DateTime.MinValue are both treated as "never cleared".
        if (specificWorkflowSetting.ClearDateTimeUTC.HasValue &&
            specificWorkflowSetting.ClearDateTimeUTC != DateTime.MinValue)
        {
            // The clear time is used while now is within one lookback after it. Example: cleared
            // at 09:00 with 30 minutes, used until 09:30.
            if (specificWorkflowSetting.ClearDateTimeUTC!.Value.AddMinutes(lookbackPeriodInMinutes) >=
                DateTime.UtcNow)
            {
                // Returning a clear time tells the caller to query this workflow alone, from that
                // moment onwards.
                return (null, subscriptionId, resourceGroupId, dbWorkflow.Name,
                    specificWorkflowSetting.ClearDateTimeUTC);
            }
        }

        return (lookbackPeriodInMinutes, subscriptionId, resourceGroupId,
            dbWorkflow.Name, null);
      
    }

    /// <summary>
    /// ActiveInConfig maps to UNAVAILABLE and Active to OK. The other statuses throw, and the
    /// resource group try block in GetSourceAsync logs the exception and skips the group.
    /// </summary>
    private ResourceType GetResourceGroupStatusCode(DbResourceGroup dbResourceGroup)
    {
        return dbResourceGroup.InternalStatus switch
        {
            InternalStatus.ActiveInConfig => new ResourceType(ResourceStatusCode.UNAVAILABLE,
                "The configured Resource Group was not found in Azure"),
            InternalStatus.Active => new ResourceType(ResourceStatusCode.OK, ""),
            InternalStatus.Inactive => throw new UnreachableException("Inactive is not possible due to internal enable filter"),
            InternalStatus.ActiveInAzure => throw new UnreachableException("Active In Azure"),
            _ => throw new ArgumentOutOfRangeException("Unknown internal status")
        };
    }

    /// <summary>
    /// Uses the same mapping as the resource group version. Here the throws are not caught inside
    /// GetSourceAsync, so an unexpected subscription status fails the whole request.
    /// </summary>
    private ResourceType GetSubscriptionStatusCode(DbSubscription dbSubscription)
    {
        return dbSubscription.InternalStatus switch
        {
            InternalStatus.ActiveInConfig => new ResourceType(ResourceStatusCode.UNAVAILABLE, "The configured subscription was not found in Azure"),
            InternalStatus.Active => new ResourceType(ResourceStatusCode.OK, ""),
            InternalStatus.Inactive => throw new UnreachableException("Inactive is not possible due to internal enable filter"),
            InternalStatus.ActiveInAzure => throw new UnreachableException("Active In Azure"),
            _ => throw new ArgumentOutOfRangeException("Unknown internal status")
        };
    }
}
