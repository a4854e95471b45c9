/*
 * Serves the agent's own API routes on top of the library service base class. Source and
 * Configuration answer from a per-instance LazyCache entry that lives DefaultCacheTime seconds;
 * SaveConfiguration writes the upgraded settings file and evicts both entries, so the next read
 * rebuilds them. The Logic App action routes first resolve their arguments through
 * CommonActionsWorkflows, which maps "subscription/resource group[/web site]" to a configured
 * subscription, and then check the agent database and InactiveErrorResponse.
 * PrepareWorkflowForAnyAction bundles those steps into one call, while Run does them inline
 * because it also needs the web site. UpdateServiceSettingsFromModel copies a loaded settings file
 * onto a running settings object.
 */
using System;
using System.Collections.Generic;

using Flurl;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Service.Contracts;

using LazyCache;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.WorkerItems;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Agent.AzureLogicApps
{
    /// <summary>
    /// The service API's own routes: source, actions list, configuration with its import and
    /// export, and running a Logic App; with the lookups the action routes share.
    /// </summary>
    public partial class ServiceApi
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ServiceApi));

        /// <summary>
        /// The settings passed in must be an ExtendedServiceSettings, or the cast throws
        /// InvalidCastException. The reference is kept, so later changes made to that same object
        /// are seen by every route.
        /// </summary>
        public ServiceApi(ref SourceManager sourceManager, string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings, ref CoordinatorWorkerItem coordinatorWorkerItem)
            : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cache = new CachingService();
            // Per instance, so two ServiceApi objects never read each other's cached entries.
            _cacheKeyConfiguration = Guid.NewGuid().ToString();
            _cacheKeySource = Guid.NewGuid().ToString();
            _cacheKeyAzures = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The monitored resources, as the work items last collected them.
        /// </summary>
        public override Source Source()
        {
            if (!IsAuthenticated())
                return Source_Unauthorized();

            // GetOrAdd calls GetSource only on a miss; with a DefaultCacheTime of 60, the same
            // source is served for a minute unless SaveConfiguration evicts it first.
            var source = _cache.GetOrAdd(_cacheKeySource, () => _sourceManager.GetSource(), DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));
            return Source_Ok_WithEtag(source);
        }

        public override ApiCollection Actions(string filter = "")
        {
            // The filter arrives URL-encoded and is decoded before GetActions matches against it.
            if (!string.IsNullOrEmpty(filter))
                filter = Url.Decode(filter, false);

            if (!IsAuthenticated())
                return Response_Unauthorized();

            var collection = new Collection { Version = _version, Items = new List<Item>() };

            // Each action the filter selects becomes the data of one collection item.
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

                // The settings file is read only on a cache miss, so edits made to the file
                // elsewhere show only after the entry expires or a save evicts it.
                var configuration = _cache.GetOrAdd(_cacheKeyConfiguration, () => new RemoteConfiguration
                {
                    Settings = JObject.FromObject(ReadFromSettingsFileJson<SettingsModel>()).ToString(Formatting.None),
                    Schema = RemoteConfigJsonHelper.GetSchema()
                }, DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                return Response_Ok_WithEtag(CreateCollection_SingleOk(configuration));
            }
            catch (Exception ex)
            {
                // Any failure, such as a settings file that cannot be read or parsed, answers 500
                // with the exception's message.
                return Response_InternalServerError("500", "Error", ex.Message);
            }
        }

        public override ApiCollection SaveConfiguration(string configuration)
        {
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // The posted JSON is passed through Core.RefreshToLatestVersion before it is
                // written, so the file holds the upgraded model rather than the raw post.
                var settingsModel = Core.RefreshToLatestVersion(JsonConvert.DeserializeObject<SettingsModel>(configuration));
                SaveConfigToFile(settingsModel);
                // Both entries are evicted so that neither the configuration nor the source
                // answers from the settings as they were before this save.
                _cache.Remove(_cacheKeyConfiguration);
                _cache.Remove(_cacheKeySource);

                // Rebuilding through Configuration reads the file just written, so the response
                // shows what was actually saved.
                return Configuration();
            }
            catch (Exception ex)
            {
                return Response_InternalServerError("500", "Error", ex.Message);
            }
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
        /// Runs a Consumption Logic App through its (first) trigger.
        /// </summary>
        public ApiCollection Run(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var workflowName, out var webSite);

                if (response != null)
                    return response;

                // The workflow is looked up by the subscription and resource group names that
                // SettingsHelper resolved; no row answers with bad request rather than trying
                // Azure.
                var dbWorkflow = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscriptionName, resourceGroupName, workflowName);

                if (dbWorkflow == null)
                {
                    return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
                }

                // A null answer means the workflow still takes actions.
                response = InactiveErrorResponse(dbWorkflow);

                if (response != null)
                    return response;

                // A non-empty web site means the application name had a third part, which marks a
                // Standard workflow; only Consumption workflows are started here.
                if (!string.IsNullOrWhiteSpace(webSite))
                {
                    return Response_BadRequest("1", "Input data incorrect", $"The Logic App '{workflowName}' is a Standard workflow of '{webSite}', which can not be run from the agent");
                }

                // Sign-in uses the subscription's own service principal and endpoint addresses, so
                // a subscription outside public Azure is reached through the addresses configured
                // for it.
                var azureConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId, subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };
                var logicAppsManager = new LogicAppsManager(azureConnection, subscriptionSettings.AzureId, resourceGroupName, subscriptionSettings.AzureName);
                // The trigger is read first because Run starts the workflow through it.
                logicAppsManager.Run(workflowName, logicAppsManager.GetTrigger(workflowName));

                var collection = CreateCollection_SingleOk(new Error { Title = "Success", Message = $"The Logic App '{dbWorkflow.GetName()}' was started" });
                collection.Template = GetTemplate("Execute");
                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // Any failure here, whether in sign-in, the trigger lookup or the run, answers 500
                // naming the resource and carrying the exception message.
                return Response_InternalServerError("500", "Exception", $"Failed to run the Logic App '{resourceName}'.\r\n{ex.Message}");
            }
        }

        /// <summary>
        /// Copies the settings file onto the running settings.
        /// </summary>
        public static void UpdateServiceSettingsFromModel(ref IServiceSettings settings, SettingsModel settingsModel)
        {
            // The cast throws InvalidCastException when the settings object is not an
            // ExtendedServiceSettings.
            var extendedSettings = (ExtendedServiceSettings)settings;

            extendedSettings.Environment = settingsModel.Environment;
            // The file's Debug switch maps onto the base settings' EnableDebugOutput.
            extendedSettings.EnableDebugOutput = settingsModel.Debug;
            extendedSettings.ExtendedDebug = settingsModel.ExtendedDebug;
            extendedSettings.Version = settingsModel.Version;
            extendedSettings.CultureInfo = settingsModel.CultureInfo;
            extendedSettings.MonitorAgentConnectionString = settingsModel.MonitorAgentConnectionString;
            extendedSettings.DaysToKeepWorkflowRuns = settingsModel.DaysToKeepWorkflowRuns;
            extendedSettings.DaysToKeepSuccessfulWorkflowRuns = settingsModel.DaysToKeepSuccessfulWorkflowRuns;
            extendedSettings.DaysToKeepResourceLogs = settingsModel.DaysToKeepResourceLogs;
            extendedSettings.SourceTrustServerCertificate = settingsModel.SourceTrustServerCertificate;
            extendedSettings.SourceEncryptConnection = settingsModel.SourceEncryptConnection;
            extendedSettings.TargetTrustServerCertificate = settingsModel.TargetTrustServerCertificate;
            extendedSettings.TargetEncryptConnection = settingsModel.TargetEncryptConnection;
            // A file without a Subscriptions list leaves an empty list, so readers can iterate it
            // without a null check.
            extendedSettings.Subscriptions = settingsModel.Subscriptions ?? new List<SubscriptionSettings>();
        }

        /// <summary>
        /// Resolves a Logic App action's arguments: the application name is
        /// "subscription/resource group" (Consumption) or "subscription/resource group/web site"
        /// (Standard), the resource name is the workflow's. Null when they match a configured
        /// subscription, else the response to return.
        /// </summary>
        private ApiCollection CommonActionsWorkflows(
            ref string resourceName,
            ref string categoryName,
            ref string applicationName,
            out SubscriptionSettings subscriptionSettings,
            out string subscriptionName,
            out string resourceGroupName,
            out string workflowName,
            out string webSiteName)
        {
            // Out parameters must be assigned before any return, so they are cleared before
            // validation can return early.
            subscriptionSettings = null;
            subscriptionName = null;
            resourceGroupName = null;
            workflowName = null;
            webSiteName = null;

            // ValidateArgsAndConnection receives the arguments by ref, so the values split below
            // are the ones it leaves.
            var errorApiCollection = ValidateArgsAndConnection(ref resourceName, ref categoryName, ref applicationName);
            if (errorApiCollection != null)
            {
                return errorApiCollection;
            }

            // "Prod/rg-orders" splits into 2 parts and passes; a bare "Prod" gives 1 part and is
            // rejected.
            var parts = applicationName.Split('/');
            if (parts.Length < 2)
            {
                return Response_BadRequest("1", "Input data incorrect", $"The application name '{applicationName}' is not '<subscription>/<resource group>'");
            }

            // A null result means no configured subscription matches the application name; that
            // case is answered below.
            subscriptionSettings = SettingsHelper.GetSettingsByApplicationName(_settings, applicationName, out subscriptionName, out resourceGroupName);
            workflowName = resourceName;
            // "Prod/rg-orders/orders-app" gives the web site "orders-app", while "Prod/rg-orders"
            // gives an empty one.
            webSiteName = parts.Length == 3 ? parts[2] : string.Empty;

            if (subscriptionSettings != null)
            {
                return null;
            }

            return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified");
        }

        /// <summary>
        /// Resolves a Logic App action's arguments as CommonActionsWorkflows does, and reads the
        /// workflow with its subscription and resource group from the agent database. Null when
        /// all are found and the workflow still takes actions, else the response to return.
        /// </summary>
        private ApiCollection PrepareWorkflowForAnyAction(
            ref string resourceName,
            ref string categoryName,
            ref string applicationName,
            out SubscriptionSettings subscriptionSettings,
            out DbSubscription dbSubscription,
            out DbResourceGroup dbResourceGroup,
            out DbWorkflow dbWorkflow)
        {
            // Cleared first so that every early return leaves the out parameters assigned.
            dbSubscription = null;
            dbResourceGroup = null;
            dbWorkflow = null;

            // The web site is discarded, since the database lookups below key on subscription,
            // resource group and workflow name only.
            var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, out subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var workflowName, out _);
            if (response != null)
            {
                return response;
            }

            dbSubscription = GetDbSubscription(subscriptionSettings);
            // GetAzureId parses AzureId with Guid.Parse, which throws FormatException for an id
            // that is not a GUID; nothing here catches it, so it reaches the calling route.
            dbResourceGroup = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscriptionSettings.GetAzureId, resourceGroupName);
            dbWorkflow = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString).SelectByName(subscriptionName, resourceGroupName, workflowName);

            // All three rows must exist; a missing one of any kind gives the same bad-request
            // answer.
            if (dbSubscription == null || dbResourceGroup == null || dbWorkflow == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
            }

            // A null from here tells the caller that every out value is set and the workflow is
            // active.
            return InactiveErrorResponse(dbWorkflow);
        }
    }
}
