/*
 * Pulls events for each enabled Azure subscription that has logging turned on, and hands them to a
 * LogHelper to sync. Each Run goes through the subscriptions in turn. For each one it builds an
 * Azure API connection from that subscription's credentials and endpoints, then creates a new
 * helper. The current helper is kept in a field so a state change request can stop it mid-sync.
 * The work item's state is checked before each subscription, so a stop also skips the rest. A
 * failure in one subscription is logged and the loop moves on.
 */
using System;
using System.Linq;
using System.Threading;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Agent.AzureLogicApps.Helpers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using log4net;

namespace Gallerel.Agent.AzureLogicApps.WorkerItems
{
    public class LogWorkerItem : WorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("Log Worker Item");
        /// <summary>
        /// Set while a Run is in its loop; a Run that starts while it is set returns at once.
        /// </summary>
        private bool doneBefore;
        private ExtendedServiceSettings _settingsExtended;
        private IServiceSettings _settings;
        private readonly bool _largeRecords;
        private LogHelper _logHelper;

        public LogWorkerItem(double interval, string currentUser, ref IServiceSettings settings, bool largeRecords)
            : base(interval, currentUser, ref settings, "LogWorkerItem")
        {
            WorkItemName = "LogWorkerItem";
            _settingsExtended = (ExtendedServiceSettings)settings;
            _settings = settings;
            _largeRecords = largeRecords;
            OnStateChangeRequested += StateChanged;
        }

        private void StateChanged(WorkItemState stateChanged)
        {
            if (_settingsExtended.EnableDebugOutput)
            {
                _log.Debug("On state changed");
            }

            // The field is null when no subscription is being synced, such as between runs, so
            // nothing is stopped then.
            _logHelper?.Stop();
        }

        protected override void Run()
        {
            if (doneBefore)
            {
                return;
            }

            doneBefore = true;

            // Add a wait before starting the work.
            Thread.Sleep(50);

            foreach (var subscription in _settingsExtended.Subscriptions.Where(s => s.Enabled && s.Log.Enabled))
            {
                // Should we continue the work or not?
                if (State != WorkItemState.Running)
                {
                    _log.Info($"Workitem state is: '{State}'. Hence, the Run is abandoned. No work to log of events to Gallerel on this occasion.");
                    break;
                }

                try
                {
                    // A blank LogAPI skips only this subscription; the rest are still synced.
                    if (string.IsNullOrWhiteSpace(subscription.Log.LogAPI))
                    {
                        _log.Warn("The LogAPI address is empty. Please enter a valid address like: 'http://localhost/Gallerel/%ENVIRONMENT%/LogAPI/' for the configuration with Subscription name: '" + subscription.Name + "', SubscriptionId: '" + subscription.AzureId +
                                   "'");
                        continue;
                    }
                   
                    var api =
                        new AzureApiConnection(
                            subscription.TenantId,
                            subscription.ClientId,
                            subscription.ClientSecret)
                        { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost, Debug = _settingsExtended.ExtendedDebug };

                    // A new helper is made for each subscription, and the field holds it only
                    // until the finally block below clears it.
                    _logHelper = new LogHelper(ref _settings);
                    _logHelper.SyncEvents(subscription, api, _largeRecords);
                }
                catch (Exception e)
                {
                    _log.Fatal(@"Could not sync events for subscription with Name = " + subscription.Name + ", SubscriptionId = " + subscription.AzureId, e);
                }
                finally
                {
                    if (_logHelper != null)
                        _logHelper = null;
                }
            }

            // Cleared after the loop, including after a break, so the next tick can run again.
            doneBefore = false;
        }
    }
}
