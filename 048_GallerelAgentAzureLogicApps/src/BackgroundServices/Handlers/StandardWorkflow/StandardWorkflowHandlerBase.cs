using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;

/// <summary>
/// One link of the chain that brings a Standard Logic App workflow (a workflow of a website) in the
/// agent database in line with Azure and the settings; a case a link does not handle goes to its successor.
/// </summary>
public abstract class StandardWorkflowHandlerBase(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess)
{
    protected StandardWorkflowHandlerBase _successor;

    protected readonly IWebSitesDataAccess _webSitesDataAccess = webSitesDataAccess;

    protected readonly IWorkflowsDataAccess _workflowsDataAccess = workflowsDataAccess;

    public void SetSuccessor(StandardWorkflowHandlerBase successor) => _successor = successor;

    public abstract Task HandleStandardWorkflow(DbWebSite dbWebsiteInResourceGroup, WebSiteDto azureWebsite, DbWorkflow dbStandardWorkflowInSite,
        StandardWorkFlowDto azureStandardWorkflow, DbResourceGroup dbResourceGroup, ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings);
}
