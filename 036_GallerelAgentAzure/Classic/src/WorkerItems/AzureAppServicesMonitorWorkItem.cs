/*
 * Periodically builds an inventory of Azure resources for each enabled subscription and hands all
 * of it to the source manager in one call. Run first reads the subscription, then gathers
 * certificates, app registrations, key vaults, container apps and their environments. Next, for
 * each configured resource group, it collects web sites, web jobs, function apps, their functions
 * and app settings, and then Event Grid topics and their event subscriptions, Event Hubs and
 * Application Insights components. Many Azure reads go through the shared retry policy and are
 * memoized in an expiring cache keyed by subscription, resource group and resource names, so runs
 * a few minutes apart reuse results. Failures are mostly logged per item so the rest still
 * reports, and a counter of consecutive failing runs decides whether a partial result is
 * published.
 */
using Microsoft.Graph.Models.ODataErrors;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Base.Models.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Managers.AppServices.Certificates;
using Gallerel.Libraries.Azure.Models.AppRegistrations;
using Gallerel.Libraries.Azure.Models.AppServices.Certificates;
using Gallerel.Libraries.Azure.Models.AppServices.Functions;
using Gallerel.Libraries.Azure.Models.AppServices.WebJobs;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.Azure.Models.ContainerApps;
using Gallerel.Libraries.Azure.Models.EventGrids.EventSubscriptions;
using Gallerel.Libraries.Azure.Models.EventGrids.Topics;
using Gallerel.Libraries.Azure.Models.KeyVault;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Api.Exceptions;
using Polly;
using Polly.Retry;
using RetryPolicy = Polly.Retry.RetryPolicy;
using LazyCache;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;

namespace Gallerel.Agent.Azure.WorkerItems
{
	/// <summary>
	/// Class AzureAppServicesMonitorWorkItem.
	/// Implements the <see cref="WorkItem" />
	/// </summary>
	/// <seealso cref="WorkItem" />
	public class AzureAppServicesMonitorWorkItem : WorkItem
	{
		/// <summary>
		/// One logger shared by every instance; the helper tasks write to it directly with
		/// _log.Error, while Run uses the base class LogError and LogFatal.
		/// </summary>
		protected static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - (AzureAppServicesMonitorWorkItem)");
		/// <summary>
		/// Expiring cache that memoizes Azure reads across runs. GetOrAdd calls its factory only
		/// when the key is missing or expired, so most Azure calls happen at most once per expiry
		/// window per key.
		/// </summary>
		protected readonly IAppCache _cache;
		/// <summary>
		/// Typed view of the settings passed to the constructor; Run reads the subscription list
		/// and per-feature switches from it and writes state back onto the subscription and
		/// resource group entries.
		/// </summary>
		private readonly ExtendedServiceSettings _settings;
		/// <summary>
		/// Receives the finished inventory through UpdateAppServices and also supplies the web site
		/// listing and function app settings.
		/// </summary>
		private readonly SourceManager _sourceManager;
		/// <summary>
		/// Number of consecutive runs in which a subscription failed with an exception other than
		/// ApiResponseException; reset to 0 by a run without such failures.
		/// </summary>
		private int _errorCounter;
		/// <summary>
		/// Set for the duration of Run so that a call arriving while a previous run is still in
		/// progress returns at once.
		/// </summary>
		private bool _isRunning;

		/// <summary>
		/// Determines whether the specified ex is not found exception.
		/// </summary>
		/// <param name="ex">The exception.</param>
		/// <returns><c>true</c> if the specified ex is not found exception; otherwise, <c>false</c>.</returns>
		private static bool IsNotFoundException(ApiResponseException ex) => ex.Response.StatusCode == HttpStatusCode.NotFound;

		/// <summary>
		/// Retries any ApiResponseException except 404 Not Found, waiting 1, 3 and then 6 seconds,
		/// so a call is tried at most four times with about 10 seconds of waiting. A 404 and any
		/// other exception type pass straight through to the caller.
		/// </summary>
		private readonly RetryPolicy _policy = Policy.Handle<ApiResponseException>(ex => !IsNotFoundException(ex))
			.WaitAndRetry(new List<TimeSpan>()
			{
				TimeSpan.FromSeconds(1),
				TimeSpan.FromSeconds(3),
				TimeSpan.FromSeconds(6)
			});

		/// <summary>
		/// Initializes a new instance of the <see cref="AzureAppServicesMonitorWorkItem"/> class.
		/// </summary>
		/// <param name="sourceManager">The source manager.</param>
		/// <param name="interval">The interval.</param>
		/// <param name="currentUser">The current user.</param>
		/// <param name="settings">The settings.</param>
		public AzureAppServicesMonitorWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings, "AzureAppServicesMonitorWorkItem")
		{
			// The cast throws InvalidCastException if the settings object is not an
			// ExtendedServiceSettings, so construction fails rather than the first run.
			_settings = (ExtendedServiceSettings)settings;
			_sourceManager = sourceManager;
			// Wraps the named "ServiceApi" cache from CacheManager in a LazyCache CachingService,
			// which supplies the GetOrAdd, Add, Get and Remove calls used below.
			_cache = new CachingService(CacheManager.Instance.GetCache("ServiceApi"));
		}

		/// <summary>
		/// Logs the debug.
		/// </summary>
		/// <param name="msg">The MSG.</param>
		protected void LogDebug(string msg)
		{
			// Debug messages are dropped unless the global debug mode flag is on.
			if (!DebugFlag.DebugMode)
				return;

			Log(msg);
		}

