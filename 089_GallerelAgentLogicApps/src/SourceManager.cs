/*
 * Holds the latest saved logic-app data and turns it into a Source of categories, applications and
 * resources for reporting. The monitor work item calls UpdateLogicApps, which raises Updating
 * while storage is saved. GetSource and GetLogicApp poll every 100 ms until Updating is false
 * before reading storage. Each subscription becomes an application with an Azure Subscription
 * resource, and each logic app under it becomes its own application with a LogicApp resource and a
 * LogicAppRuns resource.
 */
using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Agent.LogicApps.DAL;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Storage.Runs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.Agent.LogicApps
{
	public class IncomingResource
	{
		public string resourceName { get; set; }

		public string categoryName { get; set; }

		public string applicationName { get; set; }
	}

	public class SourceManager : Log4NetLogger
	{
		#region Public Properties


		private ExtendedServiceSettings _settings;

		/// <summary>
		/// Written only by UpdateLogicApps and read by GetSource and GetLogicApp.
		/// </summary>
		private StorageRuns _storage = new StorageRuns();

		/// <summary>
		/// True while storage is being rewritten; both readers spin on it.
		/// </summary>
		public bool Updating { get; set; }

		#endregion

		#region Constructors

		public SourceManager(ref IServiceSettings settings)
			: base(ref settings, "SourceManager")
		{
			// Throws InvalidCastException if the settings object is not an
			// ExtendedServiceSettings.
			this._settings = (ExtendedServiceSettings)settings;

			// Starting as true makes readers wait until the first UpdateLogicApps has saved data;
			// if no update ever runs they keep waiting.
			Updating = true;
		}


		#endregion

		#region Public Methods

		internal Source GetSource()
		{
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Start();

			// Polls every 100 ms with no timeout.
			while (Updating)
			{
				if (!Updating) break;

				System.Threading.Thread.Sleep((int)100);
			}

			//ms
			double ellapsedTime = stopWatch.Elapsed.TotalMilliseconds;

			// Publishes the LogicApp, LogicAppRuns and AzureSubscription categories, ids 1, 2 and
			// 4.
			Source source = new Source()
			{
				Categories = new List<Category>()
				{
					new Category(){CategoryId=Models.LogicAppCategories.LogicApp, Description="", Name="Logic App"},
					new Category(){CategoryId=Models.LogicAppCategories.LogicAppRuns, Description="", Name="Logic App - Runs"},
					new Category(){CategoryId=Models.LogicAppCategories.AzureSubscription, Description="", Name="Azure Subscription"}
				},
				Applications = new List<Application>(),
				Resources = new List<Resource>()
			};

			#region Build Source

			// One counter numbers subscription and logic-app applications in creation order: a
			// subscription with two logic apps gets 1, its apps 2 and 3, and the next subscription
			// 4.
			int applicationId = 0;
			Application application;

			ResourceStatusCode status;
			string logText;

			foreach (SubscriptionStorage subscription in _storage.GetRunsSubscriptions())
			{
				string subscriptionName = subscription.Name;

				// A subscription whose name is not known (its fetch failed) is reported under its id.
				if (string.IsNullOrWhiteSpace(subscriptionName))
					subscriptionName = $"{subscription.SubscriptionId}";

				// Find application

				application = source.Applications.FirstOrDefault(a => a.Name == subscriptionName);

				// Matching is by name, so two subscriptions with the same name share one
				// application, yet each still adds its own subscription resource.
				if (application == null)
				{
					application = new Application()
					{
						ApplicationId = ++applicationId,
						Name = subscriptionName,
						Description = ""
					};

					source.Applications.Add(
					application
					);
				}

				#region Add Azure Subscription resource

				//	Category Id=AzureSubscription resource

				source.Resources.Add(
						new Resource()
						{
							CategoryId = Models.LogicAppCategories.AzureSubscription,
							ApplicationId = application.ApplicationId,
							Description = "",

							LogText = subscription.LogText,
							Name = subscriptionName,
							StatusCode = subscription.LogText == null ? ResourceStatusCode.OK : ResourceStatusCode.Unavailable,
						}
				);

				#endregion

				// The subscription resource is OK when LogText is null and Unavailable when any
				// log text is present.
				foreach (ResourceGroupStorage resourceGroup in subscription.ResourceGroups)
				{
					foreach (LogicAppStorage la in resourceGroup.LogicApps)
					{
						#region Add application

						// Logic-app applications are never looked up, only added, each named
						// subscription/resourceGroup/logicApp, for example "Prod/rg1/orders".
						applicationId++;
						source.Applications.Add(new Application()
						{
							Name = String.Format("{0}/{1}/{2}", subscription.Name, resourceGroup.Name, la.Name),
							Description = "",
							ApplicationId = applicationId,
						});

						#endregion

						#region Add logic app resource

						//Category Id=LogicApp resource

						status = GetApplicationStatus(la, out logText);

						// Status and text come from GetApplicationStatus: OK with empty text when
						// enabled, FatalError otherwise.
						source.Resources.Add(
								new Resource()
								{
									CategoryId = Models.LogicAppCategories.LogicApp,
									ApplicationId = applicationId,
									Description = "",

									LogText = logText,
									Name = la.Name,
									StatusCode = status,
								}
						);

						#endregion

						#region Add Custom Runs resource

						//Category Id=LogicAppRuns resource


						if (la.Runs == null)
						{
							// Null runs mean the monitor could not fetch them, so the runs
							// resource is a warning rather than a failure.
							source.Resources.Add(
								new Resource()
								{
									CategoryId = Models.LogicAppCategories.LogicAppRuns,
									ApplicationId = applicationId,
									Description = String.Format("The status of the latest runs of the logic app '{0}'.", la.Name),

									LogText = string.Format("Logic app does not yet have a run."),
									Name = String.Format("{0}", la.Name),
									StatusCode = ResourceStatusCode.OperationalWarning
								}
								);
						}
						else
						{
							Resource resource = new Resource()
							{
								CategoryId = Models.LogicAppCategories.LogicAppRuns,
								ApplicationId = applicationId,
								Description = String.Format("The latest evaluated runs of logic app '{0}'.", la.Name),
								Name = la.Name
							};

							// The count alone decides the status: one or more stored runs gives
							// FatalError, zero gives OK with empty text.
							if (la.Runs.Count > 0)
							{
								base.LogDebug(String.Format("'{0}': {1} runs", la.Name, la.Runs.Count));
								resource.StatusCode = ResourceStatusCode.FatalError;
								resource.LogText = string.Format("One or more runs have failed.");
							}
							else
							{
								base.LogDebug(String.Format("'{0}': No runs", la.Name));
								resource.StatusCode = ResourceStatusCode.OK;
								resource.LogText = string.Empty;
							}

							source.Resources.Add(resource);
						}

						#endregion
					}
				}
			}

			// The total time shown includes the wait measured earlier.
			if (ellapsedTime > 0)
				base.LogDebug(String.Format("Time used to deliver source {0} ms after waiting for data update in {1} ms", stopWatch.Elapsed.TotalMilliseconds, ellapsedTime));
			else
				base.LogDebug(String.Format("Time used to deliver source {0} ms", stopWatch.Elapsed.TotalMilliseconds, ellapsedTime));

			return source;

			#endregion
		}

		/// <summary>
		/// Used to determine any status code for the logic app when displaying status in list/grid.
		/// </summary>
		private static ResourceStatusCode GetApplicationStatus(LogicAppStorage logicApp, out string logText)
		{
			// Defaults to OK with empty text; only a state that Strings.Compare does not match to
			// "Enabled" changes either.
			ResourceStatusCode status = ResourceStatusCode.OK;
			logText = string.Empty;

			if (!Strings.Compare(logicApp.State, "Enabled", true))
			{
				status = ResourceStatusCode.FatalError;

				// This switch is case-sensitive: exactly "Disabled" or "Suspended" is reported as
				// the bare state, while any other value, such as "Stopped", becomes "Logic app
				// state is Stopped".
				switch (logicApp.State)
				{
					case "Disabled":
					case "Suspended":
						logText = logicApp.State;
						break;

					default:
						logText = string.Format("Logic app state is {0}", logicApp.State);
						break;
				}
			}

			return status;
		}


		internal LogicApp GetLogicApp(string subscriptionName, string resourceGroupName, string logicAppName)
		{
			// Waits the same way as GetSource so the lookup does not read storage during a save.
			while (Updating)
			{
				if (!Updating) break;

				System.Threading.Thread.Sleep((int)100);
			}

			return _storage.GetRunsLogicApp(subscriptionName, resourceGroupName, logicAppName);
		}


		internal void UpdateLogicApps(List<LogicApp> logicApps, List<SubscriptionFetchError> fetchErrors)
		{
			// Raising the flag before the save and clearing it after makes the polling loops in
			// GetSource and GetLogicApp wait out the save.
			Updating = true;

			this._storage.SaveRuns(logicApps, fetchErrors);

			Updating = false;
		}

		#endregion
	}
}
