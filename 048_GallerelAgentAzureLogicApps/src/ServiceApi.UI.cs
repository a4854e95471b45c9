/*
 * Serves the resource group pages of the agent's UI: it checks authentication and arguments, finds
 * the subscription settings for the requested application, and builds a resource group detail
 * model from the monitor database, a cached and retried Azure lookup, and the settings file, then
 * returns it with an embedded HTML template. Helpers that validate or resolve input return null on
 * success or a ready error ApiCollection, which callers return unchanged. ResourceGroupDetails
 * runs CommonActionsResourceGroup first, which runs ValidateArgsAndConnection first. The logic app
 * listing helpers log any failure and return an empty list. Saving copies a resource group
 * description into the JSON settings file.
 */
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Agent.AzureLogicApps.DAL;
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Data;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Contracts;
using LazyCache;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    /// Provides the service actions
    /// </summary>
    public partial class ServiceApi
    {
        #region Active Only
        /// <summary>
        /// Returns the first entry whose Name matches resourceName through Strings.Compare, so with
        /// duplicate names only the first one is used. When nothing matches, a plain Exception is
        /// thrown instead of returning null.
        /// </summary>
        private Models.Settings.SubscriptionSettings GetSubscriptionSettings(List<SubscriptionSettings> subscriptionSettingsList, string resourceName)
        {
            var settings = subscriptionSettingsList.FirstOrDefault(s => Strings.Compare(s.Name, resourceName, true));
            
            return settings ?? throw new Exception("Could not find a subscription that matches the provided resource name");
        }

        private DbSubscription GetDbSubscription(SubscriptionSettings subscriptionSettings)
        {
            // Guid.Parse throws a FormatException when AzureId is not a valid GUID. The
            // subscription row is looked up by that GUID through the data access object from
            // DataAccessHelper.
            return Helpers.DataAccessHelper.TryGetSubscriptionDataAccess(_settings.MonitorAgentConnectionString).SelectByUniqueKey(Guid.Parse(subscriptionSettings.AzureId));
        }

        /// <summary>
        /// Lists the Consumption workflows of one resource group as light view models. Any failure,
        /// including a null dbSubscription whose AzureName is read inside the try, is logged and
        /// yields an empty list. Callers therefore cannot tell a failed call from a group with no
        /// workflows.
        /// </summary>
        private static List<LogicAppLightViewModel> GetConsumptionLogicApps(SubscriptionSettings subscriptionSettings, DbSubscription dbSubscription, IAzureApiConnection azureApiConnection, string resourceGroupName)
        {
            var logicAppsConsumptionList = new List<LogicAppLightViewModel>();
            try
            {
                logicAppsConsumptionList = new LogicAppsManager(azureApiConnection, subscriptionSettings.AzureId, resourceGroupName, dbSubscription.AzureName).GetWorkflows().Select(l => new LogicAppLightViewModel
                {
                    AzureResourceId = l.Id,
                    Name = l.Name,
                    Type = LogicAppsType.Consumption,
                    Location = l.Location
                }).ToList();
            }
            catch (Exception e)
            {
                _log.Error("Encountered error while trying to get Consumption logic apps to create Diagnostics", e);
            }

            return logicAppsConsumptionList;
        }

        private static List<LogicAppLightViewModel> GetStandardLogicApps(SubscriptionSettings subscriptionSettings, IAzureApiConnection azureApiConnection, string resourceGroupName)
        {
            var logicAppsStandardList = new List<LogicAppLightViewModel>();
            try
            {
                // Only web sites whose Kind contains "workflowapp" are kept. Contains is ordinal
                // and case-sensitive. A site with a null Kind throws inside the try, so the whole
                // result becomes the empty list.
                logicAppsStandardList = new WebSitesManager(azureApiConnection, subscriptionSettings.AzureId, resourceGroupName).GetAll().Where(ws => ws.Kind.Contains("workflowapp")).Select(stdl => new LogicAppLightViewModel
                {
                    AzureResourceId = stdl.Id,
                    Name = stdl.Name,
                    Type = LogicAppsType.Standard,
                    Location = stdl.Location
                }).ToList();
            }
            catch (Exception e)
            {
                _log.Error("Encountered error while trying to get standard logic apps to create Diagnostics", e);
            }

            return logicAppsStandardList;
        }
        
        #endregion

        /// <summary>
        /// Wraps one object in a single-item OK collection, attaches the named HTML template and
        /// returns it as a 200 response.
        /// </summary>
        private ApiCollection Response_ok_Template_Collection(string htmlTemplateName, object collectionObject)
        {
            var collection = CreateCollection_SingleOk(collectionObject);
            collection.Template = GetTemplate(htmlTemplateName);

            return Response_Ok(collection);
        }

        private static Template GetTemplate(string name)
        {
            // The template must be an embedded resource named
            // Gallerel.Agent.AzureLogicApps.Templates.<name>.html in this assembly, for example
            // Templates.ResourceGroupDetails.html.
            return EmbeddedResources.GetTemplate(
                $"Gallerel.Agent.AzureLogicApps.Templates.{name}.html",
                System.Reflection.Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Returns null when the request may go on, otherwise the first error response that
        /// applies. Authentication is checked before any argument is read. The arguments are passed
        /// by ref so that the URL-decoded values from StandardUrlEncoded reach the caller and are
        /// used for the checks that follow.
        /// </summary>
        private ApiCollection ValidateArgsAndConnection(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");
            }

            // Unlike the other two arguments, categoryName is tested with IsNullOrEmpty, so a
            // whitespace-only category passes this check.
            if (string.IsNullOrEmpty(categoryName))
            {
                return Response_BadRequest("-1", "Argument for 'categoryName' is missing.", "The name of the category must be provided.");

            }

            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.");
            }

            return null;
        }

        /// <summary>
        /// Validates the request and resolves the subscription settings, subscription name and
        /// resource group name for it. On any failure all three out values are null and an error
        /// collection is returned; on success null is returned.
        /// </summary>
        private ApiCollection CommonActionsResourceGroup(
            ref string resourceName, 
            ref string categoryName, 
            ref string applicationName, 
            out SubscriptionSettings subscriptionSettings,
            out string subscriptionName,
            out string resourceGroupName)
        {
            var errorApiCollection = ValidateArgsAndConnection(ref resourceName, ref categoryName, ref applicationName);
            if (errorApiCollection != null)
            {
                subscriptionSettings = null;
                subscriptionName = null;
                resourceGroupName = null;

                return errorApiCollection;
            }

            // For the "Resource Group" category the lookup key joins application and resource, for
            // example "Prod" and "rg-web" give "Prod/rg-web". Every other category looks up by
            // applicationName alone.
            if (Strings.Compare(categoryName, "Resource Group"))
            {
                subscriptionSettings = SettingsHelper.GetSettingsByApplicationName(_settings, $"{applicationName}/{resourceName}", out subscriptionName, out resourceGroupName);
            }
            else
            {
                subscriptionSettings = SettingsHelper.GetSettingsByApplicationName(_settings, applicationName, out subscriptionName, out resourceGroupName);
            }

            if (subscriptionSettings != null)
            {
                return null;
            }
            return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
        }

        /// <summary>
        /// Saves the logic app settings to settings file, json format
        /// </summary>
        /// <param name="resourceName">The name of the website</param>
        /// <param name="applicationName">The name of the subscription DB record</param>
        /// <param name="data">The data to save</param>
        /// <returns>200 OK with empty content if the operation was successful</returns>
        private ApiCollection SaveResourceGroupConfiguration(string resourceName, string applicationName, string data)
        {
            // The settings file is read fresh on every save, and the result is written back
            // through SaveAndReturnStatusOK.
            var settings = ReadFromSettingsFileJson<SettingsModel>();

            // Subscriptions and resource groups are matched with ==, which is exact and
            // case-sensitive, unlike the Strings.Compare lookups used elsewhere.
            var appSetting = settings.Subscriptions.FirstOrDefault(s => s.Name == applicationName);
            
            if (appSetting != null)
            {
                var resGrpSettings = appSetting.ResourceGroups.FirstOrDefault(rg => rg.Name == resourceName);
                
                if (resGrpSettings != null)
                {
                    // Only Description is copied from the posted JSON. Every other field of the
                    // resource group settings stays as it is in the file.
                    var resourceGroupData = Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceGroupData>(data);

                    resGrpSettings.Description = resourceGroupData.Description;
                    
                    return SaveAndReturnStatusOK(settings);
                }

                // A missing resource group returns a 500 response and a missing subscription
                // returns a 400, though both carry the code "400".
                return Response_InternalServerError("400", "Not found", $"Failed to match the Resource Group from the Resource Name: '{resourceName}'");
            }

            return Response_BadRequest("400", "Not found", $"Failed to match the Subscription from the Application Name: '{applicationName}'");
        }

        /// <summary>
        /// Gets Resource Group Details
        /// </summary>
        /// <param name="resourceName">The name of the Resource Group</param>
        /// <param name="categoryName">Must really be resource group</param>
        /// <param name="applicationName">The name of the application/subscription</param>
        /// <returns>200 OK with Logic App Details if the operation was successful</returns>
        private ApiCollection ResourceGroupDetails(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var errorApiCollection = CommonActionsResourceGroup(ref resourceName, ref categoryName, ref applicationName, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName);
                if (errorApiCollection != null)
                {
                    return errorApiCollection;
                }

                // If no subscription row exists for the AzureId, reading SubscriptionId below
                // throws a NullReferenceException, which the outer catch turns into a 500
                // response.
                var dbSubscription = new DAL.Data.SubscriptionsDataAccess(_settings.MonitorAgentConnectionString).SelectByUniqueKey(Guid.Parse(subscriptionSettings.AzureId));

                var resourceGroupDataAccess = new DAL.Data.ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
                // The resource group is looked up by the name resolved from the settings, not by
                // the raw resourceName argument.
                var dbResourceGroup = resourceGroupDataAccess.SelectByUniqueKey(dbSubscription.SubscriptionId, resourceGroupName);

                if (dbResourceGroup == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Resource Groups for the Azure subscription specified");
                }

                IAzureApiConnection azureApiConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };

                var subscriptionsManager = new SubscriptionsManager(azureApiConnection);

                // Only ApiResponseException is retried, after waits of 1, 3 and 6 seconds. That
                // makes up to four attempts and about 10 seconds of waiting before the last
                // exception reaches the catch below.
                var retryPolicy = Policy.Handle<Gallerel.Libraries.Api.Exceptions.ApiResponseException>().WaitAndRetry(new List<TimeSpan>
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(3),
                    TimeSpan.FromSeconds(6)
                });

                // These stay "N/A" in the view when the Azure lookup fails or returns null.
                var workflowCreatedDateTime = "N/A";
                var workflowChangedDateTime = "N/A";

                try
                {
                    // The result is cached for 15 minutes from now under a key built from the
                    // subscription AzureId and resourceName. The Azure call itself uses the name
                    // stored in the database row.
                    var resourceGroup = _cache.GetOrAdd($"GetResourceGroup-{subscriptionSettings.AzureId}_{resourceName}", () => retryPolicy.Execute(() => subscriptionsManager.GetResourceGroup(subscriptionSettings.AzureId, dbResourceGroup.GetName())), DateTimeOffset.UtcNow.AddMinutes(15));

                    if (resourceGroup != null)
                    {
                        workflowCreatedDateTime = DateTimes.ToFormattedDateTime(resourceGroup.CreatedTime.ToLocalTime(), _settings.CultureInfo);
                        workflowChangedDateTime = DateTimes.ToFormattedDateTime(resourceGroup.ChangedTime.ToLocalTime(), _settings.CultureInfo);
                    }
                }
                catch (Gallerel.Libraries.Api.Exceptions.ApiResponseException e)
                {
                    // Only 404 responses are logged. Any other ApiResponseException status is
                    // dropped without a log entry, and the page is still built.
                    if (e.Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        LogError($"({e.Response.StatusCode}): There is a problem to get details about the Resource Group: {resourceName}", e);
                    }
                    //Just swallow, this is not a showstopper
                }
                catch (Exception e)
                {
                    LogError($"There is a problem to get details about the Resource Group: {resourceName}", e);
                }

                // The view reads resourceGroupSettings.Description without a null check, while
                // UseGlobalLogging and EnableLogging use ?. on it.
                var resourceGroupSettings = TryGetResourceGroupSettings(subscriptionSettings, resourceName);
                var logSettings = subscriptionSettings.Log;
                var resourceGroupSettingsViewModel = new ResourceGroupSettingsViewModel(resourceGroupSettings, logSettings);

                var resourceGroupViewModelDetails = new ResourceGroupViewModelDetails
                {
                    Name = dbResourceGroup.GetName(),
                    LinkToAzurePortal = dbResourceGroup.LinkToDetails,
                    TenantId = subscriptionSettings.TenantId,
                    SubscriptionId = dbSubscription.AzureId,
                    SubscriptionName = dbSubscription.AzureName,
                    ResourceGroupLocation = GetLocationDisplayName(subscriptionSettings, dbResourceGroup.Location),
                    CreatedTimeFormatted = workflowCreatedDateTime,
                    ChangedTimeFormatted = workflowChangedDateTime,
                    ShowDisableInConfig = dbResourceGroup.InternalStatus == InternalStatus.ActiveInConfig,
                    Description = resourceGroupSettings.Description,
                    UseGlobalLogging = resourceGroupSettings?.UseResourceGroupSettings == false,
                    ResourceGroupSettings = resourceGroupSettingsViewModel
                };

                // When logging is disabled for the subscription, EnableLogging keeps the view
                // model's default value.
                if (subscriptionSettings.Log.Enabled)
                {
                    resourceGroupViewModelDetails.EnableLogging = resourceGroupSettings?.EnableLogging ?? false; //Null equals false
                }
                
                resourceGroupViewModelDetails.ChangedViewModel.AddRange(GetWorkflowsChangedList(subscriptionSettings, dbResourceGroup));
                // HasConsumption is derived from whether any changed entry has a non-blank Created
                // value, not from a type field.
                resourceGroupViewModelDetails.HasWebSiteName = resourceGroupViewModelDetails.ChangedViewModel.Any(ws => !string.IsNullOrWhiteSpace(ws.WebSiteName));
                resourceGroupViewModelDetails.HasConsumption = resourceGroupViewModelDetails.ChangedViewModel.Any(ws => !string.IsNullOrWhiteSpace(ws.Created));
                
                var webSiteList = new DAL.Data.WebSitesDataAccess(_settings.MonitorAgentConnectionString).SelectByResourceGroupId(dbResourceGroup.ResourceGroupId);
                // A null web site list leaves HasStoppedWebSites at its default.
                if (webSiteList != null)
                {
                    resourceGroupViewModelDetails.HasStoppedWebSites = webSiteList.Any(ws => Strings.Compare(ws.State, "Stopped", true));
                }
                
                if (resourceGroupViewModelDetails.ChangedViewModel.Count > 0)
                {
                    // If any entry has a web site name, entries are ordered by web site name and
                    // then by name; otherwise they are ordered by name only. Both branches replace
                    // the list with a new sorted one.
                    if (resourceGroupViewModelDetails.HasWebSiteName)
                    {
                        resourceGroupViewModelDetails.ChangedViewModel = resourceGroupViewModelDetails.ChangedViewModel.OrderBy(a => a.WebSiteName).ThenBy(b => b.Name).ToList();
                    }
                    else
                    {
                        resourceGroupViewModelDetails.ChangedViewModel = resourceGroupViewModelDetails.ChangedViewModel.OrderBy(a => a.Name).ToList();
                    }
                }
                
                var collection = CreateCollection_SingleOk(resourceGroupViewModelDetails);
                collection.Template = GetTemplate("ResourceGroupDetails");

                return Response_Ok(collection);
            }
            catch (Gallerel.Libraries.Api.Exceptions.ApiResponseException e)
            {
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", e);
                
                if (e.Response != null && e.Response.Exception != null)
                {
                    if (e.Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return Response_NotFound(e.Response.StatusCode.ToString(), "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}, Exception Message: {e.Response.Exception.Message}\r\nPlease review the diagnostics file for additional information");
                    }
                }

                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
            catch (Exception e)
            {
                LogError($"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}", e);
                return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information");
            }
        }
    }
}