		/// <summary>
		/// Determines whether the item equals, ignoring case, any entry in the comma separated list.
		/// </summary>
		/// <param name="itemToMatch">The item to match.</param>
		/// <param name="commaSeparatedList">The comma separated list.</param>
		/// <returns><c>true</c> if there is a match; otherwise, <c>false</c>.</returns>
		private bool IsExactMatch(string itemToMatch, string commaSeparatedList)
		{
			// A null or empty item or list never matches.
			if (string.IsNullOrEmpty(itemToMatch) || string.IsNullOrEmpty(commaSeparatedList))
				return false;

			// The whole item is compared to each trimmed entry, ignoring case. For example,
			// "FunctionApp" matches the list "app, functionapp", but "app,linux" does not match
			// the list "app" because the comparison is not a substring test.
			return commaSeparatedList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
				.Any(item => string.Equals(item.Trim(), itemToMatch, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Runs this instance.
		/// </summary>
		protected override void Run()
		{
			// Any exception that escapes the per-subscription handling is logged at the end, and
			// the finally block always clears the running flag.
			try
			{
				// Overlapping calls are skipped, not queued; the skipped call simply does no work.
				if (_isRunning)
					return;

				_isRunning = true;
				// These lists collect results across all subscriptions for this run and are passed
				// together to UpdateAppServices at the end.
				List<WebJob> webJobs = new List<WebJob>();
				List<Function> functions = new List<Function>();
				List<WebSite> webSites = new List<WebSite>();
				List<WebSite> functionApps = new List<WebSite>();
				List<ResourceGroup> resourceGroups = new List<ResourceGroup>();
				List<EventGridTopic> eventGridTopics = new List<EventGridTopic>();
				List<EventSubscription> eventSubscriptions = new List<EventSubscription>();
				List<Libraries.Azure.Models.EventHubs.EventHub> eventHubs = new List<Libraries.Azure.Models.EventHubs.EventHub>();
				List<Libraries.Azure.Models.ApplicationInsights.Components.Component> components = new List<Libraries.Azure.Models.ApplicationInsights.Components.Component>();
				List<AppSettings> appSettings = new List<AppSettings>();
				List<Certificate> certificates = new List<Certificate>();
				List<AppRegistration> appRegistrations = new List<AppRegistration>();
				List<AppRegistrationCertificateList> appRegistrationCertificateLists = new List<AppRegistrationCertificateList>();
				List<KeyVaultResourceDto> keyVaults = new List<KeyVaultResourceDto>();
				List<ContainerApp> containerApps = new List<ContainerApp>();
				List<Libraries.Azure.Models.ContainerApps.Environment> containerAppEnvironments = new List<Libraries.Azure.Models.ContainerApps.Environment>();

				// Only set by the general catch of a subscription; an ApiResponseException caught
				// for a subscription is logged but leaves it false.
				bool hasAnyError = false;


				// Disabled subscriptions are ignored. Each subscription has its own try block, so
				// one failing subscription does not stop the others.
				foreach (SubscriptionSettings subscriptionSettings in _settings.Subscriptions.Where(s => s.Enabled))
				{
					try
					{
						// One manager per subscription, used both to read the subscription details
						// and to list its resource groups.
						SubscriptionsManager subscriptionsManager = new SubscriptionsManager(subscriptionSettings.AzureAPIConnection);

						Subscription subscriptionDetails;

						try
						{
							// A failure here is recorded on the subscription settings and the
							// subscription is skipped for this run; nothing else is collected for
							// it.
							subscriptionDetails = GetSubscription(subscriptionsManager, subscriptionSettings.SubscriptionId);

							// On success the subscription's state and display name are refreshed
							// and any exception from an earlier run is cleared.
							subscriptionSettings.State = subscriptionDetails.State;
							subscriptionSettings.SubscriptionName = subscriptionDetails.DisplayName;
							subscriptionSettings.Exception = null;
						}
						catch (Exception ex)
						{
							subscriptionSettings.Exception = ex;
							continue;
						}

						// Certificates
						if (subscriptionSettings.Certificates.Enabled)
						{
							// The helper catches and logs its own errors, so a certificate failure
							// does not stop the rest of this subscription.
							AddCertificatesToGlobalCollection(certificates, subscriptionSettings);
						}

						// App Registrations
						if (subscriptionSettings.AppRegistration.Enabled)
						{
							// App registrations are read per tenant, and their failures are
							// handled inside the helper.
							AddAppRegistrationsToGlobalCollection(appRegistrations, appRegistrationCertificateLists,
								subscriptionSettings);
						}

						// Key Vault
						if (subscriptionSettings.KeyVault.Enabled)
						{
							// Each of these helpers returns a list, empty when nothing was found
							// or when reading failed, so the result can be appended without a null
							// check.
							var list =
								AddKeyVaultToGlobalCollection(subscriptionSettings);

							if (list.Count > 0)
								keyVaults.AddRange(list);
						}

						// Container Apps
						if (subscriptionSettings.ContainerApps.Enabled)
						{
							var list =
								AddContainerAppsToGlobalCollection(subscriptionSettings);

							if (list.Count > 0)
								containerApps.AddRange(list);
						}

						// Container Apps Environments
						if (subscriptionSettings.ContainerApps.Enabled)
						{
							var list =
								AddContainerAppEnvironmentsToGlobalCollection(subscriptionSettings);

							if (list.Count > 0)
								containerAppEnvironments.AddRange(list);
						}

						// Read even when no resource group feature is enabled; an empty result
						// means the resource group loop below does no work for this subscription.
						var rgs = GetAllResourceGroups(subscriptionsManager, subscriptionSettings.SubscriptionId);

						if (rgs != null && rgs.Count > 0)
							resourceGroups.AddRange(rgs);

						// Manager scoped to the whole subscription, used only to list its web
						// sites once for all resource groups.
						WebSitesManager wsmForListing =
							new WebSitesManager(subscriptionSettings.AzureAPIConnection,
								subscriptionSettings.SubscriptionId);

						// The listing may be null; each resource group then gets a null site list
						// and its web sites, web jobs and functions are skipped.
						var productionWebSites =
							_sourceManager.TryGetWebsites(subscriptionSettings, wsmForListing);

						var webJobsOfSubscription = new List<WebJob>();

						// Only enabled groups are visited, and only when the subscription returned
						// at least one resource group. When none are visited, each group's Exists
						// flag keeps the value from an earlier run.
						foreach (ResourceGroupSettings resourceGroup in subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rgs?.Count > 0))
						{
							// An exception in one resource group is logged in the catch below and
							// the loop moves on to the next group.
							try
							{
								var webSitesinCurrentResourceGroup = (productionWebSites != null)
									? productionWebSites.Where(ws => Strings.Compare(ws.ResourceGroupName, resourceGroup.Name, true)).ToList()
									: null;

								// Exists is set first and cleared below when Azure has no group of
								// that name; the Event Grid and Event Hub steps only use groups
								// still marked as existing.
								resourceGroup.Exists = true;

								var rg = rgs.FirstOrDefault(r => Strings.Compare(r.Name, resourceGroup.Name, true));

								if (rg == null)
								{
									resourceGroup.Exists = false;
									continue;
								}

								// Web sites are only added to the inventory when web jobs or
								// functions are enabled for the subscription.
								if ((subscriptionSettings.WebJobsContinuous != null && subscriptionSettings.WebJobsContinuous.Enabled)
									|| (subscriptionSettings.WebJobsTriggered != null && subscriptionSettings.WebJobsTriggered.Enabled)
									|| (subscriptionSettings.Functions != null && subscriptionSettings.Functions.Enabled))
								{
									// Manager scoped to this resource group, used for the web job,
									// function and app settings calls of its sites.
									WebSitesManager webSiteManager = new WebSitesManager(
										subscriptionSettings.AzureAPIConnection, subscriptionSettings.SubscriptionId,
										resourceGroup.Name);

									if (webSitesinCurrentResourceGroup != null && webSitesinCurrentResourceGroup.Count > 0)
									{
										webSites.AddRange(webSitesinCurrentResourceGroup);

										if (subscriptionSettings.WebJobsContinuous != null && subscriptionSettings.WebJobsContinuous.Enabled ||
											subscriptionSettings.WebJobsTriggered != null && subscriptionSettings.WebJobsTriggered.Enabled)
										{
											// Web jobs are only read from sites whose kind is
											// missing or exactly "app". A site of kind
											// "functionapp" or "app,linux" is left out here.
											var webSitesToProcess = webSitesinCurrentResourceGroup
												.Where(ws => ws.Kind == null || IsExactMatch(ws.Kind, "app"))
												.ToList();

											// Which of these two flags are set chooses the fetch
											// method below: both set reads all web jobs, otherwise
											// only continuous or only triggered ones.
											var isContinuous = subscriptionSettings.WebJobsContinuous != null && subscriptionSettings.WebJobsContinuous.Enabled;
											var isTriggered = subscriptionSettings.WebJobsTriggered != null && subscriptionSettings.WebJobsTriggered.Enabled;

											// One task per site. The enclosing condition
											// guarantees at least one flag is set, so every slot
											// of the array is filled in the loop.
											Task<List<WebJob>>[] tasks = new Task<List<WebJob>>[webSitesToProcess.Count];

											var count = 0;
											// Reset before each resource group, so after the loop
											// the flag reflects only the last resource group whose
											// web jobs were fetched.
											subscriptionSettings.InternalWebJobsHasErrors = false;
											foreach (var webSite in webSitesToProcess)
											{
												if (isContinuous && isTriggered)
												{
													tasks[count] = GetAllWebJobs(webSiteManager, webSite.Name, subscriptionSettings, resourceGroup);
												}
												else if (isContinuous)
												{
													tasks[count] = GetContinuousWebJobs(webSiteManager, webSite.Name);
												}
												else if (isTriggered)
												{
													tasks[count] = GetTriggeredWebJobs(webSiteManager, webSite.Name);
												}

												count++;
											}

											var webJobsForSubscription = new List<WebJob>();
											// If any task faulted, GetResult rethrows that
											// exception. It is caught here, so faulted tasks are
											// flagged below and the other web jobs are kept.
											var waiter = Task.WhenAll(tasks).GetAwaiter();
											try
											{
												waiter.GetResult();
											}
											catch (Exception ex)
											{
												LogError("Could not get the Web Jobs of every Web Site in Resource Group = '" + resourceGroup.Name + "', SubscriptionId = '" + subscriptionSettings.SubscriptionId + "'", ex);
											}

											// Results are read only from tasks that completed; a
											// faulted task marks the subscription as having web
											// job errors and contributes nothing.
											foreach (var task in tasks)
											{
												if (task.IsFaulted)
												{
													subscriptionSettings.InternalWebJobsHasErrors = true;
													continue;
												}

												var result = task.Result;

												if (result != null)
													webJobsForSubscription.AddRange(result);
											}

											webJobsForSubscription.ForEach(wj => wj.Id.Contains(subscriptionSettings.SubscriptionId));

											// This is assigned per resource group and holds the
											// web jobs of every group processed so far. The global
											// webJobs list keeps all of them.
											webJobsOfSubscription.AddRange(webJobsForSubscription);
											subscriptionSettings.InternalWebJobs = webJobsOfSubscription.ToList();
											webJobs.AddRange(webJobsForSubscription);
										}
										// Function apps are sites whose kind contains
										// "functionapp", so a kind such as "functionapp,linux"
										// also counts. The list is reassigned for each resource
										// group rather than appended to.
										functionApps = webSitesinCurrentResourceGroup?.Where(ws => ws.Kind != null && ws.Kind.Contains("functionapp")).ToList();

										if (subscriptionSettings.Functions != null && subscriptionSettings.Functions.Enabled && functionApps != null && functionApps.Count > 0)
										{
											// One task per function app, all started before
											// waiting, so the function listings of a group are
											// fetched in parallel.
											Task<List<Function>>[] tasks = new Task<List<Function>>[functionApps.Count];

											var count = 0;
											foreach (var functionApp in functionApps)
											{
												tasks[count] = GetAllFunctionsAsTask(webSiteManager, subscriptionSettings, resourceGroup.Name, functionApp.Name);
												count++;
											}

											// GetAllFunctionsAsTask catches its own errors and
											// returns an empty list, so this wait does not rethrow
											// for a failed function app.
											Task.WhenAll(tasks).GetAwaiter().GetResult();

											foreach (Task<List<Function>> task in tasks)
											{
												if (task.Result != null)
													functions.AddRange(task.Result);
											}

											count = 0;
											// App settings are read one function app at a time
											// after the functions; a null result is skipped.
											foreach (var functionApp in functionApps)
											{
												var appSettingsResult = _sourceManager.TryGetAppSettingsConfig(subscriptionSettings, webSiteManager, functionApp);

												if (appSettingsResult != null)
													appSettings.Add(appSettingsResult);
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								// The message includes the display name, subscription, tenant,
								// resource group and client id to identify which credentials and
								// scope failed.
								var msg = "Could not get information about Web Sites for DisplayName=" +
									  subscriptionSettings.DisplayName + ", Subscription= '" + subscriptionSettings.SubscriptionName + "', SubscriptionId = '" + subscriptionSettings.SubscriptionId + "' and TenantId = '" + subscriptionSettings.TenantId +
									  "', Resource Group Name = '" + resourceGroup.Name + "', ClientId: '" + subscriptionSettings.ClientId + "' ";

								LogError(msg, ex);
							}
						}

						// Event Grid Topics
						if (subscriptionSettings.EventGridTopics.Enabled && subscriptionSettings.ResourceGroups != null)
						{
							// Only groups that are enabled and were found in Azure are queried,
							// and nothing is done when there are none.
							if (subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists).Count() > 0)
							{
								// The array length is the same filtered count, so each slot is
								// filled by the loop that follows.
								Task<List<EventGridTopic>>[] tasks = new Task<List<EventGridTopic>>[subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists).Count()];

								var count = 0;
								foreach (ResourceGroupSettings resourceGroup in subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists))
								{
									tasks[count] = GetAllEventGridTopicsForResourceGroupAsTask(subscriptionSettings.AzureAPIConnection, subscriptionSettings.SubscriptionId, resourceGroup.Name, subscriptionSettings.EventGridTopics.ExcludeFilters);
									count++;
								}

								// A topic task that still fails after the retries makes this wait
								// rethrow; the exception then leaves this subscription's try, and
								// its event subscriptions, Event Hubs and components are not
								// collected for this run.
								Task.WhenAll(tasks).GetAwaiter().GetResult();

								foreach (Task<List<EventGridTopic>> task in tasks)
								{
									if (task.Result != null)
										eventGridTopics.AddRange(task.Result);
								}

								// The topic list holds topics of every subscription processed so
								// far in this run, so only topics whose id contains this
								// subscription's id, ignoring case, are queried. Earlier
								// subscriptions' topics are not fetched twice.
								Task<List<EventSubscription>>[] taskForEventSubscriptions = new Task<List<EventSubscription>>[
									eventGridTopics.Where(t => t.Id.ToLower().Contains(subscriptionSettings.SubscriptionId.ToLower())).Count()];

								count = 0;

								foreach (EventGridTopic topic in eventGridTopics.Where(t => t.Id.ToLower().Contains(subscriptionSettings.SubscriptionId.ToLower())))
								{
									taskForEventSubscriptions[count] = GetAllEventSubscriptionsAsTask(subscriptionSettings.AzureAPIConnection, subscriptionSettings.SubscriptionId, topic);
									count++;
								}

								// As with topics, a failing event subscription fetch rethrows here
								// and ends the work for this subscription.
								Task.WhenAll(taskForEventSubscriptions).GetAwaiter().GetResult();

								foreach (Task<List<EventSubscription>> task in taskForEventSubscriptions)
								{
									if (task.Result != null)
										eventSubscriptions.AddRange(task.Result);
								}
							}
						}

						// Event Hubs
						if (subscriptionSettings.EventHub.Enabled && subscriptionSettings.ResourceGroups != null)
						{
							// Event Hubs use the same filter on enabled and existing groups as
							// Event Grid topics.
							if (subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists).Count() > 0)
							{
								// GetAllEventHubsForResourceGroupAsTask throws on a null
								// connection before starting its task, so that error surfaces in
								// this loop rather than from the wait.
								Task<List<Libraries.Azure.Models.EventHubs.EventHub>>[] tasks = new Task<List<Libraries.Azure.Models.EventHubs.EventHub>>[subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists).Count()];

								var count = 0;
								foreach (ResourceGroupSettings resourceGroup in subscriptionSettings.ResourceGroups.Where(rg => rg.Enabled && rg.Exists))
								{
									tasks[count] = GetAllEventHubsForResourceGroupAsTask(subscriptionSettings.AzureAPIConnection, subscriptionSettings.SubscriptionId, resourceGroup.Name, subscriptionSettings.EventHub.ExcludeFilters);
									count++;
								}

								// A faulted Event Hub task rethrows here and skips the components
								// step for this subscription.
								Task.WhenAll(tasks).GetAwaiter().GetResult();

								foreach (Task<List<Libraries.Azure.Models.EventHubs.EventHub>> task in tasks)
								{
									if (task.Result != null)
										eventHubs.AddRange(task.Result);
								}
							}
						}

						// Components
						ApplicationInsightsManager am = new ApplicationInsightsManager(subscriptionSettings.AzureAPIConnection,
							subscriptionSettings.SubscriptionId);
						// Components are read once per subscription, using only the enabled
						// exclude filters, and cached for five minutes.
						var key = $"{subscriptionSettings.SubscriptionId}_Components";
						var componentsForSubscription = _cache.GetOrAdd(key, () => am.GetComponents(subscriptionSettings.ApplicationInsightsConfiguration.ExcludeFilters.Where(f => f.Enabled).Select(x => x.Filter).ToList()), DateTimeOffset.Now.AddMinutes(5));
						components.AddRange(componentsForSubscription);
					}
					catch (ApiResponseException ex)
					{
						var msg = "Could not get information about App Services for DisplayName=" +
							  subscriptionSettings.DisplayName + ", Subscription= '" + subscriptionSettings.SubscriptionName + "', SubscriptionId = '" + subscriptionSettings.SubscriptionId + "' and TenantId = '" + subscriptionSettings.TenantId + "'";

						// Failures reported as ApiResponseException are logged with the response
						// body but do not count toward the consecutive error counter.
						LogError(
							$"{msg}\r\n{ex.Response.Exception}. ApiResponseBody: {ex.Response.Body}");
					}
					catch (Exception ex)
					{
						// Any other failure marks the run as failed; see the counter below.
						hasAnyError = true;

						LogFatal("Could not get information about App Services for DisplayName=" +
								  subscriptionSettings.DisplayName + ", Subscription= '" + subscriptionSettings.SubscriptionName + "', SubscriptionId = '" + subscriptionSettings.SubscriptionId + "' and TenantId = '" + subscriptionSettings.TenantId + "'", ex);
					}
				}

				// Counts consecutive runs that had at least one such failure; a single clean run
				// resets it.
				if (hasAnyError)
					_errorCounter++;
				else
					_errorCounter = 0;

				// The inventory is published when the run had no failures, or when failures have
				// lasted more than three runs. For example, failing runs push the counter to 1, 2
				// and 3 without an update; the fourth failing run makes it 4 and publishes the
				// partial data, and each later failing run publishes as well.
				if (_errorCounter == 0 || _errorCounter > 3)
				{
					// Called once per run with every collected list, including lists left empty by
					// disabled features or failures.
					_sourceManager.UpdateAppServices(webJobs, functions, webSites, eventGridTopics, eventSubscriptions,
						resourceGroups, eventHubs, components, appSettings, certificates, appRegistrations, appRegistrationCertificateLists, keyVaults, containerApps, containerAppEnvironments);

					LogDebug("AzureAppServicesMonitorWorkItem updated source.");
				}
			}
			catch (Exception ex)
			{
				// Catches anything not handled per subscription, such as a failure in
				// UpdateAppServices.
				LogError("There is a problem with the Run", ex);
			}
			finally
			{
				_isRunning = false;
			}
		}

		/// <summary>
		/// Subscription details are cached for 55 minutes under a key built from the subscription
		/// id, so most runs do not call Azure here. A miss fetches through the retry policy; an
		/// exception propagates to Run, which records it on the subscription settings.
		/// </summary>
		private Subscription GetSubscription(SubscriptionsManager azure, string subscriptionId)
		{
			var key = "Subscription_" + subscriptionId;
			var result = _cache.Get<Subscription>(key);

			if (result == null)
			{
				// Only a successful fetch is stored, so a failing subscription is tried again on
				// the next run.
				var subscription = _policy.Execute(() =>
					{
						return azure.GetSubscription(subscriptionId);
					});

				_cache.Add(key, subscription, DateTimeOffset.UtcNow.AddMinutes(55));
				return subscription;
			}

			return result;
		}

		/// <summary>
		/// Adds the app registrations and their certificates to global collections.
		/// </summary>
		/// <param name="appRegistrations">The appRegistrations.</param>
		/// <param name="appRegistrationCertificates">The app registration certificates.</param>
		/// <param name="subscription">The subscription.</param>
		private void AddAppRegistrationsToGlobalCollection(List<AppRegistration> appRegistrations, List<AppRegistrationCertificateList> appRegistrationCertificates, SubscriptionSettings subscription)
		{
			// Reads app registrations and their certificates per tenant with the subscription's
			// client credentials, caching each list for 15 minutes under a tenant key, so
			// subscriptions sharing a tenant share the cached results.
			AppRegistrationManager appRegistrationManager;

			try
			{
				appRegistrationManager = new AppRegistrationManager(
						subscription.TenantId,
						subscription.ClientId,
						(string)subscription.ClientSecret);

				// The retry policy runs inside the cache factory, so retries happen only on a
				// cache miss.
				var list = _cache.GetOrAdd("AppRegistrations_" + subscription.TenantId,
							() => _policy.Execute(() =>
							{
								return appRegistrationManager.GetAllAppRegistrations().GetAwaiter().GetResult();

							}), DateTimeOffset.UtcNow.AddMinutes(15));

				// Cleared only after the registration list was obtained, so the flag stays set
				// from an earlier failure until a later read succeeds.
				subscription.AppRegistration.InsufficientPrivileges = false;

				if (list != null && list.Count > 0)
					appRegistrations.AddRange(list);

				// Certificates are cached under their own key and read only after the registration
				// list succeeded; a failure here still leaves the registrations already appended.
				var list2 = _cache.GetOrAdd("AppRegistrations_" + subscription.TenantId + "_Certificates",
					() => _policy.Execute(() =>
					{
						return appRegistrationManager.GetAppRegistrationCertificates().GetAwaiter().GetResult();
					}), DateTimeOffset.UtcNow.AddMinutes(15));

				if (list2 != null && list2.Count > 0)
					appRegistrationCertificates.AddRange(list2);
			}
			catch (ODataError ex)
			{
				// Only the insufficient-privileges message changes state. Any other ODataError is
				// logged.
				if (ex.Message.ToLower().Contains("Insufficient privileges to complete the operation.".ToLower()))
				{
					subscription.AppRegistration.InsufficientPrivileges = true;
				}
				else
				{
					LogError($"Failed to get App Registrations for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
				}
			}
			catch (ApiResponseException ex)
			{
				// The response body and the inner exception from the API response are logged
				// instead of the outer exception.
				LogError($"Failed to get App Registrations for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}). ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
			}
			catch (Exception ex)
			{
				LogError($"Failed to get App Registrations for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
			}
		}

		/// <summary>
		/// Adds the Key Vaults to a global collection.
		/// </summary>
		/// <param name="subscription">The subscription.</param>
		/// <returns>List&lt;KeyVaultResourceDto&gt;.</returns>
		private List<KeyVaultResourceDto> AddKeyVaultToGlobalCollection(SubscriptionSettings subscription)
		{
			// Reads the key vaults of each enabled resource group and returns them, caching each
			// group's list for three minutes.
			KeyVaultManager keyVaultManager;
			List<KeyVaultResourceDto> keyVaults = new List<KeyVaultResourceDto>();

			try
			{
				// The cast is inside the try, so a connection of another type is logged by the
				// general catch and an empty list is returned.
				keyVaultManager = new KeyVaultManager((AzureApiConnection)subscription.AzureAPIConnection);

				// Unlike the web site loop, this uses every enabled group, whether or not Exists
				// is set.
				foreach (var resourceGroup in subscription.ResourceGroups.Where((rg) => rg.Enabled))
				{
					try
					{
						// A failure for one group is logged in the inner catch and the remaining
						// groups are still read.
						var list = _cache.GetOrAdd(subscription.SubscriptionId + "_" + resourceGroup.Name + "_KeyVaults",
							() => keyVaultManager.GetKeyVaults(subscription.SubscriptionId, resourceGroup.Name, true), DateTimeOffset.Now.AddMinutes(3));

						if (list != null && list.Count > 0)
							keyVaults.AddRange(list);
					}
					catch (Exception ex)
					{
						LogError(
							$"Failed to get Key Vault Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}, ResourceGroup:{resourceGroup.Name}).", ex);
					}
				}
			}
			catch (ApiResponseException ex)
			{
				LogError(
					$"Failed to get Key Vault Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}). ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
			}
			catch (Exception ex)
			{
				LogError(
					$"Failed to get Key Vault Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
			}

			return keyVaults;
		}

		/// <summary>
		/// Adds the container apps to a global list.
		/// </summary>
		/// <param name="subscription">The subscription.</param>
		/// <returns>List&lt;ContainerApp&gt;.</returns>
		private List<ContainerApp> AddContainerAppsToGlobalCollection(SubscriptionSettings subscription)
		{
			// Reads container apps per enabled resource group, caching each group's list for three
			// minutes.
			ContainerAppManager containerAppManager;
			List<ContainerApp> containerApps = new List<ContainerApp>();

			try
			{
				containerAppManager = new ContainerAppManager(subscription.AzureAPIConnection, subscription.SubscriptionId);

				foreach (var resourceGroup in subscription.ResourceGroups.Where((rg) => rg.Enabled))
				{
					try
					{
						// The enabled exclude filters are gathered inside the factory, so they are
						// evaluated only on a cache miss.
						var list = _cache.GetOrAdd(subscription.SubscriptionId + "_" + resourceGroup.Name + "_ContainerApps",
							() => containerAppManager.GetContainerApps(resourceGroup.Name, subscription.ContainerApps.ExcludeFilters.Where(f => f.Enabled).Select(x => x.Filter).ToList()), DateTimeOffset.Now.AddMinutes(3));

						if (list != null && list.Count > 0)
							containerApps.AddRange(list);
					}
					catch (Exception ex)
					{
						LogError(
							$"Failed to get Container App Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}, ResourceGroup:{resourceGroup.Name}).", ex);
					}
				}
			}
			catch (ApiResponseException ex)
			{
				LogError(
					$"Failed to get Container App Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}). ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
			}
			catch (Exception ex)
			{
				LogError(
					$"Failed to get Container App Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
			}

			return containerApps;
		}

		/// <summary>
		/// Adds the container app environments to a global list.
		/// </summary>
		/// <param name="subscription">The subscription.</param>
		/// <returns>List&lt;Libraries.Azure.Models.ContainerApps.Environment&gt;.</returns>
		private List<Libraries.Azure.Models.ContainerApps.Environment> AddContainerAppEnvironmentsToGlobalCollection(SubscriptionSettings subscription)
		{
			// Reads container app environments per enabled resource group; each group's list is
			// cached for 15 minutes, longer than the container apps themselves.
			List<Libraries.Azure.Models.ContainerApps.Environment> environments = new List<Libraries.Azure.Models.ContainerApps.Environment>();

			try
			{
				EnvironmentManager containerAppManager = new EnvironmentManager(subscription.AzureAPIConnection, subscription.SubscriptionId);

				foreach (var resourceGroup in subscription.ResourceGroups.Where((rg) => rg.Enabled))
				{
					try
					{
						var list = _cache.GetOrAdd(subscription.SubscriptionId + "_" + resourceGroup.Name + "_ContainerAppEnvironments",
							() => containerAppManager.GetEnvironments(resourceGroup.Name), DateTimeOffset.Now.AddMinutes(15));

						if (list != null && list.Count > 0)
							environments.AddRange(list);
					}
					catch (Exception ex)
					{
						LogError(
							$"Failed to get Container App Environment Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}, Resource Group:{resourceGroup.Name}).", ex);
					}
				}
			}
			catch (ApiResponseException ex)
			{
				LogError(
					$"Failed to get Container App Environment Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}). ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
			}
			catch (Exception ex)
			{
				LogError(
					$"Failed to get Container App Environment Resources for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
			}

			return environments;
		}

		/// <summary>
		/// Adds the certificates to global collection.
		/// </summary>
		/// <param name="certificates">The certificates.</param>
		/// <param name="subscription">The subscription.</param>
		private void AddCertificatesToGlobalCollection(List<Certificate> certificates, SubscriptionSettings subscription)
		{
			// Reads all certificates of a subscription once, caching the list for three minutes
			// under a subscription key, and appends them to the shared list.
			CertificateManager certificateManager;

			try
			{
				certificateManager = new CertificateManager(subscription.AzureAPIConnection, subscription.SubscriptionId);
				var key = $"{subscription.SubscriptionId}_Certificates";
				var certificatesForSubscription = _cache.GetOrAdd(key,
					() => GetCertificates(certificateManager, subscription.SubscriptionId),
					DateTimeOffset.Now.AddMinutes(3));

				// GetCertificates can return null after a failed retry, so the result is checked
				// before appending.
				if (certificatesForSubscription != null && certificatesForSubscription.Count > 0)
					certificates.AddRange(certificatesForSubscription);
			}
			catch (ApiResponseException ex)
			{
				LogError($"Failed to get Certificates for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}). ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
			}
			catch (Exception ex)
			{
				LogError(
					$"Failed to get Certificates for Subscription: {subscription.DisplayName}({subscription.SubscriptionId}).", ex);
			}
		}

		/// <summary>
		/// Gets the certificates.
		/// </summary>
		/// <param name="cm">The cm.</param>
		/// <param name="subscriptionId">The subscriptionId.</param>
		/// <returns>List&lt;Certificate&gt;.</returns>
		private List<Certificate> GetCertificates(CertificateManager cm, string subscriptionId)
		{
			// An ApiResponseException gets one more attempt after 50 milliseconds; if that attempt
			// also fails, null is returned instead of an exception. Any other first failure is
			// logged and rethrown to the caller.
			try
			{
				return cm.GetCertificates();
			}
			catch (ApiResponseException)
			{
				try
				{
					Thread.Sleep(50);

					return cm.GetCertificates();
				}
				catch
				{
					LogError(
						$"Returning null after retrying the fetch operation for Certificates, Subscription: '{subscriptionId}'.");
					return null;
				}
			}
			catch (Exception ex)
			{
				LogError(
					$"An unhandled exception occurred fetching information about Certificates from subscriptionSettings: '{subscriptionId}'.", ex);
				throw;
			}
		}

		/// <summary>
		/// Gets all web jobs asynchronous.
		/// </summary>
		/// <param name="wsm">The wsm.</param>
		/// <param name="webSiteName">Name of the web site.</param>
		/// <param name="subscription">The subscription.</param>
		/// <param name="resourceGroup">The resource group.</param>
		/// <returns>Task&lt;List&lt;WebJob&gt;&gt;.</returns>
		private Task<List<WebJob>> GetAllWebJobs(WebSitesManager wsm, string webSiteName, SubscriptionSettings subscription, ResourceGroupSettings resourceGroup)
		{
			// Runs on the thread pool so Run can fetch many sites in parallel. The site itself is
			// read first and cached for five minutes; web jobs are only requested when the site is
			// not in QuotaExceeded.
			return Task.Run(() =>
			{
				var errorMessage = $"There is a problem to fetch the Web Jobs from Web Site: '{webSiteName}' in Subscription: '{subscription.SubscriptionId}', Resource Group: '{resourceGroup.Name}'";
				var result = new List<WebJob>();
				try
				{
					// Check if the web site has exceeded its quota, if not continue
					var status = _cache.GetOrAdd(
						subscription.SubscriptionId + "_" + resourceGroup.Name + "_WebSite_" + webSiteName,
						() =>
						{
							return _policy.Execute(() =>
							{
								return wsm.Get(webSiteName);
							});
						}, DateTimeOffset.Now.AddMinutes(5));

					// A site in QuotaExceeded throws, which faults this task. Run then flags the
					// fault, and this site's web jobs are skipped until the state changes.
					if (status.Properties.State != "QuotaExceeded")
					{
						// Web jobs of the site are cached for five minutes under the site key with
						// a "_WebJobs" suffix.
						result = _cache.GetOrAdd(
							subscription.SubscriptionId + "_" + resourceGroup.Name + "_WebSite_" + webSiteName + "_WebJobs",
							() => _policy.Execute(() =>
							{
								return wsm.GetAllWebJobs(webSiteName);
							}), DateTimeOffset.Now.AddMinutes(5));
					}
					else
						throw new Exception($"The WebSite '{webSiteName}' is in the stopped state, cannot ask for Web Jobs at this time. The operation will be retried at a later point in time.");
				}
				catch (ApiResponseException ex)
				{
					// Both handlers log with the site context and rethrow, so the task faults and
					// Run can count the failure.
					_log.Error(errorMessage, ex);
					throw;
				}
				catch (Exception ex)
				{
					_log.Error(errorMessage, ex);
					throw;
				}

				return result;
			});
		}


		/// <summary>
		/// Gets the continuous web jobs.
		/// </summary>
		/// <param name="wsm">The wsm.</param>
		/// <param name="webSiteName">Name of the web site.</param>
		/// <returns>Task&lt;List&lt;WebJob&gt;&gt;.</returns>
		private Task<List<WebJob>> GetContinuousWebJobs(WebSitesManager wsm, string webSiteName)
		{
			// Any exception gets one immediate second attempt; if that also fails, the task faults
			// and Run flags the subscription as having web job errors.
			return Task.Run(() =>
			{
				try
				{
					return wsm.GetContinuousWebJobs(webSiteName);
				}
				catch (Exception)
				{
					return wsm.GetContinuousWebJobs(webSiteName);
				}
			});
		}

		/// <summary>
		/// Gets the Triggered web jobs.
		/// </summary>
		/// <param name="wsm">The wsm.</param>
		/// <param name="webSiteName">Name of the web site.</param>
		/// <returns>Task&lt;List&lt;WebJob&gt;&gt;.</returns>
		private Task<List<WebJob>> GetTriggeredWebJobs(WebSitesManager wsm, string webSiteName)
		{
			// Same single immediate retry as for continuous web jobs.
			return Task.Run(() =>
			{
				try
				{
					return wsm.GetTriggeredWebJobs(webSiteName);
				}
				catch (Exception)
				{
					return wsm.GetTriggeredWebJobs(webSiteName);
				}
			});
		}

		/// <summary>
		/// Gets all functions as a task.
		/// </summary>
		/// <param name="wsm">The wsm.</param>
		/// <param name="subscriptionSettings">The subscription settings.</param>
		/// <param name="resourceGroupName">Name of the resource group.</param>
		/// <param name="webSiteName">Name of the web site.</param>
		/// <returns>Task&lt;List&lt;Function&gt;&gt;.</returns>
		private Task<List<Function>> GetAllFunctionsAsTask(WebSitesManager wsm, SubscriptionSettings subscriptionSettings, string resourceGroupName, string webSiteName)
		{
			// The enabled exclude filters are computed on the calling thread before the task
			// starts.
			var excludeFilter = subscriptionSettings.Functions.ExcludeFilters.Where(t => t.Enabled).Select(x => x.Filter).ToList();

			// The task never faults on a fetch error: errors are logged and an empty list is
			// returned.
			return Task.Run(() =>
			{
				var result = new List<Function>();

				var key = $"{subscriptionSettings.SubscriptionId}_ResourceGroup_{resourceGroupName}_WebSite_{webSiteName}_Functions";

				try
				{
					result = _cache.GetOrAdd(key,
						() => _policy.Execute(() =>
						{
							return wsm.GetFunctions(webSiteName, excludeFilter);
						}), DateTimeOffset.Now.AddMinutes(5));
				}
				catch (ApiResponseException ex)
				{
					// The key is removed on failure so the next run fetches again instead of
					// reusing a broken entry.
					_cache.Remove(key);

					LogError(
						$"GetAllFunctionsAsTask: There is an Azure related problem to get functions for Web Site: '{webSiteName}' in Subscription: '{subscriptionSettings.SubscriptionId}', Resource Group: '{resourceGroupName}'. ApiResponseBody: {ex.Response.Body}", ex.Response.Exception);
				}
				catch (Exception e)
				{
					_cache.Remove(key);

					LogError(
						$"GetAllFunctionsAsTask: There is a problem to get functions for Web Site: '{webSiteName}' in Subscription: '{subscriptionSettings.SubscriptionId}', Resource Group: '{resourceGroupName}'.", e);
				}

				return result;
			});
		}

		/// <summary>
		/// Gets all event subscriptions asynchronous.
		/// </summary>
		/// <param name="azureConnectionManager">The azureConnectionManager.</param>
		/// <param name="subscriptionId">The subscription identifier.</param>
		/// <param name="topic">The topic.</param>
		/// <returns>Task&lt;List&lt;EventSubscription&gt;&gt;.</returns>
		private Task<List<EventSubscription>> GetAllEventSubscriptionsAsTask(IAzureApiConnection azureConnectionManager, string subscriptionId, EventGridTopic topic)
		{
			// The manager is scoped to the topic's own resource group, not to the group being
			// iterated.
			EventGridManager egm = new EventGridManager(azureConnectionManager, subscriptionId, topic.ResourceGroupName);

			return Task.Run(() =>
			{
				// Event subscriptions are cached per subscription and topic name for five minutes;
				// a fetch error faults the task after the retries.
				return _cache.GetOrAdd(subscriptionId + "_EventSubscription_" + topic.Name, () => _policy.Execute(() =>
				{
					return egm.GetEventSubscriptions(topic.Name);
				})
				, DateTimeOffset.Now.AddMinutes(5));
			});
		}

		/// <summary>
		/// Gets all event grid topics for resource group as a task.
		/// </summary>
		/// <param name="azureConnectionManager">The azureConnectionManager.</param>
		/// <param name="subscriptionId">The subscription identifier.</param>
		/// <param name="resourceGroupName">Name of the resource group.</param>
		/// <param name="excludeFilter">The exclude filter.</param>
		/// <returns>Task&lt;List&lt;EventGridTopic&gt;&gt;.</returns>
		private Task<List<EventGridTopic>> GetAllEventGridTopicsForResourceGroupAsTask(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroupName, List<ExcludeFilter> excludeFilter)
		{
			// One manager per resource group; only the enabled exclude filters are passed on to
			// the topic listing.
			EventGridManager egm = new EventGridManager(azureConnectionManager, subscriptionId, resourceGroupName);
			var excludeFilters = excludeFilter.Where(e => e.Enabled).Select(x => x.Filter).ToList();

			return Task.Run(() =>
			{
				// Topics are cached per subscription and resource group for five minutes.
				return _cache.GetOrAdd(subscriptionId + "_" + resourceGroupName + "_EventGridTopics", () => _policy.Execute(() =>
				{
					return egm.GetTopics(excludeFilters);
				})
				, DateTimeOffset.Now.AddMinutes(5));
			});
		}

		/// <summary>
		/// Gets all event HUBS for resource group as a task.
		/// </summary>
		/// <param name="subscriptionId">The subscription settings.</param>
		/// <param name="azureConnectionManager">The azureConnectionManager.</param>
		/// <param name="resourceGroupName">Name of the resource group.</param>
		/// <param name="excludeFilter">List&lt;ExcludeFilter&gt;.</param>
		/// <returns>Task&lt;List&lt;EventHub&gt;&gt;.</returns>
		/// <exception cref="System.ArgumentNullException">azureConnectionManager</exception>
		private Task<List<Libraries.Azure.Models.EventHubs.EventHub>> GetAllEventHubsForResourceGroupAsTask(IAzureApiConnection azureConnectionManager, string subscriptionId, string resourceGroupName, List<ExcludeFilter> excludeFilter)
		{
			// Thrown on the calling thread, before any task is created.
			if (azureConnectionManager == null)
				throw new ArgumentNullException(nameof(azureConnectionManager));

			var ehm = new EventHubManager(azureConnectionManager, subscriptionId, resourceGroupName);
			var excludeFilters = excludeFilter.Where(e => e.Enabled).Select(x => x.Filter).ToList();

			return Task.Run(() =>
			{
				var collection = new List<Libraries.Azure.Models.EventHubs.EventHub>();

				// Event Hub namespaces of the group are cached for five minutes, and each
				// namespace's hubs are cached under a key that adds the namespace name.
				foreach (var @namespace in _cache.GetOrAdd(subscriptionId + "_" + resourceGroupName + "_EventHubNamespaces", () => _policy.Execute(() =>
				{
					return ehm.GetEventHubNamespaces();
				}), DateTimeOffset.Now.AddMinutes(5)))
				{
					var result = _cache.GetOrAdd(subscriptionId + "_" + resourceGroupName + "_" + @namespace.Name + "_EventHubs", () => _policy.Execute(() =>
						{
							return ehm.GetEventHubs(@namespace.Name);
						}), DateTimeOffset.Now.AddMinutes(5));

					// Hubs of every namespace in the group are merged into one list for the
					// caller.
					collection.AddRange(result);
				}

				return collection;
			});
		}

		/// <summary>
		/// Gets all resource groups.
		/// </summary>
		/// <param name="sm">The subscription manager.</param>
		/// <param name="subscriptionId">The subscription identifier.</param>
		/// <returns>List&lt;ResourceGroup&gt;.</returns>
		private List<ResourceGroup> GetAllResourceGroups(SubscriptionsManager sm, string subscriptionId)
		{
			// Returns the subscription's resource groups, cached for three minutes. An
			// ApiResponseException clears the key and tries once more after 50 milliseconds; any
			// later or other failure is logged and an empty list is returned, so the caller never
			// sees an exception from here.
			try
			{
				return _cache.GetOrAdd("ResourceGroups_" + subscriptionId, () => sm.GetResourceGroups(subscriptionId), DateTimeOffset.Now.AddMinutes(3));
			}
			catch (ApiResponseException)
			{
				try
				{
					// Removing the key first ensures the retry calls Azure again instead of
					// returning a cached entry.
					_cache.Remove("ResourceGroups_" + subscriptionId);
					Thread.Sleep(50);

					return _cache.GetOrAdd("ResourceGroups_" + subscriptionId, () => sm.GetResourceGroups(subscriptionId), DateTimeOffset.Now.AddMinutes(3));
				}
				catch (Exception e)
				{
					LogError("An unhandled exception occurred fetching information about Resource groups the 2nd time.", e);
				}
			}
			catch (Exception ex)
			{
				LogError("An unhandled exception occurred fetching information about Resource groups.", ex);
			}

			// Reached only after a logged failure; an empty list makes Run skip this
			// subscription's resource groups.
			return new List<ResourceGroup>();
		}
	}
}
