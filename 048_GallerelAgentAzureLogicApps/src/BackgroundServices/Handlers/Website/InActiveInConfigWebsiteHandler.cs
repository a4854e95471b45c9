/*
 * Handles a Function App that Azure did not return and whose resource group or subscription
 * setting is disabled, marking any stored row Inactive. Only the status field changes, and a
 * missing row stays missing since there is neither Azure data nor a tracking setting to build one
 * from. The workflow step then runs for the site, and all other combinations go to the successor.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;

/// <summary>
///     Handler for processing Function App objects that should be InActive in Gallerel.
/// </summary>
public class InActiveInConfigWebsiteHandler(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IStandardWorkflowHandlerFactory standardWorkflowHandlerFactory,
    ILogger<InActiveInConfigWebsiteHandler> logger) : WebsiteHandlerBase(webSitesDataAccess, workflowsDataAccess,
    azureApiService, standardWorkflowHandlerFactory, logger)
{
    /// <inheritdoc />
    public override async Task HandleWebsite(DbWebSite? dbWebsiteInResourceGroup,
        WebSiteDto azureWebsiteInResourceGroup, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleWebsite", GetType().Name);

        // False unless both levels are enabled, so either one being disabled qualifies for this
        // handler.
        var isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        // Process in this handler
        if (!isEnabled && azureWebsiteInResourceGroup == null)
        {
            try
            {
                // A row already Inactive is not saved again, so an unchanged site causes no
                // website write here.
                var update = dbWebsiteInResourceGroup != null &&
                             dbWebsiteInResourceGroup.InternalStatus != InternalStatus.Inactive;

                if (update && dbWebsiteInResourceGroup != null)
                {
                    // Updating DB to reflect current status
                    _logger.LogTrace(
                        "Updating dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup} to Inactive",
                        dbWebsiteInResourceGroup.AzureName);

                    // Other stored fields keep the values last copied from Azure.
                    dbWebsiteInResourceGroup.InternalStatus = InternalStatus.Inactive;

                    dbWebsiteInResourceGroup =
                        await _webSitesDataAccess.UpdateAsync(dbWebsiteInResourceGroup);
                }

                // Runs even when no row exists, in which case the row argument is null as well as
                // the Azure site.
                await HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup,
                    dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                // Logged and rethrown so the caller sees the failure.
                _logger.LogCritical(ex, "Error in {className} - HandleWebsite", GetType().Name);
                throw;
            }
        }
        else
        {
            // Pass on request to next Handler in the Chain or skip if none exists
            if (_successor != null)
            {
                _logger.LogDebug(
                    "Passing request to successor from {className} - HandleWebsite. dbWebsiteInResourceGroup {dbWebsiteInResourceGroup}, azureWebsiteInResourceGroup: {azureWebsiteInResourceGroup}, dbResourceGroup {dbResourceGroup}",
                    GetType().Name, dbWebsiteInResourceGroup?.Name, azureWebsiteInResourceGroup?.Name,
                    dbResourceGroup?.Name);

                // With no successor, requests this handler declines end here.
                await _successor.HandleWebsite(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup, dbResourceGroup,
                    resourceGroupSettings, subscriptionSettings);
            }
        }
    }
}
