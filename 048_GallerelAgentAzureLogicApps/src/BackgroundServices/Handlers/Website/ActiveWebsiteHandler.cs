/*
 * Reconciles a Function App that Azure returned and that the settings mark as tracked, because
 * both the resource group and subscription are enabled, storing it with the Active status. A
 * missing row is inserted; an existing row is rewritten from the Azure data when any compared
 * field or its status differs, and left untouched otherwise. The site's standard workflows are
 * then handled through the base class whether or not anything was written. Every other combination
 * of the enabled flag and Azure presence is forwarded to the successor.
 */
using Microsoft.Extensions.Logging;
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
///     Handler for processing Function App objects that are active in Azure and to be tracked in Gallerel.
/// </summary>
public class ActiveWebsiteHandler(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IStandardWorkflowHandlerFactory standardWorkflowHandlerFactory,
    ILogger<ActiveWebsiteHandler> logger) : WebsiteHandlerBase(webSitesDataAccess, workflowsDataAccess,
    azureApiService, standardWorkflowHandlerFactory, logger)
{
    /// <inheritdoc />
    public override async Task HandleWebsite(DbWebSite? dbWebsiteInResourceGroup,
        WebSiteDto azureWebsiteInResourceGroup, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleWebsite", GetType().Name);

        // Both settings must be enabled; a disabled subscription overrides an enabled resource
        // group.
        var isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        // Process in this handler
        if (isEnabled && azureWebsiteInResourceGroup != null)
        {
            try
            {
                var insert = false;

                // A site seen in Azure with no stored row becomes a new row keyed by its Azure id,
                // subscription and resource group; its other fields are filled from Azure below.
                if (dbWebsiteInResourceGroup == null)
                {
                    insert = true;

                    // new object
                    dbWebsiteInResourceGroup = new DbWebSite
                    {
                        AzureId = azureWebsiteInResourceGroup.Id,
                        SubscriptionId = dbResourceGroup.Subscription.SubscriptionId,
                        ResourceGroupId = dbResourceGroup.ResourceGroupId
                    };
                }

                // A row in another status, for example ActiveInAzure after its resource group was
                // re-enabled, fails the first test and is rewritten as Active even when every
                // other field matches. Null Azure properties compare as Enabled false and State
                // "Unknown". A location difference triggers an update on its own.
                var update =

                    !(dbWebsiteInResourceGroup.InternalStatus == InternalStatus.Active &&
                      dbWebsiteInResourceGroup.Enabled == (azureWebsiteInResourceGroup.Properties?.Enabled ?? false) &&
                      dbWebsiteInResourceGroup.Name.Compare(azureWebsiteInResourceGroup.Name, true) &&
                      dbWebsiteInResourceGroup.AzureName.Compare(azureWebsiteInResourceGroup.Name, true) &&
                      dbWebsiteInResourceGroup.State.Compare(azureWebsiteInResourceGroup.Properties?.State ?? "Unknown", true))

                    || !dbWebsiteInResourceGroup.Location.Compare(azureWebsiteInResourceGroup.Location, true);

                // With insert true the insert path below is taken and the update path skipped, so
                // a new row is saved exactly once.
                if (insert | update)
                {
                    _logger.LogTrace(
                        "Setting dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup} to Active. Insert is: {insert}, Update is: {update}",
                        azureWebsiteInResourceGroup.Name, insert, update);

                    // The same defaults used in the comparison are stored, so the next run finds
                    // no difference for an unchanged site.
                    dbWebsiteInResourceGroup.Enabled = azureWebsiteInResourceGroup.Properties?.Enabled ?? false;
                    dbWebsiteInResourceGroup.State =
                        azureWebsiteInResourceGroup.Properties?.State ?? "Unknown";
                    dbWebsiteInResourceGroup.AzureName = azureWebsiteInResourceGroup.Name;
                    dbWebsiteInResourceGroup.Name = azureWebsiteInResourceGroup.Name;
                    dbWebsiteInResourceGroup.Location = azureWebsiteInResourceGroup.Location;

                    // Status is set before either save, so both the insert and the update persist
                    // it.
                    dbWebsiteInResourceGroup.InternalStatus = InternalStatus.Active;

                    if (insert)
                    {
                        dbWebsiteInResourceGroup =
                            await _webSitesDataAccess.InsertAsync(dbWebsiteInResourceGroup);

                        _logger.LogDebug(
                            "Inserted new dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup}",
                            dbWebsiteInResourceGroup.AzureName);
                    }
                    else if (update)
                    {
                        // Replacing the local variable with the returned object passes that object
                        // on to the workflow step.
                        dbWebsiteInResourceGroup =
                            await _webSitesDataAccess.UpdateAsync(dbWebsiteInResourceGroup);

                        _logger.LogDebug(
                            "Updated dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup}",
                            dbWebsiteInResourceGroup.AzureName);
                    }
                }

                await HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup,
                    dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                // Rethrowing after the critical log skips this site's workflow processing and
                // leaves recovery to the caller.
                _logger.LogCritical(ex, "Error in {className} - HandleWebsite", GetType().Name);
                throw;
            }
        }
        else
        {
            // Pass on request to next Handler in the Chain or skip if none exists
            if (_successor != null)
            {
                // Reached when the settings are disabled or Azure has no such site; with no
                // successor the call does nothing.
                _logger.LogDebug(
                    "Passing request to successor from {className} - HandleWebsite. dbWebsiteInResourceGroup {dbWebsiteInResourceGroup}, azureWebsiteInResourceGroup: {azureWebsiteInResourceGroup}, dbResourceGroup {dbResourceGroup}",
                    GetType().Name, dbWebsiteInResourceGroup?.Name, azureWebsiteInResourceGroup?.Name,
                    dbResourceGroup?.Name);

                await _successor.HandleWebsite(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup, dbResourceGroup,
                    resourceGroupSettings, subscriptionSettings);
            }
        }
    }
}
