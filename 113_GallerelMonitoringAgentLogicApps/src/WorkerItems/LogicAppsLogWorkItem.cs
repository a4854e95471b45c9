/*
 * Syncs events for each subscription whose Log setting is enabled. For each one it checks the
 * LogAPI address, connects to Azure with the subscription's credentials, confirms the subscription
 * is listed and records its display name, then passes it to LogHelper.SyncEvents. A failure in one
 * subscription is logged, and the loop goes on to the next.
 */
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.MonitoringAgent.LogicApps.Helpers;
using System;
using System.Linq;

namespace Gallerel.MonitoringAgent.LogicApps.WorkerItems
{
    public class LogicAppsLogWorkItem : WorkItem
    {
        private readonly MonitoringAgent.LogicApps.Models.ExtendedServiceSettings _settingsExtended;
        /// <summary>
        /// Kept as the interface so it can be passed by ref to LogHelper.
        /// </summary>
        IServiceSettings _settings;

        public LogicAppsLogWorkItem(double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings, "LogicAppsLogWorkItem")
        {
            _settingsExtended = (MonitoringAgent.LogicApps.Models.ExtendedServiceSettings)settings;
            _settings = settings;
        }

        protected override void Run()
        {
            foreach (var subscription in _settingsExtended.Subscriptions.Where(s => s.Log.Enabled))
            {
                try
                {
                    // Without a LogAPI address the subscription is skipped with a warning and is
                    // not treated as a failure.
                    if (String.IsNullOrWhiteSpace(subscription.Log.LogAPI))
                    {
                        this.LogWarning(string.Format("Missing LogAPI address like (http://localhost/Gallerel/LogAPI/) for subscription with Name = {0}, SubscriptionId = {1} and TenantId = {2}", subscription.Name, subscription.SubscriptionId, subscription.TenantId), null);
                        continue;
                    }

                    // A new connection is built on each run and stored on the subscription
                    // settings object that LogHelper receives.
                    subscription.AzureConnectionManager = new AzureApiConnection(subscription.TenantId, subscription.ClientId, subscription.ClientSecret) { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost };
                    var subscriptions = new SubscriptionsManager(subscription.AzureConnectionManager).GetSubscriptions();
                    // Subscription ids are compared case-insensitively against what the
                    // credentials can list.
                    var result = subscriptions.Where(s => string.Compare(s.SubscriptionId, subscription.SubscriptionId, true) == 0);

                    if (result.Count() > 0)
                    {
                        subscription.SubscriptionName = result.First().DisplayName;
                    }
                    else
                    {
                        // Raised when no listed subscription matches; the catch below logs it and
                        // moves on to the next subscription.
                        throw new Exception(string.Format("Could not get subscription status. Number of subscriptions: {0}", result.Count()));
                    }

                    var logHelper = new LogHelper(ref _settings);
                    logHelper.SyncEvents(subscription);
                }
                catch (Exception ex)
                {
                    // Logged per subscription, so one failure does not stop the remaining
                    // subscriptions.
                    this.LogFatal(string.Format("Could not sync events for subscription with Name = {0}, SubscriptionId = {1} and TenantId = {2}", subscription.Name, subscription.SubscriptionId, subscription.TenantId), ex);
                }

            }
        }
    }
}
