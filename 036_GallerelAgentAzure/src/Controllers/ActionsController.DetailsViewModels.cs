/*
 * Supplies the view models that ActionsController returns for Azure resource detail, edit, list,
 * log and history pages by overriding the async hooks declared on ActionsControllerGenerated. Most
 * overrides write a debug log entry and then pass GetCachedAzureActionAsync a key built from the
 * method name, a lowercase resource category, the resource and application names, and a delegate
 * that calls the matching action service. The paginated or filtered overrides add page and filter
 * values to that key. Cosmos DB script editing and container app logs skip the helper and call
 * their service directly. The failed-run history override builds fixed parameters and forwards
 * them to its three-argument overload.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary> Controller for actions. </summary>
public partial class ActionsController : ActionsControllerGenerated
{
    /// <inheritdoc />
    protected override async Task<object> GetCosmosDBScriptDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Structured placeholders keep the resource and application names as separate log
        // properties rather than one formatted string.
        _logger.LogDebug("Getting Cosmos DB monitoring script details for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // The first argument is the method name, so two overrides with the same category and
        // resource still pass different keys. The delegate discards its parameter and calls the
        // service through the captured resourceName and applicationName. "cosmosdb" appears only
        // here in this file.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetCosmosDBScriptDetailsViewModelAsync),
            "cosmosdb",
            resourceName,
            applicationName,
            _ => _cosmosDBActionService.GetScriptDetailsViewModelAsync(resourceName, applicationName));

        // The view model comes back as object, so the base class decides which view renders it.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetCosmosDBScriptEditViewModelAsync(string resourceName, string applicationName)
    {
        // The edit view for Cosmos DB scripts is one of two overrides here that do not go through
        // GetCachedAzureActionAsync.
        _logger.LogDebug("Getting Cosmos DB monitoring script edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // The service is awaited directly, so every request for this edit view reaches the Cosmos
        // DB action service.
        var viewModel = await _cosmosDBActionService.GetScriptEditViewModelAsync(resourceName, applicationName);
        return viewModel;
    }

    private static bool? ParseNullableBoolValue(string value)
    {
        // bool.TryParse ignores case and surrounding whitespace and fails on null. So "True" and "
        // false " parse to true and false, while "yes", "1", "" or null all yield null rather than
        // false. The explicit (bool?) cast is needed so both branches of the conditional have the
        // same nullable type.
        return bool.TryParse(value, out var parsed) ? parsed : (bool?)null;
    }

    private static string FirstLine(string? text)
    {
        // Null, empty and whitespace-only input all return an empty string, never null. That also
        // means callers need no null check on the result.
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // Only '\n' is searched for, so text with "\r\n" or "\n" line endings splits on the first
        // line break. A lone "\r" does not split.
        var newlineIndex = text.IndexOf('\n');
        // When no '\n' exists, the whole text is kept. A text starting with '\n' gives index 0 and
        // an empty slice.
        var line = newlineIndex >= 0 ? text[..newlineIndex] : text;
        // Every '\r' in the kept slice is removed before trimming. Example: "  abc\r\ndef" has
        // '\n' at index 6, slices to "  abc\r", loses the '\r' and trims to "abc". Likewise "a\rb"
        // becomes "ab".
        return line.Replace("\r", string.Empty).Trim();
    }

    /// <inheritdoc />
    protected override async Task<object> GetWebJobTriggeredDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Both WebJob overrides log with the same two properties and differ only in the label
        // text.
        _logger.LogDebug("Getting WebJob Triggered details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // Triggered and continuous WebJob views both use the "appservices" category and are told
        // apart by their method-name keys.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetWebJobTriggeredDetailsViewModelAsync),
            "appservices",
            resourceName,
            applicationName,
            _ => _webJobActionService.GetTriggeredDetailsViewModelAsync(resourceName, applicationName));

        // The triggered details view model is returned as produced by the WebJob action service.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetWebJobContinuousDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The continuous variant mirrors the triggered one but logs its own label.
        _logger.LogDebug("Getting WebJob Continuous details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // This call sends the same resource and application names to a different WebJob service
        // method than the triggered override does.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetWebJobContinuousDetailsViewModelAsync),
            "appservices",
            resourceName,
            applicationName,
            _ => _webJobActionService.GetContinuousDetailsViewModelAsync(resourceName, applicationName));

        // The result is returned without further shaping.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetStorageQueueDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The storage queue log entry uses the same structured placeholders as the other storage
        // overrides.
        _logger.LogDebug("Getting Storage Queue details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // Three overrides in this file pass "storage"; this one keys on the queue method name.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetStorageQueueDetailsViewModelAsync),
            "storage",
            resourceName,
            applicationName,
            _ => _storageActionService.GetQueueDetailsViewModelAsync(resourceName, applicationName));

        // The queue details view model is returned as object for the generated base to render.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetStorageBlobContainerListViewModelAsync(string resourceName, string applicationName)
    {
        // This log entry names blob containers, and so does the service call below, although the
        // method name speaks of a container list.
        _logger.LogDebug("Getting Storage Blob Container list for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The key is the method name alone, so the returned blob view model does not vary by any
        // paging input.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetStorageBlobContainerListViewModelAsync),
            "storage",
            resourceName,
            applicationName,
            _ => _storageActionService.GetBlobDetailsViewModelAsync(resourceName, applicationName));

        // The blob details view model is returned unchanged.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetStorageFileShareListViewModelAsync(string resourceName, string applicationName, StorageFileSharePaginationParameters paginationParameters)
    {
        // Only the page number is logged from the pagination parameters.
        _logger.LogDebug("Getting Storage File Share list for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, paginationParameters.Page);

        // Adding the page number gives each page its own key. For example, page 3 gives
        // "GetStorageFileShareListViewModelAsync:3", which differs from the page 2 key even for
        // the same resource.
        var cacheSuffix = $"{nameof(GetStorageFileShareListViewModelAsync)}:{paginationParameters.Page}";
        // Here the built suffix replaces the plain method name, while the category stays
        // "storage". The whole parameters object still goes to the service.
        var viewModel = await GetCachedAzureActionAsync(
            cacheSuffix,
            "storage",
            resourceName,
            applicationName,
            _ => _storageActionService.GetFileDetailsViewModelAsync(resourceName, applicationName, paginationParameters));

        // The file share view model for the requested page is returned.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetDataFactoryDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Four Data Factory overrides in this file share the "datafactory" category.
        _logger.LogDebug("Getting Data Factory details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The factory-level details use the plain method-name key, with no paging or filter
        // values.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetDataFactoryDetailsViewModelAsync),
            "datafactory",
            resourceName,
            applicationName,
            _ => _dataFactoryActionService.GetDataFactoryDetailsViewModelAsync(resourceName, applicationName));

        // The factory details view model is returned as object.
        return viewModel;
    }

    /// <inheritdoc />
    protected override async Task<object> GetDataFactoryPipelineDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The pipeline details request is logged before the service is reached.
        _logger.LogDebug("Getting Data Factory Pipeline details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The pipeline details are keyed apart from the factory details only by the method name.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetDataFactoryPipelineDetailsViewModelAsync),
            "datafactory",
            resourceName,
            applicationName,
            _ => _dataFactoryActionService.GetPipelineDetailsViewModelAsync(resourceName, applicationName));

        // The pipeline details view model is returned unchanged.
        return viewModel;
    } // GetDataFactoryPipelineDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Eight overrides in this file pass the "apimanagement" category. This one covers the
        // service-level view.
        _logger.LogDebug("Getting API Management Service details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The service-level key is the bare method name, so it differs from the API, certificate,
        // logger and test keys under the same category.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceDetailsViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetServiceDetailsViewModelAsync(resourceName, applicationName));

        // The service details view model is returned as produced.
        return viewModel;
    } // GetAPIManagementServiceDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceAPIDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API details request for an API Management resource.
        _logger.LogDebug("Getting API Management Service API details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The API details go through GetApiDetailsViewModelAsync with the same two names as the
        // service-level call.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceAPIDetailsViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetApiDetailsViewModelAsync(resourceName, applicationName));

        // The API details view model is returned without change.
        return viewModel;
    } // GetAPIManagementServiceAPIDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetEventHubDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Three Event Hub overrides share the "eventhub" category: details, edit and namespace.
        _logger.LogDebug("Getting Event Hub details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The hub details call is keyed by its own method name within that category.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetEventHubDetailsViewModelAsync),
            "eventhub",
            resourceName,
            applicationName,
            _ => _eventHubActionService.GetEventHubDetailsViewModelAsync(resourceName, applicationName));

        // The Event Hub details view model is returned.
        return viewModel;
    } // GetEventHubDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetEventHubEditViewModelAsync(string resourceName, string applicationName)
    {
        // Unlike the Cosmos DB edit view, the Event Hub edit view goes through
        // GetCachedAzureActionAsync.
        _logger.LogDebug("Getting Event Hub edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The edit view model comes from GetEditViewModelAsync on the Event Hub service and is
        // keyed apart from the details view.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetEventHubEditViewModelAsync),
            "eventhub",
            resourceName,
            applicationName,
            _ => _eventHubActionService.GetEditViewModelAsync(resourceName, applicationName));

        // The edit view model is returned as object.
        return viewModel;
    } // GetEventHubEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetEventHubNamespaceDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the namespace-level Event Hub request.
        _logger.LogDebug("Getting Event Hub Namespace details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // Namespace details use the same service and category as hub details and differ only in
        // the service method and key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetEventHubNamespaceDetailsViewModelAsync),
            "eventhub",
            resourceName,
            applicationName,
            _ => _eventHubActionService.GetNamespaceDetailsViewModelAsync(resourceName, applicationName));

        // The namespace view model is returned.
        return viewModel;
    } // GetEventHubNamespaceDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetEventGridTopicDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // "eventgrid" is passed only here in this file.
        _logger.LogDebug("Getting Event Grid Topic details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // Topic details come from the Event Grid action service.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetEventGridTopicDetailsViewModelAsync),
            "eventgrid",
            resourceName,
            applicationName,
            _ => _eventGridActionService.GetTopicDetailsViewModelAsync(resourceName, applicationName));

        // The topic details view model is returned unchanged.
        return viewModel;
    } // GetEventGridTopicDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAzureSubscriptionDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Subscription details are logged under their own label.
        _logger.LogDebug("Getting Azure Subscription details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The "subscription" category is used only here. The delegate calls the Event Grid action
        // service's GetSubscriptionDetailsViewModelAsync.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAzureSubscriptionDetailsViewModelAsync),
            "subscription",
            resourceName,
            applicationName,
            _ => _eventGridActionService.GetSubscriptionDetailsViewModelAsync(resourceName, applicationName));

        // The subscription details view model is returned.
        return viewModel;
    } // GetAzureSubscriptionDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetCertificateDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The certificate details and edit overrides share the "certificate" category.
        _logger.LogDebug("Getting Certificate details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The certificate details come from GetDetailsViewModelAsync on the certificate service.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetCertificateDetailsViewModelAsync),
            "certificate",
            resourceName,
            applicationName,
            _ => _certificateActionService.GetDetailsViewModelAsync(resourceName, applicationName));

        // The certificate details view model is returned as object.
        return viewModel;
    } // GetCertificateDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetCertificateEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the certificate edit request.
        _logger.LogDebug("Getting Certificate edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The edit key is the method name, so it is kept apart from the certificate details key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetCertificateEditViewModelAsync),
            "certificate",
            resourceName,
            applicationName,
            _ => _certificateActionService.GetEditViewModelAsync(resourceName, applicationName));

        // The certificate edit view model is returned.
        return viewModel;
    } // GetCertificateEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAppRegistrationDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The app registration details and edit overrides share the "appregistration" category.
        _logger.LogDebug("Getting App Registration details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // This service method is GetDetailsAsync, not a ...ViewModelAsync name, but its result is
        // returned the same way.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAppRegistrationDetailsViewModelAsync),
            "appregistration",
            resourceName,
            applicationName,
            _ => _appRegistrationActionService.GetDetailsAsync(resourceName, applicationName));

        // The app registration details result is returned as object.
        return viewModel;
    } // GetAppRegistrationDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAppRegistrationEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the app registration edit request.
        _logger.LogDebug("Getting App Registration edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The edit view comes from GetEditViewModelAsync on the app registration service.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAppRegistrationEditViewModelAsync),
            "appregistration",
            resourceName,
            applicationName,
            _ => _appRegistrationActionService.GetEditViewModelAsync(resourceName, applicationName));

        // The edit view model is returned.
        return viewModel;
    } // GetAppRegistrationEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetKeyVaultDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // The Key Vault details and edit overrides share the "keyvault" category.
        _logger.LogDebug("Getting Key Vault details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The Key Vault details are fetched through the helper with the plain method-name key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetKeyVaultDetailsViewModelAsync),
            "keyvault",
            resourceName,
            applicationName,
            _ => _keyVaultActionService.GetDetailsViewModelAsync(resourceName, applicationName));

        // The Key Vault details view model is returned.
        return viewModel;
    } // GetKeyVaultDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetKeyVaultEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the Key Vault edit request.
        _logger.LogDebug("Getting Key Vault edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The edit view is keyed separately from the details view within "keyvault".
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetKeyVaultEditViewModelAsync),
            "keyvault",
            resourceName,
            applicationName,
            _ => _keyVaultActionService.GetEditViewModelAsync(resourceName, applicationName));

        // The Key Vault edit view model is returned unchanged.
        return viewModel;
    } // GetKeyVaultEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetContainerAppDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Container app details and environment details go through the helper under
        // "containerapp". The logs override does not.
        _logger.LogDebug("Getting Container App details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The details call uses the container app service with the plain method-name key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetContainerAppDetailsViewModelAsync),
            "containerapp",
            resourceName,
            applicationName,
            _ => _containerAppActionService.GetDetailsViewModelAsync(resourceName, applicationName));

        // The container app details view model is returned.
        return viewModel;
    } // GetContainerAppDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetContainerAppEnvironmentDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the container app environment request.
        _logger.LogDebug("Getting Container App Environment details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The environment view shares the service and category with the app details view and is
        // distinguished by its method name.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetContainerAppEnvironmentDetailsViewModelAsync),
            "containerapp",
            resourceName,
            applicationName,
            _ => _containerAppActionService.GetEnvironmentDetailsViewModelAsync(resourceName, applicationName));

        // The environment details view model is returned.
        return viewModel;
    } // GetContainerAppEnvironmentDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetContainerAppLogsViewModelAsync(string resourceName, string applicationName, ContainerAppLogsPaginationParameters containerapplogspaginationparameters)
    {
        // Both page and filter are logged, so the log shows exactly which slice of logs was
        // requested.
        _logger.LogDebug("Getting Container App logs for {ResourceName} in {ApplicationName} (page {Page}, filter '{Filter}')", resourceName, applicationName, containerapplogspaginationparameters.Page, containerapplogspaginationparameters.Filter);

        // Container app logs skip GetCachedAzureActionAsync, so each request with any page or
        // filter calls the service afresh. The parameters object is passed through as is.
        var viewModel = await _containerAppActionService.GetLogsViewModelAsync(resourceName, applicationName, containerapplogspaginationparameters);
        return viewModel;
    } // GetContainerAppLogsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceAPIEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API edit view request for API Management.
        _logger.LogDebug("Getting API Management Service API edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The API edit view is keyed by its method name under "apimanagement".
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceAPIEditViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetApiEditViewModelAsync(resourceName, applicationName));

        // The API edit view model is returned.
        return viewModel;
    } // GetAPIManagementServiceAPIEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceCertificateDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API Management certificate details request, kept apart from the standalone
        // certificate overrides.
        _logger.LogDebug("Getting API Management Service Certificate details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // This uses the "apimanagement" category, not "certificate", with the API Management
        // service.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceCertificateDetailsViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetCertificateDetailsViewModelAsync(resourceName, applicationName));

        // The API Management certificate details view model is returned.
        return viewModel;
    } // GetAPIManagementServiceCertificateDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceCertificateEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API Management certificate edit request.
        _logger.LogDebug("Getting API Management Service Certificate edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The certificate edit view within API Management has its own method-name key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceCertificateEditViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetCertificateEditViewModelAsync(resourceName, applicationName));

        // The certificate edit view model is returned.
        return viewModel;
    } // GetAPIManagementServiceCertificateEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceAPITestViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API test view request.
        _logger.LogDebug("Getting API Management Service API test view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The page is fixed at 1 and the key has no page component, so this override only ever
        // asks for the first page of the test view.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceAPITestViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetApiTestViewModelAsync(resourceName, applicationName, page: 1));

        // The page-one test view model is returned.
        return viewModel;
    } // GetAPIManagementServiceAPITestViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceLoggerDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API Management logger details request.
        _logger.LogDebug("Getting API Management Service Logger details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // Logger details come from GetLoggerDetailsViewModelAsync under the shared "apimanagement"
        // category.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceLoggerDetailsViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetLoggerDetailsViewModelAsync(resourceName, applicationName));

        // The logger details view model is returned.
        return viewModel;
    } // GetAPIManagementServiceLoggerDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetAPIManagementServiceLoggerEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the API Management logger edit request.
        _logger.LogDebug("Getting API Management Service Logger edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The logger edit view is keyed separately from logger details.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetAPIManagementServiceLoggerEditViewModelAsync),
            "apimanagement",
            resourceName,
            applicationName,
            _ => _apiManagementActionService.GetLoggerEditViewModelAsync(resourceName, applicationName));

        // The logger edit view model is returned.
        return viewModel;
    } // GetAPIManagementServiceLoggerEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetApplicationInsightsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Three Application Insights overrides share "applicationinsights": details, edit and
        // queries.
        _logger.LogDebug("Getting Application Insights details for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The details view comes from GetDetailsViewModelAsync on the Application Insights
        // service.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetApplicationInsightsDetailsViewModelAsync),
            "applicationinsights",
            resourceName,
            applicationName,
            _ => _applicationInsightsActionService.GetDetailsViewModelAsync(resourceName, applicationName));

        // The Application Insights details view model is returned.
        return viewModel;
    } // GetApplicationInsightsDetailsViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetApplicationInsightsEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the Application Insights edit request.
        _logger.LogDebug("Getting Application Insights edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The edit view is keyed by its method name under "applicationinsights".
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetApplicationInsightsEditViewModelAsync),
            "applicationinsights",
            resourceName,
            applicationName,
            _ => _applicationInsightsActionService.GetEditViewModelAsync(resourceName, applicationName));

        // The edit view model is returned.
        return viewModel;
    } // GetApplicationInsightsEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetApplicationInsightsQueriesViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the queries view request.
        _logger.LogDebug("Getting Application Insights queries view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The third service argument is always null here, and the key carries only the method
        // name, so every call for a resource sends identical inputs.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetApplicationInsightsQueriesViewModelAsync),
            "applicationinsights",
            resourceName,
            applicationName,
            _ => _applicationInsightsActionService.GetQueriesViewModelAsync(resourceName, applicationName, null));

        // The queries view model is returned.
        return viewModel;
    } // GetApplicationInsightsQueriesViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetDataFactoryPipelineEditViewModelAsync(string resourceName, string applicationName)
    {
        // This logs the pipeline edit request.
        _logger.LogDebug("Getting Data Factory Pipeline edit view for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        // The pipeline edit view uses the Data Factory service and the plain method-name key.
        var viewModel = await GetCachedAzureActionAsync(
            nameof(GetDataFactoryPipelineEditViewModelAsync),
            "datafactory",
            resourceName,
            applicationName,
            _ => _dataFactoryActionService.GetPipelineEditViewModelAsync(resourceName, applicationName));

        // The pipeline edit view model is returned.
        return viewModel;
    } // GetDataFactoryPipelineEditViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetDataFactoryPipelineHistoryViewModelAsync(string resourceName, string applicationName, DFPaginationParameters datafactorypipelinehistorypaginationparameters)
    {
        // Only the page is logged, even though the key below also includes the filter values.
        _logger.LogDebug("Getting Data Factory Pipeline history view for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, datafactorypipelinehistorypaginationparameters.Page);

        // Every value that reaches the service is part of the key, so a change in page or any
        // filter gives a different key. Example: page 2 with LogText "timeout" gives
        // "...:2:<RunStatus>:timeout:<GroupId>:<LookBackInterval>". A null value becomes empty
        // text between colons.
        var cacheSuffix = $"{nameof(GetDataFactoryPipelineHistoryViewModelAsync)}:{datafactorypipelinehistorypaginationparameters.Page}:{datafactorypipelinehistorypaginationparameters.RunStatus}:{datafactorypipelinehistorypaginationparameters.LogText}:{datafactorypipelinehistorypaginationparameters.GroupId}:{datafactorypipelinehistorypaginationparameters.LookBackInterval}";
        // The delegate splits the pagination object into a separate page argument and a
        // DataFactoryPipelineHistoryOptions carrying the four filter values. That matches the
        // fields placed in the key.
        var viewModel = await GetCachedAzureActionAsync(
            cacheSuffix,
            "datafactory",
            resourceName,
            applicationName,
            _ => _dataFactoryActionService.GetPipelineHistoryViewModelAsync(
                resourceName,
                applicationName,
                datafactorypipelinehistorypaginationparameters.Page,
                new DataFactoryPipelineHistoryOptions
                {
                    RunStatus = datafactorypipelinehistorypaginationparameters.RunStatus,
                    LogText = datafactorypipelinehistorypaginationparameters.LogText,
                    GroupId = datafactorypipelinehistorypaginationparameters.GroupId,
                    LookBackInterval = datafactorypipelinehistorypaginationparameters.LookBackInterval
                }));

        // The filtered history page is returned as object.
        return viewModel;
    } // GetDataFactoryPipelineHistoryViewModelAsync

    /// <inheritdoc />
    protected override async Task<object> GetDataFactoryPipelineFailedRunHistoryViewModelAsync(string resourceName, string applicationName)
    {
        // The log has no page or status because both are fixed below. The overload's result is
        // returned as is, with no key or helper call in this override.
        _logger.LogDebug("Getting Data Factory Pipeline failed run history view for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Convert to DFPaginationParameters
        var dfParams = new DFPaginationParameters
        {
            Page = 1,
            RunStatus = 1
        };

        // Call the Base Class Implementation
        var viewModel = await GetDataFactoryPipelineFailedRunHistoryViewModelAsync(resourceName, applicationName, dfParams);

        // The result is whatever the three-argument overload produced for page 1 and a RunStatus
        // of 1.
        return viewModel;
    }
} // ActionsController
