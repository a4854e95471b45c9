/*
 * Collects the state and failed runs of Logic Apps for every subscription whose Monitor setting is
 * enabled, and hands them to the shared SourceManager. Each run starts with empty lists and walks
 * the subscriptions and their configured resource groups. Each group's logic apps, with runs and
 * last run filled in, are added to the result. Problems at subscription or group level become
 * SubscriptionFetchError entries, are logged, and processing continues. At the end UpdateLogicApps
 * replaces the SourceManager snapshot, so anything not fetched this time drops out of the source.
 */
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.LogicApps.WorkerItems
{
    public class LogicAppsMonitorWorkItem : WorkItem
    {
        private Models.ExtendedServiceSettings _settings;
        private SourceManager _sourceManager;

        /// <summary>
        /// Keeps the SourceManager that receives each run's results through UpdateLogicApps.
        /// </summary>
        public LogicAppsMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, "LogicAppsMonitorWorkItem")
        {
            this._settings = (Models.ExtendedServiceSettings)settings;
            this._sourceManager = sourceManager;
        }

        protected override void Run()
        {
            // Fresh lists on every run; they replace the previous snapshot rather than merging
            // with it.
            List<LogicApp> result = new List<LogicApp>();
            List<MonitoringAgent.LogicApps.Models.SubscriptionFetchError> fetchErrors = new List<MonitoringAgent.LogicApps.Models.SubscriptionFetchError>();
            this.LogDebug("Run started, getting all subscriptions where monitor feature is enabled.", null);

            foreach (var subscription in _settings.Subscriptions.Where(s=>s.Monitor.Enabled))
            {
                try
                {
                    this.LogDebug(string.Format("Getting logic apps status of subscription. SubscriptionId = '{0}' and TenantId = '{1}'", subscription.SubscriptionId, subscription.TenantId), null);

                    bool hasSubscription = false;

                    // A new connection from the subscription's tenant, client credentials and
                    // endpoints is stored on the settings object and used by every manager below.
                    subscription.AzureConnectionManager = new AzureApiConnection(subscription.TenantId, subscription.ClientId, subscription.ClientSecret) { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost };
                    var subscriptions = new SubscriptionsManager(subscription.AzureConnectionManager).GetSubscriptions();

                    // Ids are compared case-insensitively against the subscriptions the
                    // credentials can list.
                    var sub = subscriptions.Where(s => string.Compare(s.SubscriptionId, subscription.SubscriptionId, true) == 0);

                    if (sub.Count() > 0)
                    {
                        // The display name is written back to settings. SourceManager builds
                        // application names from it, and GetLogicApp matches on it.
                        subscription.SubscriptionName = sub.First().DisplayName;
                        hasSubscription = true;
                    }
                    else
                    {
                        // When the subscription is not found, the error carries every configured
                        // group name, which SourceManager joins into an application named
                        // 'id/groupA,groupB/Unknown'.
                        var fetchError = string.Format("Could not get status of Subscription. SubscriptionId = '{0}' and TenantId = '{1}'", subscription.SubscriptionId, subscription.TenantId);
                        fetchErrors.Add(new MonitoringAgent.LogicApps.Models.SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, subscription.ResourceGroups.Select(rg=>rg.Name).ToList(), fetchError));
                        this.LogFatal(fetchError, null);
                    }

                    if (hasSubscription)
                    {
                        // Each group has its own try, so one failing group does not stop the
                        // others.
                        foreach (var resourceGroup in subscription.ResourceGroups)
                        {
                            try
                            {
                                LogicAppsManager lam = new LogicAppsManager(subscription.AzureConnectionManager, subscription.SubscriptionId, resourceGroup.Name, subscription.SubscriptionName);
                                // Stored on the settings group object, replacing the list from the
                                // previous run.
                                resourceGroup.LogicApps = lam.GetLogicApps();

                                // A group with at least one logic app is processed, and an empty
                                // list becomes a warning fetch error.
                                if (resourceGroup == null || resourceGroup.LogicApps.Count > 0)
                                {
                                    resourceGroup.LogicApps.ForEach(la =>
                                    {
                                        // Each app is stamped with the subscription's tenant id.
                                        la.tenantId = subscription.TenantId;

                                        try
                                        {
                                            // Per-app settings are matched by name ignoring case
                                            // through ToLower. Without a match, or with a blank
                                            // ClearDateTime, failed runs are queried with a null
                                            // date argument.
                                            var logicAppSetting = resourceGroup.LogicAppsSettings.FirstOrDefault(las=>las.Name.ToLower() == la.name.ToLower());
                                            if (logicAppSetting != null)
                                            {
                                                if (string.IsNullOrWhiteSpace(logicAppSetting.ClearDateTime))
                                                {
                                                    la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC, false);
                                                }
                                                else
                                                {
                                                    // If ClearDateTime parses with DateTime.TryParse
                                                    // (current culture), the parsed value is passed as
                                                    // the date argument of the failed-runs query. An
                                                    // unparseable value falls back to null, as if it
                                                    // were unset.
                                                    DateTime mDate = DateTime.Now;
                                                    if (DateTime.TryParse(logicAppSetting.ClearDateTime, out mDate))
                                                    {
                                                        la.runs = lam.GetLogicAppRunsByName(la.name, mDate, "Failed", OrderByEnum.DESC, false);
                                                    }
                                                    else
                                                    {
                                                        la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC, false);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC, false);
                                            }
                                            // The first item of the unfiltered query ordered DESC
                                            // with the final flag true, or null when that query
                                            // returns nothing.
                                            la.lastRun = lam.GetLogicAppRunsByName(la.name, null, null, OrderByEnum.DESC, true).FirstOrDefault();
                                        }
                                        catch
                                        {
                                            // A failure in either query sets runs to null, even if
                                            // the failed-runs query had already succeeded, and
                                            // SourceManager then shows a Warning instead of an
                                            // Error.
                                            la.runs = null;
                                        }

                                        if (la.runs == null)
                                            this.LogDebug(string.Format("No runs in Logic App '{0}'", la.name), null);
                                        else
                                            this.LogDebug(string.Format("Logic App '{0}' has {1} number of runs.", la.name, la.runs.Count), null);
                                    });

                                    // Only apps from groups that returned at least one app reach
                                    // the snapshot.
                                    result.AddRange(resourceGroup.LogicApps);
                                }
                                else
                                {
                                    var fetchError = string.Format("No Logic Apps found for Resource Group = '{0}', SubscriptionId = '{1}' and TenantId = '{2}'.", resourceGroup.Name, subscription.SubscriptionId, subscription.TenantId);
                                    // This lists all configured groups of the subscription, not
                                    // just this one, so SourceManager files the error under the
                                    // same application as the subscription's other errors.
                                    fetchErrors.Add(new MonitoringAgent.LogicApps.Models.SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, subscription.ResourceGroups.Select(rg => rg.Name).ToList(), fetchError));
                                    this.LogWarning(fetchError, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception message is copied into LogText, and that text
                                // reaches the source as the resource's log text.
                                var fetchError = string.Format("Could not get Logic Apps for Resource Group = '{0}', SubscriptionId = '{1}' and TenantId = '{2}'. Exception: {3}", resourceGroup.Name, subscription.SubscriptionId, subscription.TenantId, ex.Message);
                                fetchErrors.Add(new MonitoringAgent.LogicApps.Models.SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, subscription.ResourceGroups.Select(rg => rg.Name).ToList(), fetchError));
                                this.LogFatal(fetchError, ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures outside the group loop, such as connecting or listing
                    // subscriptions, are recorded once for the whole subscription.
                    var fetchError = string.Format("Could not get Logic Apps for SubscriptionId = '{0}' and TenantId = '{1}'. Exception: {2}", subscription.SubscriptionId, subscription.TenantId, ex.Message);
                    fetchErrors.Add(new MonitoringAgent.LogicApps.Models.SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, subscription.ResourceGroups.Select(rg => rg.Name).ToList(), fetchError));
                    this.LogFatal(fetchError, ex);
                }
            }

            // Runs even when every subscription failed, in which case the source shows only fetch
            // errors. This call also clears the Updating flag that SourceManager readers wait on.
            _sourceManager.UpdateLogicApps(result, fetchErrors);
        }
    }
}
