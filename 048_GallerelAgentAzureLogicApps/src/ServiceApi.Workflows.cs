/*
 * Handles the workflow part of the Logic Apps agent API. It builds the created/changed list with
 * monitoring and diagnostics markers, shows one workflow's details, saves per-workflow threshold
 * settings into the settings file, enables or disables a workflow through the Consumption or
 * Standard manager, and lists failed runs 20 per page. Every public or private action except the
 * list builder first calls a shared preparation helper (PrepareWorkflowForAnyAction or
 * CommonActionsWorkflows); a non-null result from it is returned unchanged and stops the action. A
 * workflow counts as having a specific configuration when an entry in SpecificWorkflowSettings
 * matches its ShortName, resource group name and web site name. Data access objects are created
 * per call from the agent connection string in _settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;

using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;

using LazyCache;

using Newtonsoft.Json;

using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Data;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    /// Azure Logic Apps (Consumption/Standard) API
    /// </summary>
    /// <remarks>
    /// Description: This API is used to scan the Azure environemnt for Logic Apps (Consumption/Standard) 
    /// information in order to find the runtime instance IDs. Based on these environments the Gallerel 
    /// REST API will be scanned for matching data.
    /// </remarks>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        #region Workflows

        /// <summary>
        /// Get the list of workflows within the Resource Group
        /// </summary>
        /// <param name="subscriptionSettings">Subscription settings</param>
        /// <param name="dbResourceGroup">Resource Group</param>
        /// <returns></returns>
        private List<DateTimeCreatedChangedViewModel> GetWorkflowsChangedList(SubscriptionSettings subscriptionSettings, DbResourceGroup dbResourceGroup)
        {
            // One view model is added per active workflow, so the list is empty when the query
            // returns null or no workflow has the Active flag.
            var workflowsChanged = new List<DateTimeCreatedChangedViewModel>();

            // A new data access object is made on each call from the monitor agent connection
            // string; nothing is kept between calls.
            var workflowsDa = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);

            var workflows = workflowsDa.SelectByResourceGroupId(dbResourceGroup.ResourceGroupId);

            // A null result from the query is treated like no workflows, and the empty list is
            // returned.
            if (workflows != null)
            {
                // Reorder by latest change
                workflows = workflows.OrderByDescending(w => w.Changed).ToList();

                // HasFlag is true when every bit of Active is set, so a status that combines
                // Active with other flags passes too. Rows keep the descending Changed order set
                // just above.
                foreach (var dbWorkflow in workflows.Where(wf => wf.InternalStatus.HasFlag(InternalStatus.Active)))
                {
                    // The initializer holds the negative diagnostics state (cross icon, "no
                    // Diagnostic entries" text). The try block below replaces it only when
                    // diagnostics load and one has the run-time enabled. EventHubNameFound starts
                    // true and is only ever cleared.
                    var createdChanged = new DateTimeCreatedChangedViewModel()
                    {
                        Name = dbWorkflow.AzureName,
                        LinkToAzurePortal = dbWorkflow.LinkToDetails,
                        Description = "TODO: Not yet implemented",
                        DiagnosticsIcon = "<i class=\"fal fa-fw fa-times-circle text-danger\"></i>",
                        DiagnosticsTitleText = "There are no Diagnostic entries with the Workflow run-time enabled. The Logging of the Workflow run-time to Gallerel is not possible",
                        EventHubNameFound = true,
                        WebSiteName = dbWorkflow.WebSiteName

                    };

                    // The global marker is the default and is overwritten only when a specific
                    // setting matches below.
                    createdChanged.MonitoringIcon = "<i class=\"fal fa-fw fa-globe text-primary\"> </i>";
                    createdChanged.MonitoringTitle = "This Workflow is using the global Monitoring configuration";

                    // All three fields must be equal by ==, which is an exact, case-sensitive
                    // comparison. The workflow's ShortName is matched, not its AzureName.
                    if (subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(wf => wf.ShortName == dbWorkflow.ShortName &&
                                                              wf.ResourceGroupName == dbResourceGroup.Name &&
                                                              wf.WebSite == dbWorkflow.WebSiteName) != null)
                    {
                        createdChanged.MonitoringIcon = "<i class=\"fal fa-fw fa-sliders-v text-primary\"> </i>";
                        createdChanged.MonitoringTitle = "This Workflow is using a specific Monitoring configuration";
                    }

                    // Times are converted to local time and then formatted with the configured
                    // culture. When a time is null the property stays unset.
                    if (dbWorkflow.AzureChangedTime.HasValue)
                    {
                        createdChanged.Changed = dbWorkflow.AzureChangedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                    }

                    if (dbWorkflow.AzureCreatedTime.HasValue)
                    {
                        createdChanged.Created = dbWorkflow.AzureCreatedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
                    }

                    // Diagnostics are loaded per workflow inside try, so one failing workflow does
                    // not stop the list. The finally block still adds its row.
                    try
                    {
                        var diagnostics = GetDiagnosticsList(subscriptionSettings, dbResourceGroup, dbWorkflow);

                        if (diagnostics.Count > 0)
                        {
                            // The guard is needed because Aggregate with no seed throws on an
                            // empty sequence. For example, hubs "hubA" and "hubB" join to "hubA,
                            // hubB".
                            createdChanged.EventHubNames = diagnostics.Select(d => d.EventHubName).Aggregate((current, next) => current + ", " + next);
                        }

                        // When at least one diagnostic has the run-time enabled, the icon and text
                        // switch to success. For example, 2 enabled out of 3 gives "2 diagnostic
                        // settings exist with the workflow run-time enabled".
                        if (diagnostics.Where(d => d.WorkflowRuntimeEnabled).Count() > 0)
                        {
                            createdChanged.DiagnosticsIcon = "<i class=\"fal fa-fw fa-check-square text-success\"></i>";
                            createdChanged.DiagnosticsTitleText = $"{diagnostics.Where(d => d.WorkflowRuntimeEnabled).Count()} diagnostic settings exist with the workflow run-time enabled";
                        }

                        // The flag is cleared as soon as the count of found event hub names
                        // differs from the total. For example, 3 diagnostics with 2 found gives
                        // false. An empty list compares 0 to 0, so the flag stays true.
                        if (diagnostics.Count() != diagnostics.Where(d => d.EventHubNameFound).Count())
                        {
                            createdChanged.EventHubNameFound = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and swallowed. The row keeps the negative
                        // diagnostics defaults from the initializer and no EventHubNames.
                        LogError($"There is a problem to load the diagnostics for workflow: {createdChanged.Name}. It may have been deleted in Azure", ex);
                    }
                    finally
                    {
                        // This runs on success and on failure. It appends the cache note to
                        // whichever title text is current, then adds the row, so every active
                        // workflow ends up in the list.
                        createdChanged.DiagnosticsTitleText += ". Information about the diagnostics setting stays in cache for 15 minutes for performance reasons. If you make changes in Azure, either wait a while, or restart the agent to update the cache immediately";

                        workflowsChanged.Add(createdChanged);
                    }
                }
            }

            return workflowsChanged;
        }

        /// <summary>
        /// Save specific Workflow threshold settings
        /// </summary>
        /// <param name="resourceName">Logic App Name</param>
        /// <param name="categoryName">Agent Category Name</param>
        /// <param name="applicationName">Agent Application Name</param>
        /// <param name="data">Data is definitions of thresholds</param>
        /// <returns></returns>
        private ApiCollection SaveSpecificWorkflow(string resourceName, string categoryName, string applicationName, string data)
        {
            try
            {
                // The helper may rewrite the three names through ref and resolves the
                // subscription, resource group and workflow through out parameters. Those values
                // are only used after the null check below.
                var responseOnError = this.PrepareWorkflowForAnyAction(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out DbSubscription dbSubscription, out DbResourceGroup dbResourceGroup, out DbWorkflow dbWorkflow);

                // Can we proceed?
                if (responseOnError != null)
                    return responseOnError; // No, we can not proceed, return the error message

                // Any exception from here on, including malformed JSON in data or a null result
                // being dereferenced, is caught below and returned as a 500.
                var viewModel = JsonConvert.DeserializeObject<WorkflowThresholds>(data);

                // DateTime.MinValue stands for "no clear time" and is turned into null when it is
                // stored below.
                DateTime clearDateTimeUTC = DateTime.MinValue;

                // A missing or blank value skips parsing. An unparsable value returns a 400 before
                // anything is written to the settings file.
                if (!string.IsNullOrWhiteSpace(viewModel.ClearDateTimeUTC))
                {
                    // DateTime.TryParse reads the text with the culture of the running thread.
                    if (!DateTime.TryParse(viewModel.ClearDateTimeUTC, out clearDateTimeUTC))
                    {
                        return Response_BadRequest("400", "Bad input", $"ClearDateTimeUTC is not a valid DateTime. ClearDateTimeUTC='{viewModel.ClearDateTimeUTC}'");
                    }
                }

                // The whole settings file is read again and only the matching entry is changed, so
                // all other settings are written back as they were. The subscriptionSettings from
                // the helper is not the object that gets saved.
                var serviceSettingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // The subscription is matched on AzureId, ignoring case. If none matches,
                // currentSubscription is null, the next line throws, and the catch returns a 500.
                var currentSubscription = serviceSettingsModel.Subscriptions.FirstOrDefault(s => Strings.Compare(s.AzureId, dbSubscription.AzureId.ToString(), true));

                // Unlike the exact == checks used for display, this lookup ignores case on all
                // three keys.
                var workflow = currentSubscription.Workflows.SpecificWorkflowSettings.FirstOrDefault(f => Strings.Compare(f.ResourceGroupName, dbResourceGroup.Name, true) &&
                                                                Strings.Compare(f.ShortName, resourceName, true) &&
                                                                Strings.Compare(f.WebSite, dbWorkflow.WebSiteName, true));

                // When no entry matches, a new one is appended to the loaded model and filled in
                // by the assignments below.
                if (workflow == null)
                {
                    workflow = new SpecificWorkflowSetting();
                    currentSubscription.Workflows.SpecificWorkflowSettings.Add(workflow);
                }

                // Start by reading the whole file, save all other settings but update Specific Workflow configuration
                workflow.UseGlobalThresholds = viewModel.UseGlobalThresholds;

                // Every threshold is copied from the request as-is, with no range checks in this
                // method.
                workflow.MaxExecutionCountError = viewModel.MaxExecutionCountError;
                workflow.MaxExecutionCountWarning = viewModel.MaxExecutionCountWarning;
                workflow.MaxInvocationCountError = viewModel.MaxInvocationCountError;
                workflow.MaxInvocationCountWarning = viewModel.MaxInvocationCountWarning;
                workflow.MinExecutionCountError = viewModel.MinExecutionCountError;
                workflow.MinExecutionCountWarning = viewModel.MinExecutionCountWarning;

                // The identity keys are always rewritten from the resolved values. An entry found
                // through a case-insensitive match is stored with the current spelling, so the
                // exact == checks elsewhere can match it.
                workflow.ShortName = resourceName;
                workflow.WebSite = dbWorkflow.WebSiteName;
                workflow.ResourceGroupName = dbResourceGroup.Name;

                workflow.DurationError = viewModel.DurationError;
                workflow.DurationWarning = viewModel.DurationWarning;

                // The MinValue sentinel becomes null. An input that parses to 0001-01-01 00:00 is
                // therefore stored as no clear time.
                workflow.ClearDateTimeUTC = clearDateTimeUTC == DateTime.MinValue ? (DateTime?)null : clearDateTimeUTC;
                workflow.Description = viewModel.Description;
                workflow.LookbackTimeSpan = viewModel.LookbackTimeSpan;

                // Save to file
                SaveConfigToFile(serviceSettingsModel);

                // On success the response carries a single item whose ExecutedActionMessage has
                // StatusOk set.
                var collection = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = new ExecutedActionMessage
                            {
                                StatusOk = true
                            }
                        }
                    }
                };

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // The same text is logged with the exception and returned in the 500 response,
                // with a pointer to the diagnostics file added.
                var errorMessage = $"There is a problem to save the specfic Monitoring threshold for Workflow: '{resourceName}'. Message: {ex.Message}.";

                LogError(errorMessage, ex);

                return Response_InternalServerError("500", "Exception", $"{errorMessage} Please review the diagnostics file for additional information.");
            }
        }

        /// <summary>
        /// Details about Azure Logic Apps Workflow
        /// </summary>
        /// <param name="resourceName">Workflow Name</param>
        /// <param name="categoryName">Agent Category Name</param>
        /// <param name="applicationName">Agent Application Name</param>
        /// <returns></returns>
        private ApiCollection DetailsWorkflow(string resourceName, string categoryName, string applicationName)
        {
            // This method has no surrounding try, so an exception outside the diagnostics block
            // reaches the caller.
            var responseOnError = this.PrepareWorkflowForAnyAction(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out DbSubscription dbSubscription, out DbResourceGroup dbResourceGroup, out DbWorkflow dbWorkflow);

            // Can we proceed?
            if (responseOnError != null)
                return responseOnError; // No, we can not proceed, return the error message

            // Stays null when the workflow has no clear time; otherwise it holds the local time
            // formatted with the configured culture.
            string clearTime = null;

            if (dbWorkflow.ClearTime.HasValue)
            {
                clearTime = dbWorkflow.ClearTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
            }

            // ShowDisableInConfig uses ==, not HasFlag, so it is true only when the status is
            // exactly ActiveInConfig.
            var viewModel = new WorkflowDetailsViewModel
            {
                SubscriptionName = dbSubscription.AzureName,
                SubscriptionId = $"{dbSubscription.AzureId}",
                Name = dbWorkflow.GetName(),
                WebSiteName = dbWorkflow.WebSiteName,
                LinkToAzure = dbWorkflow.LinkToDetails,
                ResourceGroupName = dbResourceGroup.GetName(),
                WorkflowLocation = this.GetLocationDisplayName(subscriptionSettings, dbWorkflow.Location),
                State = dbWorkflow.State,
                ClearTime = clearTime,
                ShowDisableInConfig = dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig

            };

            // Defaults to the global configuration; changed to "Specific" when a matching entry is
            // found below.
            viewModel.MonitoringTitle = "This Workflow is using the global Monitoring configuration";
            viewModel.MonitoringText = "Global";

            // Same exact, case-sensitive three-key match as in the changed list.
            if (subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(wf => wf.ShortName == dbWorkflow.ShortName &&
                                                                        wf.ResourceGroupName == dbResourceGroup.Name &&
                                                                        wf.WebSite == dbWorkflow.WebSiteName) != null)
            {
                viewModel.MonitoringTitle = "This Workflow is using a specific Monitoring configuration";
                viewModel.MonitoringText = "Specific";
            }

            // Created and changed times are formatted only when present; otherwise the formatted
            // properties stay unset.
            if (dbWorkflow.AzureCreatedTime.HasValue)
            {
                viewModel.CreatedTimeFormatted = dbWorkflow.AzureCreatedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
            }

            if (dbWorkflow.AzureChangedTime.HasValue)
            {
                viewModel.ChangedTimeFormatted = dbWorkflow.AzureChangedTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo);
            }

            // If GetDiagnosticsList throws, AddRange never runs, so no diagnostics are added. The
            // failure is logged and the details are still returned.
            try
            {
                // Find the diagnostic settings for the workflow
                viewModel.Diagnostics.AddRange(GetDiagnosticsList(subscriptionSettings, dbResourceGroup, dbWorkflow));
            }
            catch (Exception ex)
            {
                LogError($"There is a problem to load the diagnostics for workflow: {viewModel.Name}. It may have been deleted in Azure", ex);

            }

            // Sorting is skipped for zero or one entry. string.CompareTo orders names with the
            // current culture's rules.
            if (viewModel.Diagnostics.Count > 1)
            {
                viewModel.Diagnostics.Sort(delegate (Diagnostic a, Diagnostic b) {
                    return a.Name.CompareTo(b.Name);
                });
            }

            // The single view model is wrapped in a collection and rendered with the
            // "WorkflowDetails" template.
            var collection = CreateCollection_SingleOk(viewModel);
            collection.Template = GetTemplate("WorkflowDetails");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Enable Azure Logic App (Consumption/Standard)
        /// </summary>
        /// <param name="resourceName">Logic App Name</param>
        /// <param name="categoryName">Agent Category Name</param>
        /// <param name="applicationName">Agent Application Name</param>
        /// <returns></returns>
        public ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Besides the error check, the helper supplies the credentials and the
                // subscription name, resource group name, subscription id and web site used by the
                // lookup and the Azure call below.
                var responseOnError = this.CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string subscriptionId, out string webSite);

                // Can we proceed?
                if (responseOnError != null)
                    return responseOnError; // No, we can not proceed, return the error message

                var workflowsDa = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);

                var dbWorkflow = workflowsDa.SelectByName(subscriptionName, resourceGroupName, subscriptionId);

                // A failed database lookup returns a 400 with code "1" before any Azure call is
                // made.
                if (dbWorkflow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                // The Error model carries both outcomes: Title is "Success" or "Error", and the
                // template chosen below tells them apart.
                var def = new Error();
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                // The Azure connection is built from the subscription's tenant, client id and
                // secret, plus its management endpoint and authority host.
                IAzureApiConnection azureConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };

                bool result = false;

                // An empty or blank web site name selects the Consumption manager, called with the
                // workflow name only. Any web site name selects the Standard manager, called with
                // both the site and the workflow name.
                if (string.IsNullOrWhiteSpace(webSite))
                {
                    // Try Consumption
                    var logicAppManager = new LogicAppsManager(azureConnection, subscriptionSettings.AzureId, resourceGroupName, subscriptionSettings.AzureName);

                    result = logicAppManager.EnableWorkflow(resourceName);
                }
                else
                {
                    // Standard
                    var logicAppManagerStandard = new LogicAppsManagerStandard(azureConnection, subscriptionSettings.AzureId, resourceGroupName, subscriptionSettings.AzureName);

                    result = logicAppManagerStandard.EnableWorkflow(webSite, resourceName);

                }

                // The database is changed only when the Azure call reports success.
                if (result)
                {
                    // Uppdatera även status i databasen
                    dbWorkflow = workflowsDa.SelectById(dbWorkflow.WorkflowId);

                    // The state string written here is the one DetailsWorkflow shows as State.
                    dbWorkflow.State = "Enabled";

                    workflowsDa.Update(dbWorkflow);

                    def.Title = "Success";
                    def.Message = $"The Logic App '{resourceName}' is now enabled";


                    collection.Items.Add(new Item
                    {
                        Data = def
                    });

                    // The "Execute" template renders success and the "Exception" template renders
                    // failure.
                    collection.Template = GetTemplate("Execute");
                }
                else
                {
                    def.Title = "Error";
                    def.Message = $"Unknown error, please check the Azure Portal for additional information. Can not enable the Logic App: '{resourceName}'";

                    collection.Items.Add(new Item
                    {
                        Data = def
                    });

                    collection.Template = GetTemplate("Exception");
                }

                // Both outcomes return an OK response. A false result from Azure shows only in the
                // item's Title and template.
                return Response_Ok(collection);

            }
            catch (Exception ex)
            {
                // Thrown errors, including ones from the Azure managers or the database, are
                // logged and returned as a 500 carrying the exception message.
                var errorMessage = $"Error occurred when try to Enable Logic App '{resourceName}', Error: {ex.Message}";

                LogError(errorMessage, ex);

                return Response_InternalServerError("500", "Error to Enable Logic App", errorMessage);
            }

        }

        /// <summary>
        /// Disable Azure Logic App
        /// </summary>
        /// <param name="resourceName">Logic App Name</param>
        /// <param name="categoryName">Agent Category Name</param>
        /// <param name="applicationName">Agent Application Name</param>
        /// <returns></returns>
        public ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var responseOnError = this.CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string subscriptionId, out string webSite);

                // Can we proceed?
                if (responseOnError != null)
                    return responseOnError; // No, we can not proceed, return the error message

                var workflowsDa = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);

                var dbWorkflow = workflowsDa.SelectByName(subscriptionName, resourceGroupName, subscriptionId);

                if (dbWorkflow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                IAzureApiConnection azureConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };

                bool result = false;

                // Uses the same Consumption/Standard choice as EnableLogicApp: a blank web site
                // name calls the Consumption manager with the workflow name only.
                if (string.IsNullOrWhiteSpace(webSite))
                {
                    // Try Consumption
                    var logicAppManager = new LogicAppsManager(azureConnection, subscriptionSettings.AzureId, resourceGroupName, subscriptionSettings.AzureName);

                    result = logicAppManager.DisableWorkflow(resourceName);
                }
                else
                {
                    // Standard
                    var logicAppManagerStandard = new LogicAppsManagerStandard(azureConnection, subscriptionSettings.AzureId, resourceGroupName, subscriptionSettings.AzureName);

                    // For Standard, the web site name and the workflow name are both passed to the
                    // manager.
                    result = logicAppManagerStandard.DisableWorkflow(webSite, resourceName);
                }


                // Here the response objects are created after the Azure call. They are filled the
                // same way as when enabling.
                var def = new Error();
                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                // The stored state is changed only after Azure reports the disable succeeded.
                if (result)
                {
                    // Uppdatera även status i databasen
                    dbWorkflow = workflowsDa.SelectById(dbWorkflow.WorkflowId);

                    // The row is re-read by id before this assignment, and only State is changed
                    // before the update.
                    dbWorkflow.State = "Disabled";

                    workflowsDa.Update(dbWorkflow);

                    def.Title = "Success";
                    def.Message = $"The Logic App '{resourceName}' is now disabled";


                    collection.Items.Add(new Item
                    {
                        Data = def
                    });

                    collection.Template = GetTemplate("Execute");
                }
                else
                {
                    def.Title = "Error";
                    def.Message = $"Unknown error, please check the Azure Portal for additional information. Can not disable the Logic App: '{resourceName}'";

                    collection.Items.Add(new Item
                    {
                        Data = def
                    });

                    // A false result still ends in an OK response, rendered with the "Exception"
                    // template.
                    collection.Template = GetTemplate("Exception");
                }

                // Only thrown exceptions turn into a 500; a false result from Azure does not.
                return Response_Ok(collection);

            }
            catch (Exception ex)
            {
                // The message includes the workflow name and the exception text. It is both logged
                // and returned to the caller.
                var errorMessage = $"Error occurred when try to Disable Logic App '{resourceName}', Error: {ex.Message}";

                LogError(errorMessage, ex);

                return Response_InternalServerError("500", "There is a problem disabling the Logic App", errorMessage);
            }

        }

        /// <summary>
        /// List failed Workflow Runs (Instances)
        /// </summary>
        /// <param name="resourceName">Logic App Name</param>
        /// <param name="categoryName">Agent Category</param>
        /// <param name="applicationName">Agent Instance Name</param>
        /// <param name="page">Page number</param>
        /// <returns></returns>
        public ApiCollection ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, int page)
        {
            // This method has no try/catch, so database or template errors reach the caller.
            var responseOnError = this.CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string subscriptionId, out string webSite);

            // Can we proceed?
            if (responseOnError != null)
                return responseOnError; // No, we can not proceed, return the error message

            // Page numbers below 1 are clamped. For example, 0 or -3 becomes page 1. Pages above
            // the last one are not clamped here.
            if (page <= 0)
            {
                page = 1;
            }

            var workflowsDa = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);

            var dbWorkflow = workflowsDa.SelectByName(subscriptionName, resourceGroupName, subscriptionId);

            if (dbWorkflow == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
            }

            // Runs and resource groups each get their own data access object on the same
            // connection string.
            var workflowRunsDa = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);

            var resourceGroupsDa = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);

            // The resource group may be missing. The view model reads its link with ?., so the
            // link is null in that case and nothing throws.
            var dbResourceGroup = resourceGroupsDa.SelectByName(subscriptionSettings.GetAzureId, resourceGroupName);

            // Create pagination
            var maxItems = workflowRunsDa.CountByWorkflowId(dbWorkflow.WorkflowId, WorkflowRunsStatus.FAILED.StatusCode);

            // When the failed-run count is 0 the run query is skipped and Runs is an empty list.
            List<object> rows = new List<object>();

            if (maxItems > 0)
            {
                // Only runs with the FAILED status code are fetched. The page size 20 here must
                // stay equal to the 20 given to the pagination model.
                var runs = workflowRunsDa.SelectByWorkflowId(dbWorkflow.WorkflowId, WorkflowRunsStatus.FAILED.StatusCode, 20, page);

                for (int i = 0; i < runs.Count; i++)
                {
                    // The index passed is the row's position within this page, 0 to 19, not its
                    // position across all pages.
                    rows.Add(CreateRunRow(runs[i], i, webSite));
                }
            }

            // Pagination is built from the total failed count, the clamped page and a page size of
            // 20, and GeneratePages must run before the model is rendered.
            var pag = new PaginationViewModel(maxItems, page, 20);

            pag.GeneratePages();

            // Create ViewModel for Mustache Template
            var viewModel = new
            {
                WorkflowName = dbWorkflow.GetName(),
                LinkToWorkflow = dbWorkflow.LinkToDetails,
                SubscriptionName = subscriptionSettings.AzureName,
                LinkToSubscription = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.AzureId}/",
                ResourceGroupName = resourceGroupName,
                LinkToResourceGroup = dbResourceGroup?.LinkToDetails,
                logEnabled = subscriptionSettings.Log.Enabled,
                LogAgentId = subscriptionSettings.Log.LogAgentId,
                Pages = pag,
                Runs = rows,
                IsStandard = !string.IsNullOrWhiteSpace(webSite)
            };

            // The anonymous view model goes in a single-item collection rendered with
            // "ManageFailedWorkflowRuns". IsStandard is true whenever a web site name is present.
            var collection = CreateCollection_SingleOk(viewModel);
            collection.Template = GetTemplate("ManageFailedWorkflowRuns");
            return Response_Ok(collection);
        }

        #endregion

    }
}
