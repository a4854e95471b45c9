/*
 * For each subscription with the monitor feature enabled, Run connects to Azure, resolves the
 * subscription name through a one-day cache, and lists the logic apps of each configured resource
 * group with their failed runs and most recent run. Logic apps from every subscription go into one
 * list. Failures are collected as SubscriptionFetchError entries and logged, so one bad
 * subscription or resource group does not stop the others. At the end the list and errors are
 * passed to the shared SourceManager through UpdateLogicApps, replacing what GetSource reports.
 */
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Contracts.DataContracts;
using LazyCache;
using Gallerel.Agent.LogicApps;
using Gallerel.Agent.LogicApps.DAL;
using Gallerel.Agent.LogicApps.Helpers;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;
using Gallerel.Agent.LogicApps.Models.Storage.Runs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.LogicApps.WorkerItems
{
	public class LogicAppsMonitorWorkItem : WorkItem
	{
		#region Local variables

		private ExtendedServiceSettings _settings;

		/// <summary>
		/// The same SourceManager instance that GetSource is called on, so each update here changes
		/// what is reported.
		/// </summary>
		SourceManager _sourceManager;

		/// <summary>
		/// Each work item creates its own cache, so cached subscription names are not shared with
		/// other work items.
		/// </summary>
		internal readonly IAppCache _cache;

		#endregion


		#region Constructor

		public LogicAppsMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref Gallerel.Libraries.Service.Contracts.IServiceSettings settings)
			: base(interval, currentUser, ref settings, "LogicAppsMonitorWorkItem")
		{
			// set local settings to be able to cast to your specific settings.
			this._settings = (ExtendedServiceSettings)settings;

			this._sourceManager = sourceManager;

			_cache = new CachingService();
		}

		#endregion

		#region Work Item Stuff

		protected override void Run()
		{
			// Logic Apps to save to storage
			List<LogicApp> logicApps = new List<LogicApp>();

			// Also passed to GetSubscriptionName, so name-lookup failures are included when the
			// data is saved.
			List<SubscriptionFetchError> fetchErrors = new List<SubscriptionFetchError>();

			base.LogDebug("Run started, getting all subscriptions where monitor feature is enabled.");

			// Subscriptions with monitoring disabled are skipped entirely and are absent from the
			// saved data.
			foreach (SubscriptionSettings subscription in _settings.Subscriptions.Where(s => s.Monitor.Enabled))
			{
				try
				{
					base.LogDebug(String.Format("Getting logic apps status of subscription. SubscriptionId = '{0}' and TenantId = '{1}'", subscription.SubscriptionId, subscription.TenantId));

					// Add connection manager
					subscription.AzureConnectionManager = new AzureApiConnection(subscription.TenantId, subscription.ClientId, subscription.ClientSecret) { ManagementEndpoint = subscription.ManagementEndpoint, AuthorityHost = subscription.AuthorityHost };

					// The key is "SubscriptionName/" plus the id, and the entry expires one day
					// after it is added; the lookup delegate runs only on a cache miss, so a
					// cached name causes no Azure call and no fetch error.
					subscription.SubscriptionName = _cache.GetOrAdd(
					   string.Format($"SubscriptionName/{subscription.SubscriptionId}"),
					   () => AzureHelper.GetSubscriptionName(fetchErrors, subscription),
					   DateTimeOffset.Now.AddDays(1)
					   );

					// An empty name is removed from the cache so the next run retries the lookup
					// instead of keeping the empty value for a day.
					if (!string.IsNullOrEmpty(subscription.SubscriptionName))
					{
						foreach (ResourceGroupSettings resourceGroup in subscription.ResourceGroups)
						{
							try
							{
								// A new manager is created for each resource group, scoped to that
								// group's name.
								LogicAppsManager lam = new LogicAppsManager(subscription.AzureConnectionManager, subscription.SubscriptionId, resourceGroup.Name, subscription.SubscriptionName);

								resourceGroup.LogicApps = lam.GetLogicApps();

								// An empty result is recorded as a fetch error naming only this
								// resource group.
								if (resourceGroup != null && resourceGroup.LogicApps.Count > 0)
								{
									resourceGroup.LogicApps.ForEach(la =>
									{
										// Each logic app is tagged with the subscription's tenant
										// id.
										la.tenantId = subscription.TenantId;

										bool runsFetched = false;

										try
										{
											// Settings are matched by lower-cased name and the
											// first match is used; apps with no settings fetch all
											// failed runs.
											LogicAppSettings retentionDays = resourceGroup.LogicAppsSettings.FirstOrDefault(las => las.Name.ToLower() == la.name.ToLower());

											if (retentionDays != null)
											{
												// A blank ClearDateTime, like a missing settings
												// entry, passes null as the second argument.
												if (string.IsNullOrWhiteSpace(retentionDays.ClearDateTime))
												{
													la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC);
												}
												else
												{
													// The initial value is overwritten by TryParse; an
													// unparseable string falls back to the null query
													// below.
													DateTime clearDateTime = DateTime.Now;

													if (DateTime.TryParse(retentionDays.ClearDateTime, out clearDateTime))
													{
														la.runs = lam.GetLogicAppRunsByName(la.name, clearDateTime, "Failed", OrderByEnum.DESC);
													}
													else
													{
														la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC);
													}
												}
											}
											else
											{
												la.runs = lam.GetLogicAppRunsByName(la.name, null, "Failed", OrderByEnum.DESC);
											}

											// Marks that the failed runs are in, so if only the
											// last-run query throws, those runs are kept.
											runsFetched = true;

											// Get latest run to determine time for latest run success + health...
											la.lastRun = lam.GetLogicAppRunsByName(la.name, null, null, OrderByEnum.DESC, true).FirstOrDefault();
										}
										catch (Exception runsEx)
										{
											base.LogWarning(String.Format("Could not get runs for Logic App '{0}'. Exception: {1}", la.name, runsEx.Message));

											// An error fetching the failed runs sets runs to null, which
											// SourceManager reports as a warning, not a failure.
											if (!runsFetched)
											{
												la.runs = null;
											}
										}

										if (la.runs == null)
										{
											base.LogDebug(String.Format("No runs in Logic App '{0}'", la.name));
										}
										else
											base.LogDebug(String.Format("Logic App '{0}' has {1} number of runs.", la.name, la.runs.Count));
									}
									);

									// Only resource groups that returned logic apps add to the
									// saved list.
									logicApps.AddRange(resourceGroup.LogicApps);
								}
								else
								{
									string message = String.Format("No Logic Apps found for Resource Group = '{0}', SubscriptionId = '{1}' and TenantId = '{2}'.",
										resourceGroup.Name,
										subscription.SubscriptionId,
										subscription.TenantId
										);

									fetchErrors.Add(new SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, new List<string>() { resourceGroup.Name }, message));

									base.LogWarning(message);
								}
							}
							catch (Exception rgextEx)
							{
								string message = string.Format("Could not get Logic Apps for Resource Group = '{0}', SubscriptionId = '{1}' and TenantId = '{2}'. Exception: {3}",
									resourceGroup.Name,
									subscription.SubscriptionId,
									subscription.TenantId,
									rgextEx.Message);

								// A failure for one resource group is logged as fatal but the loop
								// moves on to the next group.
								fetchErrors.Add(new SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, new List<string>() { resourceGroup.Name }, message));

								base.LogFatal(message, rgextEx);
							}
						}
					}
					else
					{
						// Reset cache object so subscription id + name...
						_cache.Remove(string.Format($"SubscriptionName/{subscription.SubscriptionId}"));
					}

				}
				catch (Exception ex)
				{
					// A subscription-level failure lists every configured resource group of the
					// subscription in its fetch error.
					string message = String.Format("Could not get Logic Apps for SubscriptionId = '{0}' and TenantId = '{1}'. Exception: {2}",
						subscription.SubscriptionId,
						subscription.TenantId,
						ex.Message);

					fetchErrors.Add(new SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, subscription.SubscriptionName, subscription.ResourceGroups.Select(rg => rg.Name).ToList(), message));

					base.LogFatal(message, ex);
				}
			}

			// Move to cache
			_sourceManager.UpdateLogicApps(logicApps, fetchErrors);
		}

		#endregion
	}
}
