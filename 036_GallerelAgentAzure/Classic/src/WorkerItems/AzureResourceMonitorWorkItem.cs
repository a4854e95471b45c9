/*
 * Each run collects the data factories and their pipelines for every enabled subscription that has
 * data factory monitoring switched on, and keeps only the factories in enabled resource groups. It
 * then passes both lists to the source manager. The factory manager, the factory list and each
 * factory's pipeline list are cached for three minutes under keys that start with the subscription
 * id, so runs inside that window reuse earlier results. A failure for one subscription is logged
 * and the loop moves on, and Update runs even after errors, so whatever was gathered is still
 * published.
 */
namespace Gallerel.Agent.Azure.WorkerItems
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using LazyCache;
    using Gallerel.Agent.Azure.Helpers;
    using Gallerel.Agent.Azure.Models;
    using Gallerel.Agent.Azure.Models.Settings;
    using Gallerel.Libraries.Api.Exceptions;
    using Gallerel.Libraries.Azure.Managers;
    using Gallerel.Libraries.Azure.Models.DataFactory;
    using Gallerel.Libraries.Azure.Models.DataFactory.DataFactoryPipeline;
    using Gallerel.Libraries.Common.Cache;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Models.Generic.Diagnostics;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;
    using Polly;

    public class AzureResourceMonitorWorkItem : WorkItem
    {
        private readonly IAppCache _cache;
        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;
        /// <summary>
        /// Both lists are replaced at the start of every Run and handed to the source manager by
        /// Update.
        /// </summary>
        private List<Factory> _dataFactories;
        private List<Pipeline> _pipelines;

        private static bool IsNotFoundException(ApiResponseException ex) => ex.Response.StatusCode == HttpStatusCode.NotFound;

        /// <summary>
        /// An ApiResponseException other than 404 is retried three times after waits of 1, 3 and 6
        /// seconds, so there are at most four attempts and about 10 seconds of waiting. A 404 or
        /// any other exception type is rethrown at once.
        /// </summary>
        private readonly Polly.Retry.RetryPolicy _policy = Policy.Handle<ApiResponseException>(ex => 
            !IsNotFoundException(ex))
            .WaitAndRetry(new List<TimeSpan>
            {
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(3),
                TimeSpan.FromSeconds(6)
            });
       
        /// <summary>
        /// The settings object must be an ExtendedServiceSettings, otherwise the cast below throws
        /// InvalidCastException.
        /// </summary>
        public AzureResourceMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings, nameof(AzureResourceMonitorWorkItem))
        {
            this.WorkItemName = nameof(AzureResourceMonitorWorkItem);
            // The cache keys used below start with the subscription id and end with the kind of
            // data, so entries for different subscriptions and data kinds do not collide.
            this._cache = new CachingService(CacheManager.Instance.GetCache("ServiceApi"));
            this._settings = (ExtendedServiceSettings)settings;
            this._sourceManager = sourceManager;
        }

        /// <summary>
        /// A debug method which defaults log to information.
        /// </summary>
        /// <param name="msg">The message.</param>
        protected void LogDebug(string msg)
        {
            // Debug messages are written only when debug mode is on, and then at Information
            // level.
            if (DebugFlag.DebugMode)
            {
                this.Log(msg, LogLevel.Information);
            }
        }

        protected override void Run()
        {
            // New lists are created, not cleared, so the lists handed to the source manager in the
            // previous Update are left untouched.
            this._dataFactories = new List<Factory>();
            this._pipelines = new List<Pipeline>();

            this.LogDebug("Start run for " + this.WorkItemName);
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // With no subscriptions configured, nothing is collected and Update still
                // publishes two empty lists.
                if (this._settings.Subscriptions != null && this._settings.Subscriptions.Count > 0)
                {
                    foreach (var subscription in this._settings.Subscriptions.Where(s => s.Enabled))
                    {
                        // Each subscription gets its own try, so one failing subscription does not
                        // stop the others.
                        try
                        {
                            if (subscription.DataFactories.Enabled)
                            {
                                var factories = new List<Factory>();
                                // The manager is cached per subscription for three minutes, so a
                                // new one is created at most once in that window.
                                var dfCacheName = $"{subscription.SubscriptionId}_DataFactoryManager";

                                // Get DataFactory Manager
                                var dfactoryMgr = _cache.GetOrAdd(dfCacheName, () => _policy.Execute(() => DataFactoryHelper.CreateDataFactoryMgr(subscription)), DateTimeOffset.UtcNow.AddMinutes(3));

                                // Get Data Factories for a Subscription
                                factories = GetDataFactories(subscription, dfactoryMgr);

                                if (factories != null)
                                {
                                    this.LogDebug($"{factories.Count} Data factories were found in the subscription configuration: {subscription.DisplayName}");
                                }

                                // Factories from other subscriptions or from disabled or unlisted
                                // resource groups are dropped here.
                                var filteredDataFactories = this.FilterDataFactoriesToMonitorInEnabledResourceGroup(subscription, factories);
                                
                                // Factories are added before their pipelines are fetched. If the
                                // pipeline fetch throws, these factories stay in the result
                                // without pipelines.
                                _dataFactories.AddRange(filteredDataFactories);

                                // Get all Data Factory Pipelines for all enabled Data Factories
                                var dfPipelines = this.GetDataFactoryPipelines(dfactoryMgr, subscription, filteredDataFactories);

                                _pipelines.AddRange(dfPipelines);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Log Error and continue with loop
                            this.LogError(this.WorkItemName + ". Failed to get DataFactory details for subscription: " + subscription.DisplayName + "(" + subscription.SubscriptionId + ")", ex);
                        }
                    }
                }

                // The timing is logged only on the success path; the catch below logs the elapsed
                // time instead.
                this.LogDebug($"{this.WorkItemName}. Time used to get resources {sw.Elapsed.TotalMilliseconds} ms");
                sw.Stop();
            }
            catch (Exception ex)
            {
                this.LogError($"{this.WorkItemName}. Failed to get resource [DataFactory] {sw.Elapsed.TotalMilliseconds} ms", ex);
            }

            // Update runs whether or not collection failed, publishing partial results.
            this.Update();
        }

        /// <summary>
        /// Returns an empty list, never null, when the lookup yields nothing.
        /// </summary>
        private List<Factory> GetDataFactories(SubscriptionSettings subscription, DataFactoryManager dfactoryMgr)
        {
            var cacheName = $"{subscription.SubscriptionId}_DataFactories";
            
            var dataFactories = new List<Factory>();
            var subDataFactories = _cache.GetOrAdd(cacheName, () => _policy.Execute(() => dfactoryMgr.GetDataFactories(null)), DateTimeOffset.UtcNow.AddMinutes(3));
            
            if (subDataFactories != null)
            {
                // Get all factories in a subscription
                dataFactories.AddRange(subDataFactories);
            }
            else
            {
                // A null result is evicted so the next run asks the API again instead of reading
                // the cached null for up to three minutes.
                _cache.Remove(cacheName);
                this.LogError(this.WorkItemName + ". Failed to get Data Factories for '" + subscription.DisplayName + "' subscription, Data Factories does not exist or is not available.");
            }

            return dataFactories;
        }

        private List<Pipeline> GetDataFactoryPipelines(DataFactoryManager dfactoryMgr, SubscriptionSettings subscription, List<Factory> dataFactories)
        {
            List<Pipeline> dataFactoryPipelines = new List<Pipeline>();
            
            foreach(var df in dataFactories)
            {
                // The key includes the resource group and factory id, so each factory's pipelines
                // are cached separately for three minutes.
                var cacheName = $"{subscription.SubscriptionId}_{df.ResourceGroupName}_{df.Id}_PipeLines";
             
                var pipelines= this._cache.GetOrAdd(cacheName, () => _policy.Execute(() => dfactoryMgr.GetPipelinesByDataFactory(df.ResourceGroupName, df.Name)), DateTimeOffset.UtcNow.AddMinutes(3));
                
                if (pipelines != null)
                {
                    dataFactoryPipelines.AddRange(pipelines);
                } 
                else 
                {
                    this.LogError(this.WorkItemName + ". Failed to get Data Factory Pipelines for Subscription: '" + subscription.DisplayName + "', ResourceGroup: '" + df.ResourceGroupName + "', DataFactory: '" + df.Name + "'. Data Factory Pipeline does not exist or is not available.");
                }
            }

            return dataFactoryPipelines;
        }
 
        /// <summary>
        /// For each enabled resource group in config order, every factory with the same
        /// subscription id and a name match from Strings.Compare (with the flag set to true) is
        /// added. For example, with groups A (enabled) and B (disabled) and factories in A, B and
        /// C, only the factory in A remains. A resource group listed twice as enabled adds its
        /// factories twice.
        /// </summary>
        private List<Factory> FilterDataFactoriesToMonitorInEnabledResourceGroup(SubscriptionSettings subscription, List<Factory> subDataFactories)
        {
            // Filter out datafactories from Resource Groups that that not is enabled in subscription config
            LogDebug($"Filter Data Factories based on the count of Enabled Resource Groups using the subscription configuration: '{subscription.DisplayName}'");

            var dataFactories = new List<Factory>();

            foreach (var rg in subscription.ResourceGroups.Where(r => r.Enabled))
            {
                foreach (var dataFactory in subDataFactories)
                {
                    if (dataFactory.SubscriptionId == subscription.SubscriptionId && Strings.Compare(dataFactory.ResourceGroupName, rg.Name, true))
                    {
                        dataFactories.Add(dataFactory);
                    }
                }
            }

            LogDebug($"{dataFactories.Count} data factories remains after applying the Resource Groups Enabled filter from the subscription configuration: '{subscription.DisplayName}'");

            return dataFactories;
        }

        internal void Update()
        {
            // The run's own list objects are passed. Because the next Run assigns new lists, these
            // stay as they were.
            this._sourceManager.UpdateDataFactories(this._dataFactories, this._pipelines);
            this.LogDebug("AzureResourceMonitorWorkItem updated source.");
        }
    }
}
