/*
 * Handles a Function App that the settings mark as tracked, because both the resource group and
 * subscription are enabled, but that Azure did not return, moving its stored row to the
 * ActiveInConfig status. When the row exists with another status only the status field is changed
 * and saved; name, location and the rest keep their stored values. The workflow step runs in every
 * handled case, even when no row exists at all. Any other combination goes to the successor.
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
///     Handler for processing Function App objects that are active in Config and to be tracked in Gallerel.
/// </summary>
public class ActiveInConfigWebsiteHandler(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IStandardWorkflowHandlerFactory standardWorkflowHandlerFactory,
    ILogger<ActiveInConfigWebsiteHandler> logger) : WebsiteHandlerBase(webSitesDataAccess, workflowsDataAccess,
    azureApiService, standardWorkflowHandlerFactory, logger)
{
    /// <inheritdoc />
    public override async Task HandleWebsite(DbWebSite? dbWebsiteInResourceGroup,
        WebSiteDto azureWebsiteInResourceGroup, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleWebsite", GetType().Name);

        var isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        // Process in this handler
        if (isEnabled && azureWebsiteInResourceGroup == null)
        {
            try
            {
                // Update only when a row exists and is not already ActiveInConfig, so repeated
                // runs do not save the same status again. With no stored row nothing is inserted,
                // as there is no Azure data to build one from.
                var update = dbWebsiteInResourceGroup != null &&
                             dbWebsiteInResourceGroup.InternalStatus != InternalStatus.ActiveInConfig;

                // The repeated null check lets the compiler's nullable analysis treat the row as
                // non-null inside the block.
                if (update && dbWebsiteInResourceGroup != null)
                {
                    // Updating DB to reflect current status
                    _logger.LogDebug(
                        "Updating dbWebsiteInResourceGroup: {dbWebsiteInResourceGroup}, azureWebsite:{azureWebsiteInResourceGroup} to ActiveInConfig in resource Group: {dbResourceGroup}",
                        dbWebsiteInResourceGroup.AzureName,
                        azureWebsiteInResourceGroup?.Name, dbResourceGroup?.Name);

                    dbWebsiteInResourceGroup.InternalStatus = InternalStatus.ActiveInConfig;

                    dbWebsiteInResourceGroup =
                        await _webSitesDataAccess.UpdateAsync(dbWebsiteInResourceGroup);
                }

                // Both site arguments may be null here: the Azure site always is, and the row is
                // when none was stored.
                await HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup,
                    dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                // Logged and rethrown so the failure reaches the caller.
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

                // Without a successor the call ends here with no change.
                await _successor.HandleWebsite(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup, dbResourceGroup,
                    resourceGroupSettings, subscriptionSettings);
            }
        }
    }
}
