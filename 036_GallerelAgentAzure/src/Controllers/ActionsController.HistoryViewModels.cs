/*
 * Builds the view models behind the Azure action pages (Data Factory pipelines, Functions,
 * Storage, Event Grid, Event Hub, Web Sites, WebJobs and resource groups) and groups named page
 * sections into API collections for some of them. Each getter logs the request, forms a cache key,
 * and passes that key, a service category string ("datafactory", "functions", "storage",
 * "eventgrid", "eventhub", "appservices" or "subscription"), the resource and application names,
 * and a factory that calls the matching action service to GetCachedAzureActionAsync. The key holds
 * the method name and, where a view is paged or filtered, the parameter values that select the
 * result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary>Handles actions on filtered endpoints in the configuration file and parameters to them.</summary>
public partial class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Sets a five-minute lifetime for the HybridCache entry as a whole and for its in-process
    /// local copy.
    /// </summary>
    private static readonly HybridCacheEntryOptions AzureActionCacheOptions = new HybridCacheEntryOptions
    {
        Expiration = TimeSpan.FromMinutes(5),
        LocalCacheExpiration = TimeSpan.FromMinutes(5)
    };

    /// <summary>
    /// Failed-runs variant of the Data Factory pipeline history: the service gets IsFailedRunsMode
    /// set to true, and RunStatus falls back to 1 when the request leaves it null.
    /// </summary>
    private async Task<object> GetDataFactoryPipelineFailedRunHistoryViewModelAsync(string resourceName, string applicationName, Templates.AdditionalParameters.DFPaginationParameters datafactorypipelinehistorypaginationparameters)
    {
        // Each paging and filter value becomes one colon-separated segment, so requests that
        // differ in any of them get distinct keys; for example page 2, no RunStatus, LogText
        // "err", GroupId "g" and LookBackInterval "1:00:00" give
        // "GetDataFactoryPipelineFailedRunHistoryViewModelAsync:2::err:g:1:00:00".
        string cacheKey = $"{nameof(GetDataFactoryPipelineFailedRunHistoryViewModelAsync)}:{datafactorypipelinehistorypaginationparameters.Page}:{datafactorypipelinehistorypaginationparameters.RunStatus}:{datafactorypipelinehistorypaginationparameters.LogText}:{datafactorypipelinehistorypaginationparameters.GroupId}:{datafactorypipelinehistorypaginationparameters.LookBackInterval}";
        return await GetCachedAzureActionAsync(cacheKey, "datafactory", resourceName, applicationName, _ =>
            _dataFactoryActionService.GetPipelineHistoryViewModelAsync(
                resourceName,
                applicationName,
                datafactorypipelinehistorypaginationparameters.Page,
                new DataFactoryPipelineHistoryOptions
                {
                    IsFailedRunsMode = true,
                    RunStatus = datafactorypipelinehistorypaginationparameters.RunStatus ?? 1,
                    LogText = datafactorypipelinehistorypaginationparameters.LogText,
                    GroupId = datafactorypipelinehistorypaginationparameters.GroupId,
                    LookBackInterval = datafactorypipelinehistorypaginationparameters.LookBackInterval
                },
                default));
    }

    /// <summary>
    /// Chooses between the failed-run and full-history section title with the isFailedRunsMode flag
    /// and keeps the shared script, header, details and footer entries the same in both modes.
    /// </summary>
    private global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto CreateDataFactoryPipelineHistoryApiCollection(object viewModel, bool isFailedRunsMode)
    {
        // Section names go to BuildApiCollection in this order: common scripts, Data Factory
        // scripts, the two headers, the mode-specific history title, pipeline details, then the
        // footer.
        return BuildApiCollection(
            viewModel,
            new[]
            {
                "_CommonScripts",
                "#DataFactoryScripts",
                "#DataFactoryHeader",
                "#DataFactoryPipelineHeader",
                isFailedRunsMode ? "Data Factory Pipeline - Failed Run_History" : "Data Factory Pipeline_History",
                "#DataFactoryPipelineDetails",
                "#DataFactoryPipelineFooter"
            });
    }

    /// <summary>
    /// Same pattern as the pipeline collection with only three entries, where
    /// isFailedExecutionHistory picks the failed-execution or full history title.
    /// </summary>
    private global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto CreateFunctionHistoryApiCollection(object viewModel, bool isFailedExecutionHistory)
    {
        return BuildApiCollection(
            viewModel,
            new[]
            {
                "_CommonScripts",
                "#FunctionHistory",
                isFailedExecutionHistory ? "Function - Failed Execution_History" : "Function_History"
            });
    }

    /// <summary>
    /// Web site details use a fixed set of three sections with no mode switch.
    /// </summary>
    private global::Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto CreateWebSiteDetailsApiCollection(object viewModel)
    {
        return BuildApiCollection(
            viewModel,
            new[] { "_CommonScripts", "#WebSiteHeader", "#WebSiteDetails" });
    }

    /// <summary>
    /// Paged Function execution history with a fixed page size of 25 rows.
    /// </summary>
    protected override async Task<object> GetFunctionHistoryViewModelAsync(string resourceName, string applicationName, FHPaginationParameters functionhistorypaginationparameters)
    {
        _logger.LogDebug("Getting Function history view for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, functionhistorypaginationparameters.Page);

        // Invariant-culture formatting keeps the cache key and the service argument the same
        // whatever the server culture; a null interval stays null, so the key for page 1 without
        // one ends in "1:".
        string? lookBackInterval = functionhistorypaginationparameters.LookBackInterval?.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        string cacheKey = $"{nameof(GetFunctionHistoryViewModelAsync)}:{functionhistorypaginationparameters.Page}:{lookBackInterval}";
        return await GetCachedAzureActionAsync(cacheKey, "functions", resourceName, applicationName, _ =>
            _functionActionService.GetHistoryViewModelAsync(
                resourceName,
                applicationName,
                functionhistorypaginationparameters.Page,
                25,
                lookBackInterval,
                default));
    }

    /// <summary>
    /// The key for the manage-keys view is only the method name, so it does not vary with any
    /// paging or filter value.
    /// </summary>
    protected override async Task<object> GetFunctionManageFunctionKeysViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Function manage keys view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetFunctionManageFunctionKeysViewModelAsync), "functions", resourceName, applicationName, _ =>
            _functionActionService.GetManageKeysViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Blob, file share and queue edit views each use their own method name as the key under the
    /// "storage" category.
    /// </summary>
    protected override async Task<object> GetStorageBlobContainerEditViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Storage Blob Container edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetStorageBlobContainerEditViewModelAsync), "storage", resourceName, applicationName, _ =>
            _storageActionService.GetBlobEditViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    protected override async Task<object> GetStorageFileShareEditViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Storage File Share edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetStorageFileShareEditViewModelAsync), "storage", resourceName, applicationName, _ =>
            _storageActionService.GetFileShareEditViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    protected override async Task<object> GetStorageQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Storage Queue edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetStorageQueueEditViewModelAsync), "storage", resourceName, applicationName, _ =>
            _storageActionService.GetQueueEditViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Unlike the other paged views, the queue list keys on the whole pagination parameters object,
    /// not on chosen fields.
    /// </summary>
    protected override async Task<object> GetStorageQueueListViewModelAsync(string resourceName, string applicationName, StorageQueuePaginationParameters paginationParameters)
    {
        _logger.LogDebug("Getting Storage Queue list view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Cache key includes pagination params
        var cacheKey = $"{nameof(GetStorageQueueListViewModelAsync)}:{(global::System.Text.Json.JsonSerializer.Serialize(paginationParameters))}";
        // Serializing paginationParameters to JSON puts every serialized property into the key, so
        // a property added to that type later changes the key without edits here.
        return await GetCachedAzureActionAsync(cacheKey, "storage", resourceName, applicationName, _ =>
            _storageActionService.GetQueueListViewModelAsync(
                resourceName,
                applicationName,
                paginationParameters,
                default));
    }

    /// <summary>
    /// Event Grid topic subscription details, keyed only by method name under the "eventgrid"
    /// category.
    /// </summary>
    protected override async Task<object> GetEventGridTopicSubscriptionDetailsViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Event Grid Topic Subscription details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetEventGridTopicSubscriptionDetailsViewModelAsync), "eventgrid", resourceName, applicationName, _ =>
            _eventGridActionService.GetTopicSubscriptionDetailsViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Web App and Function App details share one service method and differ only in the literal
    /// kind string passed to it, which must match the one the service expects.
    /// </summary>
    protected override async Task<object> GetWebSiteWebAppDetailsViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Web Site Web App details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetWebSiteWebAppDetailsViewModelAsync), "appservices", resourceName, applicationName, _ =>
            _webJobActionService.GetWebSiteDetailsViewModelAsync(
                resourceName,
                applicationName,
                "Web Site - Web App",
                cancellationToken: default));
    }

    /// <summary>
    /// Same call as the Web App details with "Web Site - Function App" as the kind; the keys stay
    /// distinct because each method uses its own name.
    /// </summary>
    protected override async Task<object> GetWebSiteFunctionAppDetailsViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Web Site Function App details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetWebSiteFunctionAppDetailsViewModelAsync), "appservices", resourceName, applicationName, _ =>
            _webJobActionService.GetWebSiteDetailsViewModelAsync(
                resourceName,
                applicationName,
                "Web Site - Function App",
                cancellationToken: default));
    }

    /// <summary>
    /// Parameterless entry point: delegates to the private overload with no look-back interval, the
    /// first page and limited results.
    /// </summary>
    protected override async Task<object> GetFunctionFailedExecutionHistoryViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Function failed execution history for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Named arguments pick the five-parameter private overload, not a recursive call to this
        // override.
        return await GetFunctionFailedExecutionHistoryViewModelAsync(
            resourceName,
            applicationName,
            lookBackInterval: null,
            page: 1,
            isNotLimited: false);
    }

    /// <summary>
    /// Carries the look-back interval, page and limit flag that the public override fixes, so the
    /// cache key and the service call can vary by them.
    /// </summary>
    private async Task<object> GetFunctionFailedExecutionHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        string? lookBackInterval,
        int page,
        bool isNotLimited)
    {
        _logger.LogDebug("Getting Function failed execution history for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        // The bool renders via ToString, so the defaults from the public override give
        // "GetFunctionFailedExecutionHistoryViewModelAsync::1:False".
        string cacheKey = $"{nameof(GetFunctionFailedExecutionHistoryViewModelAsync)}:{lookBackInterval}:{page}:{isNotLimited}";
        return await GetCachedAzureActionAsync(cacheKey, "functions", resourceName, applicationName, _ =>
            _functionActionService.ListFailedFunctionsAsync(
                resourceName,
                applicationName,
                lookBackInterval: lookBackInterval,
                page: page,
                isNotLimited: isNotLimited,
                default));
    }

    /// <summary>
    /// Storage account details, keyed by method name under the "storage" category.
    /// </summary>
    protected override async Task<object> GetStorageAccountDetailsViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Storage Account details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetStorageAccountDetailsViewModelAsync), "storage", resourceName, applicationName, _ =>
            _storageActionService.GetStorageDetailsViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Resource group details are filed under the "subscription" category, not a resource-specific
    /// one.
    /// </summary>
    protected override async Task<object> GetResourceGroupDetailsViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Resource Group details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetResourceGroupDetailsViewModelAsync), "subscription", resourceName, applicationName, _ =>
            _resourceGroupActionService.GetDetailsViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Event Hub post view, keyed by method name under the "eventhub" category.
    /// </summary>
    protected override async Task<object> GetEventHubPostViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting Event Hub Post view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return await GetCachedAzureActionAsync(nameof(GetEventHubPostViewModelAsync), "eventhub", resourceName, applicationName, _ =>
            _eventHubActionService.GetPostViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Returns the task from GetCachedAzureActionAsync directly without async/await; the key is the
    /// method name alone and the service call takes no pagination values.
    /// </summary>
    protected override Task<object> GetWebJobContinuousHistoryViewModelAsync(string resourceName, string applicationName, WJCPaginationParameters wjcpaginationparameters)
    {
        _logger.LogDebug("Getting WebJob Continuous history for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return GetCachedAzureActionAsync(nameof(GetWebJobContinuousHistoryViewModelAsync), "appservices", resourceName, applicationName, _ =>
            _webJobActionService.GetContinuousDetailsViewModelAsync(
                resourceName,
                applicationName,
                default));
    }

    /// <summary>
    /// Triggered WebJob history passes the requested page and a fixed page size of 25 to the
    /// service.
    /// </summary>
    protected override Task<object> GetWebJobTriggeredHistoryViewModelAsync(string resourceName, string applicationName, WJTPaginationParameters wjtpaginationparameters)
    {
        _logger.LogDebug("Getting WebJob Triggered history for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, wjtpaginationparameters.Page);

        // Only the page number is appended, so page 3 gives
        // "GetWebJobTriggeredHistoryViewModelAsync:3".
        string cacheKey = $"{nameof(GetWebJobTriggeredHistoryViewModelAsync)}:{wjtpaginationparameters.Page}";
        return GetCachedAzureActionAsync(cacheKey, "appservices", resourceName, applicationName, _ =>
            _webJobActionService.GetTriggeredHistoryViewModelAsync(
                resourceName,
                applicationName,
                wjtpaginationparameters.Page,
                25,
                default));
    }

    /// <summary>
    /// Triggered WebJob edit view, returned without awaiting and keyed by method name under
    /// "appservices".
    /// </summary>
    protected override Task<object> GetWebJobTriggeredEditViewModelAsync(string resourceName, string applicationName)
    {
        _logger.LogDebug("Getting WebJob Triggered edit for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        return GetCachedAzureActionAsync(nameof(GetWebJobTriggeredEditViewModelAsync), "appservices", resourceName, applicationName, _ =>
            _webJobActionService.GetTriggeredEditViewModelAsync(
                resourceName,
                applicationName,
                default));
    }
}
