/*
 * Builds the resource-group and diagnostics-settings views for the service API, and creates or
 * deletes Azure diagnostic settings on Logic Apps. The read paths find subscription settings by
 * resource name and gather the Consumption and Standard Logic Apps of every configured resource
 * group in parallel. They then fetch each app's diagnostic settings in parallel, merging the
 * results into shared lists under locks. The write paths deserialize a JSON payload and, for
 * creation, fill a fixed diagnostic-settings template before calling a DiagnosticSettingsManager
 * that GetManager builds by reflection. Location display names are cached per subscription for
 * seven days, with retries around the Azure call.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Managers.Monitor;
using Gallerel.Libraries.Azure.Models.Monitor.DiagnosticSettings;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.EditModel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using LazyCache;
using log4net;

namespace Gallerel.Agent.AzureLogicApps
{
	public partial class ServiceApi : MonitoringAgentServiceApiBase, Contracts.IAzureLogicAppsContract
	{
		/// <summary>
		/// Merges the resource groups Azure reports with those in the subscription's configuration
		/// into one list. Every Azure group appears once, and configured ones carry their settings.
		/// Configured groups that Azure does not return are appended and flagged as missing. Names
		/// are matched with Strings.Compare in both passes.
		/// </summary>
		private static ResourceGroupViewModel CreateMonitoredResourceGroupsDetails(Subscription azureSubscription, SubscriptionSettings subscriptionSettings, List<DbResourceGroup> dbResourceGroups, List<ResourceGroup> azureResourceGroups)
		{
			// Subscription-level fields are copied straight from the Azure subscription, so
			// SubscriptionPolicies must be non-null or this initializer throws.
			ResourceGroupViewModel monitoredResourceGroupsDetails = new ResourceGroupViewModel
			{
				SubscriptionName = azureSubscription.DisplayName,
				DisplayName = azureSubscription.DisplayName,
				LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{azureSubscription.SubscriptionId}/",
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


			foreach (ResourceGroup rgExists in azureResourceGroups)
			{
				// Each Azure group starts as unmonitored and present. It is added to the list
				// before the configuration lookup, so the properties set below change the object
				// that is already in the list.
				MonitoredResourceGroup monitoredResourceGroup = new MonitoredResourceGroup()
				{
					DisplayName = rgExists.Name,
					IsMonitored = false,
					IsMissingInAzure = false
				};
				monitoredResourceGroupsDetails.ResourceGroups.Add(monitoredResourceGroup);

				// If several configured groups match the same name, only the first one's settings
				// are applied.
				var rgIsInConfiguration = subscriptionSettings.ResourceGroups.FirstOrDefault(rg => Strings.Compare(rgExists.Name, rg.Name, true));
				if (rgIsInConfiguration != null)
				{
					monitoredResourceGroup.InConfiguration = true;
					monitoredResourceGroup.IsMonitored = rgIsInConfiguration.Enabled;
					monitoredResourceGroup.Description = rgIsInConfiguration.Description;
					monitoredResourceGroup.IsLogged = rgIsInConfiguration.EnableLogging;
					// UseGlobalLogging is the inverse of UseResourceGroupSettings: a group that
					// uses its own settings does not fall back to global logging.
					monitoredResourceGroup.UseGlobalLogging = !rgIsInConfiguration.UseResourceGroupSettings;
				}
			}

			// This second pass finds configured groups with no match in Azure. For example,
			// configuration {rg1, rg2} and Azure {rg1} add an entry for rg2 with IsMissingInAzure
			// true and its configured flags.
			foreach (var configuredResourceGroup in subscriptionSettings.ResourceGroups)
			{
				if (!azureResourceGroups.Any(rg => Strings.Compare(configuredResourceGroup.Name, rg.Name, true)))
				{
					monitoredResourceGroupsDetails.ResourceGroups.Add(new MonitoredResourceGroup()
					{
						DisplayName = configuredResourceGroup.Name,
						InConfiguration = true,
						IsMonitored = configuredResourceGroup.Enabled,
						IsLogged = configuredResourceGroup.EnableLogging,
						UseGlobalLogging = !configuredResourceGroup.UseResourceGroupSettings,
						IsMissingInAzure = true, // Does not exist in Azure
						Description = configuredResourceGroup.Description
					});
				}
			}

			// Sorting happens after both passes, so missing groups end up in alphabetical position
			// among the others rather than at the end. The order comes from string.CompareTo,
			// which is culture-sensitive.
			monitoredResourceGroupsDetails.ResourceGroups.Sort((a, b) => a.DisplayName.CompareTo(b.DisplayName));

			return monitoredResourceGroupsDetails;
		}

		/// <summary>
		/// Maps an Azure location name to its display name. It falls back to the input name when
		/// the list cannot be fetched, is null, or has no match. Any exception is swallowed here,
		/// so callers get a name back instead of an error.
		/// </summary>
		private string GetLocationDisplayName(SubscriptionSettings subscriptionSettings, string locationName)
		{
			try
			{
				// The location list is cached under a key built from AzureId for seven days.
				// GetLocations, with its retries, therefore runs only when the entry is missing or
				// expired.
				var locations = _cache.GetOrAdd($"Locations{subscriptionSettings.AzureId}", () => GetLocations(subscriptionSettings), DateTimeOffset.UtcNow.AddDays(7));

				if (locations != null)
				{
					var foundLocation = locations.FirstOrDefault(l => Strings.Compare(l.Name, locationName));
					if (foundLocation != null)
						return foundLocation.DisplayName;
				}
			}
			catch
			{
				// Unspecific failure
			}

			return locationName;
		}

		/// <summary>
		/// Fetches the subscription's Azure locations over a new connection built from the
		/// subscription's credentials, management endpoint and authority host.
		/// </summary>
		private List<Location> GetLocations(SubscriptionSettings subscriptionSettings)
		{
			var azureApiConnection = new AzureApiConnection(subscriptionSettings.TenantId, subscriptionSettings.ClientId,
				subscriptionSettings.ClientSecret) { ManagementEndpoint = subscriptionSettings.ManagementEndpoint, AuthorityHost = subscriptionSettings.AuthorityHost };
			var subscriptionsManager = new SubscriptionsManager(azureApiConnection);
			// Polly retries only on ApiResponseException, waiting 1, 3 and then 6 seconds. That
			// allows up to four attempts and about 10 seconds of waiting before the last failure
			// reaches the catch in GetLocationDisplayName.
			return Policy
				.Handle<ApiResponseException>()
				.WaitAndRetry(new List<TimeSpan>
				{
					TimeSpan.FromSeconds(1),
					TimeSpan.FromSeconds(3),
					TimeSpan.FromSeconds(6)
				})
				.Execute(() => subscriptionsManager.ListLocations(subscriptionSettings.AzureId));
		}

		/// <summary>
		/// Resolves the route values to a configured workflow and returns its name, portal link and
		/// resource group under the RunWithPayload template. Each guard returns its own error
		/// response early, and the success collection is built only when all of them pass.
		/// </summary>
		public ApiCollection RunWithPayloadModal(string resourceName, string categoryName, string applicationName)
		{
			// Default response
			var response = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName,
				out SubscriptionSettings subscriptionSettings, out string azureSubscriptionId, out string resourceGroupName,
				out string logicAppType, out string logicAppName);

			// In case we failed match..
			if (response != null)
				return response;

			// Match found
			var worklowsDataAccess = new WorkflowsDataAccess(_settings.MonitorAgentConnectionString);
			// The lookup key is the subscription id, resource group and Logic App name, all
			// produced by CommonActionsWorkflows from the route values.
			var workflowInConfiguration = worklowsDataAccess.SelectByName(azureSubscriptionId, resourceGroupName, logicAppName);

			if (workflowInConfiguration == null)
			{
				// A null here means the route resolved to a subscription but no stored workflow
				// has that name. This is answered as a bad request with code 1.
				return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription");
			}

			// Check if we have resource in configuration
			response = InactiveErrorResponse(workflowInConfiguration);

			// In case we are inactive..
			if (response != null)
				return response;

			// Get resource group, not strictly necessary
			var resourceGroupsDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);
			// The resource group row is looked up by the id held on the workflow record, to supply
			// its name for the response.
			var resourceGroupInConfiguration = resourceGroupsDataAccess.SelectById(workflowInConfiguration.ResourceGroup.ResourceGroupId);		

			// Everything was OK
			var builder = new
			{
				name = workflowInConfiguration.GetName(),
				LinkToPortal = workflowInConfiguration.LinkToDetails,
				resourceGroup = resourceGroupInConfiguration.GetName(),
			};

			// Add the message to the response.
			var collection = CreateCollection_SingleOk(builder);
			collection.Template = GetTemplate("RunWithPayload");

			return Response_Ok(collection);

		}

		/// <summary>
		/// Builds the subscription's logging overview: its log settings, every diagnostic setting
		/// found on its Logic Apps, and one entry per configured event hub.
		/// </summary>
		private ApiCollection LogConfigurationDetails(string resourceName)
		{
			var subscriptionSettings = GetSubscriptionSettings(_settings.Subscriptions, resourceName);
			var dbSubscription = GetDbSubscription(subscriptionSettings);
			// One DiagnosticSettingsManager serves both the Consumption and the Standard lookups
			// below.
			var consumptionDiagnosticsSettingsManager = GetManager<DiagnosticSettingsManager>(subscriptionSettings);

			// Get LogicApps with Consumption Pricing.
			// Get LogicApps with Standard Pricing.
			var (consumptionLogicAppsInResourceGroup, standardLogicAppsInResourceGroup) = GetLogicAppsForAllInConfigurationResourceGroup(subscriptionSettings, dbSubscription);
			// The LogicAppsType argument only appears in error log messages; both calls query
			// Azure by each app's resource id.
			var consumptionDiagnosticsSettings = GetDiagnosticsForResource(consumptionDiagnosticsSettingsManager, consumptionLogicAppsInResourceGroup, LogicAppsType.Consumption);
			var standardDiagnosticsSettings = GetDiagnosticsForResource(consumptionDiagnosticsSettingsManager, standardLogicAppsInResourceGroup, LogicAppsType.Standard);

			var diagnosticsConfigurations = new List<DiagnosticsConfiguration>();
			// Event hub settings are copied field by field, one entry per configured event hub,
			// including disabled or invalid ones.
			foreach (var eventHubSetting in subscriptionSettings.EventHubs)
			{
				diagnosticsConfigurations.Add(new DiagnosticsConfiguration
				{
					Enabled = eventHubSetting.Enabled,
					IsValid = eventHubSetting.IsValid,
					EventHubName = eventHubSetting.EventHubName,
					StorageContainerName = eventHubSetting.StorageContainerName,
					WebProxy = eventHubSetting.WebProxy
				});
			}

			// Consumption settings come before Standard ones. Within each group, the order depends
			// on which parallel lookups finish first, so it can differ between calls.
			var diagnosticSettings = consumptionDiagnosticsSettings.Concat(standardDiagnosticsSettings).ToList();

			// LogEnabled is "Yes" only when Log.Enabled compares equal to true; any other value
			// gives "No".
			var builder = new
			{
				elementName = subscriptionSettings.Name,
				LogEnabled = subscriptionSettings.Log.Enabled == true ? "Yes" : "No",
				LogAgentId = subscriptionSettings.Log.LogAgentId,
				ResourceName = resourceName,
				AzureId = subscriptionSettings.AzureId,
				LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.AzureId}/",
				DiagnosticsSettings = diagnosticSettings,
				diagnosticsConfigurations = diagnosticsConfigurations
			};

			// Add the message to the response.
			var theCollection = CreateCollection_SingleOk(builder);
			theCollection.Template = GetTemplate("LogConfigurationDetails");

			return Response_Ok(theCollection);

		}

		/// <summary>
		/// Get a list of Logic Apps in a ResourceGroup with Diagnostics or not.
		/// </summary>
		public ApiCollection DiagnosticsSettings(string resourceName, string categoryName, string applicationName)
		{
			// Lists the Logic Apps themselves, split by pricing type, without fetching their
			// diagnostic settings.
			var subscriptionSettings = GetSubscriptionSettings(_settings.Subscriptions, resourceName);
			var dbSubscription = GetDbSubscription(subscriptionSettings);

			// Get LogicApps with Consumption Pricing.
			// Get LogicApps with Standard Pricing.
			var (consumptionLogicAppsInResourceGroup, standardLogicAppsInResourceGroup) = GetLogicAppsForAllInConfigurationResourceGroup(subscriptionSettings, dbSubscription);

			var result = new
			{
				elementName = subscriptionSettings.AzureName,
				LogicAppsConsumption = consumptionLogicAppsInResourceGroup,
				LogicAppsStandard = standardLogicAppsInResourceGroup
			};

			// Uses the same LogConfigurationDiagnosticsSettings template as the success response
			// of CreateDiagnosticsSettings.
			return Response_ok_Template_Collection("LogConfigurationDiagnosticsSettings", result);
		}

		/// <summary>
		/// Creates or updates one diagnostic setting from a JSON payload and returns the created
		/// resource, serialized to JSON, inside the template collection. Any failure becomes an
		/// InternalServerError response carrying either Azure's status and body or the exception
		/// message.
		/// </summary>
		public ApiCollection CreateDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data)
		{
			var errors = new List<Error>();

			// Decode the urls
			StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

			try
			{
				var subscriptionSettings = GetSubscriptionSettings(_settings.Subscriptions, resourceName);
				DiagnosticsSettingsEditModel diagnosticSettings = CreateDiagnosticsSettingsEditModel(data);

				var theManager = GetManager<DiagnosticSettingsManager>(subscriptionSettings);

				// Sends the body built by CreateDiagnosticsSettingsEditModel to the resource URI
				// under the given setting name.
				DiagnosticSettingsResource createdSettings = theManager.CreatesOrUpdatesDiagnosticsSettings(diagnosticSettings.ResourceUri, diagnosticSettings.DiagnosticsName, diagnosticSettings.Body);

				return Response_ok_Template_Collection("LogConfigurationDiagnosticsSettings", new { diagnosticSettings = JsonConvert.SerializeObject(createdSettings) });
			}
			catch (ApiResponseException ex)
			{
				// Azure API failures keep Azure's status code and response body, so the caller
				// sees the service's own error text.
				LogError($"Encountered error while creating Diagnostics Settings. Response: {ex.Response}", ex.Response.Exception);
				errors = new List<Error>
				{
					new Error
					{
						Title = "Error",
						Code = $"{ex.Response.StatusCode}",
						Message = ex.Response.Body
					}
				};
			}
			catch (Exception ex)
			{
				// Any other failure, including malformed JSON or a null deserialization result, is
				// reported with code 500 and the exception message.
				LogError("Encountered error while creating Diagnostics Settings.", ex);
				errors = new List<Error>
				{
					new Error
					{
						Title = "Error",
						Code = "500",
						Message = ex.Message
					}
				};
			}

			// Only the first error is used. Its Code is whatever the catch block set, Azure's
			// status code text or "500", while the response kind is always InternalServerError.
			return Response_InternalServerError(errors[0].Code, "Error", errors[0].Message);
		}
	
		/// <summary>
		/// Deserializes the payload and fills a fixed diagnostic-settings JSON template with the
		/// resource URI, setting name and event hub target, then stores the result in Body. The
		/// template turns AllMetrics off and turns one log category on, with retention disabled for
		/// both.
		/// </summary>
		private static DiagnosticsSettingsEditModel CreateDiagnosticsSettingsEditModel(string data)
		{
			// JsonConvert returns null for a payload such as the JSON literal null. That case is
			// turned into an exception here, which the caller's general handler catches.
			DiagnosticsSettingsEditModel diagnosticSettings = JsonConvert.DeserializeObject<DiagnosticsSettingsEditModel>(data) ?? throw new Exception("Deserialized data can not be null or empty");
			JObject pattern = JObject.Parse(@"{
""id"": """",
""type"": ""Microsoft.Insights/diagnosticSettings"",
""name"": """",
""location"": """",
""kind"": null,
    ""tags"": null,
    ""properties"": {
        ""storageAccountId"": null,
        ""serviceBusRuleId"": null,
        ""workspaceId"": null,
        ""eventHubAuthorizationRuleId"": """",
        ""eventHubName"": """",
        ""metrics"": [
            {
                ""category"": ""AllMetrics"",
                ""enabled"": false,
                ""retentionPolicy"": {
                    ""enabled"": false,
                    ""days"": 0
                }
            }
        ],
        ""logs"": [
            {
                ""category"": ""FunctionAppLogs"",
                ""categoryGroup"": null,
                ""enabled"": true,
                ""retentionPolicy"": {
                    ""enabled"": false,
                    ""days"": 0
                }
            }
        ],
        ""logAnalyticsDestinationType"": null
    },
    ""identity"": null
}");
			// The id follows Azure's nested resource form. For example, ResourceUri
			// /subscriptions/s/resourceGroups/g/providers/Microsoft.Logic/workflows/w with
			// DiagnosticsName diag1 gives
			// .../workflows/w/providers/microsoft.insights/diagnosticSettings/diag1.
			pattern["id"] = $"{diagnosticSettings.ResourceUri}/providers/microsoft.insights/diagnosticSettings/{diagnosticSettings.DiagnosticsName}";
			pattern["name"] = diagnosticSettings.DiagnosticsName;
			pattern["properties"]["eventHubAuthorizationRuleId"] = diagnosticSettings.EventHubAuthorizationRuleId;
			pattern["properties"]["eventHubName"] = diagnosticSettings.EventHubName;

			// Any type other than Consumption keeps the template's FunctionAppLogs category.
			// Consumption apps get WorkflowRuntime instead, and logs[0] is the only entry in the
			// template to change.
			if (diagnosticSettings.LogicAppType == LogicAppsType.Consumption)
			{
				pattern["properties"]["logs"][0]["category"] = "WorkflowRuntime";
			}

			// Interpolating the JObject calls its ToString, which writes indented JSON text into
			// Body.
			diagnosticSettings.Body = $"{pattern}";
			return diagnosticSettings;
		}

		/// <summary>
		/// Deletes the diagnostic setting named in the JSON payload. Success is reported only when
		/// the manager returns exactly HttpStatusCode.OK; any other status is reported as a
		/// failure, with the status in the message.
		/// </summary>
		public ApiCollection DeleteDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data)
		{
			try
			{
				var subscriptionSettings = GetSubscriptionSettings(_settings.Subscriptions, resourceName);
				var theManager = GetManager<DiagnosticSettingsManager>(subscriptionSettings);

				// The payload is read into DiagnosticSettingsEditModel, a different type from the
				// DiagnosticsSettingsEditModel used for creation. Its Id and Name identify the
				// setting to delete.
				var deleteModel = JsonConvert.DeserializeObject<DiagnosticSettingsEditModel>(data);

				var result = theManager.DeleteDiagnosticsSettings(deleteModel.Id, deleteModel.Name);

				if (result != HttpStatusCode.OK)
				{
					return Response_InternalServerError(
					   "500",
					   "Error",
					   $"Failed to delete Diagnostics Settings. Error Code:{result}");
				}

				return Response_Ok(CreateCollection_SingleOk(new Error()
				{
					Title = "Success",
					Message = $"Successfully deleted '{deleteModel.Name}' Diagnostics Settings"
				}));
			}
			catch (Exception ex)
			{
				// Every exception is logged with an empty message and answered with a generic 500
				// whose text does not include the exception detail.
				_log.Error("", ex);

				return Response_InternalServerError(
					"500",
					"Error",
					"Failed to delete Diagnostics Settings.");
			}
		}

		/// <summary>
		/// Queries each configured resource group in parallel over one shared connection and
		/// gathers its Consumption and Standard Logic Apps into two lists. A group whose lookup
		/// throws is logged and skipped, so the result can be partial without the caller being
		/// told. If the Consumption call succeeds but the Standard call fails, that group's
		/// Consumption apps are still kept.
		/// </summary>
		private (List<LogicAppLightViewModel> consumptionLogicAppsInResourceGroup, List<LogicAppLightViewModel> standardLogicAppsInResourceGroup) GetLogicAppsForAllInConfigurationResourceGroup(SubscriptionSettings subscriptionSettings, DbSubscription dbSubscription)
		{
			// Locks
			var consumptionLogicAppsInResourceGroup_lock = new object();
			// Separate locks let Consumption and Standard appends proceed independently. List<T>
			// is not thread-safe, so every AddRange must hold its list's lock.
			var standardLogicAppsInResourceGroup_lock = new object();

			// List Storage
			var consumptionLogicAppsInResourceGroup = new List<LogicAppLightViewModel>();
			var standardLogicAppsInResourceGroup = new List<LogicAppLightViewModel>();

			// One connection is created before the loop and shared by all parallel iterations.
			IAzureApiConnection azureApiConnection = GetAzureApiConnection(subscriptionSettings);

			// Parallell loop
			Parallel.ForEach(subscriptionSettings.ResourceGroups, (resourceGroup) =>
			{
				try
				{
					var partListForConsumption = GetConsumptionLogicApps(subscriptionSettings, dbSubscription, azureApiConnection, resourceGroup.Name);

					lock (consumptionLogicAppsInResourceGroup_lock)
					{
						consumptionLogicAppsInResourceGroup.AddRange(partListForConsumption);
					}

					// Get Standard Logic Apps (all at present for the resource group)
					var partListForStandard = GetStandardLogicApps(subscriptionSettings, azureApiConnection, resourceGroup.Name);

				// Add to list.
					lock (standardLogicAppsInResourceGroup_lock)
					{
						standardLogicAppsInResourceGroup.AddRange(partListForStandard.ToList());
					}
				}
				catch (Exception ex)
				{
					_log.Error("Failed to get logic apps list for ResourceGroup: " + resourceGroup.Name, ex);
				}
			});

			return (consumptionLogicAppsInResourceGroup, standardLogicAppsInResourceGroup);
		}

		/// <summary>
		/// Get DiagnosticSettings for each LogicApp in list.
		/// </summary>
		private static List<DiagnosticSettingsViewModel> GetDiagnosticsForResource(DiagnosticSettingsManager diagnosticSettingsManager, List<LogicAppLightViewModel> logicAppsInResourceGroup, LogicAppsType logicAppsType)
		{
			// Results from the parallel loop are appended under result_lock, because List<T> is
			// not thread-safe.
			var result = new List<DiagnosticSettingsViewModel>();
			var result_lock = new object();

			Parallel.ForEach(logicAppsInResourceGroup, (logicApp) =>
			{
				try
				{
					// Makes one Azure call per app. An app whose call throws is logged and left
					// out, so the returned list can silently lack some apps.
					var listPart = diagnosticSettingsManager.GetDiagnosticSettingsByResourceId(logicApp.AzureResourceId);

					lock (result_lock)
					{
						// Each returned setting becomes a view model tagged with the app's
						// resource id and name. An app's whole batch is added at once, so its
						// settings stay next to each other in the result.
						result.AddRange(listPart.Select(r => new DiagnosticSettingsViewModel
						{
							Id = r.Id,
							ResourceId = logicApp.AzureResourceId,
							DiagnosticsName = r.Name,
							EventHubAuthorizationRuleId = r.Properties.EventHubAuthorizationRuleId,
							EventHubName = r.Properties.EventHubName,
							Location = r.Location,
							LogicAppName = logicApp.Name,
							LinkToAzurePortal = $"https://portal.azure.com/#resource/subscriptions/{r.Id}/"
						}).ToList());
					}
				}
				catch (Exception ex)
				{
					_log.Error("Failed to get Diagnostics settings for " + Enum.GetName(typeof(LogicAppsType), logicAppsType) + " Logic app: " + logicApp.Name, ex);
				}
			});

			return result;
		}

		/// <summary>
		/// Creates a manager of type T by reflection, passing a new connection and the
		/// subscription's AzureId. T needs a public constructor that takes those two arguments in
		/// that order; otherwise Activator throws MissingMethodException at run time.
		/// </summary>
		private static T GetManager<T>(SubscriptionSettings subscriptionSettings)
		{
			IAzureApiConnection azureApiConnection = GetAzureApiConnection(subscriptionSettings);
			return (T)Activator.CreateInstance(typeof(T), azureApiConnection, subscriptionSettings.AzureId);
		}

	}
}
