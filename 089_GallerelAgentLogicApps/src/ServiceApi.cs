/*
 * Serves the Logic Apps agent's web API. It returns the monitored source and the actions offered
 * for each category, reads and writes the agent's JSON configuration, and runs actions against
 * single Logic Apps. Configuration strings pass through LoadSettings and validation, then go both
 * into the in-memory ExtendedServiceSettings (through UpdateServiceSettingsFromModel) and into the
 * settings file; configuration reads are rebuilt from that file and cached per instance for
 * DefaultCacheTime seconds. Action handlers take applicationName as
 * "subscriptionId/resourceGroup/logicAppName" and look the Logic App up through the shared
 * SourceManager. Most of them also match it to a configured subscription before calling a
 * LogicAppsManager and rendering an embedded HTML template. Each request handler checks
 * authentication before it reads settings or touches Azure.
 */
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using LazyCache;
using Newtonsoft.Json;
using Gallerel.Agent.LogicApps.Contracts;
using Gallerel.Agent.LogicApps.Helpers;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Agents.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Agent.LogicApps
{
    /// <summary>
    /// Authentication checks, response builders and settings-file reads and writes are called here
    /// as inherited members. The fields below live per instance, so calls made on one instance
    /// share the same cache and the same settings object.
    /// </summary>
    public class ServiceApi : ServiceApiBase, ILogicAppsContract, IMonitorAgentService
    {
        /// <summary>
        /// A new GUID is made for each instance, so the Remove in SaveConfiguration drops only this
        /// instance's cached configuration entry.
        /// </summary>
        private string _cacheKeyConfiguration;
        private string _cacheKeySource;
        private string _cacheKeyAzureSubscriptions;
        /// <summary>
        /// Supplied by the host; every Logic App lookup in the action handlers goes through it.
        /// </summary>
        private SourceManager _sourceManager;
        /// <summary>
        /// The in-memory settings. UpdateServiceSettingsFromModel rewrites their subscriptions on
        /// save, import and clear, and Details, Enable, Disable and Resubmit match Logic Apps
        /// against them.
        /// </summary>
        private ExtendedServiceSettings _settings;
        /// <summary>
        /// LazyCache service: GetOrAdd runs the factory only on a miss and keeps the result until
        /// the absolute expiry passed with it.
        /// </summary>
        internal readonly IAppCache _cache;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ServiceApi(ref SourceManager sourceManager, 
            string version, 
            ref ApiConnection apiConnection, 
            string currentUser, 
            ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            // The cast assumes the host passes an ExtendedServiceSettings; any other
            // IServiceSettings implementation throws InvalidCastException here.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cacheKeyConfiguration = Guid.NewGuid().ToString();
            _cacheKeySource = Guid.NewGuid().ToString();
            _cacheKeyAzureSubscriptions = Guid.NewGuid().ToString();
            _cache = new CachingService();
        }

        /// <summary>
        /// Default approach to implementing action
        /// </summary>
        /// <returns></returns>
        public Source Source()
        {
            if (!IsAuthenticated())
                return Source_Unauthorized();

            // Cached under a fixed key for DefaultCacheTime seconds, so calls within that window
            // get the same Source without asking the SourceManager again; saving configuration
            // does not remove this entry.
            Source source = _cache.GetOrAdd("api/Source", () => _sourceManager.GetSource(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
            return Source_Ok_WithEtag(source);
        }

        /// <summary>
        ///     Returns the active actions depending on the current source state.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public override ApiCollection Actions(string filter = "")
        {
            // Decoding happens before the literal comparison in GetActions, so an incoming
            // "Logic%20App" matches the "Logic App" case.
            if (!String.IsNullOrEmpty(filter))
                filter = Flurl.Url.Decode(filter, false);

            if (!IsAuthenticated())
                return Response_Unauthorized();

            var collection = new Collection();
            collection.Version = _version;

            // Add all nesesary Items
            collection.Items = new List<Item>();

            // An empty or unknown filter yields no actions, so the reply is a collection with an
            // empty item list, not an error.
            foreach (var action in GetActions(filter))
            {
                var item = new Item();
                item.Data = action;
                collection.Items.Add(item);
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        ///     Get the remote configuration and send it to consumer
        /// </summary>
        /// <returns></returns>
        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception e)
            {
                // Any exception, including one from reading or parsing the settings file during a
                // cache rebuild, comes back as a 500 carrying only its message.
                return Response_InternalServerError("500", "Error", e.Message);
            }

        }

        /// <summary>
        /// Works in a fixed order: parse and upgrade, validate, update the in-memory settings,
        /// write the file, drop the cached configuration, then rebuild it from the file so the
        /// reply shows what was stored.
        /// </summary>
        public override ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                var settingsModel = LoadSettings(settings);

                List<Error> errors;
                // On a validation failure nothing is changed in memory or on disk, and the
                // collected errors go back with the 400.
                if (!settingsModel.IsValidConfiguration(out errors))
                {
                    return Response_BadRequest("400", "Error in configuration detected", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                _settings.EnableDebugOutput = settingsModel.Debug;
                _settings.Environment = settingsModel.Environment;
                WriteToSettingsFileJson(settingsModel);

                // This must follow the file write; otherwise GetCollectionConfiguration would keep
                // returning the pre-save configuration until the entry expired.
                _cache.Remove(_cacheKeyConfiguration);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception e)
            {
                return Response_InternalServerError("500", "Error", e.Message);
            }
        }

        /// <summary>
        /// Json.NET throws ArgumentNullException on a null string; SaveConfiguration catches that
        /// and answers with a 500. Callers get the model as returned by
        /// Core.RefreashToLatestVersion, not the raw deserialized one.
        /// </summary>
        public static SettingsModel LoadSettings(string jsonSettings)
        {
            var json = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);
            
            // Convert to latest version if needed
            return Core.RefreashToLatestVersion(json);
        }

        /// <summary>
        ///     Gets configuration
        /// </summary>
        /// <returns></returns>
        private Collection GetCollectionConfiguration()
        {
            // On a miss the configuration is rebuilt from the settings file; it lives for
            // DefaultCacheTime seconds or until SaveConfiguration removes it.
            RemoteConfiguration remoteConfiguration = _cache.GetOrAdd(_cacheKeyConfiguration, () => GetRemoteConfiguration(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
            return CreateCollection_SingleOk(remoteConfiguration);
        }

        /// <summary>
        ///     Builds a new RemoteConfiguration object.
        /// </summary>
        /// <returns></returns>
        private RemoteConfiguration GetRemoteConfiguration()
        {
            var remoteConfiguration = new RemoteConfiguration();
            // Reads the file on every cache miss; the sorting below changes only this in-memory
            // copy and is never written back to the file.
            var settings = ReadFromSettingsFileJson<SettingsModel>();

            // Sorts subscriptions, then each one's resource groups, then each group's Logic App
            // settings, all by Name. string.CompareTo is culture-sensitive, and a null Name can
            // throw NullReferenceException during the sort.
            if (settings.Subscriptions != null && settings.Subscriptions.Count > 0)
            {
                if (settings.Subscriptions.Count > 1)
                    settings.Subscriptions.Sort((a, b) => a.Name.CompareTo(b.Name));

                foreach (SubscriptionSettings subscriptionSettings in settings.Subscriptions)
                {
                    if (subscriptionSettings.ResourceGroups != null)
                    {
                        if (subscriptionSettings.ResourceGroups.Count > 1)
                            subscriptionSettings.ResourceGroups.Sort((a, b) => a.Name.CompareTo(b.Name));

                        foreach (ResourceGroupSettings resourceGroupSettings in subscriptionSettings.ResourceGroups)
                        {
                            // A null LogicAppsSettings list is skipped, and a one-element list
                            // needs no sort.
                            if (resourceGroupSettings.LogicAppsSettings != null && resourceGroupSettings.LogicAppsSettings.Count > 1)
                                resourceGroupSettings.LogicAppsSettings.Sort((a, b) => a.Name.CompareTo(b.Name));
                        }
                    }
                }
            }

            // The settings go out as a single-line JSON string (Formatting.None), alongside the
            // schema from RemoteConfigJsonHelper.
            var json = Newtonsoft.Json.Linq.JObject.FromObject(settings);
            remoteConfiguration.Settings = json.ToString(Formatting.None);
            remoteConfiguration.Schema = RemoteConfigJsonHelper.GetSchema();

            return remoteConfiguration;
        }

        /// <summary>
        ///     Function, which is used to export the Agent configuration. The configuration is in JSON-format.
        /// </summary>
        /// <returns></returns>
        public ApiCollection ExportConfiguration()
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // Reads the file directly and skips the cache, so an export shows the stored file
                // even inside a cache window.
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                var json = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                // Indented JSON here, unlike the single-line string in the configuration response.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(json.ToString(Formatting.Indented)));
            }
            catch (Exception e)
            {
                LogError("Failed to get export configuration", e);
                return Response_InternalServerError("500", "Error", e.Message);
            }
        }

        /// <summary>
        ///     Function, which is used to import (and save) the Agent configuration. 
        ///     The configuration is in JSON-format.
        /// </summary>
        /// <returns></returns>
        public ApiCollection ImportConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // The ApiCollection returned by SaveConfiguration is not examined. Whether the
                // save succeeded, failed validation or caught an exception, execution continues,
                // and the reply carries whatever the file holds afterwards; if the save did not
                // happen, that is the previous configuration.
                SaveConfiguration(settings);

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // Applies the file contents to the in-memory settings once more after the save
                // attempt.
                UpdateServiceSettingsFromModel(ref _settings, settingsModel);

                var json = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                return Response_Ok_WithEtag(CreateCollection_SingleOk(
                    json.ToString(Formatting.Indented)));
            }
            catch (Exception e)
            {
                LogError("Failed to get import configuration", e);
                return Response_InternalServerError("500", "Error", e.Message);
            }
        }

        /// <summary>
        ///     Update _services settings
        /// </summary>
        /// <returns></returns>
        public static void UpdateServiceSettingsFromModel(
            ref ExtendedServiceSettings settings, 
            SettingsModel settingsModel)
        {
            // After this assignment the filter below keeps every entry and each lookup finds the
            // very object it copies from. As a result, the settings hold the model's own
            // SubscriptionSettings objects, and a change made through either side is seen by both.
            settings.Subscriptions = settingsModel.Subscriptions;
            settings.Environment = settingsModel.Environment;
            settings.EnableDebugOutput = settingsModel.Debug;

            // A null subscription list in the model leaves the settings with an empty list instead
            // of null.
            if (settingsModel.Subscriptions != null)
            {
                // Remove obsolete subscriptions from list
                settings.Subscriptions = settings.Subscriptions
                    .Where(s => settingsModel.Subscriptions.Any(sm => sm.Name == s.Name && sm.SubscriptionId == s.SubscriptionId)).ToList();

                foreach (var subscription in settingsModel.Subscriptions)
                {
                    // Subscriptions are matched on both Name and SubscriptionId. Two entries
                    // sharing that pair make SingleOrDefault throw InvalidOperationException,
                    // which every handler here that calls this method catches and answers with a
                    // 500.
                    var subscriptionSettings = settings.Subscriptions.SingleOrDefault(s => subscription.Name == s.Name && subscription.SubscriptionId == s.SubscriptionId);

                    if (subscriptionSettings != null)
                    {
                        // Copies every listed field, including ClientSecret and the ResourceGroups
                        // list reference, onto the matched entry.
                        subscriptionSettings.Name = subscription.Name;
                        subscriptionSettings.SubscriptionId = subscription.SubscriptionId;
                        subscriptionSettings.TenantId = subscription.TenantId;
                        subscriptionSettings.ClientId = subscription.ClientId;
                        subscriptionSettings.ClientSecret = subscription.ClientSecret;
                        subscriptionSettings.Log = subscription.Log;
                        subscriptionSettings.Monitor = subscription.Monitor;
                        subscriptionSettings.ResourceGroups = subscription.ResourceGroups;
                        subscriptionSettings.ManagementEndpoint = subscription.ManagementEndpoint;
                        subscriptionSettings.AuthorityHost = subscription.AuthorityHost;
                    }
                    else
                    {
                        // Model entries with no matching Name and SubscriptionId pair are
                        // appended.
                        settings.Subscriptions.Add(subscription);
                    }
                }
               
            }
            else
            {
                settings.Subscriptions = new List<SubscriptionSettings>();
            }
        }

        /// <summary>
        ///     Method to return a Action list
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static List<Action> GetActions(string filter)
        {
            // The same three Field objects are shared by every action built in this call, and each
            // action lists them in this order, matching the three parameters of the handler
            // methods.
            Field identifier = new Field { Name = "resourceName", FieldType = FieldType.String, Description = "Name of the resource" };
            Field categoryName = new Field { Name = "categoryName", FieldType = FieldType.String, Description = "Name of the category" };
            Field applicationName = new Field { Name = "applicationName", FieldType = FieldType.String, Description = "Name of the application" };

            List<Action> actions = new List<Action>();

            // The match is exact and case-sensitive. "Logic App" yields Enable, Disable and
            // Details; "Logic App - Runs" yields the failed-runs list and Clear; any other value,
            // including empty, yields an empty list.
            switch (filter)
            {
                // ActionId values are fixed GUIDs, the same on every call, and each Name equals
                // the handler method of this class that serves it, such as EnableLogicApp.
                case "Logic App":
                    // Enable
                    actions.Add(new Action { ActionId = Guid.Parse("82DDBF0B-76CE-445B-A1A5-0604248E7B7F"), DisplayName = "Enable", Name = "EnableLogicApp", Description = "Enable the Logic App", Method = "POST", Fields = new List<Field>() });
                    // Finds the action just added, by Name, so its fields can be attached; the
                    // names are unique within each case, so FirstOrDefault always finds it.
                    actions.Where(o => o.Name == "EnableLogicApp").FirstOrDefault().Fields.AddRange(new Field[] { identifier, categoryName, applicationName });

                    // Disable
                    actions.Add(new Action { ActionId = Guid.Parse("C1F9FFB9-AE8F-403F-AC53-47A79A0FD5A0"), DisplayName = "Disable", Name = "DisableLogicApp", Description = "Disable the Logic App", Method = "POST", Fields = new List<Field>() });
                    actions.Where(o => o.Name == "DisableLogicApp").FirstOrDefault().Fields.AddRange(new Field[] { identifier, categoryName, applicationName });

                    // Details
                    actions.Add(new Action { ActionId = Guid.Parse("5B5164E2-03F6-4952-B079-31542627C5B9"), DisplayName = "Details", Name = "Details", Description = "Display Logic Apps details.", Method = "GET", Fields = new List<Field>() });
                    actions.Where(o => o.Name == "Details").FirstOrDefault().Fields.AddRange(new Field[] { identifier, categoryName, applicationName });
                    break;
                case "Logic App - Runs":
                    // List failed runs
                    actions.Add(new Action { ActionId = Guid.Parse("45C4DF73-74D1-4A10-9781-24C1FDB68E68"), DisplayName = "List failed runs", Name = "ListFailedLogicAppRuns", Description = "List failed Logic App runs.", Method = "GET", Fields = new List<Field>() });
                    actions.Where(o => o.Name == "ListFailedLogicAppRuns").FirstOrDefault().Fields.AddRange(new Field[] { identifier, categoryName, applicationName });

                    // Clear Logic App Runs
                    actions.Add(new Action { ActionId = Guid.Parse("6C8EB3BB-5527-4710-B57A-C2129E3BD0E6"), DisplayName = "Clear ", Name = "ClearLogicAppRuns", Description = "Clear Logic App Runs.", Method = "POST", Fields = new List<Field>() });
                    actions.Where(o => o.Name == "ClearLogicAppRuns").FirstOrDefault().Fields.AddRange(new Field[] { identifier, categoryName, applicationName });
                    break;
            }

            return actions;
        }

        /// <summary>
        /// List all failed Logic App Runs
        /// </summary>
        /// <returns></returns>
        public ApiCollection ListFailedLogicAppRuns(string resourceName, string categoryName, string applicationName)
        {
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // applicationName must have at least three '/'-separated parts; "sub1/rg1/app1" gives
            // sub1, rg1 and app1, and extra parts are ignored. Fewer parts throw
            // IndexOutOfRangeException, which is not caught here, and the value is used as
            // received, without URL decoding.
            string[] applicationContext = applicationName.Split('/');
            var subscriptionId = applicationContext[0];
            var resourceGroup = applicationContext[1];
            var logicAppName = applicationContext[2];

            LogicApp logicApp = _sourceManager.GetLogicApp(subscriptionId, resourceGroup, logicAppName);

            if (logicApp == null)
            {
                // A null lookup result means no known Logic App matched the three parts.
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
            }

            var collection = new Collection();
            collection.Items = new List<Item>
            {
                new Item
                {
                    // The view model gets the Logic App plus settings read fresh from the file,
                    // not from the cache.
                    Data =
                        new ViewModelLogicAppRuns(logicApp,
                            ReadFromSettingsFileJson<SettingsModel>())
                }
            };

            // Chooses the template: a null or empty runs list gets the no-runs page.
            if (logicApp.runs == null || logicApp.runs.Count == 0)
            {
                collection.Template = GetTemplate("LogicAppRuns_NoRuns");
            }
            else
            {
                collection.Template = GetTemplate("LogicAppRuns");
            }
            return Response_Ok(collection);
        }

        /// <summary>
        /// Sets this Logic App's clear time to the current UTC time, both in memory and in the
        /// settings file; the reply says runs older than that time are no longer evaluated.
        /// </summary>
        public ApiCollection ClearLogicAppRuns(string resourceName, string categoryName, string applicationName)
        {
            ApiCollection errorReponse;

            try
            {
                // Decoding inside ValidateArgsAndConnection changes only that method's copies, so
                // the split below uses applicationName exactly as it arrived.
                errorReponse = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
                if (errorReponse != null)
                    return errorReponse;

                var collection = new Collection();
                collection.Items = new List<Item>();

                string[] applicationContext = applicationName.Split('/');
                var subscriptionId = applicationContext[0];
                var resourceGroupName = applicationContext[1];
                var logicAppName = applicationContext[2];

                LogicApp logicApp = _sourceManager.GetLogicApp(subscriptionId, resourceGroupName, logicAppName);

                if (logicApp == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
                }

                var settings = ReadFromSettingsFileJson<SettingsModel>();

                // Stored with the "O" round-trip format, which keeps the UTC kind and ends in "Z".
                var clearTime = DateTime.UtcNow;
                // The resource group is looked up with the Logic App's own subscriptionId and the
                // resource group name taken from applicationName.
                var rgSettings = settings.GetResourceGroup(logicApp.subscriptionId, resourceGroupName);

                // Updates the existing entry with this name, or adds a new one if none exists.
                if (rgSettings.LogicAppsSettings.Any(las => las.Name == logicAppName))
                {
                    rgSettings.LogicAppsSettings.FirstOrDefault(las => las.Name == logicAppName).ClearDateTime = string.Format("{0:O}", clearTime);
                }
                else
                {
                    rgSettings.LogicAppsSettings.Add(new LogicAppSettings {Name = logicAppName, ClearDateTime = string.Format("{0:O}", clearTime)});
                }

                // Memory is updated before the file. If the write throws, the in-memory settings
                // already hold the new clear time while the file does not.
                UpdateServiceSettingsFromModel(ref _settings, settings);
                WriteToSettingsFileJson(settings);

                var data = new Item
                {
                    Data = new Error
                    {
                        Title = "Clearing Logic App Runs",
                        Message = $"Runs from Logic App '{resourceName}' will no longer evaluate runs that are older than {clearTime.ToFormattedDateTime(settings.CultureInfo)}"
                    }
                };

                collection.Items.Add(data);
                collection.Template = GetTemplate("Execute");

                return Response_Ok(collection);
            }
            catch (Exception e)
            {
                // The failure text is logged together with the exception and returned in the 500;
                // StatusOk is set, but only Message is used.
                var message = new ExecutedActionMessage
                {
                    Message = $"Failed to clear Logic App Runs '{resourceName}'.{Environment.NewLine}{e.Message}",
                    StatusOk = false
                };

                LogError(message.Message, e);
                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        /// <summary>
        /// List details about Logic App
        /// </summary>
        /// <returns></returns>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            // Details has no try/catch, so an exception from splitting, lookup or matching
            // propagates to the caller.
            var errorReponse = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (errorReponse != null)
                return errorReponse;

            var collection = new Collection();
            collection.Items = new List<Item>();
            // Decoding in the validator does not reach this variable; see the note at
            // ClearLogicAppRuns.
            string[] applicationContext = applicationName.Split('/');
            LogicApp logicApp = _sourceManager.GetLogicApp(applicationContext[0], applicationContext[1], applicationContext[2]);

            if (logicApp == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
            }

            // A subscription qualifies only if its SubscriptionId and TenantId equal the Logic
            // App's and one of its resource groups passes Strings.Compare against the Logic App's
            // resource group with the flag true. If Any reaches a null ResourceGroups list, it
            // throws ArgumentNullException.
            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
            }

            // The view model receives the matched subscription settings and a fresh read of the
            // settings file.
            collection.Items.Add(new Item { Data = new ViewModelDetails(logicApp, subscriptionSettings, ReadFromSettingsFileJson<SettingsModel>()) });
            collection.Template = GetTemplate("LogicAppDetails");
            return Response_Ok(collection);
        }

        /// <summary>
        /// Uses the same lookup and subscription match as Details, then enables the workflow
        /// through a LogicAppsManager built for this one request.
        /// </summary>
        public ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            var errorReponse = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (errorReponse != null)
                return errorReponse;

            var collection = new Collection();
            collection.Items = new List<Item>();

            string[] applicationContext = applicationName.Split('/');
            LogicApp logicApp = _sourceManager.GetLogicApp(applicationContext[0], applicationContext[1], applicationContext[2]);

            if (logicApp == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
            }

            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
            }

            // Built from the matched subscription's connection; the resource group comes from the
            // Logic App found, not from applicationName.
            var logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Error error = new Error();

            // The workflow is addressed by resourceName, while the lookup used the third part of
            // applicationName; the code does not check that the two name the same Logic App.
            if (logicAppsManager.EnableWorkflow(resourceName))
            {
                error.Title = "Success";
                error.Message = $"The Logic App '{resourceName}' is now enabled";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                // A false result still comes back through Response_Ok, with the message shown in
                // the Exception template.
                error.Title = "Error";
                error.Message = $"Unknown error, please check Azure Portal for more information. Logic App '{resourceName}' could not be enabled";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Exception");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Mirrors EnableLogicApp step for step, except that it calls DisableWorkflow.
        /// </summary>
        public ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            var errorReponse = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (errorReponse != null)
                return errorReponse;

            var collection = new Collection();
            collection.Items = new List<Item>();

            string[] applicationContext = applicationName.Split('/');
            LogicApp logicApp = _sourceManager.GetLogicApp(applicationContext[0], applicationContext[1], applicationContext[2]);

            if (logicApp == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
            }

            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
            }

            var logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Error error = new Error();

            if (logicAppsManager.DisableWorkflow(resourceName))
            {
                error.Title = "Success";
                error.Message = $"The Logic App '{resourceName}' is now disabled";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                error.Title = "Error";
                error.Message = $"Unknown error, please check Azure Portal for more information. Logic App '{resourceName}' could not be disabled";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Exception");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// identifier names the run to resubmit; it is not checked for null or emptiness before it
        /// is passed to Azure.
        /// </summary>
        public ApiCollection ResubmitLogicAppRun(string resourceName, string categoryName, string applicationName, string identifier)
        {
            var errorReponse = ValidateArgsAndConnection(resourceName, categoryName, applicationName);
            if (errorReponse != null)
                return errorReponse;

            var collection = new Collection();
            collection.Items = new List<Item>();

            string[] applicationContext = applicationName.Split('/');
            LogicApp logicApp = _sourceManager.GetLogicApp(applicationContext[0], applicationContext[1], applicationContext[2]);

            if (logicApp == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");
            }

            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
            }

            var logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Error error = new Error();

            // GetTrigger runs first, and its result is passed in; both calls use the Logic App
            // name from the source lookup, not resourceName.
            if (logicAppsManager.ResubmitRun(logicApp.name, logicAppsManager.GetTrigger(logicApp.name), identifier))
            {
                error.Title = "Success";
                error.Message = $"The Logic App Run '{identifier}' in Logic App '{logicApp.name}' has been resubmitted";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                error.Title = "Error";
                error.Message = $"Unknown error, please check Azure Portal for more information. Logic App Run '{identifier}' in Logic App '{logicApp.name}' could not be resubmitted";

                collection.Items.Add(new Item { Data = error });
                collection.Template = GetTemplate("Exception");
            }

            return Response_Ok(collection);
        }

        #region Help methods

        /// <summary>
        /// Get template from embedded resource file
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static Template GetTemplate(string name)
        {
            // Templates are embedded resources named
            // "Gallerel.Agent.LogicApps.Templates.{name}.html". Renaming or moving a template file
            // means changing the name passed here.
            return EmbeddedResources.GetTemplate($"Gallerel.Agent.LogicApps.Templates.{name}.html", System.Reflection.Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Check authentication and input arguments
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        /// <returns></returns>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            // Authentication is checked first, so an unauthenticated request gets 401 even when
            // arguments are missing. A null return means all checks passed; callers send any
            // non-null value as the response.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The decoded values feed only the checks below; since these are this method's own
            // parameters, the callers' variables keep their raw values.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // categoryName is decoded but never checked, so an empty category passes.
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");
            }

            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.");
            }

            return null;
        }

        /// <summary>
        /// Decodes the three values in place through ref, so the caller's variables receive the
        /// decoded text.
        /// </summary>
        private void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
        }

        internal static string UrlEncodedToString(string encodedString)
        {
            // Null becomes empty, so the whitespace checks treat a missing argument the same as an
            // empty one.
            if (encodedString == null)
                return string.Empty;

            // Flurl decodes with plus-as-space turned off, so a literal '+' stays '+'.
            return Flurl.Url.Decode(encodedString, false);
        }

        #endregion
    }
}
