/*
 * Keeps the last lists the collecting work items got from Azure and builds the monitoring Source
 * from them. Work items replace whole lists through the Update methods. After a failed API
 * Management run, KeepApiManagementServices puts one subscription's held entries back into the new
 * lists. One lock guards every swap and every read of the list fields. GetSource walks the enabled
 * subscriptions under that lock, giving each one application for its subscription-wide resources.
 * Through AddResourceGroup, each enabled group also gets an application, and web sites, data
 * factories and API Management services each open one more for their children.
 */
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Functions;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Azure.Models.AppRegistrations;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Components;
using Gallerel.Libraries.Azure.Models.ContainerApps;
using Gallerel.Libraries.Azure.Models.DataFactory;
using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
using Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Gallerel.Libraries.Azure.Models.EventGrids.Topics;
using Gallerel.Libraries.Azure.Models.EventHubs;
using Gallerel.Libraries.Azure.Models.KeyVault;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.WorkItems;
using System;
using System.Collections.Generic;
using System.Linq;
using AppServiceCertificate = Gallerel.Libraries.Azure.Models.AppServices.Certificates.Certificate;
using ApiCertificate = Gallerel.Libraries.Azure.Models.ApiManagementServices.Certificate;
using Environment = Gallerel.Libraries.Azure.Models.ContainerApps.Environment;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// Holds what the work items last collected from Azure and builds the Source from it: one
    /// application per subscription, per resource group and per resource that has children.
    /// </summary>
    public class SourceManager : Log4NetLogger
    {
        /// <summary>
        /// Cast from the settings the constructor gets; GetSource reads its Subscriptions on every
        /// build.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Guards the list fields below: the Update methods swap references under it, and every
        /// reader takes them under it.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Each list is replaced as a whole by an Update method and kept as given, not copied. All
        /// start empty, so GetSource works before any work item has run.
        /// </summary>
        private List<WebJob> _webJobs = new List<WebJob>();
        private List<Function> _functions = new List<Function>();
        private List<WebSite> _webSites = new List<WebSite>();
        private List<EventGridTopic> _eventGridTopics = new List<EventGridTopic>();
        private List<EventSubscription> _eventSubscriptions = new List<EventSubscription>();
        private List<ResourceGroup> _resourceGroups = new List<ResourceGroup>();
        private List<EventHub> _eventHubs = new List<EventHub>();
        private List<Component> _components = new List<Component>();
        private List<AppSettings> _appSettings = new List<AppSettings>();
        private List<AppServiceCertificate> _certificates = new List<AppServiceCertificate>();
        private List<AppRegistration> _appRegistrations = new List<AppRegistration>();
        private List<AppRegistrationCertificateList> _appRegistrationCertificates = new List<AppRegistrationCertificateList>();
        private List<KeyVaultResourceDto> _keyVaults = new List<KeyVaultResourceDto>();
        private List<ContainerApp> _containerApps = new List<ContainerApp>();
        private List<Environment> _containerAppEnvironments = new List<Environment>();
        private List<StorageAccountConfiguration> _storages = new List<StorageAccountConfiguration>();
        private List<Factory> _dataFactories = new List<Factory>();
        private List<Pipeline> _pipelines = new List<Pipeline>();
        private List<ApiManagementService> _apiManagementServices = new List<ApiManagementService>();
        private List<ApiCertificate> _apiCertificates = new List<ApiCertificate>();
        private List<LoggerContract> _apiLoggers = new List<LoggerContract>();
        private List<API> _apis = new List<API>();
        private List<NetworkStatusContractByLocation> _apiNetworkStatuses = new List<NetworkStatusContractByLocation>();
        private List<FunctionHistoryMetric> _functionHistoryMetrics = new List<FunctionHistoryMetric>();

        public SourceManager(ref IServiceSettings settings, ref WorkItemController workItemController) : base(ref settings, "SourceManager")
        {
            // Settings that are not an ExtendedServiceSettings make this cast throw.
            _settings = (ExtendedServiceSettings)settings;
        }

        public ServiceApi ServiceApi { get; set; }

        #region Reads for the work items

        /// <summary>
        /// Returns null rather than an empty list when the sites can't be read, after logging the
        /// failure. A caller can thus tell a failed read from a subscription without sites.
        /// </summary>
        internal List<WebSite> TryGetWebsites(SubscriptionSettings subscription, WebSitesManager webSitesManager)
        {
            try
            {
                return webSitesManager.GetAll();
            }
            catch (Exception ex)
            {
                LogError($"Failed to get the web sites of subscription {subscription.DisplayName}({subscription.SubscriptionId})", ex);
                return null;
            }
        }

        /// <summary>
        /// Likewise null on failure, logged with the site's name and the subscription's display
        /// name.
        /// </summary>
        internal AppSettings TryGetAppSettingsConfig(SubscriptionSettings subscription, WebSitesManager webSitesManager, WebSite webSite)
        {
            try
            {
                return webSitesManager.GetConfig(webSite.Name);
            }
            catch (Exception ex)
            {
                LogError($"Failed to get the application settings of {webSite.Name} in subscription {subscription.DisplayName}", ex);
                return null;
            }
        }

        /// <summary>
        /// These calls pass straight to the manager, so unlike the Try reads their failures reach
        /// the caller.
        /// </summary>
        internal List<ApiManagementService> GetApiManagementServices(ApiManagementServicesManager manager, string subscriptionId) => manager.GetApiManagementServices();

        internal List<API> GetApis(ApiManagementServicesManager manager, string resourceGroupName, string serviceName) => manager.GetApis(resourceGroupName, serviceName);

        internal List<LoggerContract> GetApiLoggers(ApiManagementServicesManager manager, string resourceGroupName, string serviceName) => manager.GetApiManagementServiceLoggers(resourceGroupName, serviceName);

        internal List<ApiCertificate> GetApiCertificates(ApiManagementServicesManager manager, string resourceGroupName, string serviceName) => manager.GetCertificatesByServiceName(resourceGroupName, serviceName);

        internal List<NetworkStatusContractByLocation> GetApiNetworkStatuses(ApiManagementServicesManager manager, string resourceGroupName, string serviceName) => manager.GetApiManagementServiceNetworkStatus(resourceGroupName, serviceName);

        /// <summary>
        /// The function apps with what the app services work item last found for them.
        /// </summary>
        internal (List<WebSite> webSites, List<Function> functions, List<AppSettings> appSettings, List<Component> components) GetFunctionApps()
        {
            // Kind is matched case-sensitively as a substring, so "functionapp,linux" counts and a
            // null Kind does not. The other three lists are the held lists themselves, unfiltered,
            // and are used after the lock is released.
            lock (_lock)
                return (_webSites.Where(w => w.Kind != null && w.Kind.Contains("functionapp")).ToList(), _functions, _appSettings, _components);
        }

        /// <summary>
        /// An app registration or key vault by name, as the app services work item last found it.
        /// </summary>
        internal object GetCollected(string categoryName, string name)
        {
            // "Key Vault" looks among the key vaults and any other category among the app
            // registrations. Names match ignoring case, and no match gives null.
            lock (_lock)
                return categoryName == "Key Vault"
                    ? (object)_keyVaults.FirstOrDefault(k => Strings.Compare(k.Name, name, true))
                    : _appRegistrations.FirstOrDefault(a => Strings.Compare(a.Name, name, true));
        }

        internal List<WebJob> WebJobs
        {
            // Returns the held list itself; a later UpdateAppServices swaps in a new list and
            // leaves this one as it was.
            get { lock (_lock) return _webJobs; }
        }

        #endregion

        #region Updates from the work items

        internal void UpdateAppServices(List<WebJob> webJobs, List<Function> functions, List<WebSite> webSites, List<EventGridTopic> eventGridTopics,
            List<EventSubscription> eventSubscriptions, List<ResourceGroup> resourceGroups, List<EventHub> eventHubs, List<Component> components,
            List<AppSettings> appSettings, List<AppServiceCertificate> certificates, List<AppRegistration> appRegistrations,
            List<AppRegistrationCertificateList> appRegistrationCertificates, List<KeyVaultResourceDto> keyVaults, List<ContainerApp> containerApps,
            List<Environment> containerAppEnvironments)
        {
            // All fifteen lists are swapped in one locked step, so GetSource never mixes lists
            // from two calls of this method.
            lock (_lock)
            {
                _webJobs = webJobs;
                _functions = functions;
                _webSites = webSites;
                _eventGridTopics = eventGridTopics;
                _eventSubscriptions = eventSubscriptions;
                _resourceGroups = resourceGroups;
                _eventHubs = eventHubs;
                _components = components;
                _appSettings = appSettings;
                _certificates = certificates;
                _appRegistrations = appRegistrations;
                _appRegistrationCertificates = appRegistrationCertificates;
                _keyVaults = keyVaults;
                _containerApps = containerApps;
                _containerAppEnvironments = containerAppEnvironments;
            }
        }

        internal void UpdateStorages(List<StorageAccountConfiguration> storages)
        {
            lock (_lock)
                _storages = storages;
        }

        internal void UpdateDataFactories(List<Factory> dataFactories, List<Pipeline> pipelines)
        {
            lock (_lock)
            {
                _dataFactories = dataFactories;
                _pipelines = pipelines;
            }
        }

        internal void UpdateApiManagementServices(List<ApiManagementService> services, List<ApiCertificate> certificates, List<LoggerContract> loggers,
            List<API> apis, List<NetworkStatusContractByLocation> networkStatuses)
        {
            lock (_lock)
            {
                _apiManagementServices = services;
                _apiCertificates = certificates;
                _apiLoggers = loggers;
                _apis = apis;
                _apiNetworkStatuses = networkStatuses;
            }
        }

        /// <summary>
        /// Puts back what was last collected for a subscription whose run failed, in place of what the run got before failing.
        /// </summary>
        internal void KeepApiManagementServices(string subscriptionId, List<ApiManagementService> services, List<ApiCertificate> certificates, List<LoggerContract> loggers,
            List<API> apis, List<NetworkStatusContractByLocation> networkStatuses)
        {
            // An id belongs to the subscription when it contains the subscription id anywhere, as
            // in "/subscriptions/{id}/resourceGroups/rg/...". A null id never does, and an empty
            // subscriptionId matches every non-null id.
            bool Of(string id) => id != null && id.Contains(subscriptionId);
            lock (_lock)
            {
                // The given lists are changed in place. For each list, the run's entries of this
                // subscription are removed and then replaced by the held ones, so other
                // subscriptions' entries in the given lists stay.
                services.RemoveAll(s => Of(s.Id));
                services.AddRange(_apiManagementServices.Where(s => Of(s.Id)));
                certificates.RemoveAll(c => Of(c.Id));
                certificates.AddRange(_apiCertificates.Where(c => Of(c.Id)));
                loggers.RemoveAll(l => Of(l.Id));
                loggers.AddRange(_apiLoggers.Where(l => Of(l.Id)));
                apis.RemoveAll(a => Of(a.Id));
                apis.AddRange(_apis.Where(a => Of(a.Id)));
                // Network statuses carry the subscription id as a field and are matched on it
                // exactly, not as a substring.
                networkStatuses.RemoveAll(n => n.SubscriptionId == subscriptionId);
                networkStatuses.AddRange(_apiNetworkStatuses.Where(n => n.SubscriptionId == subscriptionId));
            }
        }

        internal void UpdateFunctionHistoryMetrics(List<FunctionHistoryMetric> metrics)
        {
            lock (_lock)
                _functionHistoryMetrics = metrics;
        }

        #endregion

        /// <summary>
        /// Builds the Source from the last collected data and the subscriptions in the settings.
        /// </summary>
        internal Source GetSource()
        {
            // The whole build runs under the lock, so no Update can swap a list while the Source
            // is being assembled.
            lock (_lock)
            {
                var source = SourceHelper.InitSource();

                // Disabled subscriptions get no application and no resources at all.
                foreach (var subscription in _settings.Subscriptions.Where(s => s.Enabled))
                {
                    var applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName);
                    source.Resources.Add(SourceHelper.CreateSubscriptionResource(applicationId, subscription));

                    // A subscription that could not be read has nothing more to show.
                    if (subscription.Exception != null)
                        continue;

                    // Only enabled resource groups are walked, so resources of a disabled group
                    // stay out of the Source even though they are in the held lists.
                    foreach (var resourceGroup in subscription.ResourceGroups.Where(rg => rg.Enabled))
                        AddResourceGroup(source, subscription, resourceGroup);

                    // Certificates and storage resources are added without an enabled check here,
                    // unlike app registrations, key vaults and container apps.
                    SourceHelper.CreateCertificateResource(_certificates, source, applicationId, subscription);
                    if (subscription.AppRegistration.Enabled)
                        SourceHelper.CreateAppRegistrationResources(_appRegistrations, _appRegistrationCertificates, source, applicationId, subscription);
                    if (subscription.KeyVault.Enabled)
                        SourceHelper.CreateKeyVaultResources(_keyVaults, source, applicationId, subscription);
                    if (subscription.ContainerApps.Enabled)
                    {
                        SourceHelper.CreateContainerAppResources(_containerApps, source, applicationId, subscription);
                        // Environments are built with the held container apps list passed
                        // alongside them.
                        SourceHelper.CreateContainerAppEnvironmentResources(_containerApps, _containerAppEnvironments, source, applicationId, subscription);
                    }

                    AzureStorageHelper.CreateStorageResources(source, applicationId, subscription, _storages);
                }

                return source;
            }
        }

        private void AddResourceGroup(Source source, SubscriptionSettings subscription, ResourceGroupSettings resourceGroup)
        {
            // The group's application is named by subscription and group, so the group's resources
            // sit under it and not under the subscription's application.
            var applicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, resourceGroup.Name);
            source.Resources.Add(SourceHelper.CreateResourceGroupResource(_resourceGroups, applicationId, subscription, resourceGroup));

            // An id must hold the subscription id and, in lower case, "/resourcegroups/{name}/"
            // with both slashes. So a group "Prod" matches ".../resourceGroups/prod/providers/..."
            // but not ".../resourceGroups/prod-test/...".
            bool InGroup(string id) => id != null && id.Contains(subscription.SubscriptionId) && id.ToLower().Contains("/resourcegroups/" + resourceGroup.Name.ToLower() + "/");

            foreach (var webSite in _webSites.Where(w => InGroup(w.Id)))
            {
                // Web sites, and further down Application Insights components, are added for every
                // id in the group, with no enabled switch.
                source.Resources.Add(SourceHelper.CreateWebSiteResource(_components, _appSettings, applicationId, subscription, webSite));

                // Each site opens its own application, named by subscription, group and site, for
                // its Web Jobs and functions.
                var siteApplicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, resourceGroup.Name, webSite.Name);

                // A Web Job belongs to the site whose "/sites/{name}/" segment is in its id,
                // compared in lower case.
                foreach (var webJob in _webJobs.Where(j => InGroup(j.Id) && j.Id.ToLower().Contains("/sites/" + webSite.Name.ToLower() + "/")))
                    source.Resources.Add(CreateWebJobResource(siteApplicationId, webJob));

                // Functions are tied to the site by SiteName, ignoring case, and each function can
                // give several resources.
                if (subscription.Functions.Enabled)
                    foreach (var function in _functions.Where(f => InGroup(f.Id) && Strings.Compare(f.SiteName, webSite.Name, true)))
                        source.Resources.AddRange(SourceHelper.CreateFunctionResources(_functionHistoryMetrics, siteApplicationId, subscription, resourceGroup.Name, function));
            }

            // Event hubs go to the helper as the whole held list together with the resource group;
            // they are not filtered here.
            if (subscription.EventHub.Enabled)
                EventHubHelper.CreateEventHubResourceWithNamespace(_eventHubs, source, applicationId, subscription, resourceGroup);

            // Each topic in the group adds its resources, built with the held event subscriptions.
            if (subscription.EventGridTopics.Enabled)
                foreach (var topic in _eventGridTopics.Where(t => InGroup(t.Id)))
                    source.Resources.AddRange(EventGridHelper.CreateEventGridResources(_eventSubscriptions, source, applicationId, subscription, topic, resourceGroup.Name));

            foreach (var component in _components.Where(c => InGroup(c.Id)))
                source.Resources.Add(SourceHelper.CreateApplicationInsightResource(applicationId, subscription, component));

            if (subscription.DataFactories.Enabled)
                foreach (var dataFactory in _dataFactories.Where(f => InGroup(f.Id)))
                {
                    // The factory resource sits under the group's application, and its pipelines
                    // under the factory's own application.
                    source.Resources.Add(DataFactoryHelper.CreatDataFactoryResource(dataFactory, applicationId, _pipelines));
                    var factoryApplicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, resourceGroup.Name, dataFactory.Name);
                    source.Resources.AddRange(DataFactoryHelper.CreateDataFactoryPipelineResources(subscription, _pipelines, dataFactory, factoryApplicationId));
                }

            if (subscription.APIManagements.Enabled)
                foreach (var service in _apiManagementServices.Where(s => InGroup(s.Id)))
                {
                    // The service sits under the group's application. Its APIs, loggers,
                    // certificates and network statuses sit under the service's own application,
                    // and the loggers are also given the event hubs.
                    source.Resources.Add(APIManagementServiceHelper.CreateApiMgmServiceResource(applicationId, service));
                    var serviceApplicationId = SourceHelper.GetOrAddApplication(source, subscription.DisplayName, resourceGroup.Name, service.Name);
                    source.Resources.AddRange(APIManagementServiceHelper.CreateAPIResources(subscription, _apis, service, serviceApplicationId));
                    source.Resources.AddRange(APIManagementServiceHelper.CreateApiMgmServiceLoggerResources(subscription, service, _apiLoggers, serviceApplicationId, _eventHubs));
                    source.Resources.AddRange(APIManagementServiceHelper.CreateApiCertificateResources(subscription, service, _apiCertificates, serviceApplicationId));
                    source.Resources.AddRange(APIManagementServiceHelper.CreateApiNetworkStatusResources(subscription, service, _apiNetworkStatuses, serviceApplicationId));
                }
        }

        /// <summary>
        /// A triggered Web Job is rated by its latest run, a continuous one by its status.
        /// </summary>
        private static Resource CreateWebJobResource(int applicationId, WebJob webJob)
        {
            // Starts from the helper's resource and resets it to OK with empty text, so only the
            // checks below can lower its status.
            var resource = SourceHelper.CreateAndAddUnavailableResourceForWebJobs(applicationId, webJob);
            resource.StatusCode = ResourceStatusCode.OK;
            resource.LogText = string.Empty;

            // A resource of category 2 is rated by its latest run: a run status of "Failed",
            // ignoring case, makes it an error. Its text gives the run's end time in universal
            // sortable format.
            if (resource.CategoryId == 2)
            {
                var status = webJob.Properties.Latest_Run?.Status;
                if (Strings.Compare(status, "Failed", true))
                {
                    resource.StatusCode = ResourceStatusCode.Error;
                    resource.LogText = $"The latest run failed ({webJob.Properties.Latest_Run.End_Time:u})";
                }
            }
            else if (!Strings.Compare(webJob.Properties.Status, "Running", true))
            {
                // Any other category is offline unless its status is "Running", ignoring case, and
                // the text quotes the status it has.
                resource.StatusCode = ResourceStatusCode.Offline;
                resource.LogText = $"The Web Job is not running. Current status is: {webJob.Properties.Status}";
            }

            return resource;
        }
    }
}
