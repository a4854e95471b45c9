using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;

/// <summary>
/// One link of the chain that brings a website (a Standard Logic App) in the agent database in line
/// with Azure and the settings; each link then hands the site's workflows to the Standard workflow chain.
/// </summary>
public abstract class WebsiteHandlerBase(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IStandardWorkflowHandlerFactory standardWorkflowHandlerFactory,
    ILogger logger)
{
    protected WebsiteHandlerBase _successor;
    protected readonly IWebSitesDataAccess _webSitesDataAccess = webSitesDataAccess;
    protected readonly IWorkflowsDataAccess _workflowsDataAccess = workflowsDataAccess;
    protected readonly IAzureApiService _azureApiService = azureApiService;
    protected readonly ILogger _logger = logger;
    private readonly IStandardWorkflowHandlerFactory _standardWorkflowHandlerFactory = standardWorkflowHandlerFactory;

    public abstract Task HandleWebsite(DbWebSite? dbWebsiteInResourceGroup, WebSiteDto azureWebsiteInResourceGroup, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings);

    public WebsiteHandlerBase SetSuccessor(WebsiteHandlerBase successor) => _successor = successor;

    /// <summary>
    /// Pairs the site's workflows in the database with those Azure lists for the site (by Azure id) and
    /// hands each pair to the Standard workflow chain, as ResourceGroupHandlerBase does for the consumption workflows.
    /// </summary>
    protected async Task HandleStandardWorkflow(DbWebSite? dbWebsite, WebSiteDto? azureWebsite, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        var siteName = azureWebsite?.Name ?? dbWebsite?.Name;
        List<DbWorkflow> dbWorkflowsInSite = ((await _workflowsDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId)) ?? [])
            .Where(w => !string.IsNullOrWhiteSpace(w.WebSiteName) && w.WebSiteName.Compare(siteName, true)).ToList();
        List<StandardWorkFlowDto> azureWorkflowsInSite = azureWebsite is null
            ? []
            : await _azureApiService.GetStandardWorkflowsBySiteNameFromAzure(subscriptionSettings, resourceGroupSettings.Name, azureWebsite.Name!);

        var standardWorkflowHandler = _standardWorkflowHandlerFactory.Get();

        foreach (var workflowId in dbWorkflowsInSite.Select(w => w.AzureId).Concat(azureWorkflowsInSite.Select(w => w.Id)).Distinct(StringComparer.CurrentCultureIgnoreCase))
        {
            try
            {
                await standardWorkflowHandler.HandleStandardWorkflow(dbWebsite!, azureWebsite!,
                    dbWorkflowsInSite.FirstOrDefault(w => w.AzureId.Compare(workflowId, true))!,
                    azureWorkflowsInSite.FirstOrDefault(w => w.Id.Compare(workflowId, true))!,
                    dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when handling standard workflow {workflow} of website {website}, Continue to the next workflow", workflowId, siteName);
            }
        }
    }
}
