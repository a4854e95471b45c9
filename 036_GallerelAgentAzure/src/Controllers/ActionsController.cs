/*
 * Exposes Azure resource actions over HTTP for the agent, on top of the generated actions
 * controller base. GetActions adds category-specific action descriptors to the base list. The GET
 * endpoints build view data through the injected action services, routed through
 * GetCachedAzureActionAsync, which uses the optional HybridCache when one is injected and calls
 * the service directly otherwise. Start performs an operation and, only when it succeeds, calls
 * InvalidateAzureActionCacheAsync, which drops every entry tagged "actions" so later reads fetch
 * fresh state. ClearAiDiagnostics resets the shared AI diagnostics result and persists a clear
 * time in the settings.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Extensions;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Common;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using Gallerel.Libraries.Agent.Dtos.Mustache;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary>
/// Actions controller for Azure Agent.
/// </summary>
[ApiController()]
public partial class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
	private readonly CategoryTypeService _categoryTypes;
	/// <summary>
	/// Stored but not read in the members here; ClearAiDiagnostics uses its own [FromServices]
	/// parameter instead.
	/// </summary>
	private readonly AIDiagnosticsResult _aIDiagnosticsResult;
	/// <summary>
	/// Settings object taken from the options snapshot at construction; ClearAiDiagnostics changes
	/// its ClearTime and saves this same instance.
	/// </summary>
	private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
	private readonly IWebJobActionService _webJobActionService;
	private readonly IFunctionActionService _functionActionService;
	private readonly IStorageActionService _storageActionService;
	private readonly IDataFactoryActionService _dataFactoryActionService;
	private readonly IApiManagementActionService _apiManagementActionService;
	private readonly IEventHubActionService _eventHubActionService;
	private readonly IEventGridActionService _eventGridActionService;
	private readonly IKeyVaultActionService _keyVaultActionService;
	private readonly IAppRegistrationActionService _appRegistrationActionService;
	private readonly ICertificateActionService _certificateActionService;
	private readonly IContainerAppActionService _containerAppActionService;
	private readonly ICosmosDBActionService _cosmosDBActionService;
	private readonly IApplicationInsightsActionService _applicationInsightsActionService;
	private readonly IResourceGroupActionService _resourceGroupActionService;
	/// <summary>
	/// Passed to AgentHelper.ParseApplicationName in Start to resolve the subscription context from
	/// the application name.
	/// </summary>
	private readonly IOptionsMonitor<AgentSettingsModel> _agentSettings;
	/// <summary>
	/// Null when no cache was supplied, in which case every cached read falls through to the
	/// factory and invalidation does nothing.
	/// </summary>
	private readonly HybridCache? _hybridCache;

	/// <summary>
	/// Initializes a new instance of the <see cref="ActionsController"/> class.
	/// </summary>
	public ActionsController(
		ILogger<ActionsController> logger,
		CategoryTypeService categoryTypes,
		IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
		AIDiagnosticsResult aIDiagnosticsResult,
		IWebJobActionService webJobActionService,
		IFunctionActionService functionActionService,
		IStorageActionService storageActionService,
		IDataFactoryActionService dataFactoryActionService,
		IApiManagementActionService apiManagementActionService,
		IEventHubActionService eventHubActionService,
		IEventGridActionService eventGridActionService,
		IKeyVaultActionService keyVaultActionService,
		IAppRegistrationActionService appRegistrationActionService,
		ICertificateActionService certificateActionService,
		IContainerAppActionService containerAppActionService,
		ICosmosDBActionService cosmosDBActionService,
		IApplicationInsightsActionService applicationInsightsActionService,
		IResourceGroupActionService resourceGroupActionService,
		IOptionsMonitor<AgentSettingsModel> agentSettings,
		HybridCache hybridCache = null)
		: base(logger)
	{
		_categoryTypes = categoryTypes;
		_aIDiagnosticsResult = aIDiagnosticsResult;
		// Read once here, so any later changes to the settings made through this field stay on
		// this controller instance.
		_aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
		_agentSettings = agentSettings;
		_webJobActionService = webJobActionService;
		_functionActionService = functionActionService;
		_storageActionService = storageActionService;
		_dataFactoryActionService = dataFactoryActionService;
		_apiManagementActionService = apiManagementActionService;
		_eventHubActionService = eventHubActionService;
		_eventGridActionService = eventGridActionService;
		_keyVaultActionService = keyVaultActionService;
		_appRegistrationActionService = appRegistrationActionService;
		_certificateActionService = certificateActionService;
		_containerAppActionService = containerAppActionService;
		_cosmosDBActionService = cosmosDBActionService;
		_applicationInsightsActionService = applicationInsightsActionService;
		_resourceGroupActionService = resourceGroupActionService;
		// The constructor parameter defaults to null, so the controller can still be constructed
		// when no HybridCache is available.
		_hybridCache = hybridCache;
	}

	/// <summary>
	/// Wraps a service call in the hybrid cache, keyed by operation, resource and application.
	/// categoryFamily only adds a tag and is not part of the key, so callers put the category into
	/// operationName to keep entries apart.
	/// </summary>
	private async Task<T> GetCachedAzureActionAsync<T>(
		string operationName,
		string categoryFamily,
		string resourceName,
		string applicationName,
		Func<System.Threading.CancellationToken, Task<T>> factory,
		System.Threading.CancellationToken cancellationToken = default)
	{
		// Without a cache, the factory runs on every request with the caller's token and nothing
		// is stored.
		if (_hybridCache is null)
		{
			return await factory(cancellationToken).ConfigureAwait(false);
		}

		// The key leaves out categoryFamily, so two calls that differ only in family share one
		// entry.
		var cacheKey = CreateAzureActionCacheKey(operationName, resourceName, applicationName);
		// Every entry carries "actions" so InvalidateAzureActionCacheAsync can remove all of them
		// in one call. The family, operation and resource tags allow narrower removal by tag.
		var tags = new[]
		{
			"actions",
			AzureActionCacheTags.ForCategoryFamily(categoryFamily),
			$"action-{NormalizeCacheKeyPart(operationName)}",
			$"resource-{NormalizeCacheKeyPart(resourceName)}"
		};

		// On a miss, HybridCache invokes the factory with its own token and stores the result
		// under AzureActionCacheOptions; on a hit, the stored value is returned without calling
		// the service.
		return await _hybridCache.GetOrCreateAsync(
			cacheKey,
			async token => await factory(token).ConfigureAwait(false),
			AzureActionCacheOptions,
			tags,
			cancellationToken).ConfigureAwait(false);
	}

	/// <summary>
	/// Broad invalidation: removes every entry created by GetCachedAzureActionAsync, whatever its
	/// resource or operation.
	/// </summary>
	private async ValueTask InvalidateAzureActionCacheAsync(System.Threading.CancellationToken cancellationToken = default)
	{
		if (_hybridCache is not null)
		{
			await _hybridCache.RemoveByTagAsync("actions", cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Joins the controller name and the normalized parts with '|'. For example, operation
	/// "Topic:Event Grid Topic", resource " my|res " and a null application give
	/// "ActionsController|Topic:Event Grid Topic|my_res|-".
	/// </summary>
	private static string CreateAzureActionCacheKey(string operationName, string resourceName, string applicationName) =>
		string.Join(
			'|',
			nameof(ActionsController),
			NormalizeCacheKeyPart(operationName),
			NormalizeCacheKeyPart(resourceName),
			NormalizeCacheKeyPart(applicationName));

	/// <summary>
	/// Null or whitespace becomes "-". Other values are trimmed, and any '|' becomes '_' so a part
	/// cannot add an extra separator to the key.
	/// </summary>
	private static string NormalizeCacheKeyPart(string value) =>
		string.IsNullOrWhiteSpace(value) ? "-" : value.Trim().Replace('|', '_');

	/// <summary>
	/// Gets actions for the specified category, adding category-specific actions on top of the generated ones.
	/// </summary>
	/// <param name="categoryName">Name of the category.</param>
	/// <returns>The collection of actions that will be added to Gallerel.</returns>
	protected override IEnumerable<Libraries.Agent.Dtos.Mustache.ActionDto> GetActions(string categoryName = "")
	{
		// Copies the generated actions into a list so category-specific actions can be appended
		// after them.
		var actions = new List<Libraries.Agent.Dtos.Mustache.ActionDto>(base.GetActions(categoryName));

		// The four field descriptors are created once per call and shared by every action added
		// below.
		var resourceNameField = new Libraries.Agent.Dtos.Mustache.FieldDto { Name = "resourceName", FieldType = Libraries.Agent.Dtos.Mustache.FieldTypeDto.String, Description = "Name of the resource" };
		var categoryNameField = new Libraries.Agent.Dtos.Mustache.FieldDto { Name = "categoryName", FieldType = Libraries.Agent.Dtos.Mustache.FieldTypeDto.String, Description = "Name of the category" };
		var applicationNameField = new Libraries.Agent.Dtos.Mustache.FieldDto { Name = "applicationName", FieldType = Libraries.Agent.Dtos.Mustache.FieldTypeDto.String, Description = "Name of the application" };
		var pageField = new Libraries.Agent.Dtos.Mustache.FieldDto { Name = "page", FieldType = Libraries.Agent.Dtos.Mustache.FieldTypeDto.Number, Description = "Page to show" };

		// Each check is an independent, case-insensitive exact match. An empty or unknown category
		// adds nothing and returns only the base actions.
		if ("Web Job - Continuous".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("0F7595D3-1333-45D5-BE77-FF0F86D034D2"),
				Name = "Start",
				DisplayName = "Start",
				Description = "Start the Web Job",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("DBA2DDE4-7E79-4820-A017-9FA2A4F30D59"),
				Name = "Stop",
				DisplayName = "Stop",
				Description = "Stop the Web Job",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		// A triggered Web Job is the only category whose action also takes the page field.
		if ("Web Job - Triggered".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("D8D33830-C149-444E-A196-28F2F961BD9D"),
				Name = "RunWebJob",
				DisplayName = "Run",
				Description = "Run the Web Job",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField, pageField]
			});
		}

		if ("Function - Failed Execution".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("7EDCF990-3171-4184-944E-0E4363993DE7"),
				Name = "ClearAllFailedFunctions",
				DisplayName = "Clear failed executions",
				Description = "Ignore all the previous failed executions",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		// Exact equality, so "Function - Failed Execution" does not also receive these three
		// actions.
		if ("Function".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("73EEBBBB-93C4-4102-8D00-D4EA20F25EAA"),
				Name = "Enable",
				DisplayName = "Enable",
				Description = "Enable the function",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("50AFE49B-F45C-43F6-94DD-15437835AFFA"),
				Name = "Disable",
				DisplayName = "Disable",
				Description = "Disable the function",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			// Declared as GET, like the TestFunction endpoint below, unlike the POST start and
			// stop actions.
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("2F18F121-56B3-43F7-A08E-EF470EC2041B"),
				Name = "TestFunction",
				DisplayName = "Test Function",
				Description = "Test Function(Invoke)",
				Method = "GET",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("Web Site - Function App".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("F656D7F6-6FAE-4389-B432-9C4F51411BEF"),
				Name = "Start",
				DisplayName = "Start",
				Description = "Start the Functions Web Site",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("4644E829-2BC4-4B43-AE37-F321D245941B"),
				Name = "Stop",
				DisplayName = "Stop",
				Description = "Stop the Functions Web Site",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("Web Site - Web App".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("D1EE663A-398A-4A6B-9AF8-1BC27B6D7EF7"),
				Name = "Start",
				DisplayName = "Start",
				Description = "Start the Web Site",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("778CC0C9-A906-4651-8D9E-739F12138838"),
				Name = "Stop",
				DisplayName = "Stop",
				Description = "Stop the Web Site",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("Container App".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("19E90A79-F455-4912-991B-D70EC94E20D0"),
				Name = "Start",
				DisplayName = "Start",
				Description = "Start the Container App",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("0242D6F7-9512-4D29-A991-49E8D92530F5"),
				Name = "Stop",
				DisplayName = "Stop",
				Description = "Stop the Container App",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("API Management Service".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			// Declared as GET, like the Create endpoint below, which returns the logger creation
			// view.
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("EEC0FFDB-9D15-4AFF-A0C9-0F48C14194F4"),
				Name = "Create",
				DisplayName = "Create Logger",
				Description = "Create a new Event Hub Logger for this API Management service instance",
				Method = "GET",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("API Management Service - Logger".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("AD385EE2-794B-49DE-A653-8248FDAF0520"),
				Name = "Delete",
				DisplayName = "Delete",
				Description = "Delete this Event Hub Logger from the API Management Service",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		if ("Data Factory Pipeline - Failed Run".Equals(categoryName, StringComparison.OrdinalIgnoreCase))
		{
			actions.Add(new Libraries.Agent.Dtos.Mustache.ActionDto
			{
				ActionId = Guid.Parse("C02E9E66-074C-4B10-B0CB-404C070A516A"),
				Name = "DataFactory_Pipeline_IgnorePreviousFailedRuns",
				DisplayName = "Ignore previous runs",
				Description = "Ignore previous pipeline runs",
				Method = "POST",
				Fields = [resourceNameField, categoryNameField, applicationNameField]
			});
		}

		// Holds the base actions plus at most one category block, since the category strings above
		// are all different.
		return actions;
	}

	/// <summary>
	/// GET entry point that packs the query values into the same request DTO a POST body would
	/// carry.
	/// </summary>
	[Route("testfunction")]
	[HttpGet]
	public Task<ActionResult<ApiCollectionDto>> TestFunction(
		string resourceName,
		string categoryName,
		string applicationName)
	{
		var postRequest = new ActionPostRequestDto
		{
			ResourceName = resourceName,
			CategoryName = categoryName,
			ApplicationName = applicationName
		};
		// Delegates to TestFunctionInvoke, so both entry points share one handler.
		return TestFunctionInvoke(postRequest);
	}

	/// <summary>
	/// Returns Event Grid topic or subscription details as a view collection.
	/// </summary>
	[Route("Topic")]
	[HttpGet]
	public async Task<ActionResult<ApiCollectionDto>> Topic(string resourceName, string categoryName,
		string applicationName)
	{
		try
		{
			// The switch is case-sensitive, unlike the checks in GetActions. The category is part
			// of the operation name, so a topic and a subscription with the same resource and
			// application are cached separately.
			var data = categoryName switch
			{
				"Event Grid Topic" => await GetCachedAzureActionAsync(
					$"Topic:{categoryName}",
					"eventgrid",
					resourceName,
					applicationName,
					_ => _eventGridActionService.GetTopicDetailsViewModelAsync(
						resourceName,
						applicationName,
						CancellationToken.None)).ConfigureAwait(false),
				"Event Grid Topic Subscription" => await GetCachedAzureActionAsync(
					$"Topic:{categoryName}",
					"eventgrid",
					resourceName,
					applicationName,
					_ => _eventGridActionService.GetTopicSubscriptionDetailsViewModelAsync(
						resourceName,
						applicationName,
						CancellationToken.None)).ConfigureAwait(false),
				_ => throw new Exception($"Category '{categoryName}' not found")
			};

			// Template names are "_CommonScripts" plus the category-specific details template, for
			// example "Event Grid Topic_Details".
			return Ok(
				BuildApiCollection(data,
					[
						"_CommonScripts",
						$"{categoryName}_Details"
					])
			);
		}
		catch (Exception ex)
		{
			// An unknown category throws inside the try and is returned here as a 500 with the
			// exception message.
			return StatusCode(500, ex.Message);
		}
	}

	/// <summary>
	/// Returns Event Hub partition runtime metadata for one consumer group.
	/// </summary>
	[Route("getpartitionsruntimemetadata")]
	[HttpGet]
	public async Task<ActionResult<ApiCollectionDto>> GetPartitionsRuntimeMetadata(
		string resourceName,
		string categoryName,
		string applicationName,
		string consumerGroupName)
	{
		try
		{
			// The check runs before any cache or service call, so a missing group never produces a
			// cache entry.
			if (string.IsNullOrWhiteSpace(consumerGroupName))
			{
				return BadRequestWithError("Input data is incorrect", "consumerGroupName is required.");
			}

			// The consumer group is part of the operation name, so each group for the same hub
			// gets its own cache entry.
			var operationName = $"GetPartitionsRuntimeMetadata:{consumerGroupName}";
			object data = await GetCachedAzureActionAsync(
				operationName,
				"eventhub",
				resourceName,
				applicationName,
				_ => _eventHubActionService.GetPartitionsRuntimeMetadataAsync(
					resourceName,
					applicationName,
					consumerGroupName,
					CancellationToken.None)).ConfigureAwait(false);
			// Unlike Topic and Create, the result is returned through OkExecuteAction rather than
			// a template collection.
			return OkExecuteAction(data);
		}
		catch (Exception ex)
		{
			// Only this endpoint and the POST handlers log the exception; Topic and Create return
			// the message without logging.
			_logger.LogError(
				ex,
				"Error executing GetPartitionsRuntimeMetadata for category '{CategoryName}'",
				categoryName);
			return StatusCode(500, ex.Message);
		}
	}

	/// <summary>
	/// Only "API Management Service" is handled; any other category throws and becomes a 500.
	/// </summary>
	[Route("Create")]
	[HttpGet]
	public async Task<ActionResult<ApiCollectionDto>> Create(
		string resourceName,
		string categoryName,
		string applicationName)
	{
		try
		{
			var data = categoryName switch
			{
				"API Management Service" => await GetCachedAzureActionAsync(
					$"Create:{categoryName}",
					"apimanagement",
					resourceName,
					applicationName,
					_ => _apiManagementActionService.GetCreateLoggerViewModelAsync(
						resourceName,
						applicationName,
						CancellationToken.None)).ConfigureAwait(false),
				_ => throw new Exception($"Category '{categoryName}' does not implement the Create operation")
			};

			// Always renders the "CreateEventHubLogger" template, whatever the category.
			return Ok(BuildApiCollection(data, ["_CommonScripts", "CreateEventHubLogger"]));
		}
		catch (Exception ex)
		{
			return StatusCode(500, ex.Message);
		}
	}

	/// <summary>
	/// Uses the AIDiagnosticsResult resolved from services for this call, not the field captured in
	/// the constructor.
	/// </summary>
	[Route("clearaidiagnostics")]
	[HttpPost]
	public async Task<IActionResult> ClearAiDiagnostics(
		[FromServices] AIDiagnosticsResult aIDiagnosticsResult,
		[FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
	{
		try
		{
			_logger.LogInformation("Clearing AI Diagnostics error state");

			// Set the IsManuallyCleared flag to true to preserve the manual clear state
			aIDiagnosticsResult.IsManuallyCleared = true;

			// Also clear the last analysis result
			aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Success;
			// Setting Success together with this text makes the cleared state look like a
			// completed scan.
			aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
			// Stored in UTC, while ClearTime below uses the local time with its offset.
			aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

			// Update the configuration settings model
			var clearTime = DateTimeOffset.Now;
			// The "O" round-trip format keeps the local offset in the stored string.
			_aiDiagnosticsSettingsModel.ClearTime = clearTime.ToString("O");

			// Persist the updated settings
			await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

			// Returns one empty item. Href is the full request URL, and Version is the assembly
			// file version, or "0.0.0" when no file version is available.
			var apiCollectionDto = new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items =
					[
						new ItemDto { Data = new { } }
					],
					Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo
						.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? string.Empty).FileVersion ??
					          "0.0.0"
				}
			};

			return Ok(apiCollectionDto);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error clearing AI Diagnostics state");
			// The client gets a fixed message, not the exception text. The in-memory result may
			// already have changed if saving was what failed.
			return StatusCode(500, "Failed to clear AI diagnostics state");
		}
	}

	/// <summary>
	/// Starts a continuous Web Job, a Function App or Web App site, or a Container App, depending
	/// on the category.
	/// </summary>
	[Route("start")]
	[HttpPost]
	public async Task<ActionResult<ApiCollectionDto>> Start([FromBody] ActionPostRequestDto data)
	{
		try
		{
			_logger.LogInformation("Start action requested for category '{CategoryName}', resource '{ResourceName}'",
				data.CategoryName, data.ResourceName);

			// Resolve subscription context and typed 3-part resolver parts from ApplicationName.
			var (applicationNameParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
			// For example, three parts "A", "B", "C" give applicationName "B" and functionAppName
			// "C". With two parts, functionAppName is null, so a continuous Web Job falls through
			// to its throwing arm.
			var applicationName = applicationNameParts.Length > 1 ? applicationNameParts[1] : null;
			var functionAppName = applicationNameParts.Length > 2 ? applicationNameParts[2] : null;

			// Determine the category type from the category name
			object operationResult = data.CategoryName switch
			{
				"Web Job - Continuous" when subscription != null && !string.IsNullOrWhiteSpace(applicationName) && !string.IsNullOrWhiteSpace(functionAppName) =>
					await _webJobActionService.StartAsync(data.ResourceName, subscription.SubscriptionId, applicationName, functionAppName).ConfigureAwait(false),
				"Web Job - Continuous" =>
					throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for WebJob start operation."),
				"Web Site - Function App" or "Web Site - Web App" when subscription != null && !string.IsNullOrWhiteSpace(applicationName) =>
					await _webJobActionService.StartWebSiteAsync(subscription.SubscriptionId, applicationName, data.ResourceName).ConfigureAwait(false),
				"Web Site - Function App" or "Web Site - Web App" =>
					throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name Application for Web Site start operation."),
				"Container App" when subscription != null && !string.IsNullOrWhiteSpace(applicationName) =>
					await _containerAppActionService.StartAsync(data.ResourceName, subscription.SubscriptionId, applicationName).ConfigureAwait(false),
				"Container App" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name Application for Container App start operation."),
				_ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the Start action."),
			};

			// A Web Job result that reports failure becomes a 400 using ErrorMessage, or Message
			// when that is null. It returns before the cache is invalidated.
			if (operationResult is WebJobActionResult webJobResult && !webJobResult.Success)
			{
				return BadRequestWithError("Start Failed", webJobResult.ErrorMessage ?? webJobResult.Message);
			}

			// Same handling for Container App results. Other result types are passed through as
			// they are.
			if (operationResult is ContainerAppDetailsResult containerAppResult && !containerAppResult.Success)
			{
				return BadRequestWithError("Start Failed", containerAppResult.ErrorMessage ?? containerAppResult.Message);
			}

			// Runs only after a successful start, so later GET requests read fresh state. Failed
			// or throwing starts leave the cache as it was.
			await InvalidateAzureActionCacheAsync().ConfigureAwait(false);
			return OkExecuteAction(operationResult);
		}
		catch (Exception ex)
		{
			// Argument errors from unsupported categories or unresolved subscriptions also end
			// here, as a 500 with their message.
			_logger.LogError(ex, "Error executing Start action for category '{CategoryName}'", data.CategoryName);
			return StatusCode(500, ex.Message);
		}
	}
}
