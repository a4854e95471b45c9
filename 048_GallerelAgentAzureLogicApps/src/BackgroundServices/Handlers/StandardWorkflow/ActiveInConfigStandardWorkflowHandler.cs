/*
 * Sets a Standard workflow's database record to ActiveInConfig, with provisioning state "Unknown",
 * when its resource group and its subscription are both enabled but Azure returned no workflow for
 * it. The handler is one link of a chain: any other case goes unchanged to the successor, if one
 * is set. A failing update is logged as critical and rethrown to the caller.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;

/// <summary>
/// Standard Workflow found in the settings (enabled) but no longer in Azure: marked ActiveInConfig (as its consumption counterpart does).
/// </summary>
public class ActiveInConfigStandardWorkflowHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, ILogger<ActiveInConfigStandardWorkflowHandler> logger) : StandardWorkflowHandlerBase(webSitesDataAccess, workflowsDataAccess)
{
    private readonly ILogger<ActiveInConfigStandardWorkflowHandler> _logger = logger;

    public override async Task HandleStandardWorkflow(DbWebSite dbWebsiteInResourceGroup, WebSiteDto azureWebsite, DbWorkflow dbStandardWorkflowInSite,
        StandardWorkFlowDto azureStandardWorkflow, DbResourceGroup dbResourceGroup, ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleStandardWorkflow", GetType().Name);

        // Both the resource group and the subscription must be enabled; if either is disabled, the
        // case goes to the successor.
        bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        if (isEnabled && azureStandardWorkflow == null)
        {
            try
            {
                // Records already ActiveInConfig or Inactive are left as they are, so repeated
                // runs write nothing. A null record is skipped too, and then the chain ends here
                // without reaching the successor.
                if (dbStandardWorkflowInSite != null && dbStandardWorkflowInSite.InternalStatus != InternalStatus.ActiveInConfig && dbStandardWorkflowInSite.InternalStatus != InternalStatus.Inactive)
                {
                    dbStandardWorkflowInSite.InternalStatus = InternalStatus.ActiveInConfig;
                        dbStandardWorkflowInSite.ProvisioningState = "Unknown";
                    // The record returned by the update replaces the local one, so the log line
                    // shows the stored AzureName.
                    dbStandardWorkflowInSite = await _workflowsDataAccess.UpdateAsync(dbStandardWorkflowInSite);
                    _logger.LogDebug("Updated workflow with AzureName {dbWorkflowAzureName}", dbStandardWorkflowInSite.AzureName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in {className} - HandleStandardWorkflow", GetType().Name);
                throw;
            }
        }
        else if (_successor != null)
        {
            _logger.LogDebug("Passing on to successor from {className}", GetType().Name);
            // The successor receives the same seven arguments unchanged.
            await _successor.HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsite, dbStandardWorkflowInSite, azureStandardWorkflow, dbResourceGroup, resourceGroupSettings, subscriptionSettings);
        }
    }
}
