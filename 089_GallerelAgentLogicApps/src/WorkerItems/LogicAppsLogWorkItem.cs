using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.WorkItems.Base;
using LazyCache;
using Gallerel.Agent.LogicApps;
using Gallerel.Agent.LogicApps.DAL;
using Gallerel.Agent.LogicApps.Helpers;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.LogicApps.WorkerItems
{
	/// <summary>
	/// Syncs run events to the logging service for each subscription with logging enabled.
	/// </summary>
	public class LogicAppsLogWorkItem : WorkItem
	{
		#region Local variables

		private ExtendedServiceSettings _settingsExtended;

		private Gallerel.Libraries.Service.Contracts.IServiceSettings _settings;

		private LogHelper _logHelper;

		internal readonly IAppCache _cache;

		#endregion


		#region Constructor

		public LogicAppsLogWorkItem(double interval, string currentUser, ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings)
			: base(interval, currentUser, ref settings, "LogicAppsLogWorkItem")
		{
			// set local settings to be able to cast to your specific settings.
			_settingsExtended = (ExtendedServiceSettings)settings;

			_settings = settings;

			_cache = new CachingService();

			// hook up a listoner for stop operations that you can use to gracefully shutdown work tasks in progress
			OnStateChangeRequested += new StateChangeRequestListener(StateChanged);
		}

		#endregion

		#region Work Item Stuff

		/// <summary>
		/// Stops a sync in progress so the work item can shut down without waiting for it to end.
		/// </summary>
		private void StateChanged(WorkItemState stateChanged)
		{
			LogHelper logHelper = _logHelper;
			if (logHelper != null)
			{
				logHelper.Stop();
			}

		}


		protected override void Run()
		{
			List<SubscriptionFetchError> fetchErrors = new List<SubscriptionFetchError>();

			foreach (SubscriptionSettings subscription in _settingsExtended.Subscriptions.Where(s => s.Log.Enabled))
			{
				// If state has changed exit for loop...
				// So it enables service in "stop" method that thread is used, not stuck on 
				// executing subscriptions.
				if (base.State != WorkItemState.Running)
					break; // Break foreach

				try
				{
					try
					{
						if (string.IsNullOrWhiteSpace(subscription.Log.LogAPI))
						{
							base.LogWarning(string.Format("Missing LogAPI address like (http://localhost/Gallerel/LogAPI/) for subscription with Name = {0}, SubscriptionId = {1} and TenantId = {2}",
								subscription.Name,
								subscription.SubscriptionId,
								subscription.TenantId)
								);
							// Inside the try, continue still runs the finally that clears
							// _logHelper.
							continue; // Don't log any events...
						}

						// Add connection manager
						subscription.AzureConnectionManager = new AzureApiConnection(subscription.TenantId, subscription.ClientId, subscription.ClientSecret) { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost };

						// The subscription name is cached for one day per subscription id, so the
						// name lookup is not repeated every interval.
						subscription.SubscriptionName = _cache.GetOrAdd(
							string.Format($"SubscriptionName/{subscription.SubscriptionId}"),
							() => AzureHelper.GetSubscriptionName(fetchErrors, subscription),
						   DateTimeOffset.Now.AddDays(1)
						   );

						if (!string.IsNullOrEmpty(subscription.SubscriptionName))
						{
							_logHelper = new LogHelper(ref _settings);

							_logHelper.SyncEvents(subscription);
						}
						else
						{
							// Reset cache object so subscription id + name...
							_cache.Remove(string.Format($"SubscriptionName/{subscription.SubscriptionId}"));
						}
					}
					catch (Exception ex)
					{
						base.LogFatal(String.Format("Could not sync events for subscription with Name = {0}, SubscriptionId = {1} and TenantId = {2}",
							subscription.Name,
							subscription.SubscriptionId,
							subscription.TenantId
							), ex);
					}
				}
				finally
				{
					// Cleared after every subscription so StateChanged only ever stops the helper
					// that is currently syncing.
					_logHelper = null;
				}
			}
		}

		#endregion
	}
}
