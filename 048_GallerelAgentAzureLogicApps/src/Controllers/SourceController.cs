/*
 * Builds the monitoring source for the Logic Apps agent and returns it from one authorized GET
 * endpoint. The source describes every enabled settings subscription as applications and resource
 * tiles. GetSourceAsync joins the enabled subscriptions, resource groups and workflows from
 * settings with rows loaded through scoped data-access services. Status helpers then turn database
 * state, run statistics and failed-run counts into a status code and log text for each tile.
 * Application ids come from one running counter that is advanced per subscription, per resource
 * group that has workflows, and per distinct website. While maintenance mode is active the last
 * cached source is served, and only responses built without a handled error are stored in that
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

/// <summary>
/// Every action needs an authenticated caller. Routes come only from the Route attributes, because
/// ApiController requires attribute routing.
/// </summary>
[ApiController]
[Authorize]
public class SourceController : ControllerBase
{
    /// <summary>
    /// Opens a DI scope inside GetSourceAsync to resolve the three data-access services. The scope
    /// is disposed when that method returns.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<SourceController> _logger;
    private readonly LogApiService _logApiService;
    /// <summary>
    /// Shared holder for the last cached source and for Event Hub connection state, which is looked
    /// up by processor key in GetLogConfigurationStatusCodeAndLogTextAsync.
    /// </summary>
    private readonly SourceHolder _sourceHolder;
    /// <summary>
    /// When IsActive is true, GetSourceAsync returns the cached source if one exists instead of
    /// querying the database.
    /// </summary>
    private readonly MaintenanceModeService _maintenanceMode;
    /// <summary>
    /// Built once per controller instance. The same list object is set as Categories on every
    /// source this instance produces.
    /// </summary>
    private readonly List<CategoryDto> _categories;

    /// <summary>
    /// Dependencies arrive through constructor injection. The category list is built with ToList so
    /// it is enumerated once here rather than each time a source is built.
    /// </summary>
    public SourceController(IServiceScopeFactory scopeFactory, ILogger<SourceController> logger, IHttpClientFactory httpClientFactory, LogApiService logApiService, SourceHolder sourceHolder, MaintenanceModeService maintenanceMode)
    {
        this._scopeFactory = scopeFactory;
        this._logger = logger;
        this._logApiService = logApiService;
        this._sourceHolder = sourceHolder;
        this._maintenanceMode = maintenanceMode;
        _categories = CategoryTypes.GetCategories().ToList();
    }

    /// <summary>
    /// Serves GET "source". IOptionsSnapshot supplies settings as they stand for the current
    /// request, so configuration changes apply to the next call without a restart.
    /// </summary>
    [HttpGet]
    [Route("source")]
    public async Task<ActionResult<SourceDto>> GetAsync
        (
            [FromServices] IOptionsSnapshot<SettingsModel> settingsSnapshot
        )
    {
        // Any exception is written to the console and then rethrown with "throw;", which keeps the
        // original stack trace and leaves the error to the framework's pipeline.
        try
        {
            _logger.LogDebug("Get Source");

            // The source is fully built, or taken from the cache, before the ETag is computed, so
            // a 304 still costs a full build.
            var sourceRes = await GetSourceAsync(settingsSnapshot.Value);

            // check for "If-None-Match" header to determine if the data is the same and avoid sending the same data again
            // if the data is the same, return 304 Not Modified
            string ifNoneMatchValue = string.Empty;
            // Only the first If-None-Match value is read. If the header is absent, the value stays
            // empty and can never match.
            if (HttpContext.Request.Headers.TryGetValue("If-None-Match", out var ifNoneMatch))
                ifNoneMatchValue = ifNoneMatch.ToArray().FirstOrDefault() ?? string.Empty;
            // The ETag is computed by the CreateETag extension from the source just built, so it
            // changes only when that extension sees different content.
            string newEtagValue = sourceRes.CreateETag();
            // A plain string equality check. A client must send back exactly the ETag it received;
            // weak tags or several tags in one value do not count as a match.
            if (!string.IsNullOrEmpty(ifNoneMatchValue) && newEtagValue == ifNoneMatchValue)
            {
                // A 304 response repeats the ETag header but sends no body.
                HttpContext.Response.Headers.Add("ETag", newEtagValue);
                return StatusCode(304);
            }

            HttpContext.Response.ContentType = "application/json";
            // Each full 200 response carries the new ETag, which the client can send back in
            // If-None-Match on its next call.
            HttpContext.Response.Headers.Add("ETag", newEtagValue);
            return Ok(sourceRes);
        }
        catch (Exception e)
        {
            // Only the console receives this exception. The injected logger is not used on this
            // path.
            Console.WriteLine(e);
            throw;
        }
    }

    /// <summary>
    /// Produces the source in several stages: a cached copy during maintenance, a fallback listing
    /// when the database load fails, or a full join of settings with database rows. Handled errors
    /// inside the loops only drop content and set the degraded flag; they do not abort the
    /// response.
    /// </summary>
    private async Task<SourceDto> GetSourceAsync(SettingsModel settings)
    {
        // Serve the last successful source while database maintenance is in progress.
        if (_maintenanceMode.IsActive)
        {
            // The cached source is returned exactly as stored, so it reflects the settings and the
            // Version and Server values from when it was cached, not the current ones.
            var cachedSource = _sourceHolder.GetLastSuccessfulSource();
            if (cachedSource != null)
            {
                _logger.LogDebug("Database maintenance in progress - serving cached source");
                return cachedSource;
            }

            // No cached source yet. Fall through and compute a live source.
            _logger.LogDebug("Database maintenance in progress but no cached source available - computing live");
        }

        // These lists are placed by reference into the source below. Every later Add fills the
        // returned DTO directly, so the DTO can be created before any data is known.
        List<ApplicationDto> applications = new();
        List<ResourceDto> resources = new();
        // Version comes from the executing assembly and is null if that assembly has no version.
        // Server is the current machine name.
        SourceDto source = new()
        {
            Categories = _categories,
            Applications = applications,
            Resources = resources,
            Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(),
            Server = Environment.MachineName,
            Environment = settings.Environment,
            AgentType = "Azure Logic Apps"
        };

        // Data-access services are resolved from this scope, so their lifetime ends when
        // GetSourceAsync returns.
        using var scope = _scopeFactory.CreateScope();

        var subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        var resourceGroupsDataAccess = scope.ServiceProvider.GetRequiredService<IResourceGroupsDataAccess>();
        var workflowsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();

        List<DbSubscription> dbSubscriptions = new();
        List<DbResourceGroup> dbResourceGroups = new();
        List<DbWorkflow> dbWorkflows = new();

        // Ids start at 1. Each subscription takes one base id, and resource groups with workflows
        // and each distinct website of fixed-site workflows take further ids after it.
        int applicationId = 1;

        // Filter subscriptions based only on the "Enabled" property
        var enabledSettingsSubscriptions = settings.Subscriptions.Where(subscription => subscription.Enabled);

        // Check if there is at least one active Event Hub in any enabled subscription
        bool activeEventHubExists = enabledSettingsSubscriptions.Any(subscription => subscription.EventHubs.Any(eh => eh.Enabled));

        // The three loads run one after another. A failure in any of them switches to the fallback
        // listing below, and the lists already loaded are not used.
        try
        {
            dbSubscriptions = await subscriptionsDataAccess.SelectAllAsync();
            dbResourceGroups = await resourceGroupsDataAccess.SelectAllAsync();
            dbWorkflows = await workflowsDataAccess.SelectAllAsync();
        }
        catch (Exception ex)
        {
            // In the fallback listing, each enabled settings subscription gets its own application
            // and one Misconfigured tile that carries the exception message. With two enabled
            // subscriptions, ids 1 and 2 are used. The return at 167 comes before the caching
            // step, so this response is never cached.
            _logger.LogError(ex, "Can not connect to the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file");

            foreach (var enabledSettingsSubscription in enabledSettingsSubscriptions)
            {
                applications.Add(new ApplicationDto
                {
                    ApplicationId = applicationId,
                    Name = enabledSettingsSubscription.Name
                });
                resources.Add(new ResourceDto
                {
                    ApplicationId = applicationId,
                    Name = "Azure Logic Apps Agent",
                    Description = ex.Message,
                    CategoryId = CategoryTypes.AZURESUBSCRIPTION.CategoryId,
                    StatusCode = ResourceStatusCodeDto.Misconfigured,
                    LogText = "Can not connect to the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file"
                });
                applicationId++;
            }

            _logger.LogDebug("Return Source");
            return source;
        }

        // enabledSettingsSubscriptions is a deferred LINQ query and is re-filtered on each Any and
        // foreach. Failed-run counts are queried only when some enabled subscription has workflows
        // enabled; otherwise the list stays empty and every failed-runs tile sees no error.
        List<DbWorkflowCount> dbWorkflowRunsFailedCount = new();
        if (enabledSettingsSubscriptions.Any(wf => wf.Workflows.Enabled))
        {
            dbWorkflowRunsFailedCount = await workflowsDataAccess.CountFailedWorkflowRunsAsync();
        }

        List<DbWorkflowCount> dbWorkflowTriggersFailedCount = new();
        // Failed-trigger counts are loaded only when trigger monitoring is on for some enabled
        // subscription. The per-subscription check at the tile level decides whether a triggers
        // tile is added at all.
        if (enabledSettingsSubscriptions.Any(wf => wf.Workflows.TriggerMonitoringIsEnabled))
        {
            dbWorkflowTriggersFailedCount = await workflowsDataAccess.CountFailedWorkflowTriggersAsync();
        }

        // Tracks if content was dropped from this response because of a handled error. A degraded response is never cached.
        bool degraded = false;

        // Each enabled subscription yields, in order: a log-configuration tile, an application, a
        // subscription tile, and then tiles for its enabled resource groups and their workflows.
        foreach (var settingsSubscription in enabledSettingsSubscriptions)
        {
            // The log-configuration tile is added before the database lookup. It is therefore
            // present even when the subscription is missing from the database or its status lookup
            // fails.
            var (logConfigurationStatusCode, logConfigurationLogText) = await GetLogConfigurationStatusCodeAndLogTextAsync(settingsSubscription, activeEventHubExists);
            resources.Add(new ResourceDto
            {
                ApplicationId = applicationId,
                CategoryId = CategoryTypes.LOGCONFIGURATION.CategoryId,
                Name = settingsSubscription.Name,
                StatusCode = logConfigurationStatusCode,
                LogText = logConfigurationLogText
            });

            // The match is on AzureId. SingleOrDefault throws if more than one database
            // subscription matches, and that exception is not caught inside this loop.
            var dbSubscription = dbSubscriptions.SingleOrDefault(x => x.AzureId == settingsSubscription.GetAzureId);

            // If the subscription is not found in the database (it may not have been synced yet), report it as misconfigured and move on
            if (dbSubscription == null)
            {
                _logger.LogWarning("Subscription '{SubscriptionName}' configured in settings was not found in the database. It may not have been synced yet.", settingsSubscription.Name);

                // A subscription that is missing from the database is named after the settings
                // entry, since no display name is available. It gets one Misconfigured tile and
                // its own id, and its resource groups are skipped.
                applications.Add(new ApplicationDto
                {
                    ApplicationId = applicationId,
                    Name = settingsSubscription.Name
                });
                resources.Add(new ResourceDto
                {
                    ApplicationId = applicationId,
                    Name = settingsSubscription.Name,
                    Description = "",
                    CategoryId = CategoryTypes.AZURESUBSCRIPTION.CategoryId,
                    StatusCode = ResourceStatusCodeDto.Misconfigured,
                    LogText = "The configured Subscription does not exist anymore or is no longer accessible"
                });
                applicationId++;
                continue;
            }

            // From here the application uses the database display name rather than the settings
            // name.
            applications.Add(new ApplicationDto
            {
                ApplicationId = applicationId,
                Name = dbSubscription.DisplayName
            });

            ResourceStatusCodeDto statusCode = ResourceStatusCodeDto.OK;
            string logText = string.Empty;
            // GetSubscriptionStatusCode throws for the Inactive, ActiveInAzure or unknown states.
            // In that case the response is marked degraded and the resource groups of this
            // subscription are skipped. The application and log-configuration tile already added
            // stay in the response.
            try
            {
                (statusCode, logText) = GetSubscriptionStatusCode(dbSubscription);
            }
            catch (Exception)
            {
                degraded = true;
                _logger.LogError("Error getting subscription status for subscription {AzureId}", dbSubscription.AzureId);
                continue;
            }

            resources.Add(new ResourceDto
            {
                ApplicationId = applicationId,
                Name = dbSubscription.DisplayName,
                Description = "",
                CategoryId = CategoryTypes.AZURESUBSCRIPTION.CategoryId,
                StatusCode = statusCode,
                LogText = logText
            });

            // Only resource groups enabled in settings are considered. ToList fixes the set before
            // the loop starts.
            var enabledSettingsResourceGroupForCurrentSubscription = settingsSubscription.ResourceGroups.Where(resourceGroup => resourceGroup.Enabled).ToList();

            // Remember the applicationId of the resource group subApplication so any standard workflows within the resource group use the right applicationId if the resource group does not contain any logicapps workflows
            int rgApplicationId = applicationId;

            // Each resource group has its own try block, so a failure in one drops only that
            // group's content and marks the response degraded.
            foreach (var settingsResourceGroup in enabledSettingsResourceGroupForCurrentSubscription)
            {
                try
                {
                    // If the resource group is not found in the database (it may not have been synced yet), skip
                    var dbResourceGroup = dbResourceGroups.SingleOrDefault(x => x.Name.Compare(settingsResourceGroup.Name, true) && x.Subscription.SubscriptionId == dbSubscription.SubscriptionId);
                    // The match is on resource group name and on the owning subscription's
                    // SubscriptionId. A group not found is logged and gets no tile.
                    if (dbResourceGroup == null)
                    {
                        _logger.LogWarning("Resource Group '{ResourceGroupName}' configured in settings was not found in the database for subscription '{SubscriptionName}'. It may not have been synced yet.", settingsResourceGroup.Name, dbSubscription.AzureName);
                        continue;
                    }

                    // InternalStatus is tested as a flag here. Groups whose status lacks the
                    // ActiveInConfig bit are skipped silently apart from the log line. The exact
                    // value is then mapped by GetResourceGroupStatusCode, which throws for states
                    // it does not handle; that exception is caught at the resource-group level.
                    if (!dbResourceGroup.InternalStatus.HasFlag(InternalStatus.ActiveInConfig))
                    {
                        _logger.LogInformation("Resource Group '" + dbResourceGroup.Name + "' is not active in the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file");
                        continue;
                    }

                    var (rgStatusCode, rgLogText) = GetResourceGroupStatusCode(dbResourceGroup);

                    // Resource group tiles always sit under rgApplicationId, the subscription's
                    // base id, even after earlier groups have advanced applicationId. The
                    // Description joins the subscription name and the settings description with a
                    // CRLF.
                    resources.Add(new ResourceDto
                    {
                        ApplicationId = rgApplicationId,
                        Name = dbResourceGroup.Name,
                        Description = $"Azure Subscription: {dbSubscription.AzureName}\r\n{settingsResourceGroup.Description}",
                        CategoryId = CategoryTypes.AZURERESOURCEGROUP.CategoryId,
                        StatusCode = rgStatusCode,
                        LogText = rgLogText
                    });

                    // Database workflows are tied to the group by ResourceGroupId, not by name.
                    var dbworkflows = dbWorkflows.Where(x => x.ResourceGroup.ResourceGroupId == dbResourceGroup.ResourceGroupId).ToList();

                    // Create a new Application (as a place holder) if there are any standard workflows in the resource group
                    if (dbworkflows.Any())
                    {
                        // The id is advanced before the placeholder application is added.
                        // Workflows with no website name are placed under this new id, and
                        // fixed-site ids are counted up from it.
                        applicationId++;
                        applications.Add(new ApplicationDto
                        {
                            ApplicationId = applicationId,
                            Name = $"{dbSubscription.DisplayName}/{dbResourceGroup.Name}"
                        });
                    }

                    // Get history metrics for the logicapp workflows
                    List<WorkflowRunsStatisticsQueryParamsTableType> periods = new();

                    // First pass over the group's workflows. It only collects the query periods
                    // for the single statistics call at 351; no tiles are added here.
                    foreach (var dbWorkflow in dbworkflows)
                    {
                        try
                        {
                            // Workflows inside an active clear window come back with a clear date
                            // and a null lookback. Each of them gets its own period with one name,
                            // so its statistics start from the clear time.
                            var (LookBehindPeriodInMinutes, SubscriptionId, ResourceGroupId, WorkflowName, LastClearDateTimeUTC) = GetMetricsParameters(settingsSubscription, dbSubscription.SubscriptionId, dbResourceGroup.ResourceGroupId, dbResourceGroup.Name, dbWorkflow);
                            if (LastClearDateTimeUTC != null)
                            {
                                // A period with a clear date leaves LookBehindPeriodInMinutes
                                // unset. The grouping search below can never select it, because
                                // that search compares against a null clear date.
                                periods.Add(
                                    new WorkflowRunsStatisticsQueryParamsTableType()
                                    {
                                        SubscriptionId = SubscriptionId,
                                        ResourceGroupId = ResourceGroupId,
                                        Names = new List<string> { WorkflowName },
                                        LastClearDateTimeUTC = LastClearDateTimeUTC
                                    });
                            }
                            else
                            {
                                // Check if there's already a period with the same criteria - We only get the history within a period if the configuration is the same for each and every workflow in the period
                                var period = periods.FirstOrDefault(p =>
                                    SubscriptionId == p.SubscriptionId &&
                                    ResourceGroupId == p.ResourceGroupId &&
                                    LookBehindPeriodInMinutes == p.LookBehindPeriodInMinutes &&
                                    LastClearDateTimeUTC == p.LastClearDateTimeUTC);

                                // Workflows with the same subscription, group and lookback share
                                // one period. For example, two workflows with a 30-minute lookback
                                // end up in one period that lists both names, while a workflow
                                // with a 60-minute lookback gets a separate period. The cast is
                                // valid because GetMetricsParameters always returns a lookback
                                // whenever the clear date is null.
                                if (period is null)
                                {
                                    periods.Add(
                                        new WorkflowRunsStatisticsQueryParamsTableType()
                                        {
                                            LookBehindPeriodInMinutes = (int)LookBehindPeriodInMinutes,
                                            SubscriptionId = SubscriptionId,
                                            ResourceGroupId = ResourceGroupId,
                                            Names = new List<string> { WorkflowName }
                                        });
                                }
                                else if (!period.Names.Contains(WorkflowName))
                                {
                                    // A name is added to a period only once, even if two database
                                    // workflows share it.
                                    period.Names.Add(WorkflowName);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure here only leaves this workflow out of the periods. The
                            // workflow still gets tiles in the second pass, but without matching
                            // statistics its status comes from its state alone.
                            degraded = true;
                            _logger.LogError(e, "Encountered error while iterating over the dbWorkflow to generate metrics, DbWorkflowName: {dbWorkflow}", dbWorkflow.Name);
                        }
                    }

                    // One statistics query per resource group covers all collected periods. The
                    // result is matched back to each workflow by name in the second pass.
                    var workflowsStatistics = await workflowsDataAccess.SelectStatisticsAsync(periods);

                    // Remember the application id of the resource group subApplication. Fixed site workflows get their own subApplications after it.
                    int stdFlowApplicationId = applicationId;

                    // Application ids of the fixed site subApplications, keyed on their full name
                    Dictionary<string, int> workflowApplicationIds_SiteName = new();

                    // Generate the resources for each workflow
                    foreach (var dbWorkflow in dbworkflows)
                    {
                        try
                        {
                            // Excluded workflows get no tiles. They were still included in the
                            // statistics periods during the first pass.
                            if (WorkflowExclusionFilterMatch(settingsSubscription, dbWorkflow.AzureName))
                            {
                                continue;
                            }

                            // Get the historic metric for the current dbworkflow
                            WorkflowRunsStatisticsTableType workflowHistoryMetric = workflowsStatistics.FirstOrDefault(ws => ws.WorkflowName.Compare(dbWorkflow.Name, true));

                            // Use the workflow specific thresholds if any are set for this workflow, otherwise the subscription's workflow thresholds
                            ExecutionAndDurationSettings workflowSetting = settingsSubscription.Workflows.SpecificWorkflowSettings.FirstOrDefault(f =>
                                !f.UseGlobalThresholds &&
                                f.ShortName.Compare(dbWorkflow.ShortName, true) &&
                                f.ResourceGroupName.Compare(dbResourceGroup.Name, true) &&
                                f.WebSite.Compare(dbWorkflow.WebSiteName, true));
                            // A workflow-specific setting is used only when it is not set to
                            // global thresholds and its short name, resource group and website all
                            // match. Unlike the lookup in GetMetricsParameters, this match also
                            // checks the website. Otherwise the subscription's Workflows settings
                            // supply the thresholds.
                            if (workflowSetting == null)
                            {
                                workflowSetting = settingsSubscription.Workflows;
                            }

                            // The status is computed once and shared by both branches below. The
                            // branches differ only in which application id the tiles use.
                            var (statuscode, logtext) = GetWorkflowStatusCode(dbWorkflow, workflowHistoryMetric, workflowSetting);
                            // Workflows with a website name belong to a per-site application named
                            // subscription/group/site. Workflows without one go to the resource
                            // group placeholder application.
                            if (!string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName)) //FixedSite Logic App
                            {
                                string fullAppName = $"{dbSubscription.DisplayName}/{dbResourceGroup.Name}/{dbWorkflow.WebSiteName}";

                                // Later workflows of a site that has already been seen reuse that
                                // site's id.
                                if (workflowApplicationIds_SiteName.ContainsKey(fullAppName))
                                {
                                    stdFlowApplicationId = workflowApplicationIds_SiteName[fullAppName];
                                }
                                else
                                {
                                    // If there are any workflowApplications created, use the last one
                                    if (workflowApplicationIds_SiteName.Count > 0)
                                    {
                                        // A new site's id is placed one above the highest site id
                                        // handed out so far. With sites at 3 and 4, a third site
                                        // gets 5. The first site gets placeholder id plus 1.
                                        stdFlowApplicationId = workflowApplicationIds_SiteName.Values.Max();
                                    }

                                    stdFlowApplicationId++;
                                    workflowApplicationIds_SiteName.Add(fullAppName, stdFlowApplicationId);

                                    applications.Add(new ApplicationDto
                                    {
                                        ApplicationId = stdFlowApplicationId,
                                        Name = fullAppName
                                    });
                                }

                                // Every workflow that is not excluded gets a LOGICAPP status tile,
                                // followed by a failed-runs tile and, optionally, a
                                // failed-triggers tile.
                                resources.Add(new ResourceDto
                                {
                                    ApplicationId = stdFlowApplicationId,
                                    Name = dbWorkflow.AzureName,
                                    Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.AzureName}",
                                    CategoryId = CategoryTypes.LOGICAPP.CategoryId,
                                    StatusCode = statuscode,
                                    LogText = logtext
                                });

                                // Adds a second tile with the number of filed runs
                                var dbWorkflowCount = dbWorkflowRunsFailedCount.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);
                                // When no count row exists, the null-conditional gives null, and
                                // null > 0 is false, so a missing row means no failed runs.
                                bool hasError = dbWorkflowCount?.Count > 0;
                                // Missing Event Hubs and missing workflows take priority over the
                                // failed count in GetFailedResourceStatusCode.
                                var (failedWorkflowStatusCode, failedWorkFlowLogText) = GetFailedResourceStatusCode(dbWorkflow, hasError, settingsSubscription, activeEventHubExists);
                                resources.Add(new ResourceDto
                                {
                                    ApplicationId = stdFlowApplicationId,
                                    CategoryId = CategoryTypes.LOGICAPPFAILEDRUNS.CategoryId,
                                    Name = dbWorkflow.AzureName + " - [Failed Runs]",
                                    Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                    StatusCode = failedWorkflowStatusCode,
                                    LogText = failedWorkFlowLogText
                                });

                                // Adds third tile with the number of failed triggers
                                if (settingsSubscription.Workflows.TriggerMonitoringIsEnabled)
                                {
                                    // A triggers tile is added only when this subscription has
                                    // trigger monitoring enabled. Its counts come from the list
                                    // loaded only when some enabled subscription enables trigger
                                    // monitoring.
                                    var dbWorkflowCountTrigger = dbWorkflowTriggersFailedCount.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);
                                    bool hasErrorTrigger = dbWorkflowCountTrigger?.Count > 0;
                                    // Passing true for isTrigger changes only the error text, to
                                    // "Failed triggers exist".
                                    var (failedWorkflowStatusCodeTrigger, failedWorkFlowLogTextTrigger) = GetFailedResourceStatusCode(dbWorkflow, hasErrorTrigger, settingsSubscription, activeEventHubExists, true);
                                    resources.Add(new ResourceDto
                                    {
                                        ApplicationId = stdFlowApplicationId,
                                        CategoryId = CategoryTypes.LOGICAPPFAILEDTRIGGERS.CategoryId,
                                        Name = dbWorkflow.AzureName + " - [Failed Triggers]",
                                        Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                        StatusCode = failedWorkflowStatusCodeTrigger,
                                        LogText = failedWorkFlowLogTextTrigger
                                    });
                                }
                            }
                            else //Safe-Stateless Workflow
                            {
                                // Stateless workflows use applicationId, which at this point is
                                // the placeholder id set when the group's workflows were found.
                                resources.Add(new ResourceDto
                                {
                                    ApplicationId = applicationId,
                                    Name = dbWorkflow.AzureName,
                                    Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.AzureName}",
                                    CategoryId = CategoryTypes.LOGICAPP.CategoryId,
                                    StatusCode = statuscode,
                                    LogText = logtext
                                });

                                // Adds a second tile with the number of filed runs
                                var dbWorkflowCount = dbWorkflowRunsFailedCount.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);
                                // A missing count row again means no error, because the lifted
                                // comparison of null with 0 is false.
                                bool hasError = dbWorkflowCount?.Count > 0;
                                var (failedWorkflowStatusCode, failedWorkFlowLogText) = GetFailedResourceStatusCode(dbWorkflow, hasError, settingsSubscription, activeEventHubExists);
                                resources.Add(new ResourceDto
                                {
                                    ApplicationId = applicationId,
                                    CategoryId = CategoryTypes.LOGICAPPFAILEDRUNS.CategoryId,
                                    Name = dbWorkflow.AzureName + " - [Failed Runs]",
                                    Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                    StatusCode = failedWorkflowStatusCode,
                                    LogText = failedWorkFlowLogText
                                });

                                // Adds third tile with the number of failed triggers
                                if (settingsSubscription.Workflows.TriggerMonitoringIsEnabled)
                                {
                                    var dbWorkflowCountTrigger = dbWorkflowTriggersFailedCount.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);
                                    bool hasErrorTrigger = dbWorkflowCountTrigger?.Count > 0;
                                    // Same trigger tile logic as in the fixed-site branch, but the
                                    // tile is placed under the placeholder application id.
                                    var (failedWorkflowStatusCodeTrigger, failedWorkFlowLogTextTrigger) = GetFailedResourceStatusCode(dbWorkflow, hasErrorTrigger, settingsSubscription, activeEventHubExists, true);
                                    resources.Add(new ResourceDto
                                    {
                                        ApplicationId = applicationId,
                                        CategoryId = CategoryTypes.LOGICAPPFAILEDTRIGGERS.CategoryId,
                                        Name = dbWorkflow.AzureName + " - [Failed Triggers]",
                                        Description = $"Azure Subscription: {dbSubscription.AzureName}{System.Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                                        StatusCode = failedWorkflowStatusCodeTrigger,
                                        LogText = failedWorkFlowLogTextTrigger
                                    });
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An error in one workflow drops only the tiles not yet added for that
                            // workflow; the remaining workflows continue.
                            degraded = true;
                            _logger.LogError(e, "Encountered error while iterating over the dbWorkflow to resources, DbWorkflowName: {dbWorkflow}", dbWorkflow.Name);
                        }
                    }

                    // Checking if theres any fixed site workflows in the subApplication. If not we can use the same applicationId for uppcoming SafeState workflows.
                    applicationId = workflowApplicationIds_SiteName.Count > 0
                        ? workflowApplicationIds_SiteName.Values.Max()
                        : stdFlowApplicationId;
                }
                catch (Exception e)
                {
                    // This catch also receives the exceptions that GetResourceGroupStatusCode
                    // throws for unhandled states, as well as failures of the statistics query.
                    degraded = true;
                    _logger.LogError(e, "Error getting workflows for subscription " + dbSubscription.AzureName);
                }
            }
            // Advancing after each subscription gives the next subscription a fresh base id above
            // every id this subscription used. The missing-subscription path advances on its own
            // before its continue.
            applicationId++;
        }

        // Only a full, non-degraded build replaces the cached source. A degraded build leaves the
        // previous cache untouched.
        if (!degraded)
        {
            // Cache the finished source so it can be served during a database maintenance window
            _sourceHolder.SetLastSuccessfulSource(source);
        }
        else
        {
            _logger.LogDebug("Degraded source response (content dropped by a handled error) - not cached for the maintenance window");
        }

        return source;
    }

    /// <summary>
    /// Returns false at the first hub that lacks a required field, and returns true for an empty
    /// list. Every hub needs a name. Hubs that use a client secret credential also need a namespace
    /// and a blob container URI; all others need an Event Hub connection string, a storage
    /// connection string and a storage container name.
    /// </summary>
    private bool IsValidEventHubConfiguration(List<EventHubSettings> eventHubs)
    {
        foreach (var eventhub in eventHubs)
        {
            if (string.IsNullOrWhiteSpace(eventhub.EventHubName)
                )
            {
                return false;
            }

            if (eventhub.ClientSecretCredential)
            {
                if (string.IsNullOrWhiteSpace(eventhub.EventHubFullyQualifiedNamespace))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(eventhub.BlobContainerUri))
                {
                    return false;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(eventhub.EventHubConnectionString))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(eventhub.StorageConnectionString))
                {
                    return false;
                }
                if (string.IsNullOrWhiteSpace(eventhub.StorageContainerName))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The checks run in a fixed order, and later checks can raise the status but never lower it.
    /// For example, invalid hub fields alone give WARNING with an appended text, while an
    /// unreachable Log API then replaces that with ERROR and its own text.
    /// </summary>
    private async Task<(ResourceStatusCodeDto logConfigurationStatusCode, string logConfigurationLogText)> GetLogConfigurationStatusCodeAndLogTextAsync(SubscriptionSettings settingsSubscription, bool activeEventHubExists)
    {
        ResourceStatusCodeDto logConfigurationResource = ResourceStatusCodeDto.OK;
        string logConfigurationLogText = string.Empty;

        // Check if there is at least one active Event Hub in any enabled subscription
        if (!activeEventHubExists)
        {
            // This applies across all enabled subscriptions. The text ends with a space so the
            // field warning can be appended after it.
            logConfigurationResource = ResourceStatusCodeDto.WARNING;
            logConfigurationLogText = "There must be at least one active Event Hub configured in any subscription. As a result, Logging and Monitoring of failed runs are currently disabled. ";
        }

        // Only hubs enabled for this subscription are validated.
        if (!IsValidEventHubConfiguration(settingsSubscription.EventHubs.Where(eh => eh.Enabled).ToList()))
        {
            logConfigurationResource = ResourceStatusCodeDto.WARNING;
            logConfigurationLogText += "One or more properties in the Event Hub configuration are not set. ";
        }

        // Each enabled hub's connection state is read from the holder by its processor key. The
        // query is deferred and runs when Any is evaluated.
        var invalidEventHubs = settingsSubscription.EventHubs
            .Where(eh => eh.Enabled && !this._sourceHolder.GetEventhubStatus(eh.GetProcessorKey()));

        if (invalidEventHubs.Any())
        {
            logConfigurationResource = ResourceStatusCodeDto.ERROR;
            // A connection problem overwrites any earlier warning text instead of appending to it.
            logConfigurationLogText = "There is a problem starting the connection with at least one of the Event Hubs using the current configuration. Please review the diagnostics file for additional information.";
        }

        // This warning applies only when nothing else is wrong, logging is disabled for this
        // subscription, and some subscription does have an active hub.
        if ((logConfigurationResource == ResourceStatusCodeDto.OK && !settingsSubscription.Log.Enabled) && activeEventHubExists)
        {
            logConfigurationResource = ResourceStatusCodeDto.WARNING;
            logConfigurationLogText = "This subscription entry has logging disabled. One or more Subscription entries have enabled Event Hubs configured. You may need to supersede this state with the expected state feature.";
        }

        if (settingsSubscription.Log.Enabled)
        {
            // The Log API is probed once per subscription with logging enabled, on every request.
            // These calls are awaited one after another inside the subscription loop.
            var isLogApiAlive = await _logApiService.IsLogApiAliveAsync(settingsSubscription.Log.LogAPI);

            if (!isLogApiAlive)
            {
                logConfigurationResource = ResourceStatusCodeDto.ERROR;
                logConfigurationLogText = "Unable to reach the Log API '" + settingsSubscription.Log.LogAPI + "'. Ensure this is the correct URL to the Log API. Please review the diagnostics file for additional information";
            }
        }

        return (logConfigurationResource, logConfigurationLogText);
    }

    /// <summary>
    /// Checked in order: no active Event Hub anywhere gives WARNING, a workflow whose status equals
    /// ActiveInConfig gives Misconfigured, and failed counts give ERROR. Only when none of these
    /// applies is the result OK with empty text.
    /// </summary>
    private (ResourceStatusCodeDto statuscode, string logtext) GetFailedResourceStatusCode(DbWorkflow dbWorkflow, bool hasError, SubscriptionSettings settingsSubscription, bool activeEventHubExists, bool isTrigger = false)
    {
        // Meaning eventhub is not set in the configuration. Then we should not monitor failed runs
        // Set Status code and LogText accordingly
        if (!activeEventHubExists)
        {
            return (ResourceStatusCodeDto.WARNING, "There must be at least one active Event Hub configured in any subscription. As a result, Logging and Monitoring of failed runs are currently disabled. ");
        }

        // Exact equality is used here, whereas resource groups are filtered with HasFlag.
        if (dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
        {
            return (ResourceStatusCodeDto.Misconfigured, "The Logic App does not exist anymore or is no longer accessible; click 'Actions -> Inactivate' to have the Resource removed from the Monitoring if it is no longer in use");
        }

        if (hasError)
        {
            return isTrigger ? (ResourceStatusCodeDto.ERROR, "Failed triggers exist") : (ResourceStatusCodeDto.ERROR, "Failed runs exist");
        }


        return (ResourceStatusCodeDto.OK, "");
    }

    /// <summary>
    /// Each exclude filter is used as a case-insensitive regular expression against the workflow
    /// name, and the first match stops the search. A filter that throws, such as an invalid
    /// pattern, is skipped as if it did not match. With no filters the result is false.
    /// </summary>
    private static bool WorkflowExclusionFilterMatch(SubscriptionSettings subscription, string name)
    {
        bool isFiltered = false;
        foreach (var exclude in subscription.Workflows.ExcludeFilters)
        {
            try
            {
                Match match = Regex.Match(name, exclude.Filter, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    isFiltered = true;
                    break;
                }
            }
            catch (Exception)
            {
            }
        }

        return isFiltered;
    }

    /// <summary>
    /// First decides from database state whether the workflow exists and is enabled. It then skips
    /// the thresholds during a clear window or when no statistics exist. Otherwise it applies the
    /// first threshold that is exceeded.
    /// </summary>
    private (ResourceStatusCodeDto statuscode, string logtext) GetWorkflowStatusCode(DbWorkflow dbWorkflow, WorkflowRunsStatisticsTableType workflowHistoryMetric, ExecutionAndDurationSettings workflowSetting)
    {
        ResourceStatusCodeDto statuscode;
        string logtext = string.Empty;

        // First - check that the logicapp exists and is enabled
        if (dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
        {
            statuscode = ResourceStatusCodeDto.Misconfigured;
            logtext = "The Logic App does not exist anymore or is no longer accessible; click 'Actions -> Inactivate' to have the Resource removed from the Monitoring if it is no longer in use";
        }
        else
        {
            // Any state other than "Enabled" gives ERROR. For fixed-site workflows a generic text
            // replaces the state text, because the website itself may be down.
            if (dbWorkflow.State.Compare("Enabled", true))
            {
                statuscode = ResourceStatusCodeDto.OK;
            }
            else
            {
                statuscode = ResourceStatusCodeDto.ERROR;
                logtext = $"State is \"{dbWorkflow.State}\" ";
                if (!string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName)) //FixedSite workflow
                {
                    logtext =
                        $"The workflow is not operational; it is either disabled or the website is down";
                }

            }
        }


        // Relies on enum ordering: ERROR and any value ordered above it skip the statistics
        // checks.
        if (statuscode >= ResourceStatusCodeDto.ERROR)
        {
            return (statuscode, logtext);
        }


        // Second, check any cleared period (which needs to reach their Lookback time span before we continue. True = Reached before monitor enabled, False = Has not reached and no monitoring is yet needed)
        if (dbWorkflow.ClearTime != null)
        {
            // Worked example: cleared at 10:00 with a 30-minute lookback, this returns early
            // through 10:30 inclusive, and the status comes from state only.
            DateTime clearTimeMonitoringLookBackEnd = dbWorkflow.ClearTime.Value + TimeSpan.FromMinutes((int)workflowSetting.LookbackTimeSpan);
            if (DateTime.UtcNow <= clearTimeMonitoringLookBackEnd)
            {
                return (statuscode, logtext);
            }
        }


        // Third, check statistics - if there are none, keep the current status
        if (workflowHistoryMetric == null)
        {
            // Without matching statistics, the state-based status stands.
            return (statuscode, logtext);
        }


        // Check for total execution count errors
        if (workflowSetting.MaxExecutionCountError > -1 && workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountError)
        {
            statuscode = ResourceStatusCodeDto.ERROR;
            logtext = $"Too many executions exists within the monitoring lookback period";
        }
        //Check for total execution count warnings
        else if (workflowSetting.MaxExecutionCountWarning > -1 && workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountWarning)
        {
            statuscode = ResourceStatusCodeDto.WARNING;
            logtext = $"Too many executions exists within the monitoring lookback period";
        }
        // Check for total execution error (inverted, needs to minimu executed  count)
        else if (workflowSetting.MinExecutionCountError > -1 && workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountError)
        {
            statuscode = ResourceStatusCodeDto.ERROR;
            logtext = $"Too few executions exists within the monitoring lookback period";
        }
        //Check for total execution warnings (inverted, needs to minimu executed  count)
        else if (workflowSetting.MinExecutionCountWarning > -1 && workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountWarning)
        {
            statuscode = ResourceStatusCodeDto.WARNING;
            logtext = $"Too few executions exists within the monitoring lookback period";
        }
        //  Check for duration errors
        else if (workflowSetting.DurationError > -1 && workflowHistoryMetric.MaxDuration > workflowSetting.DurationError)
        {
            statuscode = ResourceStatusCodeDto.ERROR;
            logtext = $"One or more executions took a too long time to execute within the monitoring lookback period";
        }
        //  Check for duration warning
        else if (workflowSetting.DurationWarning > -1 && workflowHistoryMetric.MaxDuration > workflowSetting.DurationWarning)
        {
            statuscode = ResourceStatusCodeDto.WARNING;
            logtext = $"One or more executions took a too long time to execute within the monitoring lookback period";
        }
        //  Check for max invocationcount errors
        else if (workflowSetting.MaxInvocationCountError > -1 && workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountError)
        {
            statuscode = ResourceStatusCodeDto.ERROR;
            logtext = $"Too many Action invocations exists within the monitoring lookback period";
        }
        //  Check for max invocationcount warnings
        else if (workflowSetting.MaxInvocationCountWarning > -1 && workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountWarning)
        {
            statuscode = ResourceStatusCodeDto.WARNING;
            logtext = $"Too many Action invocations exists within the monitoring lookback period";
        }


        return (statuscode, logtext);
    }

    /// <summary>
    /// Returns one of three shapes. With no specific setting: the global lookback and no clear
    /// date. With a clear window that is over or was never set: the resolved lookback and no clear
    /// date. During an active clear window: no lookback and the clear date.
    /// </summary>
    private (int? LookBehindPeriodInMinutes, Guid SubscriptionId, Guid ResourceGroupId, string WorkflowName, DateTime? LastClearDateTimeUTC) GetMetricsParameters(
        SubscriptionSettings subscriptionSettings,
        Guid subscriptionId, Guid resourceGroupId, string resourceGroupName, DbWorkflow dbWorkflow)
    {
        // Find the specific workflow setting corresponding to the DbWorkflow
        SpecificWorkflowSetting specificWorkflowSetting = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(sf =>
            sf.ResourceGroupName.Compare(resourceGroupName, true) &&
            sf.ShortName.Compare( dbWorkflow.ShortName,true));
        // The match uses resource group and short name only, and ignores UseGlobalThresholds. A
        // specific entry's clear date therefore applies even when it uses global thresholds.
        if (specificWorkflowSetting == null)
        {
            return
                (
                    LookBehindPeriodInMinutes: (int)subscriptionSettings.Workflows.LookbackTimeSpan,
                    subscriptionId,
                    resourceGroupId,
                    WorkflowName: dbWorkflow.Name,
                    LastClearDateTimeUTC: null
                );
        }

        // Set per period LookBehindPeriodInMinutes, take either the global workflow setting or the specific workflow setting
        int lookBehindPeriodInMinutes = specificWorkflowSetting.UseGlobalThresholds ? (int)subscriptionSettings.Workflows.LookbackTimeSpan : (int)specificWorkflowSetting.LookbackTimeSpan;

        // Determine wether the monitoring window has already been passed to Get Fresh data - If so we need to ignore the LastClearDateTimeUTC from the query filter.
        if (specificWorkflowSetting.ClearDateTimeUTC == null || specificWorkflowSetting.ClearDateTimeUTC == DateTime.MinValue || specificWorkflowSetting.ClearDateTimeUTC.Value.AddMinutes(lookBehindPeriodInMinutes) < DateTime.UtcNow)
        {
            // Fresh data is used when the clear date is null or MinValue, or when the window has
            // passed. Example: cleared at 10:00 with a 30-minute lookback, the window passes at
            // 10:30.
            return
                (
                    LookBehindPeriodInMinutes: lookBehindPeriodInMinutes,
                    subscriptionId,
                    resourceGroupId,
                    WorkflowName: dbWorkflow.Name,
                    LastClearDateTimeUTC: null
                );
        }

        // Worked example: cleared at 10:00 with a 30-minute lookback and now 10:20, this branch
        // applies. The strict less-than means the window still counts as active at exactly 10:30.
        return (LookBehindPeriodInMinutes: null, subscriptionId, resourceGroupId, WorkflowName: dbWorkflow.Name, LastClearDateTimeUTC: specificWorkflowSetting.ClearDateTimeUTC);
    }

    /// <summary>
    /// Maps the exact status value: ActiveInConfig gives Misconfigured and Active gives OK. Every
    /// other value throws, and the caller's resource-group catch turns that into a degraded
    /// response.
    /// </summary>
    private (ResourceStatusCodeDto statuscode, string logtext) GetResourceGroupStatusCode(DbResourceGroup dbResourceGroup)
    {
        ResourceStatusCodeDto statuscode;
        string logtext = string.Empty;

        switch (dbResourceGroup.InternalStatus)
        {
            case InternalStatus.ActiveInConfig:
                statuscode = ResourceStatusCodeDto.Misconfigured;
                logtext = "The configured Resource Group does not exist anymore or is no longer accessible";
                break;
            case InternalStatus.Active:
                statuscode = ResourceStatusCodeDto.OK;
                break;
            case InternalStatus.Inactive:
                throw new UnreachableException("Inactive is not possible due to internal enable filter");
            case InternalStatus.ActiveInAzure:
                throw new UnreachableException("Active In Azure");
            default:
                throw new ArgumentOutOfRangeException("Unknown internal status");
        }

        return (statuscode, logtext);
    }

    /// <summary>
    /// Uses the same mapping as for resource groups. Here the throw for other states is caught in
    /// GetSourceAsync, which marks the response degraded and skips the subscription's resource
    /// groups.
    /// </summary>
    private (ResourceStatusCodeDto statuscode, string logtext) GetSubscriptionStatusCode(DbSubscription dbSubscription)
    {
        ResourceStatusCodeDto statuscode;
        string logtext = string.Empty;

        switch (dbSubscription.InternalStatus)
        {
            case InternalStatus.ActiveInConfig:
                statuscode = ResourceStatusCodeDto.Misconfigured;
                logtext = "The configured Subscription does not exist anymore or is no longer accessible";
                break;
            case InternalStatus.Active:
                statuscode = ResourceStatusCodeDto.OK;
                break;
            case InternalStatus.Inactive:
                throw new UnreachableException("Inactive is not possible due to internal enable filter");
            case InternalStatus.ActiveInAzure:
                throw new UnreachableException("Active In Azure");
            default:
                throw new ArgumentOutOfRangeException("Unknown internal status");
        }

        return (statuscode, logtext);
    }
}
