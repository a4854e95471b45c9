/*
 * Synchronizes one configured Azure subscription with the agent database on each run. Run resolves
 * the subscription's settings entry, builds the API connection, upserts the subscription row,
 * starts or stops event hub helpers, and then reconciles resource groups, Consumption workflows,
 * Standard workflow sites and their workflows. The order matters: later steps read
 * _dbSubscription, which the subscription upsert assigns, and the resource group queries that are
 * built before processing starts. Azure reads go through a per-work-item cache with five or
 * fifteen minute lifetimes and retry on API errors. Resource groups are processed concurrently
 * under the caller's Windows identity, and database rows move among Active, ActiveInAzure,
 * ActiveInConfig and Inactive statuses.
 */
namespace Gallerel.Agent.AzureLogicApps.WorkerItems
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Gallerel.Libraries.Common.Cache;
    using System.Security.Principal;
    using System.Threading.Tasks;

    using Gallerel.Libraries.Api.Exceptions;
    using Gallerel.Libraries.Azure.Connections;
    using Gallerel.Libraries.Azure.Connections.Interfaces;
    using Gallerel.Libraries.Azure.Managers;
    using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
    using Gallerel.Libraries.Azure.Models.Base;
    using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;
    using Gallerel.Libraries.Azure.Models.Subscriptions;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;

    using LazyCache;

    using log4net;

    using Newtonsoft.Json;

    using Gallerel.Agent.AzureLogicApps.DAL.Data;
    using Gallerel.Agent.AzureLogicApps.Helpers;
    using Gallerel.Agent.AzureLogicApps.Models;
    using Gallerel.Agent.AzureLogicApps.Models.Database;
    using Gallerel.Agent.AzureLogicApps.Models.Settings;
    using Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers;

    using Polly;
    using Polly.Retry;

    using StandardWorkflow = Gallerel.Libraries.Azure.Models.LogicApps.Standard.Workflows.Workflow;

    /// <summary>
    /// Overrides Run and Update of its base work item. Run does one full synchronization pass,
    /// Update copies changed subscription settings onto the instance between passes, and a request
    /// to enter the Stopped state stops and clears every event hub helper this instance started.
    /// </summary>
    public class RequestWorkerItem : PeasantWorkItem
    {
        /// <summary>
        /// One logger shared by every instance, so log lines from different requesters are told
        /// apart only by the WorkItemName or request id in the message text.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger("Request Worker Item");

        /// <summary>
        /// Retries only ApiResponseException, waiting 1, 3 and then 6 seconds, so a call can be
        /// attempted four times with up to 10 seconds of waiting. Any other exception type passes
        /// straight through on the first failure.
        /// </summary>
        private static readonly Polly.Policy _retryPolicy = Polly.Policy.Handle<ApiResponseException>()
            .WaitAndRetry(new List<TimeSpan> { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(6) });

        /// <summary>
        /// Cache of Azure query results for this work item only, because the backing cache is
        /// looked up by WorkItemName, which includes the requester index.
        /// </summary>
        private readonly IAppCache _cache;

        /// <summary>
        /// Not readonly because it is passed by ref into each AzureEventHubHelper it creates. It
        /// holds the service-wide settings, including the subscriptions list that Run searches.
        /// </summary>
        private ExtendedServiceSettings _settings;
        /// <summary>
        /// The settings object this instance is bound to. Update mutates it in place and Run writes
        /// AzureName, Error, IsUpdated and RunCount back onto it.
        /// </summary>
        private readonly SubscriptionSettings _subscriptionSettings;
        /// <summary>
        /// Assigned only inside InsertOrUpdateDbSubscription, which runs only when its cache entry
        /// is missing. On cache hits the row loaded by an earlier run stays in use, and resource
        /// group and event hub code depends on it being non-null.
        /// </summary>
        private DbSubscription _dbSubscription;
        /// <summary>
        /// Null until the first Run. After that it holds only helpers whose connection start
        /// succeeded, matched to settings through EventHubSettingsComparer.
        /// </summary>
        private List<AzureEventHubHelper> _helpers;
        /// <summary>
        /// The settings argument must be an ExtendedServiceSettings, or the cast below throws
        /// InvalidCastException during construction.
        /// </summary>
        internal RequestWorkerItem(SubscriptionSettings subscriptionSettings, double interval, string currentUser, ref IServiceSettings settings, long requesterIndex) 
            : base(interval, currentUser, ref settings)
        {
            // The requester index makes the name unique per requester, and that name also selects
            // the cache below.
            this.WorkItemName = $"RequestWorkerItem({requesterIndex})";

            this._settings = (ExtendedServiceSettings)settings;
            this._subscriptionSettings = subscriptionSettings;

            // Wraps the named cache in a LazyCache service, so the GetOrAdd calls run their
            // factory only on a miss and reuse the result until its absolute expiry.
            this._cache = new CachingService(CacheManager.Instance.GetCache(this.WorkItemName));

            // The handler must be attached here so a Stopped request can release helpers even if
            // Run never reaches its end.
            this.OnStateChangeRequested += this.WorkItem_OnStateChangeRequested;
        }

        /// <summary>
        /// Each pass takes four stages: settings lookup, event hub pruning, connection and
        /// subscription upsert inside the try, then resource group sync. Any exception in the try
        /// is recorded on _subscriptionSettings.Error instead of propagating. Code before the try,
        /// such as the SingleOrDefault lookup, can still throw out of Run.
        /// </summary>
        protected override void Run()
        {
            // The lookup must match on both Name and AzureId. SingleOrDefault throws if two
            // configured subscriptions share both, and Update can change either value and so which
            // entry is found.
            var subscription = this._settings.Subscriptions.SingleOrDefault(s => _subscriptionSettings.Name == s.Name
                                                                                 && this._subscriptionSettings.AzureId == s.AzureId);

            if (subscription == null)
            {
                this.LogFatal("There is a fatal problem. The SubscriptionSettings is null");
                return;
            }

            // A disabled subscription yields an empty list. The pruning step then stops every
            // running helper, and the start step below returns at once.
            var _currentEventHubsFromSettings = subscription.Enabled ? subscription.EventHubs : new List<EventHubSettings>();

            // On later runs, helpers whose settings are no longer present and enabled are stopped
            // first. For example, running helpers for hubs A and B with only A still enabled stops
            // and removes B.
            if (this._helpers != null)
            {
                this.StopAndRemoveEventHubHelpers(_currentEventHubsFromSettings);
            }
            else
            {
                this._helpers = new List<AzureEventHubHelper>();
            }

            // Sequential GUID used only as a prefix that ties this run's debug and error log lines
            // together.
            var requestID = SequentialGuid.NewSequentialGuid().ToString();

            this.LogDebug($"{requestID} Start run for {this.WorkItemName}");

            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                // Failures building the connection are rethrown with the subscription name and
                // reach the catch below.
                var (apiConnection, subscriptionsManager) = this.GetAzureAPIConnectionAndSubManager(subscription);

                // Besides returning the display name, this assigns _dbSubscription on a cache
                // miss. It has to run before the event hub helpers, which receive _dbSubscription,
                // and before the resource group sync, which reads its SubscriptionId.
                this._subscriptionSettings.AzureName = this.InsertOrUpdateDbSubscriptionAndGetAzureName(subscriptionsManager);

                this.LogDebug("Get Azure name from the database, subscription name: " + subscription?.Name + ", found azure name on (_subscriptionSettings): '" + this._subscriptionSettings.AzureName + "'" );

                // Runs after the subscription upsert so new helpers are built with the current
                // _dbSubscription.
                this.AddNewEventHubHelperAndStartConnection(subscription, _currentEventHubsFromSettings);

                #region Resource Groups

                // One list of resource groups per Azure subscription id, fetched with retry and
                // reused for five minutes across runs.
                var azureResourceGroups = this._cache.GetOrAdd(this._subscriptionSettings.AzureId + "_Subscriptions_GetResourceGroups",
                    () => _retryPolicy.Execute(() => subscriptionsManager.GetResourceGroups(this._subscriptionSettings.AzureId)),
                    DateTimeOffset.Now.AddMinutes(CachingTime.Five));

                this.LogDebug($"{requestID} Found {azureResourceGroups.Count} Resource Groups in Azure for Subscription: '{this._subscriptionSettings.AzureId}'");

                var resourceGroupsToProcess = new List<ResourceGroupQuery>();

                // The same data access object is shared by every SyncResourceGroup call in the
                // loop below.
                var resourceGroupsDataAccess = DataAccessHelper.TryGetResourceGroupDataAccess(this._settings.MonitorAgentConnectionString);

                // Each configured group produces at most one query. Groups with no Azure
                // counterpart of the same name produce none and are neither inserted nor updated
                // here.
                foreach (var fromSettingsResourceGroupSettings in this._subscriptionSettings.ResourceGroups)
                {
                    resourceGroupsToProcess.AddRange(this.SyncResourceGroup(resourceGroupsDataAccess, fromSettingsResourceGroupSettings, azureResourceGroups));
                }

                // Sync Resource Groups NO LONGER IN CONFIGURATION
                this.SyncRGsNoLongerInConfig(this._subscriptionSettings);

                // The returned task is waited on here, so Run reports success only after all
                // resource groups have been processed, and exceptions thrown by
                // ProcessResourceGroupAsync reach the catch below.
                this.ProcessResourceGroupsAsync(resourceGroupsToProcess, apiConnection).GetAwaiter().GetResult();

                // These three assignments happen only after every resource group finished without
                // an unhandled exception. Clearing Error marks the pass as successful.
                this._subscriptionSettings.Error = null;
                this._subscriptionSettings.IsUpdated = true;
                this._subscriptionSettings.RunCount += 1;
                #endregion

                // Elapsed is read before Stop, so the logged time covers the whole try block up to
                // this point.
                this.LogDebug($"{requestID} Time spent in the RequestWorkerItem Run: {stopwatch.Elapsed.TotalMilliseconds} ms");
                stopwatch.Stop();
            }
            catch (Exception e)
            {
                // On failure only the message is kept and RunCount is left unchanged, so RunCount
                // counts successful passes only.
                this._subscriptionSettings.Error = e.Message;
                this._subscriptionSettings.IsUpdated = true;

                // Logged unconditionally, not through LogDebug, so failures appear even when debug
                // output is off.
                _log.Error($"{requestID} Failed to get resource status {stopwatch.Elapsed.TotalMilliseconds} ms", e);
            }
        }

        /// <summary>
        /// Builds a connection from the bound subscription's tenant, client credentials, management
        /// endpoint and authority host, plus a subscriptions manager that shares it. ExtendedDebug
        /// controls the manager's Debug flag.
        /// </summary>
        private (AzureApiConnection apiConnection, SubscriptionsManager subscriptionsManager) GetAzureAPIConnectionAndSubManager(SubscriptionSettings subscription)
        {
            try
            {
                var apiConnection = new AzureApiConnection(this._subscriptionSettings.TenantId, this._subscriptionSettings.ClientId,
                    this._subscriptionSettings.ClientSecret) { ManagementEndpoint = this._subscriptionSettings.ManagementEndpoint, AuthorityHost = this._subscriptionSettings.AuthorityHost };

                var subscriptionsManager = new SubscriptionsManager(apiConnection) { Debug = this._settings.ExtendedDebug };
                return (apiConnection, subscriptionsManager);
            }
            catch (Exception e)
            {
                // Wraps any construction failure in a plain Exception carrying the configured
                // subscription name, keeping the original as the inner exception.
                throw new Exception($"There is a problem to create the AzureApiConnection and/or to use it, subscription: '{subscription.Name}'. Please review the App Registration details (Authentication)", e);
            }
        }

        /// <summary>
        /// Stops and removes each helper whose settings no longer match an enabled entry in the
        /// current list, using EventHubSettingsComparer for equality.
        /// </summary>
        private void StopAndRemoveEventHubHelpers(List<EventHubSettings> currentEventHubsFromSettings)
        {
            // The helpers' settings are copied with ToList before Except runs, so removing helpers
            // from _helpers inside the loop does not change the sequence being enumerated. Except
            // also yields each setting only once under the comparer.
            foreach (var eh in this._helpers.Select(c => c.EventHubSettings).ToList().Except(
                currentEventHubsFromSettings.Where(eh => eh.Enabled),
                new EventHubSettingsComparer()))
            {
                // Removes only the first helper that matches, so at most one helper is stopped per
                // distinct setting.
                var eventHubHelper = this._helpers.FirstOrDefault(h => new EventHubSettingsComparer().Equals(h.EventHubSettings, eh));

                if (eventHubHelper != null)
                {
                    eventHubHelper.Stop();
                    this._helpers.Remove(eventHubHelper);
                }
            }
        }

        /// <summary>
        /// Starts a helper for each enabled, fully configured hub that has no helper yet, and
        /// records on the settings whether the start succeeded. Hubs that already have a helper are
        /// left untouched.
        /// </summary>
        private void AddNewEventHubHelperAndStartConnection(SubscriptionSettings subscription, List<EventHubSettings> currentEventHubsFromSettings)
        {
            // An empty list also covers a disabled subscription, since Run passes an empty list in
            // that case.
            if (currentEventHubsFromSettings == null || currentEventHubsFromSettings.Count <= 0)
            {
                return;
            }

            // The hubs returned here are clones, so the matching original in
            // subscription.EventHubs is looked up below. That original is the object whose IsValid
            // flag is kept in the service settings.
            foreach (var eventHub in this.GetEnabledValidEventHubs(subscription, currentEventHubsFromSettings))
            {
                var subscriptionEventHub = subscription.EventHubs.FirstOrDefault(h =>
                    new EventHubSettingsComparer().Equals(h, eventHub));

                // Skips a clone whose original is no longer in the subscription's list.
                if (subscriptionEventHub == null)
                {
                    continue;
                }

                try
                {
                    var eventHubHelper = this._helpers.FirstOrDefault(h =>
                        new EventHubSettingsComparer().Equals(h.EventHubSettings, eventHub));

                    // A helper for these settings already exists from an earlier run, so nothing
                    // is restarted.
                    if (eventHubHelper == null)
                    {
                        this.LogDebug("New eventHub configuration exists. Adding it to the valid current configuration. EventHub name: '" + eventHub.EventHubName + "', StorageContainerName: " + eventHub.StorageContainerName);

                        // The helper gets the clone as its settings, so later comparisons against
                        // _helpers rely on EventHubSettingsComparer rather than on reference
                        // equality.
                        eventHubHelper = new AzureEventHubHelper(ref this._settings, this._subscriptionSettings, eventHub, this.CurrentUser, this._dbSubscription);
                        var runTask = eventHubHelper.TryToStartConnectionAsync();

                        // Blocks until the connection attempt finishes. A task that faults makes
                        // Wait throw, which lands in the catch below and marks both the clone and
                        // the original invalid.
                        runTask.Wait();
                        if (runTask.IsFaulted)
                        {
                            eventHub.IsValid = false;
                            subscriptionEventHub.IsValid = false;
                            continue;
                        }

                        eventHub.IsValid = true;
                        subscriptionEventHub.IsValid = true;

                        // Only helpers whose start succeeded are kept, so a failed hub is tried
                        // again on the next run.
                        this._helpers.Add(eventHubHelper);
                        this.LogDebug("Started New eventHub connection. EventHub name: '" + eventHub.EventHubName + "', StorageContainerName: " + eventHub.StorageContainerName);
                    }
                }
                catch (Exception e)
                {
                    // Both copies are marked invalid so that the flag shows up in the service
                    // settings, and the loop then moves on to the next hub.
                    eventHub.IsValid = false;
                    subscriptionEventHub.IsValid = false;
                    this.LogError(this.WorkItemName + " - Could not start a connection to the EventHubs, check for possible misconfiguration for " + eventHub.EventHubName, e);
                }
            }
        }

        /// <summary>
        /// Keeps only enabled hubs that have all four connection fields, and returns clones of them
        /// so that flag changes on the results do not alter the input objects.
        /// </summary>
        private List<EventHubSettings> GetEnabledValidEventHubs(SubscriptionSettings subscription, List<EventHubSettings> currentEventHubsFromSettings)
        {
            var eventHubsToEdit = new List<EventHubSettings>();

            foreach (var eventHub in currentEventHubsFromSettings.Where(eh => eh.Enabled))
            {
                // A hub missing any required field is logged as an error and skipped without
                // changing its IsValid flag.
                if (IsInvalidEventHubConfiguration(eventHub))
                {
                    _log.Error($"Could not start run for {this.WorkItemName} since the event hub is not properly configured. Subscription configuration: '{subscription.Name}'");
                    continue;
                }

                this.LogDebug("Adding event hub: '" + eventHub.EventHubName + "', with storage: '" + eventHub.StorageContainerName + "', WebProxy: '" + eventHub.WebProxy + "'");

                eventHubsToEdit.Add(eventHub.Clone());
            }

            return eventHubsToEdit;
        }

        /// <summary>
        /// Caches the Azure subscription for fifteen minutes, and the returned DisplayName becomes
        /// _subscriptionSettings.AzureName. While this entry is cached, the database upsert inside
        /// the factory does not run, so the subscription row is refreshed at most once per fifteen
        /// minutes.
        /// </summary>
        private string InsertOrUpdateDbSubscriptionAndGetAzureName(SubscriptionsManager subscriptionsManager)
        {
            return this._cache.GetOrAdd(this._subscriptionSettings.AzureId + "_Subscriptions_Name",
                () => _retryPolicy.Execute(() => this.InsertOrUpdateDbSubscription(subscriptionsManager)),
                DateTimeOffset.Now.AddMinutes(CachingTime.Fifteen)).DisplayName;
        }

        /// <summary>
        /// Fetches the subscription from Azure, then makes sure a matching database row exists and
        /// carries the current configured and Azure names. The row is left in _dbSubscription, and
        /// the Azure subscription object is returned.
        /// </summary>
        private Subscription InsertOrUpdateDbSubscription(SubscriptionsManager subscriptionsManager)
        {
            try
            {
                // Inner five minute cache under its own key. On the outer factory's call, the
                // Azure object may therefore come from an earlier fetch.
                var subscriptionInAzure = this._cache.GetOrAdd(this._subscriptionSettings.AzureId + "_Subscriptions",
                    () => _retryPolicy.Execute(() => subscriptionsManager.GetSubscription(this._subscriptionSettings.AzureId)),
                    DateTimeOffset.Now.AddMinutes(CachingTime.Five));

                if (subscriptionInAzure == null)
                {
                    _log.Error("Can not get the Azure subscription info for Azure SubscriptionId: " + this._subscriptionSettings.AzureId);
                    // A null result from Azure becomes a plain Exception. The retry policy does
                    // not retry it, so it ends the run through Run's catch.
                    throw new Exception("Can not get the Azure subscription info for Azure SubscriptionId: " + this._subscriptionSettings.AzureId);
                }

                this.LogDebug("Using configuration '" + subscriptionInAzure.DisplayName + "' for Azure SubscriptionId: " + this._subscriptionSettings.AzureId);

                var subscriptionDataAccess = new SubscriptionsDataAccess(this._settings.MonitorAgentConnectionString);

                // Fails fast if the agent database is unreachable rather than letting the select
                // below fail.
                if (!subscriptionDataAccess.CanConnect)
                {
                    throw new Exception("There is a problem to establish a connection with the agent database");
                }

                // Guid.Parse throws FormatException if the configured AzureId is not a GUID
                // string.
                this._dbSubscription = subscriptionDataAccess.SelectByUniqueKey(Guid.Parse(this._subscriptionSettings.AzureId));

                if (this._dbSubscription == null)
                {
                    this._dbSubscription = subscriptionDataAccess.Insert(new DbSubscription
                    {
                        DisplayName = this._subscriptionSettings.Name,
                        AzureId = this._subscriptionSettings.GetAzureId,
                        AzureName = subscriptionInAzure.DisplayName,
                        InternalStatus = InternalStatus.Active
                    });
                }
                else if (!this._dbSubscription.AzureName.Compare(subscriptionInAzure.DisplayName) || !this._dbSubscription.DisplayName.Compare(this._subscriptionSettings.Name))
                {
                    this._dbSubscription.DisplayName = this._subscriptionSettings.Name;
                    this._dbSubscription.InternalStatus = InternalStatus.Active;
                    this._dbSubscription.AzureName = subscriptionInAzure.DisplayName;
                    this._dbSubscription = subscriptionDataAccess.Update(this._dbSubscription);
                }

                // Insert or Update returning null ends the run here, since later steps need
                // _dbSubscription.
                if (this._dbSubscription == null)
                {
                    throw new Exception($"The subscription was not found in the Database. Configuration for '{this._subscriptionSettings.Name}', Azure subscription name: '{this._subscriptionSettings.AzureName}', SubscriptionId: '{this._subscriptionSettings.AzureId}' and TenantId: '{this._subscriptionSettings.TenantId}'");
                }

                return subscriptionInAzure;
            }
            catch (ApiResponseException e)
            {
                this.LogError("There is a problem to Get the Subscription: '" + this._subscriptionSettings.AzureId + "' from Azure using configuration: '" + this._subscriptionSettings.Name + "'", e);
                throw;
            }
        }

        /// <summary>
        /// Matches a configured group to an Azure group by name, then inserts or updates its
        /// database row. It returns a one-element list holding the query for processing, or an
        /// empty list when Azure has no such group. Disabled groups still produce a query; only
        /// their database status differs.
        /// </summary>
        private List<ResourceGroupQuery> SyncResourceGroup(ResourceGroupsDataAccess resourceGroupsDataAccess, ResourceGroupSettings fromSettingsResourceGroupSettings,
            List<ResourceGroup> azureResourceGroups)
        {
            var azureResourceGroup = azureResourceGroups.FirstOrDefault(g => g.Name.Compare(fromSettingsResourceGroupSettings.Name, true));

            if (azureResourceGroup != null)
            {
                this.LogDebug($"The Resource Group '{azureResourceGroup}' is a match with an entry in the Settings");

                this.LogDebug($"Run-SelectByUniqueKey to retrieve Resource Group from Db, SubscriptionId: {this._dbSubscription.SubscriptionId} AND Resource Group name: {fromSettingsResourceGroupSettings.Name}");

                // The database key is the subscription id plus the configured name, not the Azure
                // name.
                var dbResourceGroup = resourceGroupsDataAccess.SelectByUniqueKey(this._dbSubscription.SubscriptionId, fromSettingsResourceGroupSettings.Name);

                if (dbResourceGroup == null)
                {
                    this.LogDebug("Run-Resource Group Received from Db is null, next is to insert a Resource Group");

                    dbResourceGroup = this.InsertResourceGroupIntoDb(resourceGroupsDataAccess, fromSettingsResourceGroupSettings, azureResourceGroup);
                }
                else
                {
                    dbResourceGroup = this.UpdateResourceGroupInDb(resourceGroupsDataAccess, fromSettingsResourceGroupSettings, azureResourceGroup, dbResourceGroup);
                }

                // The query carries the Azure group, its settings and the current database row.
                // The processing methods need all three: the Azure name for API calls and cache
                // keys, and the row id for database lookups.
                return new List<ResourceGroupQuery> { new ResourceGroupQuery(azureResourceGroup, fromSettingsResourceGroupSettings) { DbResourceGroup = dbResourceGroup } };
            }

            return new List<ResourceGroupQuery>();
        }

        /// <summary>
        /// Marks each database resource group of this subscription whose name is absent from the
        /// configured groups as Inactive, and has the data access layer inactivate its websites and
        /// workflows.
        /// </summary>
        private void SyncRGsNoLongerInConfig(SubscriptionSettings subscriptionSettings)
        {
            var resourceGroupsDataAccess = DataAccessHelper.TryGetResourceGroupDataAccess(this._settings.MonitorAgentConnectionString);
            var webSitesDataAccess = DataAccessHelper.TryGetWebSiteDataAccess(this._settings.MonitorAgentConnectionString);
            var workflowsDataAccess = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);

            var rgsFromDb = resourceGroupsDataAccess.SelectBySubscriptionId(this._dbSubscription.SubscriptionId);

            // A null result means there is nothing to compare, so no rows are changed.
            if (rgsFromDb == null)
            {
                return;
            }

            // ToList takes a snapshot of the filtered rows before the loop updates them.
            foreach (var rgFromDb in rgsFromDb.Where(i => !subscriptionSettings.ResourceGroups.Any(rg =>
                                                                                                       Strings.Compare(rg.Name, i.Name, true))).ToList())
            {
                rgFromDb.InternalStatus = InternalStatus.Inactive;
                resourceGroupsDataAccess.Update(rgFromDb);

                resourceGroupsDataAccess.InactivateWebsites(webSitesDataAccess, rgFromDb.ResourceGroupId);
                // Passes false here; the empty-sites path in InactivateWebsitesAndStandardFlows
                // passes true for the same call.
                resourceGroupsDataAccess.InactivateWorkFlows(workflowsDataAccess, rgFromDb.ResourceGroupId, false);
            }
        }

        /// <summary>
        /// Creates an Active row linked to _dbSubscription. The configured name goes to Name and
        /// the Azure group's name to AzureName. Failures are logged with both names and rethrown,
        /// which aborts the whole run.
        /// </summary>
        private DbResourceGroup InsertResourceGroupIntoDb(ResourceGroupsDataAccess resourceGroupsDataAccess, ResourceGroupSettings resourceGroup,
            ResourceGroup azureResourceGroup)
        {
            try
            {
                return resourceGroupsDataAccess.Insert(new DbResourceGroup
                {
                    Subscription = this._dbSubscription,
                    Name = resourceGroup.Name,
                    AzureId = azureResourceGroup.Id,
                    AzureName = azureResourceGroup.Name,
                    Location = azureResourceGroup.Location,
                    ProvisioningState = azureResourceGroup.Properties.ProvisioningState,
                    InternalStatus = InternalStatus.Active
                });
            }
            catch (Exception e)
            {
                _log.Error($"Run-Failed to insert Resource Group into Db. Name: {resourceGroup.Name}, Resource Group Azure Name: {azureResourceGroup.Name}", e);
                throw;
            }
        }

        /// <summary>
        /// Aligns the row with the settings and with Azure. An enabled group becomes Active if it
        /// is not already, while a disabled group is set to ActiveInAzure on every run. A full
        /// update is written whenever status, location, provisioning state or EnableLogging
        /// differs.
        /// </summary>
        private DbResourceGroup UpdateResourceGroupInDb(ResourceGroupsDataAccess resourceGroupsDataAccess, ResourceGroupSettings fromSettingsResourceGroupSettings,
            ResourceGroup azureResourceGroup, DbResourceGroup dbResourceGroup)
        {
            var resourceGroupNeedsUpdatingInDb = false;

            if (fromSettingsResourceGroupSettings.Enabled)
            {
                if (dbResourceGroup.InternalStatus != InternalStatus.Active)
                {
                    dbResourceGroup.InternalStatus = InternalStatus.Active;
                    resourceGroupNeedsUpdatingInDb = true;
                }
            }
            else
            {
                // Marks the update as needed unconditionally, so a disabled group causes a
                // FullUpdate on every run even when nothing else changed.
                dbResourceGroup.InternalStatus = InternalStatus.ActiveInAzure;
                resourceGroupNeedsUpdatingInDb = true;
            }

            if (resourceGroupNeedsUpdatingInDb)
            {
                this.LogDebug($"Run-Resource Group exists in Db and needs an update. Resource Group Id: {dbResourceGroup.ResourceGroupId}, Resource Group Azure name: {dbResourceGroup.AzureName} AND Resource Group name: {dbResourceGroup.Name}");
            }

            // Example: an enabled group already Active, with unchanged location and provisioning
            // state but EnableLogging switched on in the settings, skips the status change and is
            // still written here because of the logging flag.
            if (resourceGroupNeedsUpdatingInDb ||
                !dbResourceGroup.Location.Compare(azureResourceGroup.Location, true) ||
                !dbResourceGroup.ProvisioningState.Compare(azureResourceGroup.Properties.ProvisioningState, true) ||
                fromSettingsResourceGroupSettings.EnableLogging != dbResourceGroup.EnableLogging)
            {
                dbResourceGroup.Location = azureResourceGroup.Location;
                dbResourceGroup.ProvisioningState = azureResourceGroup.Properties.ProvisioningState;
                dbResourceGroup.EnableLogging = fromSettingsResourceGroupSettings.EnableLogging;
                // FullUpdate also receives the Azure id and name, and its returned row replaces
                // the local one.
                dbResourceGroup = resourceGroupsDataAccess.FullUpdate(dbResourceGroup, azureResourceGroup.Id, azureResourceGroup.Name);

                this.LogDebug("Run-Resource group needs update in Db");
            }

            return dbResourceGroup;
        }

        /// <summary>
        /// Starts every group's processing at once. WhenAll completes after all of them finish and
        /// faults if any of them threw, which makes Run record an error.
        /// </summary>
        private async Task ProcessResourceGroupsAsync(List<ResourceGroupQuery> resourceGroupsToProcess, IAzureApiConnection azureApiConnection)
        {
            await Task.WhenAll(resourceGroupsToProcess.Select(q => ProcessResourceGroupAsync(q, azureApiConnection)));
        }

        /// <summary>
        /// Captures the current Windows identity before switching threads and impersonates it on
        /// the worker thread. Work queued through StartNew would otherwise run under the thread
        /// pool's identity.
        /// </summary>
        private async Task ProcessResourceGroupAsync(ResourceGroupQuery query, IAzureApiConnection azureApiConnection)
        {
            // The identity is disposed only after the awaited task completes, because the await
            // sits inside the using block.
            using (var impersonatedUser = WindowsIdentity.GetCurrent())
            {
                await Task.Factory.StartNew(() =>
                {
                    using (impersonatedUser.Impersonate())
                    {
                        // Consumption workflows are handled first. If that method throws, the
                        // Standard pass for this group does not run, and the exception faults this
                        // group's task.
                        this.ProcessLogicAppsForResourceGroup(query, azureApiConnection);
                        this.ProcessLogicAppsStandardForResourceGroup(query, azureApiConnection);
                    }
                });
            }
        }

        /// <summary>
        /// Reconciles Consumption workflows of one resource group: it lists them from Azure with
        /// retry and a five minute cache, inserts unknown ones by AzureId, updates changed ones,
        /// and then fixes statuses of database rows that are not tied to a website.
        /// </summary>
        private void ProcessLogicAppsForResourceGroup(ResourceGroupQuery query, IAzureApiConnection azureApiConnection)
        {
            try
            {
                var workflowsDataAccess = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);

                var lam = new LogicAppsManager(azureApiConnection, this._subscriptionSettings.AzureId, query.AzureResourceGroup.Name, this._subscriptionSettings.AzureName);

                // A per-call policy with the same 1, 3 and 6 second schedule as the shared
                // _retryPolicy.
                var globalRetryPolicy = Policy
                    .Handle<ApiResponseException>()
                    .WaitAndRetry(new List<TimeSpan> { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(6) });

                var azureWorkflows = this._cache.GetOrAdd($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetWorkflows",
                    () => globalRetryPolicy.Execute(() => lam.GetWorkflows()),
                    DateTimeOffset.Now.AddMinutes(CachingTime.Five));

                // Both the count log and the removal of a null result from the cache sit inside
                // the debug-output branch. With debug output off, a null result stays cached until
                // it expires.
                if (this._settings.EnableDebugOutput)
                {
                    if (azureWorkflows != null)
                    {
                        this.LogDebug($"ProcessResourceGroup - Number of Workflows in Azure: {azureWorkflows.Count}. ResourceGroupName: '{query.AzureResourceGroup.Name}', SubscriptionId: '{this._subscriptionSettings.AzureId}'");
                    }
                    else
                    {
                        this._cache.Remove($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetWorkflows");
                        this.LogDebug("ProcessResourceGroup - Workflows in Azure is Null, cleared the cache");
                    }
                }

                // Loads every workflow row of the group, including Standard ones. Matching by
                // AzureId keeps the two kinds apart.
                var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(query.DbResourceGroup.ResourceGroupId);

                if (azureWorkflows != null)
                {
                    foreach (var azureWorkflow in azureWorkflows)
                    {
                        var dbWorkflow = dbWorkflows.FirstOrDefault(w => w.AzureId.Compare(azureWorkflow.Id, true));

                        if (dbWorkflow is null)
                        {
                            dbWorkflow = workflowsDataAccess.Insert(new DbWorkflow
                            {
                                ResourceGroup = query.DbResourceGroup,
                                Name = azureWorkflow.Name,
                                AzureId = azureWorkflow.Id,
                                AzureName = azureWorkflow.Name,
                                AzureCreatedTime = azureWorkflow.Properties.CreatedTime,
                                AzureChangedTime = azureWorkflow.Properties.ChangedTime,
                                State = azureWorkflow.Properties.State,
                                Version = azureWorkflow.Properties.Version,
                                AccessEndpoint = azureWorkflow.Properties.AccessEndpoint,
                                Location = azureWorkflow.Location,
                                ProvisioningState = azureWorkflow.Properties.ProvisioningState,
                                InternalStatus = InternalStatus.Active
                            });

                            // A null returned by Insert is logged as fatal and the loop carries on
                            // with the next workflow.
                            if (dbWorkflow == null)
                            {
                                this.LogFatal("There is a problem to insert the new workflow into the database. azureWorkflow: " + JsonConvert.SerializeObject(azureWorkflow));
                            }
                            else
                            {
                                this.LogInformation("Created a new Logic App: '" + azureWorkflow.Id + "'");
                            }
                        }
                        else if (
                            !DateTimes.Compare(dbWorkflow.AzureChangedTime, azureWorkflow.Properties.ChangedTime) ||
                            !dbWorkflow.State.Compare(azureWorkflow.Properties.State, true) ||
                            !dbWorkflow.Version.Compare(azureWorkflow.Properties.Version, true) ||
                            !dbWorkflow.AccessEndpoint.Compare(azureWorkflow.Properties.AccessEndpoint, true) ||
                            !dbWorkflow.ProvisioningState.Compare(azureWorkflow.Properties.ProvisioningState, true) ||
                            !dbWorkflow.Location.Compare(azureWorkflow.Location, true) ||
                            (dbWorkflow.InternalStatus != InternalStatus.Active))
                        {
                            dbWorkflow.AzureChangedTime = azureWorkflow.Properties.ChangedTime;
                            dbWorkflow.State = azureWorkflow.Properties.State;
                            dbWorkflow.Version = azureWorkflow.Properties.Version;
                            dbWorkflow.AccessEndpoint = azureWorkflow.Properties.AccessEndpoint;
                            dbWorkflow.ProvisioningState = azureWorkflow.Properties.ProvisioningState;
                            dbWorkflow.Location = azureWorkflow.Location;
                            dbWorkflow.InternalStatus = InternalStatus.Active;
                            dbWorkflow = workflowsDataAccess.Update(dbWorkflow);

                            this.LogInformation("Updated the database with new information about the following Logic App: '" + azureWorkflow.Id + "'");
                        }
                    }
                }

                // Runs even when azureWorkflows is null. In that case every Consumption row of the
                // group ends up ActiveInConfig unless it is Inactive.
                UpdateDbWorkflowsConsumptionNotFoundInAzure(query.DbResourceGroup.ResourceGroupId, workflowsDataAccess, azureWorkflows);
            }
            catch (Exception e)
            {
                this.LogError("There is a problem to synchronize Azure resources with the database resources (Consumption)", e);
                throw;
            }
        }

        /// <summary>
        /// Status pass over database workflows with no WebSiteName, that is Consumption rows,
        /// matched to Azure by name. A row missing from Azure becomes ActiveInConfig unless it is
        /// Inactive or already ActiveInConfig, and a row present in Azure becomes Active.
        /// </summary>
        private static void UpdateDbWorkflowsConsumptionNotFoundInAzure(Guid resourceGroupId, WorkflowsDataAccess workflowsDataAccess, List<Workflow> workflows)
        {
            // Treating null as an empty list makes every Consumption row count as missing from
            // Azure.
            workflows = workflows ?? new List<Workflow>();

            var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWorkflows == null)
            {
                return;
            }

            foreach (var dbWorkflow in dbWorkflows.Where(w => string.IsNullOrWhiteSpace(w.WebSiteName)))
            {
                // Compares the Azure name with the row's AzureName and skips Azure entries with no
                // name. SingleOrDefault throws if two Azure workflows match the same row.
                var azureWorkflow = workflows.SingleOrDefault(w => w.Name != null && w.Name.Compare(dbWorkflow.AzureName, true));

                if (azureWorkflow == null)
                {
                    if (dbWorkflow.InternalStatus != InternalStatus.Inactive && dbWorkflow.InternalStatus != InternalStatus.ActiveInConfig)
                    {
                        dbWorkflow.InternalStatus = InternalStatus.ActiveInConfig;
                        workflowsDataAccess.Update(dbWorkflow);
                    }

                    continue;
                }

                // Example: a row that was ActiveInConfig and is listed in Azure again is set to
                // Active, while a row already Active is skipped without a write.
                if (dbWorkflow.InternalStatus == InternalStatus.Active)
                {
                    continue;
                }

                dbWorkflow.InternalStatus = InternalStatus.Active;
                workflowsDataAccess.Update(dbWorkflow);
            }
        }

        /// <summary>
        /// Reconciles Standard workflow sites of one resource group. It lists the group's sites,
        /// and for each site whose Kind contains "workflowapp" it handles stopped sites, or upserts
        /// the site row and its workflows. It then marks database sites that Azure no longer lists.
        /// Errors for one site are logged and the loop continues, while errors outside the loop
        /// clear the site cache and are rethrown.
        /// </summary>
        private void ProcessLogicAppsStandardForResourceGroup(ResourceGroupQuery query,
            IAzureApiConnection azureApiConnection)
        {
            try
            {
                var workflowsDataAccess = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);

                var wsm = new WebSitesManager(azureApiConnection, this._subscriptionSettings.AzureId,
                    query.AzureResourceGroup.Name);

                // A null result is turned into an empty list, so it takes the no-sites path below.
                var specificSites = this._cache.GetOrAdd($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetAllWebSites",
                    () => _retryPolicy.Execute(() => wsm.GetAll()),
                    DateTimeOffset.Now.AddMinutes(CachingTime.Five))
                    ?? new List<WebSite>();

                var webSitesDataAccess = DataAccessHelper.TryGetWebSiteDataAccess(this._settings.MonitorAgentConnectionString);

                // With no sites at all, the cached empty result is dropped so the next run asks
                // Azure again, and every website and Standard workflow of the group is
                // inactivated.
                if (!specificSites.Any())
                {
                    this._cache.Remove($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetAllWebSites");

                    this.InactivateWebsitesAndStandardFlows(query, webSitesDataAccess);
                    return;
                }

                foreach (var webSite in specificSites.Where(ws => ws.Kind.Contains("workflowapp")))
                {
                    // Declared outside the try so the cache factory lambda below can capture it. A
                    // new manager is built for each site.
                    LogicAppsManagerStandard lams = null;

                    try
                    {
                        lams = new LogicAppsManagerStandard(azureApiConnection, this._subscriptionSettings.AzureId, query.AzureResourceGroup.Name, this._subscriptionSettings.AzureName);
                        
                        // For a stopped site only the database statuses change, and its workflows
                        // are not listed from Azure.
                        if (webSite.Properties.State.Compare("Stopped", true))
                        {
                            this.UpdateStatusDbWebsite(query.DbResourceGroup.ResourceGroupId, webSitesDataAccess, webSite);
                            this.UpdateStatusStandardDbWorkflowsInWebsite(query.DbResourceGroup.ResourceGroupId, workflowsDataAccess, webSite);

                            continue;
                        }

                        // This key uses the database resource group id, unlike the other keys,
                        // which use the Azure group name. DebugAndClearWorkflowsCacheIfThereIsNone
                        // must build the same key to remove it.
                        var azureStandardWorkflows = this._cache.GetOrAdd($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.DbResourceGroup.ResourceGroupId}_Website_{webSite.Name}_GetWorkflowsStandard",
                            () => _retryPolicy.Execute(() => lams.GetWorkflows(webSite.Name)),
                            DateTimeOffset.Now.AddMinutes(CachingTime.Five))
                            ?? new List<StandardWorkflow>();

                        DebugAndClearWorkflowsCacheIfThereIsNone(query, azureStandardWorkflows, webSite.Name);

                        // The site row is written before its workflows are synchronized.
                        this.InsertOrUpdateWebsiteToDb(query, webSite, azureStandardWorkflows, webSitesDataAccess);

                        this.SyncWebSiteWorkFlows(query, workflowsDataAccess, webSite, azureStandardWorkflows);

                        // Marks this site's database workflows that Azure no longer lists, after
                        // the inserts and updates above.
                        UpdateWebsiteDbWorkflowsNotFoundInAzure(query.DbResourceGroup.ResourceGroupId, workflowsDataAccess, azureStandardWorkflows, webSite);
                    }
                    catch (ApiResponseException exception)
                    {
                        // API errors are logged with the response body and the response's inner
                        // exception, and processing moves on to the next site.
                        this.LogError($"Encountered an ApiResponse problem while iterating over logic app sites SiteName:{webSite?.Name}. Response Body: {exception.Response?.Body} Exception: ", exception.Response?.Exception);
                    }
                    catch (Exception exception)
                    {
                        this.LogError($"Encountered a problem while iterating over logic app sites. SiteName:{webSite?.Name}", exception);
                    }
                }

                // Receives the full site list, including sites that are not workflow apps and
                // stopped sites, so only sites absent from Azure entirely are affected.
                InactivateDbWebSitesNotFoundInAzureWithChildFlows(query.DbResourceGroup.ResourceGroupId, specificSites);
            }
            catch (ApiResponseException exception)
            {
                // Drops the cached site list so a failed pass does not keep reusing it, then
                // rethrows to fault this group's task.
                this._cache.Remove($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetAllWebSites");

                this.LogError("There is a problem to synchronize Azure resources", exception.Response?.Exception);
                throw;
            }
            catch (Exception exception)
            {
                this._cache.Remove($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.AzureResourceGroup.Name}_GetAllWebSites");

                this.LogError("There is a problem to synchronize Azure resources with the database resources (Standard)", exception);
                throw;
            }
        }

        /// <summary>
        /// Used when Azure lists no sites for the group. It passes true as the workflow flag, where
        /// SyncRGsNoLongerInConfig passes false.
        /// </summary>
        private void InactivateWebsitesAndStandardFlows(ResourceGroupQuery query, WebSitesDataAccess webSiteDataAccess)
        {
            var resourceGroupsDataAccess = DataAccessHelper.TryGetResourceGroupDataAccess(this._settings.MonitorAgentConnectionString);
            var workflowsDataAccess = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);

            resourceGroupsDataAccess.InactivateWebsites(webSiteDataAccess, query.DbResourceGroup.ResourceGroupId);
            resourceGroupsDataAccess.InactivateWorkFlows(workflowsDataAccess, query.DbResourceGroup.ResourceGroupId, true);
        }

        /// <summary>
        /// Inserts or updates one site's Standard workflows, matching rows by AzureId. Errors for a
        /// single workflow are logged and the loop continues.
        /// </summary>
        private void SyncWebSiteWorkFlows(ResourceGroupQuery query, WorkflowsDataAccess workflowsDataAccess, WebSite webSite,
            List<StandardWorkflow> standardWorkflowsFromAzureCall)
        {
            // An empty list returns before the database is queried.
            if (standardWorkflowsFromAzureCall.Count <= 0)
            {
                return;
            }

            var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(query.DbResourceGroup.ResourceGroupId);

            foreach (var azureWorkflow in standardWorkflowsFromAzureCall.Where(t => t != null))
            {
                try
                {
                    // A workflow with a null Id is matched against an empty string.
                    var dbWorkflow = dbWorkflows.FirstOrDefault(dbw => dbw.AzureId.Compare(azureWorkflow.Id ?? "", true));

                    if (dbWorkflow == null)
                    {
                        // State and ProvisioningState both take FlowState. The access endpoint is
                        // built from the site name and the workflow's short name, and ShortName is
                        // stored as AzureName.
                        dbWorkflow = workflowsDataAccess.Insert(new DbWorkflow
                        {
                            ResourceGroup = query.DbResourceGroup,
                            Name = azureWorkflow.Name,
                            AzureId = azureWorkflow.Id,
                            AzureName = azureWorkflow.ShortName,
                            WebSiteName = webSite.Name,
                            State = azureWorkflow.Properties.FlowState,
                            AccessEndpoint = $"https://{webSite.Name}.azurewebsites.net:443/api/{azureWorkflow.ShortName}",
                            Location = azureWorkflow.Location,
                            ProvisioningState = azureWorkflow.Properties.FlowState,
                            InternalStatus = InternalStatus.Active
                        });

                        if (dbWorkflow == null)
                        {
                            this.LogFatal("There is a problem to insert the new standard Workflow into the database. azureWorkflow: "
                                          + JsonConvert.SerializeObject(azureWorkflow));
                        }
                        else
                        {
                            this.LogInformation("Created a new standard Logic App: '" + azureWorkflow.Id + "'");
                        }
                    }
                    else if (dbWorkflow.InternalStatus != InternalStatus.Active || !dbWorkflow.State.Compare(azureWorkflow.Properties.FlowState) ||
                             !dbWorkflow.AccessEndpoint.Compare($"https://{webSite.Name}.azurewebsites.net:443/api/{azureWorkflow.ShortName}") ||
                             !dbWorkflow.ProvisioningState.Compare(azureWorkflow.Properties.FlowState) ||
                             !dbWorkflow.Location.Compare(azureWorkflow.Location))
                    {
                        dbWorkflow.InternalStatus = InternalStatus.Active;
                        dbWorkflow.AccessEndpoint = $"https://{webSite.Name}.azurewebsites.net:443/api/{azureWorkflow.ShortName}";
                        dbWorkflow.ProvisioningState = azureWorkflow.Properties.FlowState;
                        dbWorkflow.Location = azureWorkflow.Location;
                        dbWorkflow.State = azureWorkflow.Properties.FlowState;
                        dbWorkflow = workflowsDataAccess.Update(dbWorkflow);

                        this.LogInformation($"Updated the standard Logic App: '{azureWorkflow.Id}'");
                    }
                }
                catch (ApiResponseException exception)
                {
                    this.LogError($"Encountered an ApiResponse problem while iterating over azure Workflows WorkflowName:{azureWorkflow?.Name}. Response Body: {exception.Response?.Body} Exception: ", exception.Response?.Exception);
                }
                catch (Exception exception)
                {
                    this.LogError($"Encountered a problem while iterating over azure Workflows. WorkflowName:{azureWorkflow?.Name}", exception);
                }
            }
        }

        /// <summary>
        /// For a stopped site, moves its workflow rows, matched by WebSiteName, to ActiveInConfig.
        /// Rows already Inactive or ActiveInConfig are left alone, so repeated runs write nothing.
        /// </summary>
        private void UpdateStatusStandardDbWorkflowsInWebsite(Guid resourceGroupId, WorkflowsDataAccess workflowsDataAccess, WebSite webSite)
        {
            var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWorkflows == null)
            {
                return;
            }

            // The list is snapshotted before the rows are updated.
            foreach (var dbWorkflow in dbWorkflows.Where(w => !string.IsNullOrWhiteSpace(w.WebSiteName) && w.WebSiteName.Compare(webSite.Name, true)).ToList())
            {
                if (dbWorkflow.InternalStatus == InternalStatus.Inactive || dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
                {
                    continue;
                }

                dbWorkflow.InternalStatus = InternalStatus.ActiveInConfig;
                workflowsDataAccess.Update(dbWorkflow);
            }
        }

        /// <summary>
        /// For a stopped site, moves its database row to ActiveInConfig and records the Azure
        /// state. Nothing is written when the row is missing, Inactive or already ActiveInConfig,
        /// so State is refreshed only on that first transition.
        /// </summary>
        private void UpdateStatusDbWebsite(Guid resourceGroupId, WebSitesDataAccess webSiteDataAccess, WebSite webSite)
        {
            var dbWebsites = webSiteDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWebsites == null)
            {
                return;
            }

            // SingleOrDefault throws if two rows share the site name, and the per-site catch in
            // the caller then logs it.
            var dbWebsiteFound = dbWebsites.SingleOrDefault(site => site != null && !string.IsNullOrEmpty(site.Name) && site.Name.Compare(webSite.Name, true));

            if (dbWebsiteFound == null)
            {
                return;
            }

            if (dbWebsiteFound.InternalStatus == InternalStatus.Inactive ||
                dbWebsiteFound.InternalStatus == InternalStatus.ActiveInConfig)
            {
                return;
            }

            dbWebsiteFound.InternalStatus = InternalStatus.ActiveInConfig;
            dbWebsiteFound.State = webSite.Properties.State;
            webSiteDataAccess.Update(dbWebsiteFound);
        }

        /// <summary>
        /// Handles database sites of the group that Azure no longer lists, matched by Azure site
        /// name against the row's AzureName. Each such site moves to ActiveInConfig unless it is
        /// Inactive, and its workflows are handed to UpdateWorkFlowsForWebsite on every run.
        /// </summary>
        private void InactivateDbWebSitesNotFoundInAzureWithChildFlows(Guid resourceGroupId, List<WebSite> webSitesFromAzure)
        {
            webSitesFromAzure = webSitesFromAzure ?? new List<WebSite>();

            var webSiteDataAccess = DataAccessHelper.TryGetWebSiteDataAccess(this._settings.MonitorAgentConnectionString);
            var workflowsDataAccess = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);

            var dbWebsites = webSiteDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWebsites == null)
            {
                return;
            }

            // The filtered rows are materialized with ToList before any of them is updated.
            foreach (var dbWebsite in dbWebsites.Where(dbWebsite => !webSitesFromAzure.Any(azureWebsite => azureWebsite.Name.Compare(dbWebsite.AzureName, true))).ToList())
            {
                if (dbWebsite.InternalStatus != InternalStatus.Inactive && dbWebsite.InternalStatus != InternalStatus.ActiveInConfig)
                {
                    dbWebsite.InternalStatus = InternalStatus.ActiveInConfig;
                    webSiteDataAccess.Update(dbWebsite);
                }

                // Called for every missing site, including sites whose status did not change
                // above.
                webSiteDataAccess.UpdateWorkFlowsForWebsite(workflowsDataAccess, resourceGroupId, dbWebsite);
            }
        }

        /// <summary>
        /// Inserts a row for a site not yet stored under this group and name, or rewrites state,
        /// enabled flag, location and status when any of them differs or the row is not Active.
        /// </summary>
        private void InsertOrUpdateWebsiteToDb(ResourceGroupQuery query, WebSite webSite, List<StandardWorkflow> azureStandardWorkflows, WebSitesDataAccess webSitesDataAccess)
        {
            var webSiteDb = webSitesDataAccess.SelectByUniqueKeyCombination(query.DbResourceGroup.ResourceGroupId, webSite.Name);

            if (webSiteDb == null)
            {
                try
                {
                    webSitesDataAccess.Insert(new DbWebSite
                    {
                        SubscriptionId = query.DbResourceGroup.Subscription.SubscriptionId,
                        ResourceGroupId = query.DbResourceGroup.ResourceGroupId,
                        AzureId = webSite.Id,
                        AzureName = webSite.Name,
                        Name = webSite.Name,
                        Enabled = webSite.Properties?.Enabled ?? false,
                        State = webSite.Properties != null ? webSite.Properties.State : "Unknown",
                        InternalStatus = InternalStatus.Active,
                        Location = webSite.Location
                    });
                }
                catch (System.Data.SqlClient.SqlException s)
                {
                    // An SqlException numbered 2601 is logged as a duplicate website row and the
                    // method returns. Any other SqlException is rethrown.
                    if (s.Number == 2601)
                    {
                        _log.Error($"Cannot insert duplicate website row into the websites table. DbResourceGroupName: {query.DbResourceGroup.Name}, WebsiteName {webSite.Name}", s);
                        return;
                    }

                    throw;
                }

                this.LogInformation($"Created a new Website that relates to {azureStandardWorkflows.Count} azure standard work flow(s)");
            }
            else if (webSiteDb.InternalStatus != InternalStatus.Active || webSiteDb.Enabled != webSite.Properties.Enabled ||
                     !webSiteDb.State.Compare(webSite.Properties.State, true) || !webSiteDb.Location.Compare(webSite.Location, true))
            {
                webSiteDb.State = webSite.Properties.State;
                webSiteDb.Enabled = webSite.Properties.Enabled ?? false;
                webSiteDb.Location = webSite.Location;
                webSiteDb.InternalStatus = InternalStatus.Active;
                webSiteDb = webSitesDataAccess.Update(webSiteDb);

                this.LogInformation("Updated website: '" + webSiteDb.AzureName + "'");
            }
        }

        /// <summary>
        /// Marks this site's database workflows that are absent from the Azure list as
        /// ActiveInConfig, comparing Azure workflow Name with the row's Name. Rows already Inactive
        /// or ActiveInConfig are skipped.
        /// </summary>
        private static void UpdateWebsiteDbWorkflowsNotFoundInAzure(Guid resourceGroupId,
            WorkflowsDataAccess workflowsDataAccess, List<StandardWorkflow> workFlowsFromAzure,
            WebSite webSite)
        {
            // A null list makes every workflow row of the site count as missing.
            workFlowsFromAzure = workFlowsFromAzure ?? new List<StandardWorkflow>();

            var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWorkflows == null)
            {
                return;
            }

            foreach (var dbworkflow in dbWorkflows.Where(w => w != null && !string.IsNullOrEmpty(w.WebSiteName) && w.WebSiteName.Compare(webSite.Name, true))
                .ToList().Where(dbworkflow => !workFlowsFromAzure.Any(azureWorkflow => azureWorkflow.Name.Compare(dbworkflow.Name, true))))
            {
                if (dbworkflow.InternalStatus == InternalStatus.Inactive || dbworkflow.InternalStatus == InternalStatus.ActiveInConfig)
                {
                    continue;
                }

                dbworkflow.InternalStatus = InternalStatus.ActiveInConfig;
                workflowsDataAccess.Update(dbworkflow);
            }
        }

        /// <summary>
        /// Sets every website of the group to ActiveInConfig, skipping rows already Inactive or
        /// ActiveInConfig. It is called from ResourceGroupNotExistsInAzure after the group's own
        /// status changes.
        /// </summary>
        private void SetActiveInConfigWebSitesWhenResourceGroupNotFoundInAzure(Guid resourceGroupId, WebSitesDataAccess webSiteDataAccess)
        {
            var dbWebSites = webSiteDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWebSites == null)
            {
                return;
            }

            foreach (var webSite in dbWebSites)
            {
                if (webSite.InternalStatus == InternalStatus.Inactive || webSite.InternalStatus == InternalStatus.ActiveInConfig)
                {
                    continue;
                }

                webSite.InternalStatus = InternalStatus.ActiveInConfig;
                webSiteDataAccess.Update(webSite);
            }
        }

        /// <summary>
        /// Same rule as the website method above, applied to all workflow rows of the group, both
        /// Consumption and Standard.
        /// </summary>
        private static void SetActiveInConfigDbWorkFlowsWhenResourceGroupNotFoundInAzure(Guid resourceGroupId, WorkflowsDataAccess workflowsDataAccess)
        {
            var dbWorkflows = workflowsDataAccess.SelectByResourceGroupId(resourceGroupId);

            if (dbWorkflows == null)
            {
                return;
            }

            foreach (var dbWorkflow in dbWorkflows)
            {
                if (dbWorkflow.InternalStatus == InternalStatus.Inactive || dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
                {
                    continue;
                }

                dbWorkflow.InternalStatus = InternalStatus.ActiveInConfig;
                workflowsDataAccess.Update(dbWorkflow);
            }
        }

        /// <summary>
        /// Only acts when debug output is on. An empty workflow list removes that site's cache
        /// entry, built with the same key form as in ProcessLogicAppsStandardForResourceGroup.
        /// </summary>
        private void DebugAndClearWorkflowsCacheIfThereIsNone(ResourceGroupQuery query, List<StandardWorkflow> standardWorkflowsFromAzureCall, string webSiteName)
        {
            if (this._settings.EnableDebugOutput)
            {
                if (standardWorkflowsFromAzureCall.Any())
                {
                    this.LogDebug($"ProcessLogicAppsStandardForResourceGroup - Number of standard Workflows in Azure: {standardWorkflowsFromAzureCall.Count}. ResourceGroupName: '{query.AzureResourceGroup.Name}', SubscriptionId: '{this._subscriptionSettings.AzureId}'");
                }
                else
                {
                    this._cache.Remove($"Subscription_{this._subscriptionSettings.AzureId}_ResourceGroup_{query.DbResourceGroup.ResourceGroupId}_Website_{webSiteName}_GetWorkflowsStandard");

                    this.LogDebug("ProcessLogicAppsStandardForResourceGroup - Standard Workflows in Azure is Null, cleared the cache");
                }
            }
        }

        /// <summary>
        /// Only a Stopped request on an instance that has run at least once does anything. It stops
        /// every helper and empties the list, so the next Run starts helpers again from scratch.
        /// </summary>
        private void WorkItem_OnStateChangeRequested(WorkItemState workItemState)
        {
            if (workItemState != WorkItemState.Stopped || this._helpers == null)
            {
                return;
            }

            foreach (var eventHub in this._helpers)
            {
                eventHub.Stop();
            }

            this._helpers.Clear();
        }

        /// <summary>
        /// A hub counts as misconfigured when any of the two connection strings, the hub name or
        /// the container name is null, empty or whitespace.
        /// </summary>
        private static bool IsInvalidEventHubConfiguration(EventHubSettings eventHub)
        {
            return string.IsNullOrWhiteSpace(eventHub.EventHubConnectionString) ||
                   string.IsNullOrWhiteSpace(eventHub.EventHubName) ||
                   string.IsNullOrWhiteSpace(eventHub.StorageConnectionString) ||
                   string.IsNullOrWhiteSpace(eventHub.StorageContainerName);
        }

        /// <summary>
        /// Every debug message in this class goes through this gate, so nothing is written at debug
        /// level unless EnableDebugOutput is set.
        /// </summary>
        private void LogDebug(string logMessage)
        {
            if (this._settings.EnableDebugOutput)
            {
                _log.Debug(logMessage);
            }
        }

        /// <summary>
        /// Handles a configured group that Azure does not list. A missing row is inserted as
        /// ActiveInConfig. For an existing row, an enabled group moves to ActiveInConfig, and a
        /// disabled group moves to Inactive unless it is already ActiveInConfig. Whenever the
        /// status changes, the group's websites and workflows are then moved to ActiveInConfig.
        /// </summary>
        private void ResourceGroupNotExistsInAzure(ResourceGroupsDataAccess resourceGroupsDataAccess, List<ResourceGroup> azureResourceGroups,
            ResourceGroupSettings fromSettingsResourceGroupSettings)
        {
            this.LogDebug("Can not match the Azure Resource Group with the configuration: AzureId: " + this._subscriptionSettings.AzureId + ", Resource Group Name: " +
                          fromSettingsResourceGroupSettings.Name);

            if (this._settings.EnableDebugOutput && this._settings.ExtendedDebug)
            {
                // The aggregate starts from an empty string, so the joined names begin with ", ".
                var azureResourceGroupsString = azureResourceGroups.Select(a => a.Name).Aggregate("", (current, next) => current + ", " + next);
                this.LogDebug("The Resource Groups Found " + azureResourceGroupsString);
            }

            var dbResourceGroupIfThereIsNotRGInConfig = resourceGroupsDataAccess.SelectByUniqueKey(this._dbSubscription.SubscriptionId,
                fromSettingsResourceGroupSettings.Name);

            if (dbResourceGroupIfThereIsNotRGInConfig == null)
            {
                dbResourceGroupIfThereIsNotRGInConfig = resourceGroupsDataAccess.Insert(new DbResourceGroup
                {
                    Subscription = this._dbSubscription,
                    Name = fromSettingsResourceGroupSettings.Name,
                    InternalStatus = InternalStatus.ActiveInConfig,
                    EnableLogging = fromSettingsResourceGroupSettings.EnableLogging
                });

                this.LogDebug("Run - dbResourceGroup, the " + fromSettingsResourceGroupSettings.Name +
                              " Resource group does not exist in the Db and it is not part of Azure subscription");

                return;
            }

            this.LogDebug("Run - dbResourceGroup, the " + fromSettingsResourceGroupSettings.Name +
                          " Resource group does exist in the Db but its not part of Azure subscription anymore");

            // Example: a disabled group whose row is Active becomes Inactive and its children are
            // updated, while a disabled group whose row is already ActiveInConfig is left
            // unchanged.
            var resourceGroupNeedsUpdatingInDb = false;

            if (fromSettingsResourceGroupSettings.Enabled)
            {
                if (dbResourceGroupIfThereIsNotRGInConfig.InternalStatus != InternalStatus.ActiveInConfig)
                {
                    dbResourceGroupIfThereIsNotRGInConfig.InternalStatus = InternalStatus.ActiveInConfig;
                    resourceGroupNeedsUpdatingInDb = true;
                }
            }
            else
            {
                if (dbResourceGroupIfThereIsNotRGInConfig.InternalStatus != InternalStatus.ActiveInConfig)
                {
                    dbResourceGroupIfThereIsNotRGInConfig.InternalStatus = InternalStatus.Inactive;
                    resourceGroupNeedsUpdatingInDb = true;
                }
            }

            if (resourceGroupNeedsUpdatingInDb)
            {
                dbResourceGroupIfThereIsNotRGInConfig = resourceGroupsDataAccess.Update(dbResourceGroupIfThereIsNotRGInConfig);

                var workflowsDataAccess1 = DataAccessHelper.TryGetWorkflowDataAccess(this._settings.MonitorAgentConnectionString);
                var webSiteDataAccess1 = DataAccessHelper.TryGetWebSiteDataAccess(this._settings.MonitorAgentConnectionString);

                SetActiveInConfigWebSitesWhenResourceGroupNotFoundInAzure(dbResourceGroupIfThereIsNotRGInConfig.ResourceGroupId, webSiteDataAccess1);
                SetActiveInConfigDbWorkFlowsWhenResourceGroupNotFoundInAzure(dbResourceGroupIfThereIsNotRGInConfig.ResourceGroupId, workflowsDataAccess1);
            }
        }

        /// <summary>
        /// Receives new settings for this subscription and, when the comparer sees any difference,
        /// copies the listed fields onto the existing _subscriptionSettings object. Fields it does
        /// not copy, such as ManagementEndpoint and AuthorityHost, keep their earlier values. The
        /// next Run reads the new values.
        /// </summary>
        public override void Update(KeyValuePair<long, object> tSetting)
        {
            // The pair's key is not used, and the value must be a SubscriptionSettings or the cast
            // throws.
            var tempSubscriptionSettings = (SubscriptionSettings)tSetting.Value;

            var comparer = new SubscriptionSettingsComparer();

            // Find the client settings
            if (!comparer.Equals(this._subscriptionSettings, tempSubscriptionSettings))
            {
                _subscriptionSettings.Enabled = tempSubscriptionSettings.Enabled;
                _subscriptionSettings.Name = tempSubscriptionSettings.Name;
                _subscriptionSettings.AzureId = tempSubscriptionSettings.AzureId;
                _subscriptionSettings.TenantId = tempSubscriptionSettings.TenantId;
                _subscriptionSettings.ClientId = tempSubscriptionSettings.ClientId;
                _subscriptionSettings.ClientSecret = tempSubscriptionSettings.ClientSecret;
                _subscriptionSettings.Log.Enabled = tempSubscriptionSettings.Log.Enabled;
                _subscriptionSettings.Log.LogAgentId = tempSubscriptionSettings.Log.LogAgentId;
                _subscriptionSettings.Log.LogAPI = tempSubscriptionSettings.Log.LogAPI;
                _subscriptionSettings.Log.ActionsSettings = tempSubscriptionSettings.Log.ActionsSettings;
                _subscriptionSettings.Log.FailedRun = tempSubscriptionSettings.Log.FailedRun;
                // ToList gives this object its own list instances, so later changes to the
                // incoming lists' membership are not seen here. The element objects themselves are
                // still shared.
                _subscriptionSettings.ResourceGroups = tempSubscriptionSettings.ResourceGroups.ToList();
                _subscriptionSettings.EventHubs = tempSubscriptionSettings.EventHubs.ToList();
            }
        }
    }
}
