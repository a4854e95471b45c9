/*
 * Presents a resource's monitoring settings as an edit form and saves what the form posts back.
 * Edit checks the category against SaveRoutes and gets the settings from GetEditedSettings. Those
 * settings are the stored ones, a default built from the route's identifiers and the wider limits,
 * or data read live from Azure. Edit then flattens them into name/value fields next to the route
 * the form posts to. Save sends each category to its own save method. SaveSpecificWebJob and
 * SaveThresholds deserialize the data before touching the subscription, so malformed JSON is
 * answered as Bad Settings.
 */
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.DataFactory;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// Edit (the monitoring settings of a resource, as a form that posts to the category's save
    /// route), Save (that save route, by category), and the saves of thresholds that are not a
    /// category's own route elsewhere.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// The save route of each category that Edit offers, under Azure/{resourceName}/{categoryName}/{applicationName}/.
        /// </summary>
        private static readonly Dictionary<string, string> SaveRoutes = new Dictionary<string, string>
        {
            ["Web Job - Triggered"] = "AzureAppService/SaveSpecificWebJob",
            ["Storage - Blob Container"] = "AzureStorage/SaveSpecificBlob",
            ["Storage - File Share"] = "AzureStorage/SaveSpecificFile",
            ["Storage - Queue"] = "ServiceBus/SaveSpecificQueue",
            ["Function"] = "AzureFunctionApp/SaveSpecificFunction",
            ["Application Insights"] = "SaveEvents/Save",
            ["API Management Service - API"] = "ApiManagement/ApiConfig/Save",
            ["API Management Service - Certificate"] = "ApiCertificate/SaveThresholds/Save",
            ["API Management Service - Logger"] = "ApiManagement/SaveLoggerConfig/Save",
            ["Certificate"] = "Certificate/SaveThresholds/Save",
            ["Data Factory Pipeline"] = "AzureDataFactory/SaveSpecificDataFactoryPipeline",
            ["App Registration"] = "AppRegistration/SaveThresholds/Save",
            ["Key Vault"] = "KeyVaultSecret/SaveThresholds/Save"
        };

        /// <summary>
        /// The resource's monitoring settings (its own, or those it follows until it has its own)
        /// as the fields of a form that posts to its category's save route.
        /// </summary>
        public ApiCollection Edit(string resourceName, string categoryName, string applicationName)
        {
            // The parent out value names what the item lives under, as GetEditedSettings uses it:
            // the web site for a Web Job or Function, the storage account for storage items, the
            // service for API Management items and the data factory for a pipeline.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var parent);
            if (response != null)
                return response;

            // A category without a save route has no form. This also limits GetEditedSettings to
            // the thirteen keys of SaveRoutes, so its default case is reached only by Key Vault.
            if (!SaveRoutes.TryGetValue(categoryName, out var saveRoute))
                return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' has nothing to edit");

            try
            {
                // A blob container or file share missing from the storage account's settings
                // throws here and is answered by Failed.
                var settings = GetEditedSettings(subscription, resourceGroup, parent, resourceName, categoryName);

                // Each top-level property of the settings becomes one field. A plain value goes
                // through the JValue string conversion, and a null stays null. A nested object or
                // list becomes compact JSON, so a list of two names becomes ["a","b"]. Settings
                // that don't serialize to a JSON object make FromObject throw, which ends in
                // Failed.
                return View(new
                {
                    Name = resourceName,
                    CategoryName = categoryName,
                    SubscriptionName = subscription.DisplayName,
                    ResourceGroupName = resourceGroup,
                    SaveRoute = saveRoute,
                    Fields = JObject.FromObject(settings).Properties()
                        .Select(p => new KeyValuePair<string, string>(p.Name, p.Value is JValue value ? (string)value : p.Value.ToString(Formatting.None))).ToList()
                }, "Edit");
            }
            catch (Exception ex)
            {
                return Failed($"present the settings of the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Picks the settings to edit for a category. Where a resource has no entry of its own yet,
        /// it returns a new one carrying its identifiers. That new entry is not added to the
        /// subscription here, so nothing is stored until the form is saved.
        /// </summary>
        private object GetEditedSettings(SubscriptionSettings subscription, string resourceGroup, string parent, string name, string categoryName)
        {
            switch (categoryName)
            {
                case "Web Job - Triggered":
                    // A Web Job is matched on its name, web site and resource group together, each
                    // ignoring case. These are the same three keys SaveSpecificWebJob replaces on.
                    return subscription.WebJobsTriggered.SpecificWebJobs.FirstOrDefault(j => Strings.Compare(j.Name, name, true) && Strings.Compare(j.WebSite, parent, true) && Strings.Compare(j.ResourceGroupName, resourceGroup, true))
                        ?? new WebJobsTriggeredSpecificSettings { Name = name, WebSite = parent, ResourceGroupName = resourceGroup };
                case "Storage - Blob Container":
                    return GetBlobContainer(AzureStorageHelper.GetStorageFromSubscription(subscription, parent), name);
                case "Storage - File Share":
                    return GetFileShare(AzureStorageHelper.GetStorageFromSubscription(subscription, parent), name);
                case "Storage - Queue":
                    var queue = AzureStorageHelper.GetStorageFromSubscription(subscription, parent).Queue;
                    // Without an entry of its own, the queue starts enabled with the storage
                    // account's queue-wide warning and error limits and time spans. The form
                    // therefore shows the limits the queue already follows.
                    return (object)queue.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.Name, name))
                        ?? new SpecificQueueSettings { Enabled = true, Name = name, WarningLimit = queue.WarningLimit, ErrorLimit = queue.ErrorLimit, WarningTimeSpan = queue.WarningTimeSpan, ErrorTimeSpan = queue.ErrorTimeSpan };
                case "Function":
                    // When GetSpecificFunction gives null, the new setting takes the
                    // subscription's function lookback span.
                    return GetSpecificFunction(subscription, resourceGroup, parent, name) ?? new SpecificFunctionSetting { Name = name, WebSite = parent, ResourceGroupName = resourceGroup, LookbackTimeSpan = subscription.Functions.LookbackTimeSpan };
                case "Application Insights":
                    return GetSpecificApplicationInsights(subscription, name) ?? new Models.Data.SpecificApplicationInsightsConfiguration { Name = name };
                case "API Management Service - API":
                    var apiName = APIManagementServiceHelper.GetApiNameFromResourceName(name);
                    // IsMonitored is true only when the service has settings and one of their
                    // specific configurations has the API's name, ignoring case. A service without
                    // settings makes the ?. chain null, which is not equal to true, so it is
                    // false.
                    return new { Name = apiName, ServiceName = parent, IsMonitored = GetApiManagementServiceSettings(subscription, parent)?.SpecificConfigurations.Any(c => Strings.Compare(c.Name, apiName, true)) == true };
                case "API Management Service - Certificate":
                    // The two certificate categories, App Registration and Key Vault edit one
                    // subscription-wide section rather than a per-resource entry. Every resource
                    // of such a category therefore shows the same form.
                    return subscription.APIManagements.Certificates;
                case "API Management Service - Logger":
                    // The logger is read from Azure on each Edit, not from the settings. A logger
                    // without Properties gives null fields and IsBuffered false.
                    var logger = new ApiManagementServicesManager(subscription.AzureAPIConnection, subscription.SubscriptionId).GetApiManagementServiceLogger(resourceGroup, parent, name);
                    return new { Name = name, logger.Properties?.LoggerType, logger.Properties?.Description, IsBuffered = logger.Properties?.IsBuffered ?? false, logger.Properties?.ResourceId };
                case "Certificate":
                    return subscription.Certificates;
                case "Data Factory Pipeline":
                    // Item2 of the helper's result is the pipeline's own setting. When it is null,
                    // a new one with the data factories' lookback span is shown.
                    return DataFactoryHelper.GetGlobalOrSpecificThresholdSetting(subscription.DataFactories, resourceGroup, parent, name).Item2
                        ?? new SpecificDataFactoryConfiguration { Name = name, DataFactoryName = parent, ResourceGroupName = resourceGroup, LookbackTimeSpan = subscription.DataFactories.LookbackTimeSpan };
                case "App Registration":
                    return subscription.AppRegistration;
                default:
                    return subscription.KeyVault;
            }
        }

        /// <summary>
        /// The save route of the category's Edit form.
        /// </summary>
        public ApiCollection Save(string resourceName, string categoryName, string applicationName, string data)
        {
            // The category is compared after UrlEncodedToString, while each save method gets it as
            // received.
            switch (UrlEncodedToString(categoryName))
            {
                case "Web Job - Triggered": return SaveSpecificWebJob(resourceName, categoryName, applicationName, data);
                case "Storage - Blob Container": return SaveSpecificBlob(resourceName, categoryName, applicationName, data);
                case "Storage - File Share": return SaveSpecificFile(resourceName, categoryName, applicationName, data);
                case "Storage - Queue": return SaveSpecificQueue(resourceName, categoryName, applicationName, data);
                case "Function": return SaveSpecificFunction(resourceName, categoryName, applicationName, data);
                case "Application Insights": return SaveApplicationInsightsConfiguration(resourceName, categoryName, applicationName, data);
                case "API Management Service - API": return SaveAPIManagementServiceAPI(resourceName, categoryName, applicationName, data);
                case "API Management Service - Certificate": return SaveAPICertificateThresholds(resourceName, categoryName, applicationName, data);
                case "API Management Service - Logger": return SaveAPIManagementServiceLoggerConfiguration(resourceName, categoryName, applicationName, data);
                case "Certificate": return SaveCertificateThresholds(resourceName, categoryName, applicationName, data);
                case "Data Factory Pipeline": return SaveSpecificDataFactoryPipeline(resourceName, categoryName, applicationName, data);
                case "App Registration": return SaveAppRegistrationThresholds(resourceName, categoryName, applicationName, data);
                case "Key Vault": return SaveKeyVaultThresholds(resourceName, categoryName, applicationName, data);
                default:
                    // An unknown category gets a bad request only when the caller is
                    // authenticated; an unauthenticated caller gets unauthorized instead.
                    return IsAuthenticated() ? Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' has nothing to save") : Response_Unauthorized();
            }
        }

        /// <summary>
        /// Saves a triggered Web Job's own thresholds (a WebJobsTriggeredSpecificSettings). Its
        /// route, AzureAppService/{eventName}, also matches WebSiteDetailsOnSync, declared after
        /// it, which Mono's WCF hands here: the event name picks it.
        /// </summary>
        public ApiCollection SaveSpecificWebJob(string resourceName, string categoryName, string applicationName, string data)
        {
            // This check comes before ActionArguments, so a WebSiteDetailsOnSync call is handed on
            // with its arguments as they arrived.
            if (EventName() == "WebSiteDetailsOnSync")
                return WebSiteDetailsOnSync(resourceName, categoryName, applicationName, data);

            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var site);
            if (response != null)
                return response;

            try
            {
                // Empty or blank data deserializes as {} into a setting with default thresholds.
                // The three identifiers are then taken from the route, so the data cannot move the
                // job to another site or group.
                var given = JsonConvert.DeserializeObject<WebJobsTriggeredSpecificSettings>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                given.Name = resourceName;
                given.WebSite = site;
                given.ResourceGroupName = resourceGroup;

                SaveSubscription(subscription, saved =>
                {
                    // Removing every entry with the same name, site and resource group before
                    // adding keeps one entry per job, even if the list held duplicates. The new
                    // entry goes to the end of the list.
                    saved.WebJobsTriggered.SpecificWebJobs.RemoveAll(j => Strings.Compare(j.Name, given.Name, true) && Strings.Compare(j.WebSite, site, true) && Strings.Compare(j.ResourceGroupName, resourceGroup, true));
                    saved.WebJobsTriggered.SpecificWebJobs.Add(given);
                });

                return Executed("Success", $"The thresholds of the Web Job '{resourceName}' of '{site}' were saved");
            }
            catch (JsonException ex)
            {
                // The data is read before SaveSubscription is called, so malformed JSON returns
                // here with the settings unchanged.
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the Web Job '{resourceName}' of '{site}'", ex);
            }
        }

        /// <summary>
        /// Replaces the whole certificate section of the subscription with the data, and properties
        /// the data leaves out take the type's defaults.
        /// </summary>
        public ApiCollection SaveCertificateThresholds(string resourceName, string categoryName, string applicationName, string data) =>
            SaveThresholds<CertificateConfiguration>(resourceName, categoryName, applicationName, data, (saved, thresholds) => saved.Certificates = thresholds);

        /// <summary>
        /// Replaces the whole key vault section the same way.
        /// </summary>
        public ApiCollection SaveKeyVaultThresholds(string resourceName, string categoryName, string applicationName, string data) =>
            SaveThresholds<KeyVaultConfiguration>(resourceName, categoryName, applicationName, data, (saved, thresholds) => saved.KeyVault = thresholds);

        /// <summary>
        /// Saves the app registrations' secret thresholds; their certificate thresholds stay unless given.
        /// </summary>
        public ApiCollection SaveAppRegistrationThresholds(string resourceName, string categoryName, string applicationName, string data) =>
            SaveThresholds<AppRegistrationConfiguration>(resourceName, categoryName, applicationName, data, (saved, thresholds) =>
            {
                // A null CertificateThresholds, as from data without that property, keeps the
                // saved ones. Every other property comes from the data.
                thresholds.CertificateThresholds = thresholds.CertificateThresholds ?? saved.AppRegistration.CertificateThresholds;
                saved.AppRegistration = thresholds;
            });

        /// <summary>
        /// Puts the thresholds of the data (a T) in the subscription's settings file.
        /// </summary>
        private ApiCollection SaveThresholds<T>(string resourceName, string categoryName, string applicationName, string data, Action<SubscriptionSettings, T> apply)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out _, out _);
            if (response != null)
                return response;

            try
            {
                // Empty or blank data becomes {}, so T is built with its defaults instead of null.
                // Because deserializing happens first, a JsonException returns before any change.
                var thresholds = JsonConvert.DeserializeObject<T>(string.IsNullOrWhiteSpace(data) ? "{}" : data);
                // apply works on the subscription SaveSubscription hands to the callback, not on
                // the one ActionArguments returned.
                SaveSubscription(subscription, saved => apply(saved, thresholds));
                return Executed("Success", $"The thresholds of the {categoryName} '{resourceName}' were saved");
            }
            catch (JsonException ex)
            {
                return Response_BadRequest("400", "Bad Settings", ex.Message);
            }
            catch (Exception ex)
            {
                return Failed($"save the thresholds of the {categoryName} '{resourceName}'", ex);
            }
        }
    }
}
