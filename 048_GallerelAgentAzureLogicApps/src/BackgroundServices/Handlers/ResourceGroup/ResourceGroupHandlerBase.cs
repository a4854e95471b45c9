/*
 * Base for the resource-group handler chain, where each subclass implements HandleRequest and may
 * forward to `_successor`. The shared HandleWorkflow reconciles one resource group in two passes,
 * first for consumption workflows and then for websites. Each pass takes the union of database
 * AzureIds and Azure ids, deduplicates it case-insensitively, and looks up both counterparts for
 * every id. It then passes the pair, where either side may be null, to a handler from the matching
 * factory. A failure on one item is logged and the loop continues, so one bad item never aborts
 * the rest of the resource group.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;

public abstract class ResourceGroupHandlerBase(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IResourceGroupsDataAccess resourceGroupsDataAccess,
    IWebsiteHandlerFactory websiteHandlerFactory,
    IConsumptionWorkflowHandlerFactory consumptionWorkflowHandlerFactory,
    ILogger logger)
{
    /// <summary>
    /// Assigned through SetSuccessor. It stays null for the last handler, and subclasses read it to
    /// decide whether to forward.
    /// </summary>
    protected ResourceGroupHandlerBase _successor;
    private readonly IWebSitesDataAccess _webSitesDataAccess = webSitesDataAccess;
    private readonly IWorkflowsDataAccess _workflowsDataAccess = workflowsDataAccess;
    private readonly IAzureApiService _azureApiService = azureApiService;
    protected readonly IResourceGroupsDataAccess _resourceGroupsDataAccess = resourceGroupsDataAccess;
    private readonly IConsumptionWorkflowHandlerFactory _consumptionWorkflowHandlerFactory = consumptionWorkflowHandlerFactory;
    protected readonly ILogger _logger = logger;
    private readonly IWebsiteHandlerFactory _websiteHandlerFactory = websiteHandlerFactory;

    public abstract Task HandleRequest(
        ResourceGroupSettings resourceGroupSettings,
        DbResourceGroup dbResourceGroup,
        ResourceGroupDTO azureResourceGroup,
        DbSubscription dbSubscription,
        SubscriptionSettings subscriptionSettings);

    public void SetSuccessor(ResourceGroupHandlerBase successor) => _successor = successor;

    protected async Task HandleWorkflow(SubscriptionSettings subscriptionSettings, ResourceGroupSettings resourceGroupSettings, DbResourceGroup dbResourceGroup)
    {
        // A null result becomes an empty list, so the counts and loops below work for a group with
        // no stored workflows.
        List<DbWorkflow> dbWorkflowsInResourceGroup = await _workflowsDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId) ?? [];

        // The standard list is discarded; only workflows with no website name take part in this
        // pass.
        var (_, consumptionDbWorkflowInResourceGroup) = GetDbWorkflowsByType(dbWorkflowsInResourceGroup);

        // One handler chain is fetched and reused for every workflow in the group.
        var consumptionWorkflowHandler = _consumptionWorkflowHandlerFactory.Get();

        // Workflows
        List<WorkflowDTO> consumptionWorkflowsFromAzure =
            await _azureApiService.GetConsumptionWorkflowByResourceGroupFromAzure(subscriptionSettings, resourceGroupSettings.Name);
        _logger.LogDebug(
            "HandleWorkflow for ResourceGroup {ResourceGroupName}. DB workflows: {DbCount} (consumption: {ConsumptionCount}), Azure consumption workflows: {AzureCount}",
            resourceGroupSettings.Name,
            dbWorkflowsInResourceGroup.Count,
            consumptionDbWorkflowInResourceGroup.Count,
            consumptionWorkflowsFromAzure.Count);

        // Example: the database holds A and B and Azure holds b and C; the distinct union is A, B,
        // C, because b equals B when case is ignored and the first occurrence is kept.
        IEnumerable<string> consumptionWorkflowFullyQualifiedName =
            consumptionDbWorkflowInResourceGroup.Select(w => w.AzureId)
                .Concat(consumptionWorkflowsFromAzure.Select(w => w.Id))
                .Distinct(StringComparer.CurrentCultureIgnoreCase);

        foreach (string workflow in consumptionWorkflowFullyQualifiedName)
        {
            try
            {
                // The id may exist on only one side, so either lookup can return null. The handler
                // receives the nulls as they are and decides what to do with them.
                DbWorkflow consumptionDbWorkflowResourceGroup = consumptionDbWorkflowInResourceGroup.FirstOrDefault(w => w.AzureId.Compare(workflow, true));
                WorkflowDTO azureWorkflowInResourceGroup = consumptionWorkflowsFromAzure.FirstOrDefault(w => w.Id.Compare(workflow, true));
                await consumptionWorkflowHandler.HandleConsumptionWorkflow(resourceGroupSettings, consumptionDbWorkflowResourceGroup, azureWorkflowInResourceGroup, dbResourceGroup, subscriptionSettings);
            }
            catch (Exception ex)
            {
                // A failure on one workflow is logged, and the remaining workflows are still
                // processed.
                _logger.LogError(ex, "Error when handling consumption workflow {workflow} in (ResourceGroupHandlerBase), Continue to the next workflow", workflow);
            }
        }

        // Websites
        var standardWorkflowHandler = _websiteHandlerFactory.Get();
        List<WebSiteDto> standardLogicAppSites = await _azureApiService.GetWebSitesFromAzure(subscriptionSettings, resourceGroupSettings.Name);
        List<DbWebSite> dbWebSitesinResourceGroups = await _webSitesDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId);
        _logger.LogDebug("HandleWorkflow websites for ResourceGroup {ResourceGroupName}. Azure websites: {AzureCount}, DB websites: {DbCount}", resourceGroupSettings.Name, standardLogicAppSites.Count, dbWebSitesinResourceGroups?.Count ?? 0);

        // Builds the same kind of union as for workflows, but from stored websites and the sites
        // Azure returns.
        IEnumerable<string> azureIds = dbWebSitesinResourceGroups.Select(w => w.AzureId)
                 .Concat(standardLogicAppSites.Select(w => w.Id))
                 .Distinct(StringComparer.CurrentCultureIgnoreCase);

        foreach (var websiteId in azureIds)
        {
            try
            {
                DbWebSite dbWebsite = dbWebSitesinResourceGroups.FirstOrDefault(w => w.AzureId.Compare(websiteId, true));
                var azureWebsite = standardLogicAppSites.FirstOrDefault(w => w.Id.Compare(websiteId, true));

                // Skips ids for which neither lookup finds a match, so the handler is never called
                // with both sides empty.
                if (azureWebsite is null && dbWebsite is null)
                {
                    _logger.LogDebug("No website found in Azure or database for {websiteId}", websiteId);
                    continue;
                }

                // The database record or the Azure site may be null here, and the handler chain
                // decides what each case means.
                await standardWorkflowHandler.HandleWebsite(dbWebsite, azureWebsite, dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error when handling websiteId {websiteId} in (ResourceGroupHandlerBase), Continue to the next websiteId", websiteId);
            }
        }
    }

    /// <summary>
    /// Splits stored workflows by WebSiteName. A null, empty or whitespace name counts as
    /// consumption, and any other value counts as standard. The result is returned as (standard,
    /// consumption).
    /// </summary>
    private (List<DbWorkflow>, List<DbWorkflow>) GetDbWorkflowsByType(List<DbWorkflow> dbWorkflowsInResourceGroup)
    {
        List<DbWorkflow> dbStandardWorkflows = [];
        List<DbWorkflow> dbConsumptionWorkflows = [];

        foreach (var dbWorkflow in dbWorkflowsInResourceGroup)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName))
                {
                    dbConsumptionWorkflows.Add(dbWorkflow);
                    continue;
                }

                dbStandardWorkflows.Add(dbWorkflow);
            }
            catch (Exception ex)
            {
                // A workflow that throws during classification is left out of both lists.
                _logger.LogError(ex, "Error when getting workflows by type in ({className}), Continue to the next workflow. Workflow list is missing one or more workflows", GetType().Name);
            }
        }

        // Returns copies of both lists in the order of the input.
        return (dbStandardWorkflows.ToList(), dbConsumptionWorkflows.ToList());
    }
}
