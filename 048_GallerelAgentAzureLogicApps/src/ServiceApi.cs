/*
 * Routes monitoring-agent requests for Logic Apps, Resource Groups, Azure Subscriptions and Log
 * Configuration to category-specific handlers, and lists the actions each category offers. Edit,
 * Save, Details, Statistics and Inactivate each pass their three arguments by ref to
 * StandardUrlEncoded, then compare categoryName against fixed strings; an unmatched category gets
 * an error collection. Configuration changes go through SaveConfigToFile, which hands the model to
 * UpdateServiceSettingsFromModel, writes the settings file and then drops the cached configuration
 * entry. Inactivation clears the ActiveInConfig flag on database rows. GetDiagnosticsList reads
 * Azure diagnostic settings through the shared _cache with a retry policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Managers.Monitor;
using Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;

using LazyCache;
using Polly;

using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Field = Gallerel.Libraries.Models.Generic.Mustache.Fields.Field;
using FieldType = Gallerel.Libraries.Models.Generic.Mustache.Fields.FieldType;
using InternalStatus = Gallerel.Agent.AzureLogicApps.Models.Database.InternalStatus;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    ///     Models for the Agent Services API
    /// </summary>
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        /// <summary>
        /// Key of the cached configuration entry. SaveConfigToFile removes it after the file is
        /// written, so the next reader loads the new contents.
        /// </summary>
        private readonly string _cacheKeyConfiguration;
        private readonly string _cacheKeySource;
        private readonly string _cacheKeyAzures;

        /// <summary>
        /// Supplies MonitorAgentConnectionString to every data access object created here, and is
        /// passed as IServiceSettings to UpdateServiceSettingsFromModel when configuration is
        /// saved.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// LazyCache store used by GetDiagnosticsList to hold Azure lookups for 15 minutes; being
        /// internal, other code in the same assembly can reach it.
        /// </summary>
        internal readonly IAppCache _cache;

        private readonly SourceManager _sourceManager;
        private readonly WorkflowsPartialManager _workflowsPartialManager;

        /// <summary>
        /// Get all Actions possible to execute.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<Action> GetActions(string filter)
        {
            // The three hidden fields have the same names as the three parameters that Edit, Save,
            // Details, Statistics and Inactivate take.
            var resourceNameField = new Field() { Name = "resourceName", FieldType = FieldType.Hidden, Description = "Name of the Resource" };
            var categoryNameField = new Field() { Name = "categoryName", FieldType = FieldType.Hidden, Description = "Name of the Category" };
            var applicationNameField = new Field() { Name = "applicationName", FieldType = FieldType.Hidden, Description = "Name of the Application" };

            // Every Action built below references this same list instance, so a change to it after
            // return shows up in all of them.
            var fields = new List<Field> { resourceNameField, categoryNameField, applicationNameField };

            var actions = new List<Action>();

            // The switch compares exact strings; a null or unknown filter matches no case and the
            // method returns an empty list.
            switch (filter)
            {
                // The Logic App category offers seven actions. Names such as Details, Edit and
                // Inactivate match the public methods of this class that handle them.
                case "Logic App":
                    // Each ActionId is a fixed GUID literal, so an action keeps the same identity
                    // on every call.
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("82DDBF0B-76CE-445B-A1A5-0604248E7B7F"),
                        DisplayName = "Enable",
                        Name = "EnableLogicApp",
                        Description = "Enable the Logic App",
                        Method = "POST",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("C1F9FFB9-AE8F-403F-AC53-47A79A0FD5A0"),
                        DisplayName = "Disable",
                        Name = "DisableLogicApp",
                        Description = "Disable the Logic App",
                        Method = "POST",
                        Fields = fields
                    });


                    // Handled by Details, which sends the Logic App category to DetailsWorkflow.
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("5B5164E2-03F6-4952-B079-31542627C5B9"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display Logic Apps details",
                        Method = "GET",
                        Fields = fields
                    });

                    // Handled by Inactivate, which refuses unless the workflow's status is exactly
                    // ActiveInConfig.
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("FC48D32A-08AD-470C-86C3-DEA6EC0F644B"),
                        DisplayName = "Inactivate",
                        Name = "Inactivate",
                        Description = "Inactivate Monitoring of the Logic App",
                        Method = "POST",
                        Fields = fields
                    });

                    // Handled by Edit, which supports only the Logic App category.
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("58413B11-DB3B-43ED-9931-F6D79619328F"),
                        DisplayName = "Edit thresholds",
                        Name = "Edit",
                        Description = "Manage monitoring thresholds",
                        Method = "GET",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("E36B8182-A998-4817-BBFF-AC73F9950E93"),
                        DisplayName = "Ignore evaluation errors",
                        Name = "IgnoreEvaluation",
                        Description = "Reset evaluation for errors and warnings until the look-back timespan has elapsed",
                        Method = "POST",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("5A186BE4-0B31-4CC9-95F0-6BB74EE96525"),
                        DisplayName = "View history",
                        Name = "WorkflowRunsHistory",
                        Description = "Display Logic Apps run history",
                        Method = "GET",
                        Fields = fields
                    });
                    break;
                // Failed Runs has no Details action, and Details below has no branch for this
                // category, so it would return the not-found response.
                case "Failed Runs":
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("45C4DF73-74D1-4A10-9781-24C1FDB68E68"),
                        DisplayName = "Manage failed runs",
                        Name = "ListFailedWorkflowRuns",
                        Description = "List failed Logic App runs",
                        Method = "GET",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("6C8EB3BB-5527-4710-B57A-C2129E3BD0E6"),
                        DisplayName = "Clear all failed runs ",
                        Name = "ClearAllFailedWorkflowRuns",
                        Description = "Clear failed Logic App runs",
                        Method = "POST",
                        Fields = fields
                    });
                    break;
                // The Resource Group pair maps to ResourceGroupDetails and ResourceGroupStatistics
                // through Details and Statistics.
                case "Resource Group":
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("5BCA1E7F-6A84-43A9-9EAA-77987520BD5D"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display Resource Group details.",
                        Method = "GET",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("698B70A1-3C80-451B-9B30-FD13F645DFFF"),
                        DisplayName = "Statistics",
                        Name = "Statistics",
                        Description = "Display statistics about Logic Apps in the Resource Group details",
                        Method = "GET",
                        Fields = fields
                    });
                    break;
                // The Azure Subscription pair maps to SubscriptionDetails and
                // SubscriptionStatistics through Details and Statistics.
                case "Azure Subscription":
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("DF2D4178-5DE5-48C1-9C29-ACCFEA63F5FB"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display Azure Subscription details.",
                        Method = "GET",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("D6FE5B1C-82FF-40B1-94DB-EE55E6797F38"),
                        DisplayName = "Statistics",
                        Name = "Statistics",
                        Description = "Display statistics about Logic Apps for all the Resource Groups",
                        Method = "GET",
                        Fields = fields
                    });
                    break;
                // Details for this category goes to LogConfigurationDetails, which receives only
                // resourceName.
                case "Log Configuration":
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("B748D8A9-BEB5-4231-91CA-3D9ED5063D02"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display Log Configuration details.",
                        Method = "GET",
                        Fields = fields
                    });

                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("EA3DA0AF-DCAF-4BDD-9051-582A4E34CDE7"),
                        DisplayName = "Manage Diagnostic settings",
                        Name = "DiagnosticsSettings",
                        Description = "Manage Diagnostic Settings",
                        Method = "GET",
                        Fields = fields
                    });
                    break;
            }

            // For a filter that matched no case, this is an empty, non-null list.
            return actions;
        }

        /// <summary>
        /// This is real logic to Edit this Business Service.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            // The arguments are passed by ref, so any rewriting happens before the category
            // comparison and before the handler sees them.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                //  Is it some Logic App to be edited?
                if (Strings.Compare(categoryName, "Logic App", true))
                {
                    // Logic App is the only category Edit dispatches; every other category falls
                    // through to the error response.
                    return EditWorkflow(resourceName, categoryName, applicationName);
                }
                return Response_InternalServerError("400", "Bad Category", $"The category '{categoryName}' does not implement the Save method");
            }
            catch (Exception ex)
            {
                // Exceptions from the comparison or from EditWorkflow become an error collection
                // that carries ex.Message, so the caller gets a response instead of an exception.
                return Response_InternalServerError("500", "Exception", $"Failed to save '{categoryName}' configuration '{resourceName}'.\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// This is real logic to perform when saving.
        /// </summary>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            // Normalized by ref before any category check, as in the other entry points.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            try
            {
                //  Is it some Azure Subscription to be saved?
                if (Strings.Compare(categoryName, "Azure Subscription", true))
                {
                    return SaveSubscriptionConfiguration(resourceName, applicationName, data);
                }
                //  Is it some Resource Group to be saved?
                if (Strings.Compare(categoryName, "Resource Group", true))
                {
                    return SaveResourceGroupConfiguration(resourceName, applicationName, data);
                }

                //  Is it some Logic App to be saved?
                if (Strings.Compare(categoryName, "Logic App", true))
                {
                    return SaveSpecificWorkflow(resourceName, categoryName, applicationName, data);
                }

                return Response_InternalServerError("400", "Bad Category", $"The category '{categoryName}' does not implement the Save method");
            }
            catch (Exception ex)
            {
                // Catches exceptions from all three save handlers, including those from
                // SaveConfigToFile when a handler reaches it, and turns them into an error
                // response.
                return Response_InternalServerError("500", "Exception", $"Failed to save '{categoryName}' configuration '{resourceName}'.\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// Writes the configuration first; if SaveConfigToFile throws, the exception propagates and
        /// no OK collection is built.
        /// </summary>
        private ApiCollection SaveAndReturnStatusOK(SettingsModel settingsModel)
        {
            // Save file and Remove cache.
            SaveConfigToFile(settingsModel);

            // The success reply is a single-item collection whose Data is an ExecutedActionMessage
            // with StatusOk set.
            var item = new ExecutedActionMessage()
            {
                StatusOk = true
            };

            var collection = new Collection
            {
                Items = new List<Item>()
            };
            collection.Items.Add(new Item()
            {
                Data = item
            });

            return Response_Ok(collection);
        }

        /// <summary>
        /// Order matters: the settings are updated, the file is written, and only then is the cache
        /// entry dropped, so a reader after the removal finds the new file. If the write throws,
        /// the cache entry stays.
        /// </summary>
        private void SaveConfigToFile(SettingsModel settingsModel)
        {
            // The field is copied into a local so that it can be passed by ref; if the callee
            // assigns a new instance, only this local changes, not _settings.
            IServiceSettings serviceSettings = _settings;

            UpdateServiceSettingsFromModel(ref serviceSettings, settingsModel);

            WriteToSettingsFileJson(settingsModel);

            // A new helper instance is created on each call and is separate from _cache, so cached
            // diagnostic lookups are not cleared here.
            var cacheService = new Gallerel.Libraries.Api.Extensions.Cache();
            cacheService.Remove(_cacheKeyConfiguration);
        }

        /// <summary>
        /// This is real logic to perform when showing Details for an object in this Business Service.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            // Unlike Edit and Save, the comparisons below pass no third argument to
            // Strings.Compare.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Categories are tried in order; each match returns at once.
            if (Strings.Compare(categoryName, "Logic App"))
            {
                return DetailsWorkflow(resourceName, categoryName, applicationName);
            }

            if (Strings.Compare(categoryName, "Resource Group"))
            {
                return ResourceGroupDetails(resourceName, categoryName, applicationName);
            }

            if (Strings.Compare(categoryName, "Azure Subscription"))
            {
                return SubscriptionDetails(resourceName, categoryName, applicationName);
            }

            if (Strings.Compare(categoryName, "Log Configuration"))
            {
                return LogConfigurationDetails(resourceName);
            }

            // Reached for any other category, including Failed Runs.
            return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
        }

        /// <summary>
        /// This is real logic to perform when showing Statistics for an object in this Business Service.
        /// </summary>
        public ApiCollection Statistics(string resourceName, string categoryName, string applicationName)
        {
            // Only Resource Group and Azure Subscription have statistics; any other category gets
            // the not-found response.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            //  Is it statistics about the Resource Group?
            if (Strings.Compare(categoryName, "Resource Group"))
            {
                return ResourceGroupStatistics(resourceName, categoryName, applicationName);
            }

            if (Strings.Compare(categoryName, "Azure Subscription"))
            {
                return SubscriptionStatistics(resourceName, categoryName, applicationName);
            }

            return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
        }

        /// <summary>
        /// This is only when a workflow or resource group should be inactivated (removed) from the Gallerel configuration.
        /// </summary>
        public ApiCollection Inactivate(string resourceName, string categoryName, string applicationName)
        {
            // Inactivate has no try/catch, so exceptions from the lookups and updates below
            // propagate to the caller.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            //  Is it for a specific Logic App?
            if (Strings.Compare(categoryName, "Logic App"))
            {
                //  Common settings from place.
                var result = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName,
                    out SubscriptionSettings subscriptionSettings,
                    out string azureResourceGroupName, out string azureSiteName, out string azureWorkflowName, out string mustachePhrase);

                //  Return fail validation.
                if (result != null)
                {
                    // A non-null result from CommonActionsWorkflows is a ready-made failure
                    // response and is returned unchanged.
                    return result;
                }

                // A new data access object is created for each request from the configured
                // connection string.
                var workflowDataAccess = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);
                // The workflow is found by resource group, site and workflow name; no match yields
                // the bad-request reply below.
                var dbWorkflow = workflowDataAccess.SelectByName(azureResourceGroupName, azureSiteName, azureWorkflowName);

                if (dbWorkflow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", $"There is a problem with matching the Logic App with the current Azure subscription");
                }

                // Equality, not a flag test: a status that has ActiveInConfig together with any
                // other flag, or lacks it, is refused with the message about the Logic App still
                // existing in Azure.
                if (InternalStatus.ActiveInConfig != dbWorkflow.InternalStatus)
                {
                    return Response_BadRequest("1", "Input data incorrect", $"You cannot inactivate a Logic App that still exists in Azure. To properly remove the Logic App, please use the filter, or Exclude the Resource");
                }

                //  Inactivate the Logic App.
                dbWorkflow.InternalStatus &= ~InternalStatus.ActiveInConfig;
                // The check above makes the status exactly ActiveInConfig, so clearing that bit
                // leaves no flags set (value 0) before the row is persisted.
                workflowDataAccess.Update(dbWorkflow);

                // The Error model carries the success text here; the Execute template decides how
                // it is shown.
                var error = new Error()
                {
                    Title = "Success",
                    Message = $"The Logic App '{dbWorkflow.Name}' is now inactive and will be removed on the next synchronization"
                };
                var collection = CreateCollection_SingleOk(error);
                collection.Template = GetTemplate("Execute");
                return Response_Ok(collection);
            }

            //  Is it for a specific Resource Group ?
            if (Strings.Compare(categoryName, "Resource Group"))
            {
                //  Common settings from place.
                var result = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, out SubscriptionSettings subscriptionSettings, out string mustachePhrase, out string resourceGroupName);

                // Non-null means CommonActionsResourceGroup already built a failure response.
                if (result != null)
                {
                    return result;
                }

                //  Disable the Resource Group in the database.
                var subscriptionDataAccess = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString);
                // Precondition: subscriptionSettings.AzureId must be text that Guid.Parse accepts,
                // because it is the lookup key for the subscription row.
                var dbSubscription = subscriptionDataAccess.SelectByUniqueKey(Guid.Parse(subscriptionSettings.AzureId));

                var resourceGroupsDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
                // The resource group row is matched by the subscription's database id and the
                // group name.
                var dbResourceGroup = resourceGroupsDataAccess.SelectByUniqueKey(dbSubscription.SubscriptionId, resourceGroupName);

                if (dbResourceGroup == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", $"The provided information does not match any of the Resource Groups for the Azure subscription specified");
                }
                else
                {
                    // The database row is only flagged, while the matching configuration entry
                    // below is removed from the settings, in memory and in the settings file.
                    dbResourceGroup.InternalStatus &= ~InternalStatus.ActiveInConfig;
                    // The row is kept with ActiveInConfig cleared and the other flags untouched,
                    // unlike the configuration entry, which is deleted.
                    resourceGroupsDataAccess.Update(dbResourceGroup);

                    // Remove any Resource Group with this name from the agent configuration.
                    var deleteResourceGroup = subscriptionSettings.ResourceGroups.FirstOrDefault(r => Strings.Compare(r.Name, resourceGroupName, true) == true);

                    if (deleteResourceGroup != null)
                    {
                        // Only the first matching entry is removed from the in-memory list, while
                        // the file edit below removes every entry with this name.
                        subscriptionSettings.ResourceGroups.Remove(deleteResourceGroup);
                    }

                    // Remove it from the settings file too; saving also drops the cached configuration.
                    var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                    // The null-conditional operator means that if no subscription in the file has
                    // this AzureId, nothing is removed, but the model is still saved on the next
                    // line.
                    settingsModel.Subscriptions.FirstOrDefault(s => Strings.Compare(s.AzureId, subscriptionSettings.AzureId, true))?.ResourceGroups.RemoveAll(r => Strings.Compare(r.Name, resourceGroupName, true) == true);
                    // The model read from the file, not the in-memory subscriptionSettings, is
                    // what gets passed to UpdateServiceSettingsFromModel and written back.
                    SaveConfigToFile(settingsModel);

                    var error = new Error()
                    {
                        Title = "Success",
                        Message = $"The Resource Group '{dbResourceGroup.Name}' is now inactive in the agent database and no longer exists in the monitoring configuration."
                    };
                    // The success message uses the same single-item collection and Execute
                    // template as the Logic App branch.
                    var collection = CreateCollection_SingleOk(error);
                    collection.Template = GetTemplate("Execute");
                    return Response_Ok(collection);
                }
            }

            // Reached for any category other than Logic App or Resource Group.
            return Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation");
        }

        /// <summary>
        /// Builds one Diagnostic per Azure diagnostic setting of a workflow. Without a WebSiteName,
        /// the resource id comes from LinkToDetails; with one, the web site is fetched first and
        /// its Id is used.
        /// </summary>
        private List<Diagnostic> GetDiagnosticsList(SubscriptionSettings subscriptionSettings, DbResourceGroup dbResourceGroup, DbWorkflow dbWorkflow)
        {
            var diagnostics = new List<Diagnostic>();

            // The connection is built on each call from the subscription's tenant, client
            // credentials, management endpoint and authority host.
            var azureApiConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, (string)subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };

            // Only ApiResponseException is retried: three retries after 1, 3 and 6 seconds, so up
            // to four attempts and about 10 seconds of waiting before the exception escapes. Other
            // exception types are not retried.
            var policy = Policy.Handle<Gallerel.Libraries.Api.Exceptions.ApiResponseException>().WaitAndRetry(new List<TimeSpan>()
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(6)
                });

            // An empty key means that cache entry was not used on this path; the cleanup below
            // checks for this before removing anything.
            string cacheKeyDiagnosticSettings = string.Empty;
            string cacheKeyWebSite = string.Empty;
            List<DiagnosticSettingsResource> diagnosticSettings = null;
            if (dbWorkflow.WebSiteName == null)
            {
                // The key includes the subscription, the resource group database id and the
                // workflow name. For example, AzureId A, ResourceGroupId 7 and name wf give
                // "A_Subscriptions_GetDiagnosticSettingsByResourceId_7_Workflow_wf".
                cacheKeyDiagnosticSettings = $"{subscriptionSettings.AzureId}_Subscriptions_GetDiagnosticSettingsByResourceId_{dbResourceGroup.ResourceGroupId}_Workflow_{dbWorkflow.GetName()}";

                // Stripping the portal prefix leaves the Azure resource path that starts with
                // /subscriptions; a link without the prefix passes through unchanged.
                var azureResourceId = dbWorkflow.LinkToDetails.Replace("https://portal.azure.com/#resource", "");

                var sm = new DiagnosticSettingsManager(azureApiConnection, subscriptionSettings.AzureId);

                // The factory, with its retries, runs only on a cache miss, and its result is held
                // for 15 minutes from now.
                diagnosticSettings = _cache.GetOrAdd(cacheKeyDiagnosticSettings, () => policy.Execute(() => sm.GetDiagnosticSettingsByResourceId(azureResourceId)), DateTimeOffset.Now.AddMinutes(15));
            }
            else
            {
                cacheKeyDiagnosticSettings = $"{subscriptionSettings.AzureId}_Subscriptions_GetDiagnosticSettingsByResourceId_{dbResourceGroup.ResourceGroupId}_Site_{dbWorkflow.WebSiteName}_Workflow_{dbWorkflow.GetName()}";
                // The site key lacks the workflow name, so every workflow on the same site shares
                // one cached site lookup.
                cacheKeyWebSite = $"{subscriptionSettings.AzureId}_Subscriptions_GetWebSite_{dbResourceGroup.ResourceGroupId}_Site_{dbWorkflow.WebSiteName}";

                var wsmSm = new WebSitesManager(azureApiConnection, subscriptionSettings.AzureId, dbResourceGroup.AzureName);
                // The site is looked up by name within the resource group, and its Id becomes the
                // resource id for the diagnostic settings query.
                var site = _cache.GetOrAdd(cacheKeyWebSite, () => policy.Execute(() => wsmSm.Get(dbWorkflow.WebSiteName)), DateTimeOffset.Now.AddMinutes(15));

                var sm = new DiagnosticSettingsManager(azureApiConnection, subscriptionSettings.AzureId);
                diagnosticSettings = _cache.GetOrAdd(cacheKeyDiagnosticSettings, () => policy.Execute(() => sm.GetDiagnosticSettingsByResourceId(site.Id)), DateTimeOffset.Now.AddMinutes(15));
            }

            // A null or empty result is not kept for 15 minutes. Both keys used on this path are
            // dropped so the next call queries Azure again.
            if (diagnosticSettings == null || diagnosticSettings.Count == 0)
            {
                if (!string.IsNullOrWhiteSpace(cacheKeyDiagnosticSettings))
                {
                    _cache.Remove(cacheKeyDiagnosticSettings);
                }

                if (!string.IsNullOrWhiteSpace(cacheKeyWebSite))
                {
                    _cache.Remove(cacheKeyWebSite);
                }
            }
            else
            {
                foreach (var diagnostic in diagnosticSettings)
                {
                    string eventHubNamespaceName = string.Empty;
                    // The Contains check skips ids that have no path separators, which leaves the
                    // namespace part empty.
                    if (!string.IsNullOrWhiteSpace(diagnostic.Properties.EventHubAuthorizationRuleId) && diagnostic.Properties.EventHubAuthorizationRuleId.Contains("/"))
                    {
                        // In a resource id such as
                        // /subscriptions/s/resourceGroups/g/providers/Microsoft.EventHub/namespaces/ns/authorizationrules/r,
                        // splitting on '/' yields an empty segment 0, so index 8 is ns.
                        eventHubNamespaceName = diagnostic.Properties.EventHubAuthorizationRuleId.Split('/')[8];
                    }

                    var diag = new Diagnostic()
                    {
                        EventHubName = eventHubNamespaceName + "/" + diagnostic.Properties.EventHubName,
                        Name = diagnostic.Name,
                    };
                    try
                    {
                        // Only the hub name is compared, not the namespace, so any configured hub
                        // with the same name sets the flag.
                        var eventHub = subscriptionSettings.EventHubs.FirstOrDefault(eh => Strings.Compare(eh.EventHubName, diagnostic.Properties.EventHubName));

                        if (eventHub != null)
                        {
                            diag.EventHubNameFound = true;
                        }

                        if (diagnostic.Properties.Logs != null)
                        {
                            // Exact, case-sensitive match on either category; the first one found
                            // decides, and if neither is present WorkflowRuntimeEnabled keeps its
                            // default.
                            var workflowLog = diagnostic.Properties.Logs.FirstOrDefault(d => string.Equals(d.Category, "WorkflowRuntime") || string.Equals(d.Category, "FunctionAppLogs"));

                            if (workflowLog != null)
                            {
                                diag.WorkflowRuntimeEnabled = workflowLog.Enabled;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and appended to the Name, and the entry is still
                        // added below, so one bad setting does not drop the rest.
                        LogError($"There is a problem to load the diagnostics, diagnostics name: {diag.Name}", ex);
                        diag.Name += $" - ERROR {ex}";
                    }

                    diagnostics.Add(diag);
                }
            }

            // Empty when Azure returned no settings.
            return diagnostics;
        }

        private ApiCollection InactiveErrorResponse(DbWorkflow dbWorkflow)
        {
            // Inactive means the workflow is gone from both Azure and the configuration. A null return
            // tells the caller it may continue with the action.
            if (Gallerel.Agent.AzureLogicApps.Models.Database.InternalStatus.Inactive == dbWorkflow.InternalStatus)
            {
                // The error is delivered inside an OK response rendered with the Exception
                // template.
                var error = new Error()
                {
                    Title = "Error",
                    Message = $"The Logic App '{dbWorkflow.Name}' is inactive in both Gallerel and Azure. Therefore it does no longer support actions."
                };
                var collection = CreateCollection_SingleOk(error);
                collection.Template = GetTemplate("Exception");
                return Response_Ok(collection);
            }

            return null;
        }
    }
}
