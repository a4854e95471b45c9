/*
 * Serves three subscription actions for an Azure Logic Apps monitoring agent, each returning an
 * ApiCollectionDto and an HTTP status. Details and Statistics find a configured subscription by
 * application name, confirm it with the Azure API and then the database, and build a view model.
 * Details merges Azure's resource groups with the configured ones, while Statistics rolls per-run
 * database rows up into per-workflow figures within each resource group. Save rewrites the
 * monitoring flags of the configured resource groups and writes the settings file. Each action
 * catches any exception, logs it and answers with a 500 response.
 */
using Gallerel.Libraries.Common.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions
{
	/// <summary>
	/// Carries no state of its own; settings, the Azure API service, the data-access objects and
	/// the logger are reached through the members ActionStrategyBase exposes.
	/// </summary>
	public class SubscriptionsActions : ActionStrategyBase
	{
		/// <summary>
		/// Hands every dependency straight to the base constructor, so this type depends on the
		/// base to store them in fields such as _settings and _azureApiService.
		/// </summary>
		public SubscriptionsActions(IOptionsSnapshot<SettingsModel> settings,
			IViewRenderService viewRenderService,
			AzureApiService azureApiService,
			ISubscriptionsDataAccess subscriptionsDataAccess,
			IResourceGroupsDataAccess resourceGroupsDataAccess,
			IWorkflowsDataAccess workflowsDataAccess,
			IWorkflowRunsDataAccess workflowRunsDataAccess,
			IWebHostEnvironment webHostEnvironment,
			ISettingsProtectionService<SettingsModel> settingsProtectionService,
			ILogger<SubscriptionsActions> logger) : base(settings, viewRenderService, azureApiService, subscriptionsDataAccess, resourceGroupsDataAccess, workflowsDataAccess, workflowRunsDataAccess, webHostEnvironment, settingsProtectionService, logger)
		{
		}

		/// <summary>
		/// resourceName and categoryName are not used to find data here; resourceName only appears
		/// in the log and error text.
		/// </summary>
		public async override Task<(ApiCollectionDto, HttpStatusCode)> Details(string resourceName, string categoryName, string applicationName, Uri uri)
		{
			try
			{
				// Lookup order matters: the settings entry supplies the identifiers used for both
				// the Azure call and the database key.
				var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name.Compare(applicationName, true));

				if (subscriptionSettings is null)
				{
					return Response_NotFound("404", "Not Found", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				// A null result from Azure ends the request with 404 before any resource groups
				// are requested.
				var azureSubscription = await _azureApiService.GetSubscriptionFromAzure(subscriptionSettings);

				if (azureSubscription is null)
				{
					return Response_NotFound("404", "Not Found", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				// The list of resource groups that Azure reports for the subscription is later
				// compared against the configured groups to spot missing ones on either side.
				var azureResourceGroups = await _azureApiService.GetResourceGroupsFromAzure(subscriptionSettings);

				// As in Statistics, a subscription missing from the database is answered as not found.
				var subscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);

				if (subscription is null)
				{
					return Response_NotFound("404", "Not Found (DB-SUB)", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				var resourceGroups = await _resourceGroupsDataAccess.SelectBySubscriptionIdAsync(subscription.SubscriptionId);

				// Built only from the Azure data and the settings file, not from the database
				// rows.
				var data = CreateMonitoredResourceGroupsDetails(azureSubscription, subscriptionSettings, azureResourceGroups);

				var wrapper = new ApiCollectionDto
				{
					Collection = new CollectionDto
					{
						Items = new List<ItemDto>
					{
						new ItemDto
						{
							// The item's Data holds a single ResourceGroupViewModel covering the
							// whole subscription.
							Data = data
						}
					},
						Template = ActionStrategyBase.GetTemplate("SubscriptionDetails"),
						Href = uri,
						Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
					}
				};

				return (wrapper, HttpStatusCode.OK);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, $"Failed to list subscription and related resource groups in: '{resourceName}'.");
				// Unlike Statistics, the exception message is appended to the error text returned
				// to the caller.
				return Response_InternalServerError("500", "Exception", $"Failed to list subscription and related resource groups in: '{resourceName}'.\r\n{ex.Message}", uri);
			}
		}

		public override async Task<(ApiCollectionDto, HttpStatusCode)> Statistics(string resourceName, string categoryName, string applicationName, Uri uri)
		{
			try
			{
				// Case-insensitive match on Name, as in Details.
				var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name.Compare(applicationName, true));

				if (subscriptionSettings is null)
				{
					return Response_NotFound("404", "Not Found", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				var azureSubscription = await _azureApiService.GetSubscriptionFromAzure(subscriptionSettings);

				if (azureSubscription is null)
				{
					return Response_NotFound("404", "Not Found (AZURE-SUB)", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				var subscription = await _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId);

				if (subscription is null)
				{
					return Response_NotFound("404", "Not Found (DB-SUB)", @$"The provided information does not match any of the Azure subscriptions specified", uri);
				}

				// Subscription fields are copied from the live Azure object, so names and policies
				// reflect Azure rather than the database.
				var statistics = new SubscriptionStatisticsViewModel();
				statistics.SubscriptionName = azureSubscription.DisplayName;
				statistics.DisplayName = azureSubscription.DisplayName;
				// Builds the portal address from the subscription id, with a trailing slash.
				statistics.LinkToAzurePortal = "https://portal.azure.com/#resource/subscriptions/" + azureSubscription.SubscriptionId + "/";
				statistics.TenantId = azureSubscription.TenantId;
				statistics.SubscriptionId = azureSubscription.SubscriptionId;
				statistics.State = azureSubscription.State;
				statistics.AuthorizationSource = azureSubscription.AuthorizationSource;
				statistics.SubscriptionPolicies = new SubscriptionPoliciesViewModel
				{
					LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
					QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
					SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
				};

				// Each returned row holds aggregates for one workflow, one status code and one
				// resource group; the two GroupBy passes below fold them back into a tree.
				var result = await _subscriptionsDataAccess.SelectStatisticsAsync(subscription.SubscriptionId);

				// GroupBy keeps first-seen order, so the groups are only in name order after the
				// sort further down.
				foreach (var resourceGroup in result.GroupBy(a => a.ResourceGroupName))
				{
					var rgStat = new ResourceGroupsInSubscriptionStatisticsViewModel
					{
						Name = resourceGroup.Key,
						LinkToAzure = "",
					};

					statistics.ResourceGroups.Add(rgStat);

					// Groups by ShortName, so rows with the same short name inside one resource
					// group merge into a single workflow line.
					foreach (var workflow in resourceGroup.GroupBy(a => a.ShortName))
					{
						// Averages the per-row averages weighted by execution count, e.g. rows
						// averaging 100 ms over 1 run and 300 ms over 9 runs give 280 ms. The cast
						// truncates the fraction.
						var totalExecutions = workflow.Sum(w => (double)w.ExecutionCount);
						// When no row has any executions, the fallback is a plain mean of
						// AvgDuration, e.g. two rows at 100 ms and 200 ms give 150 ms. The group
						// is never empty, so Average cannot see an empty sequence.
						var avgDurationMilliseconds = totalExecutions > 0 ? (int)(workflow.Sum(w => (double)w.AvgDuration * (double)w.ExecutionCount) / totalExecutions) : (int)workflow.Select(w => w.AvgDuration).Average(); // Max Avg per Workflow = all executions and run avg values

						var wvm = new WorkflowStatisticsRowViewModel();

						// AzureId is taken from whichever row comes first in the group.
						wvm.AzureId = workflow.First().AzureId;
						wvm.Name = workflow.Key;

						wvm.MaxInvocationCount = workflow.Max(w => w.MaxInvocationCount); // Max Value of Invocations per run
						wvm.TotalInvocationCount = workflow.Sum(w => w.TotalInvocationCount); // Total Invocations all runs
						// Rows are split by run status: StatusCode 7 counts as successful
						// executions, any other code as failed. The counts of all non-7 status
						// rows are summed into FailedExecutionCount.
						wvm.ExecutionCount = workflow.FirstOrDefault(w => w.StatusCode == 7) is null ? 0 : workflow.FirstOrDefault(w => w.StatusCode == 7).ExecutionCount;
						// Only the first status-7 row feeds ExecutionCount, while every other row
						// feeds this sum, so a workflow with rows for codes 7, 3 and 5 shows the
						// code-7 count as executions and the code-3 plus code-5 counts as failed.
						wvm.FailedExecutionCount = workflow.Where(w => w.StatusCode != 7).Sum(w => w.ExecutionCount);

						wvm.MaxDurationMilliseconds = workflow.Max(w => w.MaxDuration);
						wvm.MinDurationMilliseconds = workflow.Min(w => w.MinDuration);
						// The truncated integer average is formatted as text and then passed
						// through TryToReadableString for display.
						wvm.AvgDuration = $"{avgDurationMilliseconds}".TryToReadableString();

						// The formatted string is for display and the raw DateTime beside it is
						// kept for ordering when the oldest and newest runs are flagged below.
						wvm.FirstRun = workflow.Min(w => w.FirstRun).ToFormattedDateTime(_settings.CultureInfo, false);
						wvm.FirstRunDateTime = workflow.Min(w => w.FirstRun);
						wvm.LastRun = workflow.Max(w => w.LastRun).ToFormattedDateTime(_settings.CultureInfo, false);
						wvm.LastRunDateTime = workflow.Max(w => w.LastRun);

						rgStat.Workflows.Add(wvm);
					}

					// The flagging runs only when WorkflowCount is above zero, and each flag goes
					// to at most one workflow per resource group.
					if (rgStat.WorkflowCount > 0)
					{
						// OrderByDescending is stable, so on a tie the workflow added first, in
						// GroupBy order, gets the flag.
						var maxInvocation = rgStat.Workflows.OrderByDescending(x => x.MaxInvocationCount).FirstOrDefault();
						if (maxInvocation is not null) maxInvocation.IsMaxInvocationCount = true;
						var maxTotalInvocation = rgStat.Workflows.OrderByDescending(x => x.TotalInvocationCount).FirstOrDefault();
						if (maxTotalInvocation is not null) maxTotalInvocation.IsMaxTotalInvocationCount = true;
						var highestFailed = rgStat.Workflows.OrderByDescending(x => x.FailedExecutionCount).FirstOrDefault();
						if (highestFailed is not null) highestFailed.IsHighestFailedExecutionCount = true;
						var oldestFirstRun = rgStat.Workflows.OrderBy(x => x.FirstRunDateTime).FirstOrDefault();
						if (oldestFirstRun is not null) oldestFirstRun.IsOldestFirstRun = true;
						var newestLastRun = rgStat.Workflows.OrderByDescending(x => x.LastRunDateTime).FirstOrDefault();
						if (newestLastRun is not null) newestLastRun.IsNewestLastRun = true;
						// Zero durations are skipped, so if every workflow has
						// MaxDurationMilliseconds of 0 no workflow is flagged as slowest; the
						// fastest check below works the same way.
						var slowest = rgStat.Workflows.Where(x => x.MaxDurationMilliseconds > 0).OrderByDescending(x => x.MaxDurationMilliseconds).FirstOrDefault();
						if (slowest is not null) slowest.IsSlowest = true;
						var fastest = rgStat.Workflows.Where(x => x.MinDurationMilliseconds > 0).OrderBy(x => x.MinDurationMilliseconds).FirstOrDefault();
						if (fastest is not null) fastest.IsFastest = true;
						var highestExecution = rgStat.Workflows.OrderByDescending(x => x.ExecutionCount).FirstOrDefault();
						if (highestExecution is not null) highestExecution.IsHighestExecutionCount = true;

						// The sort happens after flagging, so reordering by name does not move any
						// flag.
						rgStat.Workflows.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
					}
				}

				// Orders resource groups by name with string.CompareTo, which uses the current
				// culture.
				if (statistics.ResourceGroups.Count > 1)
				{
					statistics.ResourceGroups.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
				}

				var wrapper = new ApiCollectionDto
				{
					Collection = new CollectionDto
					{
						Items = new List<ItemDto>
					{
						new ItemDto
						{
							// Data is the whole statistics tree: subscription, then resource
							// groups, then workflows.
							Data = statistics
						}
					},
						Template = ActionStrategyBase.GetTemplate("SubscriptionStatistics"),
						Href = uri,
						Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
					}
				};

				return (wrapper, HttpStatusCode.OK);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, $"There is a problem to present details for the Subscription: '{resourceName}', Application: {applicationName}");
				return Response_InternalServerError("500", "Exception", $"There is a problem to present details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
			}
		}

		/// <summary>
		/// data must be JSON for MonitoredResourceGroups; malformed or null input throws inside the
		/// try and becomes a 500 rather than a 400.
		/// </summary>
		public override async Task<(ApiCollectionDto, HttpStatusCode)> Save(string resourceName, string categoryName, string applicationName, string data, Uri uri)
		{
			try
			{
				// A literal JSON null deserializes to null, and the null-conditional check below
				// turns that into the 400 response.
				var resourcegroups = JsonSerializer.Deserialize<MonitoredResourceGroups>(data);

				// Fails when the object, its list or the list's items are missing, e.g. an empty
				// array gives Count 0 and a 400.
				if (!(resourcegroups?.ResourceGroups?.Count > 0))
				{
					return Response_BadRequest("400", "Bad Configuration", @$"At least one Resource group must be included in the Monitoring", uri);
				}

				// The subscription is found by the SubscriptionId in the payload, not by
				// applicationName; applicationName only appears in the error text.
				var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.SubscriptionId.Compare(resourcegroups.SubscriptionId, true));

				if (subscriptionSettings is null)
				{
					return Response_NotFound("404", "Not found", @$"Failed to match the Subscription from the Application Name: '{applicationName}'", uri);
				}

				// Every configured group is disabled first, so a group left out of the payload
				// ends up disabled rather than removed.
				subscriptionSettings.ResourceGroups.ForEach(s => { s.Enabled = false; });

				foreach (var item in resourcegroups.ResourceGroups)
				{
					// Matched by name against the groups already in the settings; a name with no
					// match becomes a new entry.
					var existingResourceGroup = subscriptionSettings.ResourceGroups.FirstOrDefault(r => r.Name.Compare(item.Name));

					if (existingResourceGroup is null)
					{
						// Resource group does not exists in setting files, create a new one.
						existingResourceGroup = new Models.Settings.ResourceGroup.ResourceGroupSettings
						{
							Name = item.Name
						};

						subscriptionSettings.ResourceGroups.Add(existingResourceGroup);
					}

					// Set for both existing and newly added groups, and it overrides the blanket
					// disable above.
					existingResourceGroup.Enabled = item.IsMonitored;
					existingResourceGroup.EnableLogging = item.IsLogged;
				}

				// Save changes.
				await SaveSettingsFile(_settings);

				// Unlike the other actions, no Template is set; the response only signals success.
				var wrapper = new ApiCollectionDto
				{
					Collection = new CollectionDto
					{
						Items = new List<ItemDto>
						{
							new ItemDto
							{
								// Save writes the changes into the _settings object itself before
								// SaveSettingsFile persists it, so an exception thrown during the
								// write reaches the 500 branch with those changes already applied.
								Data = new ExecutedActionMessage
								{
									StatusOk = true
								}
							}
						},
						Href = uri,
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion }
				};

				return (wrapper, HttpStatusCode.OK);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, $"There is a problem to save details for the Resource Group: '{resourceName}', Application: {applicationName}");
				return Response_InternalServerError("500", "Exception", $"There is a problem to save details for the Resource Group: '{resourceName}', Application: {applicationName}. Please review the diagnostics file for additional information", uri);
			}
		}

		/// <summary>
		/// Produces one entry per resource group that exists in Azure, in the settings, or in both.
		/// For example, with Azure groups A and B and configured groups B and C, A is unconfigured
		/// and unmonitored, B carries its settings, and C is flagged as missing in Azure.
		/// </summary>
		private static ResourceGroupViewModel CreateMonitoredResourceGroupsDetails(Models.Dtos.AzureApi.SubscriptionDTO azureSubscription, Models.Settings.Subscription.SubscriptionSettings subscriptionSettings, List<Models.Dtos.AzureApi.ResourceGroupDTO> azureResourceGroups)
		{
			// Subscription details come from Azure; the settings only contribute per-group flags
			// below.
			var settings = new ResourceGroupViewModel
			{
				SubscriptionName = azureSubscription.DisplayName,
				DisplayName = azureSubscription.DisplayName,
				LinkToAzurePortal = "https://portal.azure.com/#resource/subscriptions/" + azureSubscription.SubscriptionId + "/",
				TenantId = azureSubscription.TenantId,
				SubscriptionId = azureSubscription.SubscriptionId,
				State = azureSubscription.State,
				Sort = Order.DESC,
				AuthorizationSource = azureSubscription.AuthorizationSource,
				SubscriptionPolicies = new SubscriptionPoliciesViewModel
				{
					LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
					QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
					SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
				}
			};

			// Every Azure group starts as unmonitored and not in configuration, and only a
			// matching settings entry changes that.
			foreach (var rgExists in azureResourceGroups)
			{
				var monitoredResourceGroup = new MonitoredResourceGroup
				{
					DisplayName = rgExists.Name,
					IsMonitored = false,
					IsMissingInAzure = false
				};

				// The entry is added before the lookup, so the fields set afterwards still reach
				// the list.
				settings.ResourceGroups.Add(monitoredResourceGroup);

				// Fetch details from setting file
				var rg = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => rgExists.Name.Compare(rg.Name, true));

				if (!(rg is null))
				{
					// Only groups that exist in both Azure and the settings get InConfiguration
					// set here; the loop below covers settings-only groups.
					monitoredResourceGroup.InConfiguration = true;
					monitoredResourceGroup.IsMonitored = rg.Enabled;
					monitoredResourceGroup.Description = rg.Description;
					monitoredResourceGroup.IsLogged = rg.EnableLogging;
					// UseGlobalLogging is the inverse of UseResourceGroupSettings.
					monitoredResourceGroup.UseGlobalLogging = false == rg.UseResourceGroupSettings;
				}
			}

			// Add missing resource groups.
			foreach (var configuredResourceGroup in subscriptionSettings.ResourceGroups)
			{
				//  Find missing Resource groups in Azure
				if (!azureResourceGroups.Any(rg => configuredResourceGroup.Name.Compare(rg.Name, true)))
				{
					// Settings-only groups get every flag from configuration and are marked
					// missing in Azure, so nothing configured drops out of the view.
					settings.ResourceGroups.Add(new MonitoredResourceGroup
					{
						DisplayName = configuredResourceGroup.Name,
						InConfiguration = true,
						IsMonitored = configuredResourceGroup.Enabled,
						IsLogged = configuredResourceGroup.EnableLogging,
						UseGlobalLogging = false == configuredResourceGroup.UseResourceGroupSettings,
						IsMissingInAzure = true,
						Description = configuredResourceGroup.Description,
					});
				}
			}

			// Sorting by DisplayName interleaves Azure and settings-only groups, so missing groups
			// do not stay grouped at the end.
			settings.ResourceGroups.Sort((a, b) => { return a.DisplayName.CompareTo(b.DisplayName); });

			// Sort was set to Order.DESC on the model, while the list itself is in ascending
			// DisplayName order.
			return settings;
		}
	}
}
