using Flurl;
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Service.Contracts;
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The service API's own routes: source, actions list, configuration and its import and export.
    /// </summary>
    public partial class ServiceApi
    {
        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cache = ActionHelper._cache;
            // Per instance, so two ServiceApi objects never read each other's cached entries.
            _cacheKeyConfiguration = Guid.NewGuid().ToString();
            _cacheKeySource = Guid.NewGuid().ToString();
            _cacheKeyAzureSubscriptions = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The monitored resources, as the work items last collected them.
        /// </summary>
        public override Source Source()
        {
            if (!IsAuthenticated())
                return Source_Unauthorized();

            var cache = new Cache();
            var source = (Source)cache.Get(_cacheKeySource);

            if (source == null)
            {
                source = _sourceManager.GetSource();
                cache.Add(_cacheKeySource, source, CachePriority.Default, _settings.DefaultCacheTime);
            }

            return Source_Ok_WithEtag(source);
        }

        public override ApiCollection Actions(string filter = "")
        {
            if (!string.IsNullOrEmpty(filter))
                filter = Url.Decode(filter, false);

            if (!IsAuthenticated())
                return Response_Unauthorized();

            var collection = new Collection { Version = _version, Items = new List<Item>() };

            foreach (Action action in GetActions(filter))
                collection.Items.Add(new Item { Data = action });

            return Response_Ok_WithEtag(collection);
        }

        public override ApiCollection Configuration()
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                var cache = new Cache();
                var configuration = (RemoteConfiguration)cache.Get(_cacheKeyConfiguration);

                if (configuration == null)
                {
                    configuration = new RemoteConfiguration
                    {
                        Settings = JObject.FromObject(ReadFromSettingsFileJson<SettingsModel>()).ToString(Formatting.None),
                        Schema = RemoteConfigJsonHelper.GetSchema()
                    };
                    cache.Add(_cacheKeyConfiguration, configuration, CachePriority.Default, _settings.DefaultCacheTime);
                }

                return Response_Ok_WithEtag(CreateCollection_SingleOk(configuration));
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        public override ApiCollection SaveConfiguration(string configuration)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                ApplySettings(RefreshToLatestVersion(JsonConvert.DeserializeObject<SettingsModel>(configuration)));
                return Configuration();
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the settings and writes them to the settings file; the cached configuration
        /// and source are made anew.
        /// </summary>
        private void ApplySettings(SettingsModel settingsModel)
        {
            IServiceSettings settings = _settings;
            UpdateServiceSettingsFromModel(ref settings, settingsModel);
            WriteToSettingsFileJson(settingsModel);

            var cache = new Cache();
            cache.Remove(_cacheKeyConfiguration);
            cache.Remove(_cacheKeySource);
        }

        public override ApiCollection ExportConfiguration()
        {
            return ExportConfiguration<SettingsModel>();
        }

        public override ApiCollection ImportConfiguration(string settings)
        {
            return ImportConfiguration<SettingsModel>(settings);
        }

        /// <summary>
        /// Brings a settings file of an older version up to the current one: every configuration
        /// section a subscription names is there, so the work items can read it without null checks.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            if (settingsModel.Subscriptions == null)
                settingsModel.Subscriptions = new List<SubscriptionSettings>();

            if (string.IsNullOrEmpty(settingsModel.CultureInfo))
                settingsModel.CultureInfo = System.Globalization.CultureInfo.CurrentCulture.Name;

            foreach (var subscription in settingsModel.Subscriptions)
                subscription.AddMissingSections();

            settingsModel.Version = SettingsVersion;
            return settingsModel;
        }

        /// <summary>
        /// The version RefreshToLatestVersion writes.
        /// </summary>
        public const string SettingsVersion = "2.0";

        /// <summary>
        /// Copies the settings file's subscriptions onto the running settings.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            var extendedSettings = (ExtendedServiceSettings)settings;

            extendedSettings.Environment = settingsModel.Environment;
            extendedSettings.CultureInfo = settingsModel.CultureInfo;
            extendedSettings.EnableDebugOutput = settingsModel.Debug;
            DebugFlag.DebugMode = settingsModel.Debug;
            extendedSettings.Subscriptions = settingsModel.Subscriptions ?? new List<SubscriptionSettings>();

            foreach (var subscription in extendedSettings.Subscriptions)
            {
                // Its connection to Azure is made on first use (SubscriptionSettings.AzureAPIConnection).
                subscription.AddMissingSections();

                // The storage accounts belong to the subscription they are listed under.
                foreach (var storage in subscription.Storages)
                    storage.SubscriptionId = subscription.SubscriptionId;
            }
        }
    
        /// <summary>
        /// An application name of an Azure resource is "subscription/resource group/resource".
        /// </summary>
        internal static void SplitApplicationName(string applicationName, out string resourceGroup, out string resourceName, out string subscriptionName)
        {
            var parts = (applicationName ?? string.Empty).Split('/');
            subscriptionName = parts[0];
            resourceGroup = parts.Length > 1 ? parts[1] : string.Empty;
            resourceName = parts.Length > 2 ? parts[2] : string.Empty;
        }

        /// <summary>
        /// An Azure resource's tags as the action views list them, by name.
        /// </summary>
        internal static List<KeyValuePair<string, string>> GetTags2(Dictionary<string, string> tags)
        {
            return tags == null ? new List<KeyValuePair<string, string>>() : tags.OrderBy(t => t.Key).ToList();
        }
    }
}
