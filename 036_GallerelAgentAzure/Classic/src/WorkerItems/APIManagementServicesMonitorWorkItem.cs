/*
 * Collects Azure API Management data on each scheduled run. For every enabled subscription that
 * has API Management monitoring switched on, it lists the services through the source manager. It
 * then gathers each service's APIs, event hub loggers, certificates and network statuses into
 * lists that live only for that run. Each per-service fetch goes through a cache keyed by
 * subscription, resource group and service name, so runs within the expiry window reuse earlier
 * results instead of calling Azure again. Errors are caught per fetch, per subscription and for
 * the whole run, so a failure loses only its own piece before the lists go to the source manager.
 */
using LazyCache;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.Azure.WorkerItems
{
    /// <summary>
    /// Contains the monitor service for Azure API management services
    /// </summary>
    public class APIManagementServicesMonitorWorkItem : WorkItem
    {
        #region Declarations
        /// <summary>
        /// Injected settings cast to the extended type, which carries the subscription list and
        /// each subscription's API Management switches.
        /// </summary>
        private readonly ExtendedServiceSettings _settings;
        /// <summary>
        /// Supplies the Azure calls for services and their details, and receives the gathered lists
        /// at the end of each run.
        /// </summary>
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Holds the results of the fetch helpers. Keys combine subscription id, resource group and
        /// service name, so same-named services in different subscriptions or resource groups get
        /// separate entries.
        /// </summary>
        protected readonly IAppCache _cache;
        #endregion

        #region Constructors
        /// <summary>
        /// Contains the constructor of APIManagementServicesMonitorWorkItem
        /// </summary>
        /// <param name="sourceManager"></param>
        /// <param name="interval"></param>
        /// <param name="currentUser"></param>
        /// <param name="settings"></param>
        public APIManagementServicesMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, nameof(APIManagementServicesMonitorWorkItem))
        {
            // A direct cast, so settings of any other type throw InvalidCastException during
            // construction.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cache = new CachingService(CacheManager.Instance.GetCache("ServiceApi"));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Support the debug mode trace.
        /// </summary>
        /// <param name="msg"></param>
        protected void LogDebug(string msg)
        {
            // Messages are written at Trace level only while the debug flag is set; otherwise they
            // are dropped.
            if (DebugFlag.DebugMode)
                Log(msg, LogLevel.Trace);
        }

        protected override void Run()
        {
            // The lists start empty on every run and collect results across all subscriptions, so
            // the update at the end gets everything this run gathered in one call.
            List<ApiManagementService> apiManagementServices = new List<ApiManagementService>();
            List<Certificate> apiCertificates = new List<Certificate>();
            List<LoggerContract> apiLoggers = new List<LoggerContract>();
            List<API> apis = new List<API>();
            List<NetworkStatusContractByLocation> networkStatuses = new List<NetworkStatusContractByLocation>();

            // Catches errors raised outside the per-subscription block, such as while reading the
            // subscription settings. These stop the loop, but control still reaches the update
            // below.
            try
            {
                // Foreach subscription
                if (_settings.Subscriptions != null && _settings.Subscriptions.Count > 0)
                    foreach (var sub in _settings.Subscriptions
                                        .Where(s => s.Enabled)
                                        .Where(s => s.APIManagements.Enabled)
                                        .ToList())
                    {
                        try
                        {
                            // One manager per subscription binds that subscription's connection
                            // and id, and every helper reuses it for each service in the
                            // subscription.
                            ApiManagementServicesManager amsm = new ApiManagementServicesManager(sub.AzureAPIConnection, sub.SubscriptionId);

                            var subscriptionAmss = _sourceManager.GetApiManagementServices(amsm, sub.SubscriptionId);

                            // A null result adds nothing for the subscription, and neither does an
                            // empty one.
                            if (subscriptionAmss != null)
                                foreach (var apiManagementService in subscriptionAmss)
                                {
                                    // The service is added before its detail fetches, so it stays
                                    // in the results even if all of them fail, since each helper
                                    // logs and swallows its own errors.
                                    apiManagementServices.Add(apiManagementService);

                                    TryGetApiMgmServiceApis(apis, sub, amsm, apiManagementService);

                                    TryGetApiLogger(apiLoggers, sub, amsm, apiManagementService);

                                    TryGetCertificates(apiCertificates, sub, amsm, apiManagementService);

                                    // Services whose SKU name matches "Consumption" skip the
                                    // network status fetch; every other tier goes on to it.
                                    if (!apiManagementService.SKU.Name.Compare("Consumption"))
                                    {
                                        TryGetNetworkStatuses(networkStatuses, sub, amsm, apiManagementService);
                                    }
                                }
                        }
                        catch (Exception ex)
                        {
                            // The subscription's earlier data is kept until a later run succeeds.
                            _sourceManager.KeepApiManagementServices(sub.SubscriptionId, apiManagementServices, apiCertificates, apiLoggers, apis, networkStatuses);
                            // Logged as an error rather than fatal, so the loop moves on to the
                            // next subscription.
                            LogError($"Failed to Get API Management Service for Subscription: {sub.DisplayName}({sub.SubscriptionId})", ex);
                            LogDebug($"Continue getting ApiManagementServices for other subscriptions after {sub.DisplayName}({sub.SubscriptionId}) failure");
                        }
                    }
            }
            catch (Exception ex)
            {
                LogFatal("Could not get Azure API management services on Run()", ex);
            }

            // This runs even after a fatal error, so the source is always replaced with whatever
            // was gathered; a subscription that failed contributes its earlier data.
            _sourceManager.UpdateApiManagementServices(apiManagementServices, apiCertificates, apiLoggers, apis, networkStatuses);
            LogDebug("APIManagementServicesMonitorWorkItem updated source.");
        }

        /// <summary>
        /// Appends one service's APIs to the run's list. For subscription "s1", resource group "rg"
        /// and service "apim", the key is "s1_rg_apim_Apis". The first call runs GetApis and caches
        /// the result for five minutes, and later runs within that window get the cached list. A
        /// null or empty result adds nothing. An exception is logged and swallowed, so the other
        /// fetches for the service still run.
        /// </summary>
        private void TryGetApiMgmServiceApis(List<API> apis, SubscriptionSettings subscription, ApiManagementServicesManager amsm, ApiManagementService apiManagementService)
        {
            try
            {
                var apiMgmServiceApis = _cache.GetOrAdd(
                    $"{subscription.SubscriptionId}_{apiManagementService.ResourceGroupName}_{apiManagementService.Name}_Apis",
                    () =>
                    {
                        return _sourceManager.GetApis(amsm, apiManagementService.ResourceGroupName, apiManagementService.Name);
                    },
                    DateTimeOffset.Now.AddMinutes(5));

                if (apiMgmServiceApis != null && apiMgmServiceApis.Count > 0)
                {
                    apis.AddRange(apiMgmServiceApis);
                }
            }
            catch (Exception ex)
            {
                LogError($"Failed to Get API Management Service APIs for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}), APIManagementService name: {apiManagementService.Name}, Resource Group Name:{apiManagementService.ResourceGroupName}", ex);
            }
        }


        /// <summary>
        /// Appends one service's event hub loggers to the run's list, using the same caching
        /// pattern as the API fetch with an "_ApiLoggers" key and a five-minute expiry.
        /// </summary>
        private void TryGetApiLogger(List<LoggerContract> apiLoggers, SubscriptionSettings subscription, ApiManagementServicesManager amsm, ApiManagementService apiManagementService)
        {
            try
            {
                var eventHubApiLoggers = _cache.GetOrAdd(
                    $"{subscription.SubscriptionId}_{apiManagementService.ResourceGroupName}_{apiManagementService.Name}_ApiLoggers",
                    () =>
                    {
                        return _sourceManager.GetApiLoggers(amsm, apiManagementService.ResourceGroupName, apiManagementService.Name);
                    },
                    DateTimeOffset.Now.AddMinutes(5));

                // Just get azure event hub loggers
                if (eventHubApiLoggers != null && eventHubApiLoggers.Count > 0)
                {
                    // The cache holds the full, unfiltered logger list. ToList builds a new list
                    // here, so filtering leaves the cached entry unchanged. Loggers with null
                    // Properties are dropped along with those of any other type.
                    eventHubApiLoggers = eventHubApiLoggers.Where(l => l.Properties != null && l.Properties.LoggerType.Compare("azureEventHub", true)).ToList();
                    apiLoggers.AddRange(eventHubApiLoggers);
                }
            }
            catch (Exception ex)
            {
                LogError($"Failed to Get EventHub logger for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}), APIManagementService name: {apiManagementService.Name}, Resource Group Name:{apiManagementService.ResourceGroupName}", ex);
            }
        }

        /// <summary>
        /// Appends one service's certificates, cached for five minutes under an "_ApiCertificates"
        /// key.
        /// </summary>
        private void TryGetCertificates(List<Certificate> apiCertificates, SubscriptionSettings subscription, ApiManagementServicesManager amsm, ApiManagementService apiManagementService)
        {
            try
            {
                // When certificates are switched off for the subscription, neither the source
                // manager call nor a cache entry is made.
                if (subscription.APIManagements.Certificates.Enabled)
                {
                    // Get Certificates.
                    var certificates = _cache.GetOrAdd(
                        $"{subscription.SubscriptionId}_{apiManagementService.ResourceGroupName}_{apiManagementService.Name}_ApiCertificates",
                        () =>
                        {
                            return _sourceManager.GetApiCertificates(amsm, apiManagementService.ResourceGroupName, apiManagementService.Name);
                        },
                        DateTimeOffset.Now.AddMinutes(5));

                    if (certificates != null && certificates.Count > 0)
                    {
                        apiCertificates.AddRange(certificates);
                    }
                }



            }
            catch (Exception ex)
            {
                LogError($"Failed to Get Certificates for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}), APIManagementService name: {apiManagementService.Name}, Resource Group Name:{apiManagementService.ResourceGroupName}", ex);
            }
        }

        /// <summary>
        /// Appends one service's network statuses. These are cached for fifteen minutes rather than
        /// the five used by the other fetches, so a status can be up to that old.
        /// </summary>
        private void TryGetNetworkStatuses(List<NetworkStatusContractByLocation> networkStatuses, SubscriptionSettings subscription, ApiManagementServicesManager amsm, ApiManagementService apiManagementService)
        {
            try
            {
                // The subscription's Services list only gates the call: it must be non-null and
                // non-empty, and its contents are not used to choose which service is queried.
                if (subscription.APIManagements.Services != null && subscription.APIManagements.Services.Count > 0)
                {
                    // Get Network status.
                    var networkStatusesTemp = _cache.GetOrAdd(
                        $"{subscription.SubscriptionId}_{apiManagementService.ResourceGroupName}_{apiManagementService.Name}_APINetworkStatuses",
                        () =>
                        {
                            return _sourceManager.GetApiNetworkStatuses(amsm, apiManagementService.ResourceGroupName, apiManagementService.Name);
                        },
                        DateTimeOffset.Now.AddMinutes(15));

                    if (networkStatusesTemp != null && networkStatusesTemp.Count > 0)
                    {
                        networkStatuses.AddRange(networkStatusesTemp);
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"Failed to Get Network Status for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}), APIManagementService name: {apiManagementService.Name}, Resource Group Name:{apiManagementService.ResourceGroupName}, Service Name: {apiManagementService.Name}", ex);
            }
        }


        #endregion
    }
}
