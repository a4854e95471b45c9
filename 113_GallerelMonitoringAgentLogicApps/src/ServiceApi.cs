/*
 * Serves the Logic Apps monitoring agent's API: it returns the source, the action list and the
 * configuration view, saves, imports and exports settings, and runs actions on single Logic Apps.
 * Every instance endpoint returns an Unauthorized response when IsAuthenticated fails, either
 * directly or through ValidateArgsAndConnection, and wraps its result in a Collection+JSON
 * response from the base class. Posted settings JSON goes through LoadSettings and
 * UpdateServiceSettingsFromModel into the shared _settings object and the JSON settings file. The
 * source and the configuration view are cached under keys unique to this instance. Logic App
 * actions decode and check their arguments, split applicationName into subscription, resource
 * group and Logic App name, and fetch the app through the SourceManager. Enable, disable and
 * resubmit then call a LogicAppsManager built from the matching subscription's settings.
 */
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Azure;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using log4net;
using Gallerel.MonitoringAgent.LogicApps;
using Gallerel.MonitoringAgent.LogicApps.Contracts;
using Gallerel.MonitoringAgent.LogicApps.Models;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using Flurl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.LogicApps
{
    /// <summary>
    /// Holds per-instance cache keys and a settings object that several endpoints read and change.
    /// A maintainer must keep the in-memory settings and the settings file in step, because each
    /// write path updates both.
    /// </summary>
    public class ServiceApi : ServiceApiBase, ILogicAppsContract
    {
        /// <summary>
        /// Key for the cached RemoteConfiguration. SaveConfiguration removes this entry so that the
        /// next read rebuilds it from the settings file.
        /// </summary>
        private string _cacheKeyConfiguration;
        /// <summary>
        /// Key for the cached Source. Nothing in this class removes it, so it only expires after
        /// _settings.DefaultCacheTime.
        /// </summary>
        private string _cacheKeySource;
        /// <summary>
        /// Key generated for Azure subscriptions. The methods shown here do not read it.
        /// </summary>
        private string _cacheKeyAzureSubscriptions;
        /// <summary>
        /// Supplies the Source and looks up Logic Apps by subscription, resource group and name for
        /// every action method.
        /// </summary>
        private SourceManager _sourceManager;
        /// <summary>
        /// The service settings, seen as the extended type. Actions match Logic Apps against its
        /// Subscriptions, and the save, import and clear paths rewrite them in place.
        /// </summary>
        private ExtendedServiceSettings _settings;

        public ServiceApi(ref SourceManager sourceManager, string version, ref Gallerel.Libraries.Api.ApiConnection apiConnection, string currentUser, ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings)
          : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            // The cast throws InvalidCastException unless the host passes an
            // ExtendedServiceSettings, so construction fails early instead of at the first
            // settings access.
            this._settings = (ExtendedServiceSettings)settings;
            this._sourceManager = sourceManager;
            // Each key is a new GUID per instance, so two ServiceApi instances never share cached
            // entries even though they use the same cache store.
            this._cacheKeyConfiguration = Guid.NewGuid().ToString();
            this._cacheKeySource = Guid.NewGuid().ToString();
            this._cacheKeyAzureSubscriptions = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Return Source information.
        /// </summary>
        /// <returns></returns>
        public Gallerel.Libraries.Contracts.DataContracts.Source Source()
        {
            // Checked before the cache, so an unauthenticated caller never gets a cached Source.
            if (!IsAuthenticated())
                return Source_Unauthorized();

            // Each call creates a new Cache wrapper; cached entries outlive it, because lookups go
            // by key into the shared store.
            Gallerel.Libraries.Api.Extensions.Cache cache = new Gallerel.Libraries.Api.Extensions.Cache();
            Source cachedSource = (Source)cache.Get(_cacheKeySource);

            // A cache miss fetches the source once and stores it. Later calls within
            // DefaultCacheTime return the cached object unchanged.
            if (cachedSource == null)
            {
                try
                {
                    cachedSource = _sourceManager.GetSource();

                    cache.Add(_cacheKeySource, (object)cachedSource, CachePriority.Default, _settings.DefaultCacheTime);
                }
                catch (Exception ex)
                {
                    // Unlike the configuration endpoints, a failure here is logged and the
                    // exception is raised to the caller instead of being turned into a 500
                    // collection.
                    LogError("Failed to return source", ex);
                    throw ex;
                }
            }

            // The source is returned with an ETag whether it came from the cache or was just
            // fetched.
            return Source_Ok_WithEtag(cachedSource);
        }

        /// <summary>
        /// Return full Collection with Actions
        /// </summary>
        /// <returns></returns>
        public override ApiCollection Actions(string filter = "")
        {
            // The filter arrives URL-encoded. For example "Logic%20App" becomes "Logic App", which
            // GetActions can match. The false argument keeps '+' as a literal plus sign.
            if (!string.IsNullOrEmpty(filter))
                filter = Url.Decode(filter, false);

            // The filter is decoded first, but no action data is built until authentication
            // passes.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            Collection collection = new Collection();
            collection.Version = _version;
            collection.Items = new List<Item>();

            // An unrecognised or empty filter yields an empty list, so the response holds a
            // collection with no items.
            List<Action> actions = GetActions(filter);

            // Each Action becomes the Data of one Item, in the order GetActions added them.
            foreach (Action action in actions)
            {
                Item dataItem = new Item();
                dataItem.Data = action;

                collection.Items.Add(dataItem);
            }

            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// Get configuration settings.
        /// </summary>
        public override ApiCollection Configuration()
        {
            // Every exception, including one from reading the settings file, becomes a 500
            // response carrying ex.Message rather than leaving the method.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                // Only the exception message is returned to the caller; nothing is logged here.
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// Set the configuration for ServiceApi.
        /// </summary>
        /// <param name="settings">Settings as serialized JSON</param>
        public override ApiCollection SaveConfiguration(string settings)
        {
            // The order matters: parse and migrate the JSON, merge it into _settings, persist it,
            // then drop the cached view so the response is rebuilt from the file just written.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                SettingsModel settingsModel = LoadSettings(settings);
                // Passed by ref, so the helper updates this instance's _settings object, which
                // later action calls read.
                UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                // These two lines repeat what UpdateServiceSettingsFromModel has already set from
                // the same model, leaving the values unchanged.
                _settings.EnableDebugOutput = settingsModel.Debug;
                _settings.Environment = settingsModel.Environment;
                // The file is written only after the in-memory merge succeeds. An exception in the
                // merge leaves the file as it was.
                ServiceApi.WriteToSettingsFileJson<SettingsModel>(settingsModel);
                Gallerel.Libraries.Api.Extensions.Cache cache = new Gallerel.Libraries.Api.Extensions.Cache();
                // Without this removal, GetCollectionConfiguration would keep returning the
                // pre-save settings until the cache entry expired.
                cache.Remove(_cacheKeyConfiguration);

                // Sent without an ETag, unlike the plain Configuration read.
                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// Static, so it can be called without an instance. It turns settings JSON into a
        /// SettingsModel and upgrades older formats in place.
        /// </summary>
        public static SettingsModel LoadSettings(string jsonSettings)
        {
            SettingsModel internalSettings = JsonConvert.DeserializeObject<SettingsModel>(jsonSettings);

            //Update 1.0 to 1.1
            if (string.Compare(internalSettings.Version, "1.0") == 0)
            {
                //Update1: Culture was added in version 1.1
                internalSettings.CultureInfo = System.Globalization.CultureInfo.CurrentCulture.Name;
                // Only the exact version "1.0" is upgraded. For example, {"Version":"1.0"} on an
                // en-US host ends with CultureInfo "en-US" and Version "1.1". Any other version
                // string passes through untouched.
                internalSettings.Version = "1.1";
            }
            // The migrated model is returned but not written back; callers persist it when they
            // need to.
            return internalSettings;
        }

        /// <summary>
        /// Get information for the parameters used in the configuration user interactions Whenever users click the Configure button in Service Manager.
        /// </summary>
        /// <returns>Returns Collection+JSON that will describe users inputs and format as well as additional data such as <see cref="RemoteConfiguration.Settings"/>, used to supply default data to input fields in Service Manager GUI within the Configuration window.</returns>
        /// <seealso cref="RemoteConfiguration.Settings"/>
        private Collection GetCollectionConfiguration()
        {
            // Builds the configuration view at most once per cache lifetime. Only
            // SaveConfiguration removes the entry; other writers of the settings file leave it
            // until it expires.
            Gallerel.Libraries.Api.Extensions.Cache cache = new Gallerel.Libraries.Api.Extensions.Cache();
            RemoteConfiguration configuration = (RemoteConfiguration)cache.Get(_cacheKeyConfiguration);

            if (configuration == null)
            {
                configuration = new RemoteConfiguration();

                // Settings come from the file, not from _settings, so the view shows what was
                // persisted.
                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                Newtonsoft.Json.Linq.JObject settingsObjects = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);
                // Serialised without indentation, and carried as a string alongside the schema
                // that describes the input fields.
                configuration.Settings = settingsObjects.ToString(Formatting.None);
                configuration.Schema = Helpers.RemoteConfigJsonHelper.GetSchema();

                cache.Add(_cacheKeyConfiguration, (object)configuration, CachePriority.Default, _settings.DefaultCacheTime);
            }

            // The configuration object becomes the single item of the collection.
            return CreateCollection_SingleOk(configuration);
        }

        /// <summary>
        /// User can export configuration using built- n export functionality in Service Manager GUI.
        /// </summary>
        /// <returns>Collection+JSON with Configuration from your backend API.</returns>
        public ApiCollection ExportConfiguration()
        {
            // Reads the file directly, bypassing the configuration cache, so an export always
            // reflects the current file contents.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                Newtonsoft.Json.Linq.JObject settingsObjects = Newtonsoft.Json.Linq.JObject.FromObject(settingsModel);

                // The whole settings document is returned as one indented JSON string, the form
                // ImportConfiguration accepts back.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(settingsObjects.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // Failures are logged and then returned as a 500 with the exception message.
                LogError("Failed to get export configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// User can import configuration using built- n import functionality in Service Manager GUI.
        /// </summary>
        /// <returns>Returns Collection+JSON with updated Configuration from your backend API.</returns>
        public ApiCollection ImportConfiguration(string settings)
        {
            // Import reuses the save path and then answers with the file contents it reads back.
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // SaveConfiguration catches its own exceptions and returns an error collection,
                // and that return value is not used here. The reply below is built from what the
                // settings file holds afterwards.
                SaveConfiguration(settings);

                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();
                // Merges the re-read model into _settings a second time, so memory matches the
                // file even where LoadSettings migration changed values before saving.
                UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                JObject settingsObjects = JObject.FromObject(settingsModel);

                // Same shape as ExportConfiguration's response: one indented JSON string.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(settingsObjects.ToString(Formatting.Indented)));
            }
            catch (Exception ex)
            {
                // Reached only by exceptions thrown outside SaveConfiguration, such as a failed
                // file read.
                LogError("Failed to get import configuration", ex);
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// Merges a SettingsModel into the service settings: subscriptions, environment and debug
        /// flag. Matching uses Name and SubscriptionId together.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            //Subscriptions
            settings.Subscriptions = settingsModel.Subscriptions;

            // Environment and debug output are copied unconditionally, even when the model has no
            // subscriptions.
            settings.Environment = settingsModel.Environment;

            settings.EnableDebugOutput = settingsModel.Debug;

            // A null subscription list in the model clears all subscriptions, as the else branch
            // shows.
            if (settingsModel.Subscriptions != null)
            {
                // Keeps only entries whose Name and SubscriptionId appear in the model. Because
                // Subscriptions was just set to the model's list, every entry matches, and ToList
                // gives settings its own list object holding the same subscription instances.
                settings.Subscriptions = settings.Subscriptions.Where(s => settingsModel.Subscriptions.Any(sm => sm.Name == s.Name && sm.SubscriptionId == s.SubscriptionId)).ToList();

                // Each model subscription either updates the matching configured entry or, when
                // there is none, is appended.
                foreach (SubscriptionSettings subscription in settingsModel.Subscriptions)
                {
                    #region Log and Monitoring section
                    // SingleOrDefault throws InvalidOperationException when two entries share both
                    // Name and SubscriptionId, which aborts the whole merge and the save that
                    // called it.
                    SubscriptionSettings configSubscription = settings.Subscriptions.SingleOrDefault(s => subscription.Name == s.Name && subscription.SubscriptionId == s.SubscriptionId);

                    // An existing entry gets every listed property overwritten, including
                    // credentials, resource groups and endpoints. Properties not listed here keep
                    // their old values.
                    if (configSubscription != null)
                    {
                        configSubscription.Name = subscription.Name;
                        configSubscription.SubscriptionId = subscription.SubscriptionId;
                        configSubscription.TenantId = subscription.TenantId;
                        configSubscription.ClientId = subscription.ClientId;
                        configSubscription.ClientSecret = subscription.ClientSecret;
                        configSubscription.Log = subscription.Log;
                        configSubscription.Monitor = subscription.Monitor;
                        configSubscription.ResourceGroups = subscription.ResourceGroups;
                        configSubscription.ManagementEndpoint = subscription.ManagementEndpoint;
                        configSubscription.AuthorityHost = subscription.AuthorityHost;
                    }
                    else
                    {
                        // New subscriptions are added as the model's own instances, not copies.
                        settings.Subscriptions.Add(subscription);
                    }
                    #endregion
                }
            }
            else
            {
                // An empty list rather than null, so later lookups on Subscriptions do not hit a
                // null reference.
                settings.Subscriptions = new List<SubscriptionSettings>();
            }
        }

        /// <summary>
        /// Static action catalogue keyed by exact, case-sensitive filter text. "Logic App" gives
        /// three actions, "Logic App - Runs" gives two, and anything else gives none.
        /// </summary>
        public static List<Action> GetActions(string filter)
        {
            // These three hidden fields are shared instances, added to every action's Fields list.
            // Changing one changes it for all actions.
            Field _resourceName = new Field()
            {
                Name = "resourceName",
                FieldType = FieldType.Hidden,
                Description = "Name of the resource"
            };
            Field _categoryName = new Field()
            {
                Name = "categoryName",
                FieldType = FieldType.Hidden,
                Description = "Name of the category"
            };
            Field _applicationName = new Field()
            {
                Name = "applicationName",
                FieldType = FieldType.Hidden,
                Description = "Name of the application"
            };

            // Each call builds a fresh list, so callers may modify the result freely.
            List<Action> actions = new List<Action>();

            // List all actions that this Service Manager backend should expose using GetActions method.
            switch (filter)
            {
                // Actions shown on a Logic App resource. Each Action Name equals the name of an
                // instance method in this class that takes resourceName, categoryName and
                // applicationName.
                case "Logic App":
                    
                    // Add actions/operations that should appear as links on a resource level
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("82DDBF0B-76CE-445B-A1A5-0604248E7B7F"),
                        DisplayName = "Enable",
                        Name = "EnableLogicApp",
                        Description = "Enable the Logic App",
                        Method = "POST",
                        Fields = new List<Field>()
                    });
                    // The lookup by Name finds the action added just above, so the names given
                    // here must stay unique within this list.
                    actions.Where(o => o.Name == "EnableLogicApp").FirstOrDefault().Fields.AddRange(new Field[] { _resourceName, _categoryName, _applicationName });

                    // Add actions/operations that should appear as links on a resource level
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("C1F9FFB9-AE8F-403F-AC53-47A79A0FD5A0"),
                        DisplayName = "Disable",
                        Name = "DisableLogicApp",
                        Description = "Disable the Logic App",
                        Method = "POST",
                        Fields = new List<Field>()
                    });
                    actions.Where(o => o.Name == "DisableLogicApp").FirstOrDefault().Fields.AddRange(new Field[] { _resourceName, _categoryName, _applicationName });

                    // Add actions/operations that should appear as links on a resource level
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("5B5164E2-03F6-4952-B079-31542627C5B9"),
                        DisplayName = "Details",
                        Name = "Details",
                        Description = "Display Logic Apps details.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });
                    actions.Where(o => o.Name == "Details").FirstOrDefault().Fields.AddRange(new Field[] { _resourceName, _categoryName, _applicationName });

                    break;
                // Actions shown on the runs view of a Logic App.
                case "Logic App - Runs":
                    
                    // Add actions/operations that should appear as links on a resource level
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("45C4DF73-74D1-4A10-9781-24C1FDB68E68"),
                        DisplayName = "List failed runs",
                        Name = "ListFailedLogicAppRuns",
                        Description = "List failed Logic App runs.",
                        Method = "GET",
                        Fields = new List<Field>()
                    });
                    actions.Where(o => o.Name == "ListFailedLogicAppRuns").FirstOrDefault().Fields.AddRange(new Field[] { _resourceName, _categoryName, _applicationName });

                    // Add actions/operations that should appear as links on a resource level
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("6C8EB3BB-5527-4710-B57A-C2129E3BD0E6"),
                        DisplayName = "Clear ",
                        Name = "ClearLogicAppRuns",
                        Description = "Clear Logic App Runs.",
                        Method = "POST",
                        Fields = new List<Field>()
                    });
                    actions.Where(o => o.Name == "ClearLogicAppRuns").FirstOrDefault().Fields.AddRange(new Field[] { _resourceName, _categoryName, _applicationName });

                    break;
            }

            // Empty when no case matched.
            return actions;
        }

        /// <summary>
        /// Shows one Logic App's runs, picking the template by whether it has any runs.
        /// </summary>
        public ApiCollection ListFailedLogicAppRuns(string resourceName, string categoryName, string applicationName)
        {
            // Returns an Unauthorized or BadRequest collection when authentication or the required
            // arguments fail; null means the arguments are acceptable.
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
            {
                return validationResult;
            }

            // applicationName is expected as "subscriptionId/resourceGroup/logicAppName". For
            // example "abc/rg1/app1" gives subscription "abc", resource group "rg1" and Logic App
            // "app1".
            string[] items = applicationName.Split('/');
            string subscriptionId = items[0];
            string resourceGroupName = items[1];
            string logicAppName = items[2];

            Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(subscriptionId, resourceGroupName, logicAppName);

            Collection collection = new Collection();
            collection.Items = new List<Item>();
            // The view model receives the Logic App together with the persisted settings read from
            // the file.
            collection.Items.Add(new Item() { Data = new Models.ViewModelLogicAppRuns(logicApp, ReadFromSettingsFileJson<SettingsModel>()) });

            // A null or empty runs collection selects the "LogicAppRuns_NoRuns" template; any runs
            // select "LogicAppRuns".
            if (logicApp.runs == null || logicApp.runs.Count == 0)
                collection.Template = GetTemplate("LogicAppRuns_NoRuns");
            else
                collection.Template = GetTemplate("LogicAppRuns");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Records a clear time for a Logic App in the settings, so that runs older than that
        /// moment are no longer evaluated, as the returned message states.
        /// </summary>
        public ApiCollection ClearLogicAppRuns(string resourceName, string categoryName, string applicationName)
        {
			try
			{
				// Runs inside the try, so any exception in validation, lookup or file access
				// becomes a logged 500 response.
				var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

				if (validationResult != null)
				{
					return validationResult;
				}

                Collection collection = new Collection();
                collection.Items = new List<Item>();

                string[] items = applicationName.Split('/');
                string subscriptionId = items[0];
                string resourceGroupName = items[1];
                string logicAppName = items[2];

                // Uses the same three path parts as the named locals above.
                Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(items[0], items[1], items[2]);

                // The clear time is recorded in the persisted model, not in _settings directly;
                // the merge below carries it into memory.
                SettingsModel settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // Add to Gallerel_Agent config.
                DateTime logicAppRunsClearedHistory = DateTime.Now;
                // The configured SubscriptionId is lower-cased before comparison, so it matches
                // only when logicApp.subscriptionId is also lower-case. The resource group must
                // match resourceGroupName exactly.
                ResourceGroupSettings resourceGroupSetting = settingsModel.Subscriptions.FirstOrDefault(s => s.SubscriptionId.ToLower() == logicApp.subscriptionId).ResourceGroups.FirstOrDefault(rg => rg.Name == resourceGroupName);
                // An existing entry for this Logic App gets its ClearDateTime replaced; otherwise
                // a new entry is appended. Either way there is one entry per name.
                if (resourceGroupSetting.LogicAppsSettings.Any(las => las.Name == logicAppName))
                {
                    resourceGroupSetting.LogicAppsSettings.FirstOrDefault(las => las.Name == logicAppName).ClearDateTime = String.Format("{0:O}", logicAppRunsClearedHistory);
                }
                else
                {
                    resourceGroupSetting.LogicAppsSettings.Add(new LogicAppSettings() { Name = logicAppName, ClearDateTime = String.Format("{0:O}", logicAppRunsClearedHistory) });
                }

                // Memory is updated before the file is written, so an exception from the write
                // leaves _settings already holding the new clear time.
                UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                WriteToSettingsFileJson<SettingsModel>(settingsModel);

                // An Error object is used as the carrier for this success notice; its Title and
                // Message feed the "Execute" template.
                Item result = new Item()
                {
                    Data = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
                    {
                        Title = "Clearing Logic App Runs",
                        Message = String.Format("Runs from Logic App '{1}' will no longer evaluate runs that are older than {0}", DateTimes.ToFormattedDateTime(logicAppRunsClearedHistory, settingsModel.CultureInfo), resourceName)
                    }
                };
                collection.Items.Add(result);

                collection.Template = GetTemplate("Execute");

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // Builds the failure text once, so the log entry and the response carry the same
                // message.
                ExecutedActionMessage message = new ExecutedActionMessage()
                {
                    Message = string.Format("Failed to clear Logic App Runs '{0}'.\r\n{1}", resourceName, ex.Message),
                    StatusOk = false
                };

                LogError(message.Message, ex);

                return Response_InternalServerError("500", "Exception", message.Message);
            }
        }

        /// <summary>
        /// Shows the details of one Logic App once it and a configured subscription for it are both
        /// found.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
            {
                return validationResult;
            }

            Collection collection = new Collection();
            collection.Items = new List<Item>();

            string[] items = applicationName.Split('/');
            Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(items[0], items[1], items[2]);
            // An unknown Logic App gets a 400 with error code "1" rather than a null reference
            // further on.
            if (logicApp == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");

            // Matches on exact SubscriptionId and TenantId, and requires one of the subscription's
            // resource groups to match the app's group through Strings.Compare with true. The
            // in-memory _settings are searched, not the file.
            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");

            // The view model receives the app, the matched subscription and the persisted
            // settings.
            collection.Items.Add(new Item() { Data = new Models.ViewModelDetails(logicApp, subscriptionSettings, ReadFromSettingsFileJson<SettingsModel>()) });
            collection.Template = GetTemplate("LogicAppDetails");

            return Response_Ok(collection);
        }

        /// <summary>
        /// Enables a Logic App through the Azure management API, using the credentials of the
        /// subscription that matches it.
        /// </summary>
        public ApiCollection EnableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
            {
                return validationResult;
            }

            Collection collection = new Collection();
            collection.Items = new List<Item>();

            string[] items = applicationName.Split('/');
            Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(items[0], items[1], items[2]);
            if (logicApp == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");

            // The same subscription match as Details. Without it no connection manager would be
            // available to build the LogicAppsManager.
            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");

            // The manager is scoped to one subscription and to the app's own resource group.
            LogicAppsManager logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error message = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error();
            // resourceName is passed as the workflow name. A false result reports an error through
            // the "Exception" template.
            if (logicAppsManager.EnableWorkflow(resourceName))
            {
                message.Title = "Success";
                message.Message = String.Format("The Logic App '{0}' is now enabled", resourceName);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                message.Title = "Error";
                message.Message = String.Format("Unknown error, please check Azure Portal for more information. Logic App '{0}' could not be enabled", resourceName);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Exception");
            }

            // The response is OK in both branches; success or failure is carried only by the
            // message and the template.
            return Response_Ok(collection);
        }

        /// <summary>
        /// Mirrors EnableLogicApp, calling DisableWorkflow instead.
        /// </summary>
        public ApiCollection DisableLogicApp(string resourceName, string categoryName, string applicationName)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
            {
                return validationResult;
            }

            Collection collection = new Collection();
            collection.Items = new List<Item>();

            string[] items = applicationName.Split('/');
            Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(items[0], items[1], items[2]);
            if (logicApp == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");

            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            if (subscriptionSettings == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");

            LogicAppsManager logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error message = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error();
            // A false result gives an error message under the "Exception" template, still sent as
            // an OK response.
            if (logicAppsManager.DisableWorkflow(resourceName))
            {
                message.Title = "Success";
                message.Message = String.Format("The Logic App '{0}' is now disabled", resourceName);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                message.Title = "Error";
                message.Message = String.Format("Unknown error, please check Azure Portal for more information. Logic App '{0}' could not be disabled", resourceName);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Exception");
            }

            return Response_Ok(collection);
        }

        /// <summary>
        /// Resubmits one run, identified by identifier, of the Logic App found from
        /// applicationName.
        /// </summary>
        public ApiCollection ResubmitLogicAppRun(string resourceName, string categoryName, string applicationName, string identifier)
        {
            var validationResult = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationResult != null)
            {
                return validationResult;
            }

            Collection collection = new Collection();
            collection.Items = new List<Item>();

            string[] items = applicationName.Split('/');
            Gallerel.Libraries.Azure.Models.LogicApps.LogicApp logicApp = _sourceManager.GetLogicApp(items[0], items[1], items[2]);
            if (logicApp == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Logic Apps for the Azure subscription specified");

            // The same subscription match as the other action methods; blank lines aside, the
            // lookup and checks are identical.
            SubscriptionSettings subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId == logicApp.subscriptionId && s.TenantId == logicApp.tenantId && s.ResourceGroups.Any(rg => Strings.Compare(rg.Name, logicApp.resourceGroup, true)));
            
            if (subscriptionSettings == null)
                return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");

            LogicAppsManager logicAppsManager = new LogicAppsManager(subscriptionSettings.AzureConnectionManager, subscriptionSettings.SubscriptionId, logicApp.resourceGroup, subscriptionSettings.SubscriptionName);
            Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error message = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error();

            // The trigger is fetched first and passed to ResubmitRun. Both calls use logicApp.name
            // from the lookup, not resourceName.
            if (logicAppsManager.ResubmitRun(logicApp.name, logicAppsManager.GetTrigger(logicApp.name), identifier))
            {
                message.Title = "Success";
                message.Message = String.Format("The Logic App Run '{0}' in Logic App '{1}' has been resubmitted", identifier, logicApp.name);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Execute");
            }
            else
            {
                message.Title = "Error";
                message.Message = String.Format("Unknown error, please check Azure Portal for more information. Logic App Run '{0}' in Logic App '{1}' could not be resubmitted", identifier, logicApp.name);

                collection.Items.Add(new Item() { Data = message });
                collection.Template = GetTemplate("Exception");
            }

            // As with enable and disable, both outcomes return OK, and the template tells them
            // apart.
            return Response_Ok(collection);
        }

        private static Template GetTemplate(string name)
        {
            // The template is an embedded resource in this assembly; for "Execute" the resource is
            // "Gallerel.MonitoringAgent.LogicApps.Templates.Execute.html". Renaming a template
            // file changes this name.
            return EmbeddedResources.GetTemplate(string.Format("Gallerel.MonitoringAgent.LogicApps.Templates.{0}.html", (object)name), Assembly.GetAssembly(typeof(ServiceApi)));
        }

        /// <summary>
        /// Validate the incoming parameters from the action execution.
        /// </summary>
        /// <param name="resourceName">name of the resource</param>
        /// <param name="categoryName">name of the category</param>
        /// <param name="applicationName">name of the application</param>
        /// <returns>An error response, or null when the arguments are valid.</returns>
        private ApiCollection ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            // Authentication is checked before any argument handling, so an unauthenticated call
            // gets Unauthorized even when the arguments are missing.
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            // Decodes the three values into this method's locals before the emptiness checks. For
            // example "%20" decodes to a space and then fails IsNullOrWhiteSpace.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");
            }

            // categoryName is decoded but never required; only resourceName and applicationName
            // are checked.
            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.");
            }

            // A null return is the signal callers test for to continue with the action.
            return null;
        }

        /// <summary>
        /// URL Decodes the strings to remove any escaped characters.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="categoryName"></param>
        /// <param name="applicationName"></param>
        private void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
        {
            // Each value goes through the same helper, so a null becomes an empty string.
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
        }

        /// <summary>
        /// Decode String.
        /// </summary>
        /// <param name="encodedString">String that should be URL Decoded.</param>
        internal static string UrlEncodedToString(string encodedString)
        {
            // Null is mapped to an empty string so callers can treat a missing argument and an
            // empty one alike.
            if (encodedString == null)
            {
                return string.Empty;
            }

            // With false, '+' stays a plus sign; only percent escapes are decoded. For example
            // "Logic%20App" becomes "Logic App".
            return Url.Decode(encodedString, false);
        }
    }
}
