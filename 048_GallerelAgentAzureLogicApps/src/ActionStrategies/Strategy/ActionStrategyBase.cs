using System.Net;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Services;
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;

public abstract class ActionStrategyBase
{
    protected readonly SettingsModel _settings;
    protected readonly IViewRenderService _viewRenderService;
    protected readonly AzureApiService _azureApiService;
    protected readonly ISubscriptionsDataAccess _subscriptionsDataAccess;
    protected readonly IResourceGroupsDataAccess _resourceGroupsDataAccess;
    protected readonly IWorkflowsDataAccess _workflowsDataAccess;
    protected readonly IWorkflowRunsDataAccess _workflowRunsDataAccess;
    protected readonly IWebHostEnvironment _webHostEnvironment;
    protected readonly ILogger _logger;

    protected ActionStrategyBase(IOptionsSnapshot<SettingsModel> settings, IViewRenderService viewRenderService, AzureApiService azureApiService,
        ISubscriptionsDataAccess subscriptionsDataAccess, IResourceGroupsDataAccess resourceGroupsDataAccess, IWorkflowsDataAccess workflowsDataAccess,
        IWorkflowRunsDataAccess workflowRunsDataAccess, IWebHostEnvironment webHostEnvironment,
        ISettingsProtectionService<SettingsModel> settingsProtectionService, ILogger logger)
    {
        _settings = settingsProtectionService.Unprotect(settings.Value);
        _viewRenderService = viewRenderService;
        _azureApiService = azureApiService;
        _subscriptionsDataAccess = subscriptionsDataAccess;
        _resourceGroupsDataAccess = resourceGroupsDataAccess;
        _workflowsDataAccess = workflowsDataAccess;
        _workflowRunsDataAccess = workflowRunsDataAccess;
        _webHostEnvironment = webHostEnvironment;
        _logger = logger;
    }

    // An action the category's strategy does not carry answers 400 with the reason.
    private Task<(ApiCollectionDto?, HttpStatusCode)> NotAvailable(string action, string categoryName, Uri uri) =>
        Task.FromResult(Response_BadRequest("400", "Bad Request", $"The action '{action}' is not available for the category '{categoryName}'", uri));

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Enable(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Enable), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Disable(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Disable), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Inactivate(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Inactivate), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Edit(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Edit), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Details(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Details), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Statistics(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(Statistics), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> IgnoreEvaluation(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(IgnoreEvaluation), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ClearAllFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(ClearAllFailedWorkflowRuns), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> DiagnosticsSettings(string resourceName, string categoryName, string applicationName, Uri uri) =>
        NotAvailable(nameof(DiagnosticsSettings), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ClearWorkflowRuns(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(ClearWorkflowRuns), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> DeleteDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(DeleteDiagnosticsSettings), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Save(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(Save), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Resubmit(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(Resubmit), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> CreateDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(CreateDiagnosticsSettings), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> UpdateWorkflowRunDetails(string resourceName, string categoryName, string applicationName, string data, Uri uri) =>
        NotAvailable(nameof(UpdateWorkflowRunDetails), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom, string dateTimeTo, string statusCodeIds, Uri uri) =>
        NotAvailable(nameof(WorkflowRunsHistory), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, int page, Uri uri) =>
        NotAvailable(nameof(ListFailedWorkflowRuns), categoryName, uri);

    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> GoToAzurePortal(string resourceName, string categoryName, string applicationName, string identifier, Uri uri) =>
        NotAvailable(nameof(GoToAzurePortal), categoryName, uri);
}
