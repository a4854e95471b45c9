/*
 * Handles a subscription that the configuration has disabled but the cloud still reports. Its
 * database record is inserted or updated with status ActiveInAzure, and its configured resource
 * groups are then processed through HandleResourceGroup. Any other mix of settings and cloud data
 * goes unchanged to the next handler. A request handled here never reaches a successor, and a
 * failure while saving or handling resource groups is logged and rethrown.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription;

/// <summary>
/// Defines the <see cref="ActiveInAzureSubscriptionHandler" />.
/// </summary>
public class ActiveInAzureSubscriptionHandler : SubscriptionHandlerBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveInAzureSubscriptionHandler"/> class.
    /// </summary>
    /// <param name="resourceGroupsDataAccess">The resourceGroupsDataAccess<see cref="IResourceGroupsDataAccess"/>.</param>
    /// <param name="subscriptionsDataAccess">The subscriptionDataAccess<see cref="ISubscriptionsDataAccess"/>.</param>
    /// <param name="resourceGroupHandlerFactory">The resourceGroupHandlerFactory<see cref="IResourceGroupHandlerFactory"/>.</param>
    /// <param name="azureApiService">The azureApiService<see cref="IAzureApiService"/>.</param>
    /// <param name="logger">The logger<see cref="ILogger{ActiveInAzureSubscriptionHandler}"/>.</param>
    public ActiveInAzureSubscriptionHandler(
        IResourceGroupsDataAccess resourceGroupsDataAccess, ISubscriptionsDataAccess subscriptionsDataAccess,
        IResourceGroupHandlerFactory resourceGroupHandlerFactory, IAzureApiService azureApiService,
        ILogger<ActiveInAzureSubscriptionHandler> logger) :
        base(resourceGroupsDataAccess, subscriptionsDataAccess, resourceGroupHandlerFactory, azureApiService, logger)
    {
    }

    /// <summary>
    /// The HandleRequest.
    /// </summary>
    /// <param name="subscriptionSettings">The subscriptionSettings<see cref="SubscriptionSettings"/>.</param>
    /// <param name="dbSubscription">The dbSubscription<see cref="DbSubscription"/>.</param>
    /// <param name="azureSubscription">The azureSubscription<see cref="SubscriptionDTO"/>.</param>
    /// <returns>The <see cref="Task"/>.</returns>
    public override async Task HandleRequest(
        SubscriptionSettings subscriptionSettings, DbSubscription dbSubscription,
        SubscriptionDTO azureSubscription)
    {
        _logger.LogDebug(message: "Start in {className} - HandleRequest", GetType().Name);

        // Disabled in settings with a cloud DTO present is the only case taken here. Enabled
        // subscriptions, and disabled ones the cloud does not report, go straight to the
        // successor.
        if (!subscriptionSettings.Enabled && azureSubscription != null)
        {
            try
            {
                var insert = false;

                // With no stored record yet, a blank DbSubscription is created in memory and
                // flagged for insertion, so the comparisons below run against its default values.
                if (dbSubscription == null)
                {
                    insert = true;
                    dbSubscription = new DbSubscription();
                }

                // A write is needed if any stored field differs from what this pass would set; the
                // name checks use the Compare extension with true as its second argument. Example:
                // a record with matching names and id but stored as Active gets update true from
                // the status check alone, and is rewritten as ActiveInAzure.
                var update = !dbSubscription.AzureName.Compare(azureSubscription.DisplayName, true) ||
                             !dbSubscription.DisplayName.Compare(subscriptionSettings.Name, true) ||
                             dbSubscription.AzureId != subscriptionSettings.GetAzureId ||
                             dbSubscription.InternalStatus != InternalStatus.ActiveInAzure;

                if (insert || update)
                {
                    _logger.LogTrace("Setting dbSubscription with AzureName {dbSubscription} to ActiveInAzure. Insert is: {insert}, Update is: {update}", azureSubscription.DisplayName, insert, update);

                    // The cloud display name, the configured id and name, and the new status are
                    // all assigned before the save, so one write brings the whole record in step.
                    dbSubscription.AzureName = azureSubscription.DisplayName;
                    dbSubscription.AzureId = subscriptionSettings.GetAzureId;
                    dbSubscription.DisplayName = subscriptionSettings.Name;
                    dbSubscription.InternalStatus = InternalStatus.ActiveInAzure;

                    if (insert)
                    {
                        // The record returned by InsertAsync replaces the local one, so
                        // HandleResourceGroup below receives what the data access returned.
                        dbSubscription = await _subscriptionsDataAccess.InsertAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Inserted new dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                    else if (update)
                    {
                        // Only an existing, changed record reaches this branch. A new record is
                        // always written by the insert branch, so each pass makes at most one
                        // write.
                        dbSubscription = await _subscriptionsDataAccess.UpdateAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Updated dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                }
                else
                {
                    _logger.LogDebug("Subscription {SubscriptionName} already at {Status} in {ClassName}, no DB update needed",
                        subscriptionSettings.Name, InternalStatus.ActiveInAzure.ToString(), GetType().Name);
                }

                // Resource groups are processed whether or not the record changed. The return
                // stops the request here so no successor also handles it.
                await HandleResourceGroup(subscriptionSettings.ResourceGroups, subscriptionSettings, dbSubscription).ConfigureAwait(false);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, message: "Error in {className} - HandleRequest", GetType().Name);
                // Rethrowing after logging leaves the successor uncalled and passes the original
                // exception to the caller.
                throw;
            }
        }

        if (_successor != null)
        {
            _logger.LogDebug(message: "Passing on to successor from {className} - HandleRequest", GetType().Name);
            await _successor.HandleRequest(subscriptionSettings, dbSubscription, azureSubscription)
                .ConfigureAwait(false);
        }
    }
}
