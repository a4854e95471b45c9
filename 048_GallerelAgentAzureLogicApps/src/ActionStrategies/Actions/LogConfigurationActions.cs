/*
 * Builds collection responses for the diagnostic settings that route Logic App workflow logs to
 * Event Hubs in one configured Azure subscription, and creates and deletes those settings. Details
 * and DiagnosticsSettings both go through GetAllLogicAppsAsync, which finds the subscription
 * settings entry whose name matches resourceName and collects its Consumption and Standard Logic
 * Apps in parallel from every configured resource group. Details then asks Azure, again in
 * parallel, for each app's diagnostic settings and adds one entry per Event Hub processor
 * configured for the subscription. CreateDiagnosticsSettings turns posted JSON into a request body
 * with fixed log and metric categories, and DeleteDiagnosticsSettings forwards a delete model.
 * Each action returns an ApiCollectionDto with a status code.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core.Services;

using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.Json;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions;

/// <summary>
/// Handles the configuration actions for Diagnostic settings for a Logic App instance. Strategy.
/// </summary>
public class LogConfigurationActions : ActionStrategyBase
{
	/// <summary>
	/// Reports whether each configured Event Hub processor is valid, looked up by its processor key
	/// when Details builds the Configurations list.
	/// </summary>
	readonly SourceHolder _sourceHolder;

	/// <summary>
	/// Hands every dependency except the source holder to the base strategy, which exposes them as
	/// the _settings, _azureApiService and _logger members used below.
	/// </summary>
	public LogConfigurationActions(
		IOptionsSnapshot<SettingsModel> settings,
		IViewRenderService viewRenderService,
		AzureApiService azureApiService,
		ISubscriptionsDataAccess subscriptionsDataAccess,
		IResourceGroupsDataAccess resourceGroupsDataAccess,
		IWorkflowsDataAccess workflowsDataAccess,
		IWorkflowRunsDataAccess workflowRunsDataAccess,
		IWebHostEnvironment webHostEnvironment,
		ISettingsProtectionService<SettingsModel> settingsProtectionService,
		ILogger<LogConfigurationActions> logger,
		SourceHolder sourceHolder)
		: base(settings, viewRenderService, azureApiService, subscriptionsDataAccess, resourceGroupsDataAccess,
			workflowsDataAccess, workflowRunsDataAccess, webHostEnvironment, settingsProtectionService, logger)
	{
		_sourceHolder = sourceHolder;
	}

	/// <summary>
	/// Returns the subscription summary, every diagnostic setting found on its Logic Apps, and the
	/// status of its Event Hub processors. If no subscription matches, or any other step throws
	/// outside the per-app loop, the result is a 500 response.
	/// </summary>
	public override async Task<(ApiCollectionDto, HttpStatusCode)> Details(string resourceName, string categoryName,
		string applicationName, Uri uri)
	{
		try
		{
			var (consumptionLogicApps, standardLogicApps, azureSubscription) =
				await GetAllLogicAppsAsync(resourceName);

			var logicAppList = consumptionLogicApps
				.Concat(standardLogicApps).ToList();

			var viewModels = new ConcurrentBag<DiagnosticSettingsViewModel>();

			// Runs one Azure query per Logic App at the same time and adds the results to a
			// ConcurrentBag. A failing app is logged and skipped, so the other apps' settings are
			// still returned.
			await Parallel.ForEachAsync(logicAppList, async (logicAppLightViewModel, token) =>
			{
				try
				{
					var resourceGroupDto = await _azureApiService.GetDiagnosticSettingsByResourceIdFromAzure(
						azureSubscription,
						logicAppLightViewModel.AzureResourceId,
						token);

					foreach (var diagnosticSettingsResourceDto in resourceGroupDto)
					{
						// Each diagnostic setting on an app becomes its own row. An app with two
						// settings gives two rows, and an app with none gives no rows.
						var details = new DiagnosticSettingsViewModel
						{
							Id = diagnosticSettingsResourceDto.Id,
							ResourceId = logicAppLightViewModel.AzureResourceId,
							DiagnosticsName = diagnosticSettingsResourceDto.Name,
							EventHubAuthorizationRuleId = diagnosticSettingsResourceDto.Properties.EventHubAuthorizationRuleId,
							EventHubName = diagnosticSettingsResourceDto.Properties.EventHubName,
							Location = diagnosticSettingsResourceDto.Location,
							LogicAppName = logicAppLightViewModel.Name,
							LinkToAzurePortal =
								$"https://portal.azure.com/#resource/subscriptions/{diagnosticSettingsResourceDto.Id}/"
						};

						viewModels.Add(details);
					}
				}
				catch (Exception ex)
				{
					_logger.LogError(ex,
						"Encountered error while Creating Diagnostics settings view model for {resourceName}",
						resourceName);
				}
			});

			// Produces one entry per EventHubs element of the subscription. If the list is empty,
			// Configurations is empty.
			var configurations = new List<DiagnosticsConfiguration>();

			// Status of Eventhubs for Azure Subscription Log
			foreach (var eventhubsSetting in azureSubscription.EventHubs)
			{
				var config = new DiagnosticsConfiguration
				{
					Enabled = eventhubsSetting.Enabled,
					IsValid = _sourceHolder.GetEventhubStatus(eventhubsSetting.GetProcessorKey()),
					EventHubName = eventhubsSetting.EventHubName,
					StorageContainerName = eventhubsSetting.StorageContainerName,
					WebProxy = eventhubsSetting.WebProxy
				};

				configurations.Add(config);
			}

			// Return Details
			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto>
					{
						new()
						{
							Data = new
							{
								Subscription = azureSubscription.Name,
								AzureLogAnalyticsEnabled = azureSubscription.Log.Enabled ? "Yes" : "No",
								LogAgentId = azureSubscription.Log.LogAgentId,
								ResourceGroup = resourceName,
								AzurePortalLink = azureSubscription.GetAzureId,
								AzureResourceLink = $"https://portal.azure.com/#resource/subscriptions/{azureSubscription.GetAzureId}/",
								DiagnosticsSettings = viewModels.OrderBy(log => log.DiagnosticsName).ThenBy(log => log.LogicAppName).ToList(),
								Configurations = configurations
							}
						}
					},
					Template = GetTemplate("LogConfigurationDetails"),
					Href = uri,
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location)
						.FileVersion
				}
			};

			return (apiCollectionDto, HttpStatusCode.OK);
		}
		catch (Exception)
		{
			return Response_InternalServerError("500", "Global Action Error",
				$"Encountered error while executing Details Action on Diagnostics settings for: {resourceName}", uri, null);
		}
	}

	/// <summary>
	/// Returns the subscription name and the two Logic App lists for the settings form. Unlike
	/// Details, an error here, such as no matching subscription, is logged and rethrown instead of
	/// being turned into a 500 response.
	/// </summary>
	public override async Task<(ApiCollectionDto, HttpStatusCode)> DiagnosticsSettings(string resourceName,
		string categoryName, string applicationName, Uri uri)
	{
		try
		{
			var (consumptionLogicApps, standardLogicApps, azureSubscription) =
				await GetAllLogicAppsAsync(resourceName);

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto>
					{
						new()
						{
							Data = new
							{
								Subscription = azureSubscription.Name,
								ConsumptionLogicApps = consumptionLogicApps,
								StandardLogicApps = standardLogicApps,
							}
						}
					},
					Template = GetTemplate("LogConfigurationDiagnosticsSettings"),
					Href = uri,
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location)
						.FileVersion
				}
			};

			return (apiCollectionDto, HttpStatusCode.OK);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex,
				"Encountered error while executing DiagnosticsSettings Action on Diagnostics settings for: {resourceName}",
				resourceName);
			throw;
		}
	}

	/// <summary>
	/// Creates a diagnostic setting from the JSON in data and returns the Azure response serialized
	/// as a JSON string.
	/// </summary>
	public override async Task<(ApiCollectionDto, HttpStatusCode)> CreateDiagnosticsSettings(string resourceName,
		string categoryName, string applicationName, string data, Uri uri)
	{
		// The three route values are passed by reference, so the subscription lookup below uses
		// whatever StandardUrlEncoded leaves in resourceName.
		StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

		try
		{
			// Subscriptions are matched by name against resourceName with the third Compare
			// argument set to true. The first match wins, and no match gives a 404 before any
			// Azure call is made.
			var azureSubscription = _settings.Subscriptions.FirstOrDefault(s =>
				Gallerel.Libraries.Common.Generic.Strings.Compare(s.Name, resourceName, true));

			if (azureSubscription == null)
			{
				return Response_NotFound(
					"404",
					"Not Found (SUB)",
					$"Could not find a subscription that matches the provided resource name: {resourceName}",
					uri,
					null);
			}

			// Bad or null-producing JSON throws here. The catch below logs it and returns a
			// generic 500 that points to the diagnostics file.
			var diagnosticsSettingsEditModel = CreateDiagnosticsSettingsEditModel(data);
			var diagnosticSettingsResourceDto =
				await _azureApiService.CreateDiagnosticSettings(azureSubscription, diagnosticsSettingsEditModel);

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto>
					{
						new()
						{
							Data = new
							{
								Result = JsonSerializer.Serialize(diagnosticSettingsResourceDto)
							}
						}
					},
					Template = GetTemplate("LogConfigurationDiagnosticsSettings"),
					Href = uri,
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location)
						.FileVersion
				}
			};

			return (apiCollectionDto, HttpStatusCode.OK);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex,
				"Encountered error while executing CreateDiagnosticsSettings Action on Diagnostics settings for: {resourceName}",
				resourceName);

			return Response_InternalServerError("500", "Error",
				"Encountered error while executing CreateDiagnosticsSettings Action on Diagnostics settings. Please review the diagnostics file for additional information",
				uri,
				null);
		}
	}

	/// <summary>
	/// Deletes the diagnostic setting described by the JSON in data. It returns 404 for an unknown
	/// subscription and 500 when deserialization fails or Azure reports failure.
	/// </summary>
	public override async Task<(ApiCollectionDto, HttpStatusCode)> DeleteDiagnosticsSettings(string resourceName,
		string categoryName, string applicationName, string data, Uri uri)
	{
		try
		{
			var azureSubscription = _settings.Subscriptions.FirstOrDefault(s =>
				Gallerel.Libraries.Common.Generic.Strings.Compare(s.Name, resourceName, true));

			if (azureSubscription == null)
			{
				return Response_NotFound(
					"404",
					"Not Found (SUB)",
					$"Could not find a subscription that matches the provided resource name: {resourceName}",
					uri,
					null);
			}

			// Uses System.Text.Json, while the create path uses Newtonsoft. The JSON literal null
			// deserializes to null, and the check below then throws, which ends in the 500 from
			// the catch.
			var details = JsonSerializer.Deserialize<DiagnosticSettingsDeleteModel>(data);

			ArgumentNullException.ThrowIfNull(details, nameof(details));

			var result = await _azureApiService.DeleteDiagnosticSettings(azureSubscription, details);

			// A false result from the API service returns its own 500 message without logging,
			// unlike exceptions, which are logged.
			if (!result)
			{
				return Response_InternalServerError("500", "Error", "Failed to delete Diagnostics Settings.", uri, null);
			}

			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto>
					{
						new()
						{
							// The success message reuses ErrorDto with a "Success" title. No
							// Template is set on this response.
							Data = new ErrorDto
							{
								Title = "Success",
								Message = $"Successfully deleted '{details.Name}' Diagnostics Settings"
							}
						}
					},
					Href = uri,
					Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location)
						.FileVersion
				}
			};

			return (apiCollectionDto, HttpStatusCode.OK);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex,
				"Encountered error while executing DeleteDiagnosticsSettings Action on Diagnostics settings for: {resourceName}",
				resourceName);

			return Response_InternalServerError("500", "Error",
				"Failed to delete Diagnostics Settings. Please review the diagnostics file for additional information",
				uri,
				null);
		}
	}

	/// <summary>
	/// Gets all Logic Apps async.
	/// </summary>
	/// <param name="resourceName">Name of the resource group.</param>
	/// <returns></returns>
	async Task<(ConcurrentBag<LogicAppLightViewModel> consumptionLogicApps,
		ConcurrentBag<LogicAppLightViewModel> standardLogicApps,
		SubscriptionSettings subscriptionSettings)> GetAllLogicAppsAsync(string resourceName)
	{
		var consumptionLogicAppsInResourceGroup = new ConcurrentBag<LogicAppLightViewModel>();
		var standardLogicAppsInResourceGroup = new ConcurrentBag<LogicAppLightViewModel>();

		// Fetch SubscriptionSettings by resourceName, which will match Azure reSourceGroup name
		var subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s =>
			Gallerel.Libraries.Common.Generic.Strings.Compare(s.Name, resourceName, true));

		ArgumentNullException.ThrowIfNull(subscriptionSettings, "Could not find a subscription that matches the provided resource name");

		// Get all Log Apps as Azure recursuce API objects
		await Parallel.ForEachAsync(subscriptionSettings.ResourceGroups, async (resourceGroup, token) =>
		{
			// Consumption and Standard fetches sit in separate try blocks. A failure in one is
			// logged and the other still runs for the same resource group.
			try
			{
				var logicAppsInResourceGroup = await _azureApiService.GetConsumptionWorkflowByResourceGroupFromAzure(
					subscriptionSettings,
					resourceGroup.Name,
					token);

				var viewModels = logicAppsInResourceGroup.Select(l => new LogicAppLightViewModel
				{
					AzureResourceId = l.Id,
					Name = l.Name,
					Type = LogicAppsType.Consumption,
					Location = l.Location
				}).ToList();

				foreach (var viewModel in viewModels)
				{
					consumptionLogicAppsInResourceGroup.Add(viewModel);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex,
					"Failed to get Logic Apps (Consumption) for Resource Group: {resourceGroup} while fetching Diagnostics settings for {resourceName}",
					resourceGroup.Name, resourceName);
			}

			try
			{
				var standardWorkflowDtos =
					await _azureApiService.GetStandardWorkflowsFromAzure(subscriptionSettings, resourceGroup.Name, token);

				var viewModels = standardWorkflowDtos.Select(stdl => new LogicAppLightViewModel
				{
					AzureResourceId = stdl.Id,
					Name = stdl.Name,
					Type = LogicAppsType.Standard,
					Location = stdl.Location
				}).ToList();

				foreach (var viewModel in viewModels)
				{
					standardLogicAppsInResourceGroup.Add(viewModel);
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex,
					"Failed to get Logic Apps (standard) for Resource Group: {resourceGroup} while fetching Diagnostics settings for {resourceName}",
					resourceGroup.Name, resourceName);
			}
		});

		return (consumptionLogicAppsInResourceGroup, standardLogicAppsInResourceGroup, subscriptionSettings);
	}

	/// <summary>
	/// Wraps the posted edit model with the body sent to Azure. The body enables only the
	/// WorkflowRuntime log category, sends that category to the given Event Hub, and turns off
	/// AllMetrics.
	/// </summary>
	static DiagnosticsSettingsEditModel CreateDiagnosticsSettingsEditModel(string data)
	{
		var diagnosticSettingRequestBody = new DiagnosticSettingRequestBody();

		// Throws when data deserializes to null, for example from the JSON literal null.
		var diagnosticsSettingsEditModel = Newtonsoft.Json.JsonConvert.DeserializeObject<DiagnosticsSettingsEditModel>(data) ?? throw new Exception("Deserialized data can not be null or empty");

		diagnosticSettingRequestBody.Type = "Microsoft.Insights/diagnosticSettings";
		diagnosticSettingRequestBody.Properties.Metrics = new List<Metric>()
		{
			new()
			{
				Category = "AllMetrics",
				Enabled = false,
				RetentionPolicy = new RetentionPolicy() { Enabled = false, Days = 0 },
			}
		};

		// The setting id is the target resource URI with the diagnostic settings path appended.
		// For example, ResourceUri ".../workflows/wf1" and DiagnosticsName "diag1" give
		// ".../workflows/wf1/providers/microsoft.insights/diagnosticSettings/diag1".
		diagnosticSettingRequestBody.Id = diagnosticsSettingsEditModel.ResourceUri +
		                                  "/providers/microsoft.insights/diagnosticSettings/" +
		                                  diagnosticsSettingsEditModel.DiagnosticsName;

		diagnosticSettingRequestBody.Name = diagnosticsSettingsEditModel.DiagnosticsName;
		diagnosticSettingRequestBody.Properties.EventHubAuthorizationRuleId =
			diagnosticsSettingsEditModel.EventHubAuthorizationRuleId;
		diagnosticSettingRequestBody.Properties.EventHubName = diagnosticsSettingsEditModel.EventHubName;

		diagnosticSettingRequestBody.Properties.Logs = new List<Log>
		{
			new()
			{
				// Retention is disabled with 0 days, matching the metrics entry above.
				Category = "WorkflowRuntime",
				Enabled = true,
				CategoryGroup = null,
				RetentionPolicy = new RetentionPolicy() { Enabled = false, Days = 0 }
			}
		};

		// The caller passes the whole edit model to CreateDiagnosticSettings, so the request body
		// travels inside it.
		diagnosticsSettingsEditModel.Body = diagnosticSettingRequestBody;

		return diagnosticsSettingsEditModel;
	}
}
