/*
 * Builds the monitoring picture of Azure Logic Apps for each configured subscription, turning rows
 * from the agent database into Application and Resource entries with a status code and log text.
 * For one SubscriptionSettings, GetResourcesAndApplications waits for the settings to be marked
 * updated and resolves the subscription. It then walks the enabled resource groups, asks the
 * database for run statistics over lookback periods built by AddPeriods, and rates each active
 * workflow against its thresholds in CreateWorkflowResource. Application ids come from the source
 * manager. The subscription, its resource groups and the Event Hub log configuration share one id,
 * while each website gets its own application.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models;
using ResourcesApplications = Gallerel.MonitoringAgent.Database.Models.ResourcesApplications;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Abstract;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers;

namespace Gallerel.Agent.AzureLogicApps.Managers
{
    /// <summary>
    /// Per-subscription partial manager: the base class drives the work, and this class supplies
    /// how one subscription is turned into applications and resources.
    /// </summary>
    public class WorkflowsPartialManager: PartialManagerBase<ExtendedServiceSettings, SubscriptionSettings>
    {
        /// <summary>
        /// Passes the settings by reference to the base together with
        /// SubscriptionSettingsUniqueComparer, which the base uses to tell subscriptions apart.
        /// </summary>
        public WorkflowsPartialManager(ref ExtendedServiceSettings settings, ISourceManager sourceManager)
            : base(ref settings, sourceManager, new SubscriptionSettingsUniqueComparer())
        {

        }

        /// <summary>
        /// Hands GetResourcesAndApplications to the base's GetUsingMultiThreads as the
        /// per-subscription worker. Each call builds its own ResourcesApplications for one
        /// SubscriptionSettings.
        /// </summary>
        public override List<ResourcesApplications> GetPartialSource()
        {
            return GetUsingMultiThreads(GetResourcesAndApplications);
        }

        /// <summary>
        /// Polls IsUpdated every 50 ms until something else sets it, and throws once more than 110
        /// seconds have passed on the stopwatch. With debug output on, every poll writes a debug
        /// line, so a full wait logs roughly 2200 lines.
        /// </summary>
        private void WaitForFullUpdate(SubscriptionSettings subscription)
        {
            var sw = new Stopwatch();
            sw.Start();

            while (!subscription.IsUpdated)
            {
                Thread.Sleep(50);

                if (_settings.EnableDebugOutput)
                {
                    _log.Debug($"WaitForFullUpdate - Sleep 50ms.");
                }

                if (sw.Elapsed.TotalSeconds > 110) //Long timeout, since we are dependent on a third party response...
                {
                    throw new Exception($"Timeout while waiting for update for the thread for the Azure subscription {subscription.Name}");
                }
            }
        }

        /// <summary>
        /// Builds the result for one subscription in three steps: the subscription application and
        /// resource, then the resource groups and workflows (only when the subscription row was
        /// found), then the log configuration resource, which is always added last.
        /// </summary>
        private ResourcesApplications GetResourcesAndApplications(SubscriptionSettings subscriptionSettings)
        {
            var result = new ResourcesApplications();

            // A wait timeout does not stop processing. The message is kept in
            // subscriptionSettings.Error, and the rest runs on whatever settings are present.
            try
            {
                WaitForFullUpdate(subscriptionSettings);
            }
            catch (Exception ex)
            {
                subscriptionSettings.Error = ex.Message;
            }

            // This id is shared by the subscription resource, every resource group resource and
            // the log configuration resource. Workflows get separate ids from GetApplicationId.
            var applicationId = _sourceManager.GetNextApplicationId(); //Start with one for the Subscription

            var dbSubscription = GetAzureDbSubscription(subscriptionSettings, result, applicationId);

            if (dbSubscription != null)
            {
                GetResourceGroupsAndWorkflowsToMonitor(dbSubscription, subscriptionSettings, result, applicationId);
            }

            // Starts as Success, and the checks below can only lower it. The later checks
            // overwrite or append LogText, so their order decides the final message.
            var logConfigurationResource = new Resource() { ApplicationId = applicationId, CategoryId = AzureLogicAppCategories.LogConfiguration, Name = subscriptionSettings.Name, StatusCode = ResourceStatusCode.Success };

            // Warns when there are no Event Hubs or when every one is disabled. For example, two
            // hubs that are both disabled give 2 == 2 and trigger the warning.
            if (subscriptionSettings.EventHubs == null || subscriptionSettings.EventHubs.Count() == 0 || subscriptionSettings.EventHubs.Where(eh => eh.Enabled == false).Count() == subscriptionSettings.EventHubs.Count())
            {
                logConfigurationResource.StatusCode = ResourceStatusCode.Warning;
                logConfigurationResource.LogText = "There is a problem with the Event Hub configuration. As a result, Logging and Monitoring of failed runs are currently disabled. ";
            }

            // Appends to the text set above rather than replacing it, so both messages can appear
            // together.
            if (!subscriptionSettings.IsValidEventHubConfiguration)
            {
                logConfigurationResource.StatusCode = ResourceStatusCode.Warning;
                logConfigurationResource.LogText += "One or more properties in the Event Hub configuration is not set. ";
            }

            // A null or empty hub list adds a third sentence on top of the first warning. The else
            // branch only looks at per-hub validity when hubs exist.
            if (subscriptionSettings.EventHubs == null || subscriptionSettings.EventHubs.Count == 0)
            {
                logConfigurationResource.StatusCode = ResourceStatusCode.Warning;
                logConfigurationResource.LogText += "At least one Event Hub configuration must exist, otherwise Logging and the failed runs Monitoring is not operational. ";
            }
            else
            {
                var invalidEventHubs = subscriptionSettings.EventHubs.Where(eh => eh.IsValid == false);

                // An invalid hub raises the status to Error and replaces LogText entirely,
                // dropping any warning sentences gathered above.
                if (invalidEventHubs != null && invalidEventHubs.Count() > 0)
                {
                    logConfigurationResource.StatusCode = ResourceStatusCode.Error;
                    logConfigurationResource.LogText = "There is a problem to start the connection with at least one of the Event Hubs using the current configuration. Please review the diagnostics file for additional information";
                }
            }

            // Disabled logging is reported only when nothing else was wrong; a Warning or Error
            // already set keeps its own text.
            if (logConfigurationResource.StatusCode == ResourceStatusCode.Success && subscriptionSettings.Log.Enabled == false)
            {
                logConfigurationResource.StatusCode = ResourceStatusCode.Warning;
                logConfigurationResource.LogText = "Logging is disabled";
            }

            result.Resources.Add(logConfigurationResource);
            return result;
        }

        /// <summary>
        /// Reads the resource groups and workflows for the subscription once and reuses them for
        /// every resource group listed in the settings. Nothing is added unless both data access
        /// objects can connect, and only an error is logged in that case.
        /// </summary>
        private void GetResourceGroupsAndWorkflowsToMonitor(DbSubscription dbSubscription, SubscriptionSettings subscriptionSettings, ResourcesApplications result, int applicationId)
        {
            var resourcesDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
            var workflowsDataAccess = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);

            if (resourcesDataAccess.CanConnect && workflowsDataAccess.CanConnect)
            {
                var dbResourceGroups = resourcesDataAccess.SelectBySubscriptionId(dbSubscription.SubscriptionId);
                var dbWorkflows = workflowsDataAccess.SelectBySubscriptionId(dbSubscription.SubscriptionId);

                // Stays null when no workflows are stored. In that case AddWorkflowResources has
                // no workflow to rate, so the statistics are never read.
                List<WorkflowRunsStatisticsTableType> workflowStats = null;
                if (dbWorkflows != null && dbWorkflows.Count > 0)
                {
                    workflowStats = GetWorkflowStatistics(workflowsDataAccess, subscriptionSettings, dbResourceGroups, dbWorkflows, result);
                }

                // Only resource groups from the settings are reported; groups that exist in the
                // database but not in the configuration are ignored here.
                if (subscriptionSettings.ResourceGroups != null && subscriptionSettings.ResourceGroups.Count > 0)
                {
                    //Add resource group...
                    foreach (var resourceGroupFromSettings in subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled == true))
                    {
                        // Each resource group resource starts as Success and is added before it is
                        // checked, so it shows up even when the lookup below fails.
                        var resourceGroupResource = new Resource() { ApplicationId = applicationId, CategoryId = AzureLogicAppCategories.AzureResourceGroup, Name = resourceGroupFromSettings.Name, Description = $"Azure Subscription: {dbSubscription.AzureName}\r\n{resourceGroupFromSettings.Description}", StatusCode = ResourceStatusCode.Success };

                        result.Resources.Add(resourceGroupResource);
                        // The settings name is matched against the database AzureName through
                        // Compare with the true flag.
                        var dbResourceGroup = dbResourceGroups.FirstOrDefault(rg => rg.AzureName.Compare(resourceGroupFromSettings.Name, true));

                        // A missing row or a row with no ProvisioningState marks the group
                        // Unavailable and skips its workflows completely.
                        if (dbResourceGroup == null || dbResourceGroup.ProvisioningState == null)
                        {
                            resourceGroupResource.StatusCode = ResourceStatusCode.Unavailable;
                            resourceGroupResource.LogText = $"Not found. The Resource Group is in the Monitoring configuration, but it is not [yet] in the set of Resource groups for this Subscription. Please wait a few minutes, otherwise, get in touch with the system administrator to review the Azure access rights and/or the current Monitoring configuration";
                            continue;
                        }
                        
                        // A stopped website only lowers the group to Warning; its workflows are
                        // still added and rated below.
                        if (AnyStoppedWebsiteWeCareAbout(dbResourceGroup, dbWorkflows))
                        {
                            resourceGroupResource.StatusCode = ResourceStatusCode.Warning;
                            resourceGroupResource.LogText = "One or more websites are in the Stopped state; hence, the associated Workflows are NOT operational";
                        }

                        AddWorkflowResources(workflowsDataAccess, dbSubscription, dbResourceGroup, subscriptionSettings, result, dbWorkflows, workflowStats);
                    }
                }
            }
            else
            {
                _log.Error("ResourceGroups - Could not connect to the Resource Group Db, or to the Workflow Db");
            }
        }

        /// <summary>
        /// Groups the subscription's workflows by resource group and lets AddPeriods add that
        /// group's lookback periods to one shared list. All statistics then come back from a single
        /// SelectStatistics call.
        /// </summary>
        private List<WorkflowRunsStatisticsTableType> GetWorkflowStatistics(WorkflowsDataAccess workflowsDataAccess, SubscriptionSettings subscriptionSettings,
            List<DbResourceGroup> dbResourceGroups, List<DbWorkflow> dbWorkflows, ResourcesApplications result)
        {
            //Get Lookback periods
            var periods = new List<WorkflowRunsStatisticsQueryParamsTableType>();

            // Each group holds the workflows of one resource group id. The group's name is looked
            // up in dbResourceGroups because AddPeriods matches settings by name.
            foreach (var workflowForResourceGroup in dbWorkflows.GroupBy(wf => wf.ResourceGroup.ResourceGroupId))
            {
                var name = dbResourceGroups.FirstOrDefault(rg =>
                    rg.ResourceGroupId == workflowForResourceGroup.First().ResourceGroup.ResourceGroupId).Name;
                // The subscription id is read from the first resource group row, since every row
                // here was selected for the same subscription.
                AddPeriods(subscriptionSettings, periods, dbResourceGroups.First().Subscription.SubscriptionId,
                    workflowForResourceGroup.First().ResourceGroup.ResourceGroupId,
                    name, workflowForResourceGroup.Select(a => a).ToList());
            }

            // The returned rows are matched back to workflows in CreateWorkflowResource by
            // subscription id, resource group name and workflow name.
            return workflowsDataAccess.SelectStatistics(periods);
        }

        /// <summary>
        /// Rates one workflow. It starts from the workflow's own status code and, unless that is
        /// already Error or worse or a clear period is running, checks the run statistics against
        /// thresholds. The checks go in a fixed order, and the first one that fires decides the
        /// status.
        /// </summary>
        internal Resource CreateWorkflowResource(string name, List<WorkflowRunsStatisticsTableType> workflowHistoryMetrics, SubscriptionSettings subscription,
            int applicationId, DbSubscription dbSubscription, DbResourceGroup dbResourceGroup, DbWorkflow dbWorkflow)
        {
            // Statistics are matched by subscription id plus resource group and workflow names
            // through Compare with the true flag.
            var count = workflowHistoryMetrics.FirstOrDefault(fm => fm.SubscriptionId == dbSubscription.SubscriptionId
                                                                    && fm.ResourceGroupName.Compare(dbResourceGroup.Name, true)
                                                                    && fm.WorkflowName.Compare(dbWorkflow.Name, true));
            // A workflow with no statistics row gets zero counts, so only the minimum execution
            // thresholds can still fire for it.
            if (count == null)
            {
                count = new WorkflowRunsStatisticsTableType
                {
                    ResourceGroupAzureId = dbResourceGroup.AzureId,
                    ResourceGroupName = dbResourceGroup.Name,
                    SubscriptionId = dbSubscription.SubscriptionId,
                    WorkflowAzureId = dbWorkflow.AzureId,
                    WorkflowName = dbWorkflow.Name,
                    MaxInvocationCount = 0,
                    MaxDuration = 0,
                    ExecutionCount = 0,
                };
            }
            
            //Get Workflow Thresholds for the current Workflow
            ExecutionAndDurationSettings thresholds = subscription.Workflows.SpecificWorkflowSettings.FirstOrDefault(f => f.UseGlobalThresholds == false && f.ShortName.Compare(dbWorkflow.ShortName, true)
            && f.ResourceGroupName.Compare(dbResourceGroup.Name, true)
            && f.WebSite.Compare(dbWorkflow.WebSiteName, true));
            
            // A specific setting is used only when it turns global thresholds off and matches the
            // short name, resource group and website. Otherwise the subscription-wide Workflows
            // settings supply every threshold and the lookback.
            if (thresholds == null)
            {
                //Use Global Thresholds
                thresholds = subscription.Workflows;
            }

            // GetStatusCode on the workflow row gives both the starting status and its log text.
            var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = AzureLogicAppCategories.LogicApp,
                    Name = name,
                    Description = $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}",
                    StatusCode = (ResourceStatusCode)dbWorkflow.GetStatusCode(out var logText),
                    LogText = logText
                };

            //Get Status
            if (resource.StatusCode >= ResourceStatusCode.Error)
            {
                // This comparison depends on the enum order of ResourceStatusCode: Error and
                // anything above it end the rating here.
                return resource; //As the Workflow itself has a bad status...
            }

            //Cleared in the past...
            if (dbWorkflow.ClearTime.HasValue && (DateTime.UtcNow <= dbWorkflow.ClearTime.Value + TimeSpan.FromMinutes((int)thresholds.LookbackTimeSpan))) //Clear period
            {
                // Within LookbackTimeSpan minutes after ClearTime the threshold checks are
                // skipped. For example, a clear at 10:00 with a 60-minute lookback keeps the base
                // status until 11:00 UTC.
                return resource; //Exclude...
            }

            //Execution Count
            if (thresholds.MaxExecutionCountError > -1 && count.ExecutionCount > thresholds.MaxExecutionCountError)
            {
                // Each threshold is active only when it is above -1, so -1 turns a check off. The
                // order runs: max executions error then warning, min executions error then
                // warning, max duration error then warning, action invocations error then warning.
                // With MaxExecutionCountError 100, MaxExecutionCountWarning 50 and 60 executions,
                // the error check fails, the warning check passes, and the result is Warning with
                // no further checks.
                resource.StatusCode = ResourceStatusCode.Error;
                resource.LogText = "Too many executions exists within the monitoring lookback period";
            }
            else
            {
                if (thresholds.MaxExecutionCountWarning > -1 && count.ExecutionCount > thresholds.MaxExecutionCountWarning)
                {
                    resource.StatusCode = ResourceStatusCode.Warning;
                    resource.LogText = "Too many executions exists within the monitoring lookback period";
                }
                else
                {
                    if (thresholds.MinExecutionCountError > -1 && count.ExecutionCount < thresholds.MinExecutionCountError)
                    {
                        resource.StatusCode = ResourceStatusCode.Error;
                        resource.LogText = "Too few executions exists within the monitoring lookback period";
                    }
                    else
                    {
                        if (thresholds.MinExecutionCountWarning > -1 && count.ExecutionCount < thresholds.MinExecutionCountWarning)
                        {
                            resource.StatusCode = ResourceStatusCode.Warning;
                            resource.LogText = "Too few executions exists within the monitoring lookback period";
                        }
                        else
                        {
                            //Duration
                            if (thresholds.DurationError > -1 && count.MaxDuration > thresholds.DurationError)
                            {
                                resource.StatusCode = ResourceStatusCode.Error;
                                resource.LogText = "One or more executions took a too long time to execute within the monitoring lookback period";
                            }
                            else
                            {
                                if (thresholds.DurationWarning > -1 && count.MaxDuration > thresholds.DurationWarning)
                                {
                                    resource.StatusCode = ResourceStatusCode.Warning;
                                    resource.LogText = "One or more executions took a too long time to execute within the monitoring lookback period";
                                }
                                else
                                {
                                    // Invocation counts are checked last, so they can only set a
                                    // status when counts and duration are both within limits.
                                    if (thresholds.MaxInvocationCountError > -1 && count.MaxInvocationCount > thresholds.MaxInvocationCountError)
                                    {
                                        resource.StatusCode = ResourceStatusCode.Error;
                                        resource.LogText = "Too many Action invocations exists within the monitoring lookback period";
                                    }
                                    else
                                    {
                                        if (thresholds.MaxInvocationCountWarning > -1 && count.MaxInvocationCount > thresholds.MaxInvocationCountWarning)
                                        {
                                            resource.StatusCode = ResourceStatusCode.Warning;
                                            resource.LogText = "Too many Action invocations exists within the monitoring lookback period";
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return resource;
        }

        /// <summary>
        /// Fills the period list for one resource group. Each period names the workflows whose
        /// statistics the query should compute for one lookback length, or from a clear time.
        /// Workflows with specific settings are placed first, and every remaining stored workflow
        /// is then put under the global lookback.
        /// </summary>
        private void AddPeriods(SubscriptionSettings subscriptionSettings, List<WorkflowRunsStatisticsQueryParamsTableType> periods, Guid subscriptionId, Guid resourceGroupId, string resourceGroupName, List<DbWorkflow> dbWorkflows)
        {
            // Settings are matched on the resource group name with plain ==, so a name that
            // differs only in case is not matched here.
            foreach (var sw in subscriptionSettings.Workflows.SpecificWorkflowSettings.Where(sf => sf.ResourceGroupName == resourceGroupName))
            {
                // The lookback is read as whole minutes, from the global settings or the specific
                // ones depending on UseGlobalThresholds.
                var lookbackMinutes = ((int)(sw.UseGlobalThresholds ? subscriptionSettings.Workflows.LookbackTimeSpan : sw.LookbackTimeSpan));

                if (sw.ClearDateTimeUTC.HasValue &&
                    sw.ClearDateTimeUTC != DateTime.MinValue &&
                    sw.ClearDateTimeUTC.Value.AddMinutes(lookbackMinutes) >= DateTime.UtcNow)
                    //Exclude since we are CLEARED...
                {
                    // A workflow cleared within its lookback gets a period of its own holding only
                    // LastClearDateTimeUTC. It is not merged with others, because its window
                    // starts at the clear time.
                    periods.Add(new WorkflowRunsStatisticsQueryParamsTableType
                    {
                        LastClearDateTimeUTC = sw.ClearDateTimeUTC,
                        Names = new List<string> {sw.Name},
                        SubscriptionId = subscriptionId,
                        ResourceGroupId = resourceGroupId
                    });

                    continue;
                }

                // Workflows that share a lookback length in the same resource group are merged
                // into one period. For example, with A at 30 minutes and B and C at 60 minutes,
                // this yields {30: [A]} and {60: [B, C]}.
                var period = periods.FirstOrDefault(f => f.LookBehindPeriodInMinutes == lookbackMinutes && f.SubscriptionId == subscriptionId && f.ResourceGroupId == resourceGroupId);

                if (period == null)
                {
                    periods.Add(new WorkflowRunsStatisticsQueryParamsTableType { LookBehindPeriodInMinutes = lookbackMinutes, Names = new List<string> { sw.Name }, SubscriptionId = subscriptionId, ResourceGroupId = resourceGroupId });
                }
                else
                {
                    period.Names.Add(sw.Name);
                }
            }

            // All stored workflow names for this group, used to find workflows that no specific
            // setting has covered yet.
            var allDbWorkflows = dbWorkflows.Select(a => a.Name).ToList();
            var existingWorkflowsNames =
                periods.Where(p => p.SubscriptionId == subscriptionId && p.ResourceGroupId == resourceGroupId)
                    .SelectMany(s => s.Names);

            // With no specific settings for this group, a single global period listing every
            // stored workflow is added.
            if (existingWorkflowsNames == null || existingWorkflowsNames.Count() == 0)
            {
                //Where no settings has been entered for Workflow thresholds, make sure to add a period with Global thresholds
                periods.Add(new WorkflowRunsStatisticsQueryParamsTableType { LookBehindPeriodInMinutes = (int)subscriptionSettings.Workflows.LookbackTimeSpan, Names = allDbWorkflows, SubscriptionId = subscriptionId, ResourceGroupId = resourceGroupId });
                return;
            }

            // Names are compared with default string equality. Continuing the example, with stored
            // workflows A, B, C and D and a 60-minute global lookback, D is missing and joins the
            // 60-minute period, giving {60: [B, C, D]}.
            var missingWorkflowNames = allDbWorkflows.Except(existingWorkflowsNames).ToList();

            // A period already using the global lookback length receives the missing names;
            // otherwise a new global period is created for them.
            var depricatedPeriod = periods.FirstOrDefault(p => p.SubscriptionId == subscriptionId && p.ResourceGroupId == resourceGroupId && p.LookBehindPeriodInMinutes == (int)subscriptionSettings.Workflows.LookbackTimeSpan);

            if (depricatedPeriod == null)
            {
                periods.Add(new WorkflowRunsStatisticsQueryParamsTableType { LookBehindPeriodInMinutes = (int)subscriptionSettings.Workflows.LookbackTimeSpan, Names = missingWorkflowNames, SubscriptionId = subscriptionId, ResourceGroupId = resourceGroupId });
                return;
            }
            
            depricatedPeriod.Names.AddRange(missingWorkflowNames);
        }

        /// <summary>
        /// Returns true for the first website in the resource group that is disabled or in the
        /// Stopped state and is used by at least one of the given workflows, matched on website
        /// name. A website changed within the last 3 minutes is skipped, and the loop moves on to
        /// the next one.
        /// </summary>
        private bool AnyStoppedWebsiteWeCareAbout(DbResourceGroup dbResourceGroup, List<DbWorkflow> dbWorkflows)
        {
            var webSiteDataAccess = new WebSitesDataAccess(_settings.MonitorAgentConnectionString);

            foreach (var webSite in webSiteDataAccess.SelectByResourceGroupId(dbResourceGroup.ResourceGroupId))
            {
                if (webSite.Enabled == false || webSite.State.Compare("Stopped", true))
                {
                    if (dbWorkflows.Where(dwf => dwf.WebSiteName.Compare(webSite.AzureName, true)).ToList().Any())
                    {
                        if (DateTimeOffset.UtcNow > webSite.Changed.AddMinutes(3))
                        {
                            //Ignore right after a change has been made (takes some time to start the App Service)... 
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the application name as "DisplayName/ResourceGroup", with "/siteName" added when
        /// a site is given, for example "Prod/rg-orders/site1". An application already in this
        /// result is reused, so every workflow on the same website shares one application id.
        /// Otherwise a new id is drawn and registered.
        /// </summary>
        private int GetApplicationId(DbSubscription dbSubscription, DbResourceGroup dbResourceGroup, ResourcesApplications result, string siteName = null)
        {
            var applicationName = siteName == null ? $"{dbSubscription.DisplayName}/{dbResourceGroup.GetName()}" : $"{dbSubscription.DisplayName}/{dbResourceGroup.GetName()}/{siteName}";
            var application = result.Applications.FirstOrDefault(a => a.Name == applicationName);

            if (application != null) return application.ApplicationId;

            var applicationId = _sourceManager.GetNextApplicationId();

            result.Applications.Add(new Application { ApplicationId = applicationId, Name = applicationName });
            return applicationId;
        }

        /// <summary>
        /// Adds two resources for each workflow in this resource group that is flagged
        /// ActiveInConfig and not excluded by a filter: the rated workflow itself and its "[Failed
        /// Runs]" resource, both under the workflow's website application.
        /// </summary>
        private void AddWorkflowResources(WorkflowsDataAccess workflowsDataAccess, DbSubscription dbSubscription, DbResourceGroup dbResourceGroup, SubscriptionSettings subscription, ResourcesApplications result,
            List<DbWorkflow> dbWorkflows, List<WorkflowRunsStatisticsTableType> stats)
        {
            // Failed run counts are loaded once per resource group and then matched to each
            // workflow by WorkflowId.
            var workflowsFailedRunsCount = workflowsDataAccess.CountFailedWorkflowRunsByResourceGroupId(dbResourceGroup.ResourceGroupId);

            foreach (var dbWorkflow in dbWorkflows.Where(w => w.ResourceGroup.ResourceGroupId == dbResourceGroup.ResourceGroupId && w.InternalStatus.HasFlag(InternalStatus.ActiveInConfig)))
            {
                var name = dbWorkflow.GetName();

                // Excluded workflows get no application, resource or failed-runs entry at all.
                if (WorkflowExclusionFilterMatch(subscription, name))
                {
                    continue;
                }

                //Create Workflow specific Application
                var applicationId = GetApplicationId(dbSubscription, dbResourceGroup, result, dbWorkflow.WebSiteName);

                var resource = CreateWorkflowResource(name, stats, subscription, applicationId, dbSubscription, dbResourceGroup, dbWorkflow);
                result.Resources.Add(resource);

                //Create Log Resource 
                var failedRunsCount = workflowsFailedRunsCount.FirstOrDefault(c => c.WorkflowId == dbWorkflow.WorkflowId);
                // Uses the same no-hubs or all-hubs-disabled test as the log configuration
                // resource. In that case the failed-runs resource is a fixed Warning instead of
                // being rated by GetRunStatusCode.
                if (subscription.EventHubs == null || subscription.EventHubs.Any() == false || subscription.EventHubs.Count(eh => eh.Enabled == false) == subscription.EventHubs.Count())
                {
                    //Everything is disabled...
                    var res = new Resource {ApplicationId = applicationId, CategoryId = AzureLogicAppCategories.LogicAppRuns, Name = $"{name} - [Failed Runs]", Description = $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}", StatusCode = ResourceStatusCode.Warning, LogText = "There is a problem with the Event Hub configuration. As a result, Logging and Monitoring of failed runs are currently disabled" };
                    
                    result.Resources.Add(res);
                }
                else
                {
                    // failedRunsCount may be null when no count row exists for the workflow;
                    // GetRunStatusCode receives it as it is.
                    var res = new Resource {ApplicationId = applicationId, CategoryId = AzureLogicAppCategories.LogicAppRuns, Name = $"{name} - [Failed Runs]", Description = $"Azure Subscription: {dbSubscription.AzureName}{Environment.NewLine}Resource Group: {dbResourceGroup.GetName()}", StatusCode = (ResourceStatusCode)dbWorkflow.GetRunStatusCode(failedRunsCount, out string logText), LogText = logText};
                    result.Resources.Add(res);
                }
            }
        }

        /// <summary>
        /// Tests the workflow name against each exclusion filter as a case-insensitive regular
        /// expression and stops at the first match. A filter that throws, for example an invalid
        /// pattern, is logged and skipped so the next filter is still tried.
        /// </summary>
        private static bool WorkflowExclusionFilterMatch(SubscriptionSettings subscription, string name)
        {
            var match = false;

            foreach (var excludeFilter in subscription.Workflows.ExcludeFilters)
            {
                try
                {
                    if (Regex.Match(name, excludeFilter.Filter, RegexOptions.IgnoreCase).Success == true)
                    {
                        match = true;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Encountered error while trying to match workflow exclusion filter", ex);
                }
            }

            return match;
        }

        /// <summary>
        /// Always adds the subscription application and the subscription resource to the result
        /// first, then fills in their names and status from the database. Returns the subscription
        /// row, or null when the database cannot be reached or the subscription is not found.
        /// </summary>
        private DbSubscription GetAzureDbSubscription(SubscriptionSettings subscription, ResourcesApplications result, int applicationId)
        {
            DbSubscription dbSubscription = null;
            var subscriptionsDataAccess = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString);
            var subscriptionApplication = new Application { ApplicationId = applicationId };
            
            result.Applications.Add(subscriptionApplication);

            var subscriptionResource = new Resource { ApplicationId = applicationId, CategoryId = AzureLogicAppCategories.AzureSubscription, StatusCode = ResourceStatusCode.Success };
            result.Resources.Add(subscriptionResource);

            // Without a database connection, the names come from the settings and the resource is
            // marked Unavailable. dbSubscription stays null, so no resource groups are processed.
            if (subscriptionsDataAccess.CanConnect == false)
            {
                subscriptionApplication.Name = subscription.Name;

                subscriptionResource.Name = subscription.GetNameOrDefault();
                subscriptionResource.StatusCode = ResourceStatusCode.Unavailable;
                subscriptionResource.LogText =
                    "Can not connect to the Agent database. Please get in touch with the system administrator. There is additional information in the diagnostics file";
            }
            else
            {
                // Guid.Parse throws a FormatException if AzureId is not in GUID format, and no
                // code in this method catches it.
                dbSubscription = subscriptionsDataAccess.SelectByUniqueKey(Guid.Parse(subscription.AzureId));

                if (dbSubscription == null)
                {
                    subscriptionApplication.Name = subscription.Name;

                    subscriptionResource.Name = subscription.GetNameOrDefault();
                    subscriptionResource.StatusCode = ResourceStatusCode.Unavailable;
                    subscriptionResource.LogText = "Subscription not found. Please get in touch with the system administrator to review the Azure access rights and/or the current Monitoring configuration";

                    return null;
                }

                // Once the row is found, the database display name and Azure name replace the
                // names from the settings.
                subscriptionApplication.Name = dbSubscription.DisplayName;
                subscriptionResource.Name = dbSubscription.AzureName;

                var workflowsDataAccess = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);
            }

            return dbSubscription;
        }
    }
}
