/*
 * Reconciles one Azure Function App site with its database row when Azure returned the site but
 * its resource group or subscription setting is disabled, storing it with the ActiveInAzure
 * status. It is one link in a chain: it acts only when the combined enabled flag is false and an
 * Azure site is present, and otherwise hands the same arguments to the successor held by the
 * shared base class. Each of the four website handlers shown claims a different combination of the
 * enabled flag and Azure presence, so when all four are linked exactly one of them acts on a given
 * call.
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
///     Handler for processing Function App objects that are active in Azure but not enabled for tracking in Gallerel.
/// </summary>
public class ActiveInAzureWebsiteHandler(
    IWebSitesDataAccess webSitesDataAccess,
    IWorkflowsDataAccess workflowsDataAccess,
    IAzureApiService azureApiService,
    IStandardWorkflowHandlerFactory standardWorkflowHandlerFactory,
    ILogger<ActiveInAzureWebsiteHandler> logger) : WebsiteHandlerBase(webSitesDataAccess, workflowsDataAccess,
    azureApiService, standardWorkflowHandlerFactory, logger)
{
    /// <inheritdoc />
    public override async Task HandleWebsite(DbWebSite? dbWebsiteInResourceGroup,
        WebSiteDto azureWebsiteInResourceGroup, DbResourceGroup dbResourceGroup,
        ResourceGroupSettings resourceGroupSettings, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleWebsite", GetType().Name);

        // The site counts as enabled only when both levels are; for example a resource group with
        // Enabled true under a subscription with Enabled false gives false, which routes an
        // Azure-present site to this handler.
        var isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        // Process in this handler
        if (!isEnabled && azureWebsiteInResourceGroup != null)
        {
            try
            {
                var insert = false;

                // No stored row means the site is new to the database; a row is built with only
                // its keys here and saved by the insert branch below.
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

                // An update is needed when any compared field differs from Azure or the row holds
                // another status. Missing Azure properties are read as Enabled false and State
                // "Unknown", so a row with Enabled true and State "Running" against a site with
                // null properties gives update true. Location sits outside the negated group, so a
                // location difference alone forces an update.
                var update =

                    !(dbWebsiteInResourceGroup.InternalStatus == InternalStatus.ActiveInAzure &&
                      dbWebsiteInResourceGroup.Enabled == (azureWebsiteInResourceGroup.Properties?.Enabled ?? false) &&
                      dbWebsiteInResourceGroup.Name.Compare(azureWebsiteInResourceGroup.Name, true) &&
                      dbWebsiteInResourceGroup.AzureName.Compare(azureWebsiteInResourceGroup.Name, true) &&
                      dbWebsiteInResourceGroup.State.Compare(azureWebsiteInResourceGroup.Properties?.State ?? "Unknown", true))

                    || !dbWebsiteInResourceGroup.Location.Compare(azureWebsiteInResourceGroup.Location, true);

                // For a new row the insert path wins over the update path below, so the row is
                // saved once, with InsertAsync.
                if (insert | update)
                {
                    _logger.LogTrace(
                        "Setting dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup} to ActiveInAzure. Insert is: {insert}, Update is: {update}",
                        azureWebsiteInResourceGroup.Name, insert, update);

                    // Every field is copied from Azure whenever either flag is set, not only the
                    // fields that differed.
                    dbWebsiteInResourceGroup.Enabled = azureWebsiteInResourceGroup.Properties?.Enabled ?? false;
                    dbWebsiteInResourceGroup.State =
                        azureWebsiteInResourceGroup.Properties?.State ?? "Unknown";
                    dbWebsiteInResourceGroup.AzureName = azureWebsiteInResourceGroup.Name;
                    dbWebsiteInResourceGroup.Name = azureWebsiteInResourceGroup.Name;
                    dbWebsiteInResourceGroup.Location = azureWebsiteInResourceGroup.Location;

                    dbWebsiteInResourceGroup.InternalStatus = InternalStatus.ActiveInAzure;

                    if (insert)
                    {
                        // The returned object replaces the local one so the workflow step below
                        // receives what the data-access layer produced.
                        dbWebsiteInResourceGroup =
                            await _webSitesDataAccess.InsertAsync(dbWebsiteInResourceGroup);

                        _logger.LogDebug(
                            "Inserted new dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup}",
                            dbWebsiteInResourceGroup.AzureName);
                    }
                    else if (update)
                    {
                        dbWebsiteInResourceGroup =
                            await _webSitesDataAccess.UpdateAsync(dbWebsiteInResourceGroup);

                        _logger.LogDebug(
                            "Updated dbWebsiteInResourceGroup with AzureName {dbWebsiteInResourceGroup}",
                            dbWebsiteInResourceGroup.AzureName);
                    }
                }

                // Standard workflows under the site are processed after any save, and also when
                // nothing changed.
                await HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsiteInResourceGroup,
                    dbResourceGroup, resourceGroupSettings, subscriptionSettings);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown with its stack trace kept, so the caller sees
                // the failure and no workflows are processed for this site.
                _logger.LogCritical(ex, "Error in {className} - HandleWebsite", GetType().Name);
                throw;
            }
        }
        else
        {
            // Pass on request to next Handler in the Chain or skip if none exists
            if (_successor != null)
            {
                // Without a successor this combination ends here with no action.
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
