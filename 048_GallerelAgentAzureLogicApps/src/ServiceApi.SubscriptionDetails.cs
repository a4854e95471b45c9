/*
 * Handles Azure subscription settings for the service API. It turns millisecond values into
 * readable durations, finds a resource group in a subscription's settings, saves which resource
 * groups are monitored and logged, and builds a subscription details response. Saving reads the
 * settings file, updates the matching subscription in place and writes it back through
 * SaveAndReturnStatusOK. The details path connects to Azure with the subscription's own
 * credentials, reads the subscription and its resource groups there, then loads the stored
 * subscription and resource groups from the monitoring database before building the view model.
 */
using System;
using System.Linq;

using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.Contracts;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models;
using static Gallerel.Agent.AzureLogicApps.Models.Constants;
using Gallerel.Agent.AzureLogicApps.Models.Data;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, IAzureLogicAppsContract
    {
        /// <summary>
        /// Treats the input as milliseconds and converts it to ticks, so "1500" becomes 15,000,000
        /// ticks before flooring and formatting. When parsing yields NaN or anything throws, the
        /// original string is returned unchanged.
        /// </summary>
        internal string TryToReadableString(string value) {
            try
            {
                double milliseconds = Extensions.Doubles.ParseCultureSafe(value);

                if (!double.IsNaN(milliseconds))
                {
                    // The cast to long drops any fractional tick before the span is built.
                    return TimeSpan.FromTicks((long)(milliseconds * TimeSpan.TicksPerMillisecond)).Floor(1).ToReadableString(1);
                }
            }
            catch (Exception ex)
            {
                LogError("Could not convert value " + value + " to a readable timespan", ex);
            }

            return value;
        }

        /// <summary>
        /// Matches names without regard to case and takes the first hit; a missing group is an
        /// exception, not a null result.
        /// </summary>
        private ResourceGroupSettings TryGetResourceGroupSettings(SubscriptionSettings subscriptionSettings, string resourceGroupName)
        {
            var resourceGroupSettings = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => rg.Name.Compare(resourceGroupName, true));
            if (resourceGroupSettings == null)
            {
                throw new Exception("Failed to find a Resource Group that matches the provided information. SubscriptionName: " + subscriptionSettings.Name + ", ResourceGroupName: " + resourceGroupName);
            }

            return resourceGroupSettings;
        }


        private ApiCollection SaveSubscriptionConfiguration(string resourceName, string applicationName, string data)
        {
            // The settings are read fresh from the file on each call, so the edits below apply to
            // that copy and only reach disk through the save at the end.
            var settingFile = ReadFromSettingsFileJson<SettingsModel>();
            var monitoredResourceGroups = Newtonsoft.Json.JsonConvert.DeserializeObject<MonitoredResourceGroups>(data);

            // An empty or unparseable payload is rejected as a bad configuration, so at least one
            // resource group must be sent.
            if (monitoredResourceGroups != null && monitoredResourceGroups.ResourceGroups != null && monitoredResourceGroups.ResourceGroups.Count > 0)
            {
                // Find Subscription to update
                var subscription = settingFile.Subscriptions.FirstOrDefault(s => s.AzureId.Compare(monitoredResourceGroups.SubscriptionId, true));
                // After the reset, any group left out of the input stays disabled, but its
                // EnableLogging value is left as it was.
                if (subscription != null)
                {
                    // Set all resource groups to false.
                    subscription.ResourceGroups.ForEach(s => s.Enabled = false);

                    // Loop the Monitored Resource Groups included in the input:
                    foreach (var monitoredResourceGroup in monitoredResourceGroups.ResourceGroups)
                    {
                        // Like the subscription lookup, this name match ignores letter case, so a
                        // name that differs only in case updates the existing entry.
                        var resourceGroup = subscription.ResourceGroups.FirstOrDefault(r => r.Name.Compare(monitoredResourceGroup.Name, true));
                        if (resourceGroup == null)
                        {
                            // Groups known only from the input are appended with just a name;
                            // their flags are filled in by the two assignments below.
                            resourceGroup = new ResourceGroupSettings { Name = monitoredResourceGroup.Name };
                            subscription.ResourceGroups.Add(resourceGroup);
                        } 

                        resourceGroup.Enabled = monitoredResourceGroup.IsMonitored;
                        resourceGroup.EnableLogging = monitoredResourceGroup.IsLogged;
                    }

                    // Persists the whole modified settings model, not only the changed
                    // subscription.
                    return SaveAndReturnStatusOK(settingFile);
                }

                return Response_BadRequest("400", "Not found", "Failed to match the Subscription from the Application Name: '" + applicationName + "'");
            }

            return Response_BadRequest("400", "Bad Configuration", "At least one Resource group must be included in the Monitoring");
        }

        private ApiCollection SubscriptionDetails(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // Unlike the other lookups here, this match on Name is exact and case-sensitive,
                // and it uses the loaded _settings rather than re-reading the file.
                var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name == applicationName);
                if (subscriptionSettings != null)
                {
                    var azureConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };
                    var subscriptionsManager = new SubscriptionsManager(azureConnection);

                    // Get Subscription
                    var subscription = subscriptionsManager.GetSubscription(subscriptionSettings.AzureId);

                    // Get Resource Group in Subscription
                    var resourceGroupOnAzure = subscriptionsManager.GetResourceGroups(subscriptionSettings.AzureId);

                    var subscriptionsDataAccess = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString);
                    // Guid.Parse throws if AzureId is not a GUID; that exception, like any other
                    // in this block, ends up in the catch below as a 500 response.
                    var dbSubscription = subscriptionsDataAccess.SelectByUniqueKey(Guid.Parse(subscriptionSettings.AzureId));

                    var resourceGroupsDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
                    var dbResourceGroups =
                        resourceGroupsDataAccess.SelectBySubscriptionId(dbSubscription.SubscriptionId);

                    // Create View Model
                    var responseData = CreateMonitoredResourceGroupsDetails(subscription, subscriptionSettings, dbResourceGroups,
                        resourceGroupOnAzure);

                    var collection = CreateCollection_SingleOk(responseData);
                    // Attaches the "SubscriptionDetails" template so the client receives the
                    // editable form with the data.
                    collection.Template = GetTemplate("SubscriptionDetails");

                    return Response_Ok(collection);
                }

                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscriptions specified");
            }
            catch (Exception ex)
            {
                // Logs the failure and also returns the exception message to the caller inside the
                // 500 response.
                LogError("Failed to list subscription and related resource groups in: '" + resourceName + "'.", ex);
                return Response_InternalServerError("500", "Exception", "Failed to list subscription and related resource groups in: '" + resourceName + "'." + Environment.NewLine + ex.Message);
            }
        }
    }
}
