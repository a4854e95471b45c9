/*
 * Handles a subscription that the configuration enables and the cloud reports. Its database record
 * is inserted or updated with status Active: AzureName comes from the cloud display name, and
 * DisplayName and AzureId come from the settings. The configured resource groups are processed
 * next. Disabled-but-reported and enabled-but-unreported subscriptions belong to the other
 * handlers, and anything not matched here goes unchanged to the successor. Handled requests end
 * here, and failures are logged at critical level and rethrown.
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
/// Defines the <see cref="ActiveSubscriptionHandler" />.
/// </summary>
public class ActiveSubscriptionHandler : SubscriptionHandlerBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveSubscriptionHandler"/> class.
    /// </summary>
    /// <param name="resourceGroupsDataAccess">The resourceGroupsDataAccess<see cref="IResourceGroupsDataAccess"/>.</param>
    /// <param name="subscriptionsDataAccess">The subscriptionDataAccess<see cref="ISubscriptionsDataAccess"/>.</param>
    /// <param name="resourceGroupHandlerFactory">The resourceGroupHandlerFactory<see cref="IResourceGroupHandlerFactory"/>.</param>
    /// <param name="azureApiService">The azureApiService<see cref="IAzureApiService"/>.</param>
    /// <param name="logger">The logger<see cref="ILogger{ActiveSubscriptionHandler}"/>.</param>
    public ActiveSubscriptionHandler(
        IResourceGroupsDataAccess resourceGroupsDataAccess, ISubscriptionsDataAccess subscriptionsDataAccess,
        IResourceGroupHandlerFactory resourceGroupHandlerFactory, IAzureApiService azureApiService,
        ILogger<ActiveSubscriptionHandler> logger) :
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

        // Settings and cloud agree here: the subscription is enabled in settings and a cloud DTO
        // is present.
        if (subscriptionSettings.Enabled && azureSubscription != null)
        {
            try
            {
                var insert = false;

                // With no stored record, a blank one is made in memory and flagged for insert, so
                // the checks below compare against its defaults.
                if (dbSubscription == null)
                {
                    insert = true;
                    dbSubscription = new DbSubscription();
                }

                // Any differing field forces a write. Example: a record stored as ActiveInConfig,
                // with the configured name as its AzureName, that the cloud now reports under a
                // different display name fails both the AzureName and status checks. It is
                // therefore updated to Active with the cloud name.
                var update = !dbSubscription.AzureName.Compare(azureSubscription.DisplayName, true) ||
                             !dbSubscription.DisplayName.Compare(subscriptionSettings.Name, true) ||
                             dbSubscription.AzureId != subscriptionSettings.GetAzureId ||
                             dbSubscription.InternalStatus != InternalStatus.Active;

                if (insert || update)
                {
                    // The name logged here is the stored one, read before it is overwritten below.
                    _logger.LogTrace("Setting dbSubscription with AzureName {dbSubscription} to Active. Insert is: {insert}, Update is: {update}", dbSubscription.AzureName, insert, update);

                    // All four fields are assigned before one save, so a single write brings the
                    // record fully in step.
                    dbSubscription.AzureName = azureSubscription.DisplayName;
                    dbSubscription.AzureId = subscriptionSettings.GetAzureId;
                    dbSubscription.DisplayName = subscriptionSettings.Name;
                    dbSubscription.InternalStatus = InternalStatus.Active;

                    if (insert)
                    {
                        // The record returned by InsertAsync replaces the local one, so
                        // resource-group handling uses what the data access returned.
                        dbSubscription = await _subscriptionsDataAccess.InsertAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Inserted new dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                    else if (update)
                    {
                        // Only an existing, changed record gets here. Insert takes precedence, so
                        // each pass writes at most once.
                        dbSubscription = await _subscriptionsDataAccess.UpdateAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Updated dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                }
                else
                {
                    _logger.LogDebug("Subscription {SubscriptionName} already at {Status} in {ClassName}, no DB update needed",
                        subscriptionSettings.Name, InternalStatus.Active.ToString(), GetType().Name);
                }

                // Resource groups are processed once the record is current, including when nothing
                // was written. The return keeps the successor from handling the same subscription.
                await HandleResourceGroup(subscriptionSettings.ResourceGroups, subscriptionSettings, dbSubscription).ConfigureAwait(false);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, message: "Error in {ClassName} - HandleRequest", GetType().Name);
                // Rethrowing after the critical log skips the successor and passes the original
                // exception to the caller.
                throw;
            }
        }

        // A request that no handler in the chain matches ends at the last handler without any
        // write.
        if (_successor != null)
        {
            _logger.LogDebug(message: "Passing request to successor from {className} - HandleRequest", GetType().Name);
            await _successor.HandleRequest(subscriptionSettings, dbSubscription, azureSubscription)
                .ConfigureAwait(false);
        }
    }
}
