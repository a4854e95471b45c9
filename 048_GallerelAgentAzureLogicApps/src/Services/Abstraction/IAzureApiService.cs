/*
 * Declares the calls the agent makes to Azure management endpoints for one configured
 * subscription. Most members take SubscriptionSettings to choose the subscription. The generic
 * GetAsync, GetListAsync, PostAsync and PutAsync members instead take a raw url and a tokenKey.
 * Results come back as DTOs for subscriptions, locations, resource groups, web sites, consumption
 * and standard workflows, runs, action repetitions and diagnostic settings. Every member is
 * asynchronous, and all but one take an optional cancellation token.
 */
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

namespace Gallerel.Agent.AzureLogicApps.Services.Abstraction
{
    public interface IAzureApiService
    {
        /// <summary>
        /// Builds the settings from the edit model and returns the created resource as a
        /// DiagnosticSettingsResourceDto.
        /// </summary>
        Task<DiagnosticSettingsResourceDto> CreateDiagnosticSettings(SubscriptionSettings subscriptionSettings, DiagnosticsSettingsEditModel diagnosticsSettingsToCreate, CancellationToken cancellationToken = default);
        Task<bool> DeleteDiagnosticSettings(SubscriptionSettings subscriptionSettings, DiagnosticSettingsDeleteModel details, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a full request URL rather than resource names, and returns the repetitions in a
        /// single list.
        /// </summary>
        Task<List<WorkflowRunActionRepetitionDTO>> GetAllWorkflowRunActionRepetitionsAsync(SubscriptionSettings subscriptionSettings, string requestUrl, CancellationToken stoppingToken = default);
        /// <summary>
        /// T must have a parameterless constructor. tokenKey names which token to send, the same
        /// kind of key that ITokenService methods accept.
        /// </summary>
        Task<T> GetAsync<T>(string url, string tokenKey, CancellationToken cancellationToken = default) where T : new();
        Task<List<WorkflowDTO>> GetConsumptionWorkflowByResourceGroupFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the standard-run overload, the cancellation token here has no default, so every
        /// caller must pass one.
        /// </summary>
        Task<WorkflowRunDTO> GetConsumptionWorkFlowRunDetailsAsync(Models.Database.DbWorkflowRun dbWorkflowRun, SubscriptionSettings subscriptionSettings, CancellationToken stoppingToken);
        Task<List<DiagnosticSettingsResourceDto>> GetDiagnosticSettingsByResourceIdFromAzure(SubscriptionSettings subscriptionSettings, string azureResourceId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike GetAsync, T has no new() constraint here.
        /// </summary>
        Task<IEnumerable<T>> GetListAsync<T>(string url, string tokenKey, CancellationToken cancellationToken = default);
        Task<ResourceGroupDTO> GetResourceGroupByNameFromAzure(SubscriptionSettings settingsSubscription, string resourceGroupName, CancellationToken cancellationToken = default);
        Task<List<ResourceGroupDTO>> GetResourceGroupsFromAzure(SubscriptionSettings settingsSubscription, CancellationToken cancellationToken = default);
        Task<WorkflowRunDTO> GetStandardWorkFlowRunDetailsAsync(Models.Database.DbWorkflowRun dbWorkflowRun, SubscriptionSettings subscriptionSettings, CancellationToken stoppingToken = default);
        /// <summary>
        /// Takes a ready-made request URL instead of a stored DbWorkflowRun.
        /// </summary>
        Task<WorkflowRunDTO> GetStandardWorkFlowRunDetailsAsyncByUrl(string url, SubscriptionSettings subscriptionSettings, CancellationToken cancellationToken = default);
        /// <summary>
        /// Narrows the lookup to one site within the resource group, while
        /// GetStandardWorkflowsFromAzure takes only the resource group.
        /// </summary>
        Task<List<StandardWorkFlowDto>> GetStandardWorkflowsBySiteNameFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroupName, string siteName, CancellationToken cancellationToken = default);
        Task<List<StandardWorkFlowDto>> GetStandardWorkflowsFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default);
        Task<SubscriptionDTO> GetSubscriptionFromAzure(SubscriptionSettings settingsSubscription, CancellationToken cancellationToken = default);
        Task<List<LocationDto>> GetSubscriptionLocationsFromAzure(SubscriptionSettings subscriptionSettings, CancellationToken cancellationToken = default);
        Task<List<WebSiteDto>> GetWebSitesFromAzure(SubscriptionSettings subscriptionSettings, string resourceGroup, CancellationToken cancellationToken = default);
        /// <summary>
        /// One overload sends a typed body and reads a typed response. The other two send no body
        /// but allow extra headers, and either return nothing or return a typed response.
        /// </summary>
        Task<TResponse> PostAsync<TRequest, TResponse>(string url, TRequest content, string tokenKey, CancellationToken cancellationToken = default);
        Task PostAsync(string url, string tokenKey, Dictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
        Task<TResponse> PostAsync<TResponse>(string url, string tokenKey, Dictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns the same type as the body sent, and headers are required here, unlike in
        /// PostAsync.
        /// </summary>
        Task<TRequest> PutAsync<TRequest>(string partUrl, string tokenKey, Dictionary<string, string> headers, TRequest body, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes a batch of runs for one consumption workflow and returns a list of BatchResponse
        /// entries.
        /// </summary>
        Task<List<BatchResponse>> ResubmitConsumptionWorkflowRun(SubscriptionSettings subscriptionSettings, string resourceGroup, string name, List<ResubmitWorkflowRun> runs, CancellationToken cancellationToken = default);
        /// <summary>
        /// Standard workflows are found by web site name as well as by resource group and workflow
        /// name.
        /// </summary>
        Task<List<BatchResponse>> ResubmitStandardWorkflowRun(SubscriptionSettings subscriptionSettings, string resourceGroupName, string webSiteName, string name, List<ResubmitWorkflowRun>resubmitWorkflowRuns, CancellationToken cancellationToken = default);
    }
}
