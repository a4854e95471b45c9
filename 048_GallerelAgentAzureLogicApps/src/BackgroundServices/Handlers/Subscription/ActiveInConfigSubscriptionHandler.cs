/*
 * Handles a subscription that the configuration enables but the cloud does not report. Its
 * database record is inserted or updated with status ActiveInConfig, using only configured values,
 * and its configured resource groups are then processed. Requests outside that case pass unchanged
 * to the successor. A handled request stops here, and any failure in saving or resource-group
 * handling is logged at critical level and rethrown.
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
/// Defines the <see cref="ActiveInConfigSubscriptionHandler" />.
/// </summary>
public class ActiveInConfigSubscriptionHandler : SubscriptionHandlerBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ActiveInConfigSubscriptionHandler"/> class.
    /// </summary>
    /// <param name="resourceGroupsDataAccess">The resourceGroupsDataAccess<see cref="IResourceGroupsDataAccess"/>.</param>
    /// <param name="subscriptionsDataAccess">The subscriptionDataAccess<see cref="ISubscriptionsDataAccess"/>.</param>
    /// <param name="resourceGroupHandlerFactory">The resourceGroupHandlerFactory<see cref="IResourceGroupHandlerFactory"/>.</param>
    /// <param name="azureApiService">The azureApiService<see cref="IAzureApiService"/>.</param>
    /// <param name="logger">The logger<see cref="ILogger{ActiveInConfigSubscriptionHandler}"/>.</param>
    public ActiveInConfigSubscriptionHandler(
        IResourceGroupsDataAccess resourceGroupsDataAccess, ISubscriptionsDataAccess subscriptionsDataAccess,
        IResourceGroupHandlerFactory resourceGroupHandlerFactory, IAzureApiService azureApiService,
        ILogger<ActiveInConfigSubscriptionHandler> logger) :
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

        // Enabled with no cloud DTO is the only case taken here. Because there is no cloud data,
        // every field written below comes from the settings.
        if (subscriptionSettings.Enabled && azureSubscription == null)
        {
            try
            {
                var insert = false;

                // Without a stored record, a new one is created in memory and flagged for insert,
                // so the checks below compare against its defaults.
                if (dbSubscription == null)
                {
                    insert = true;
                    dbSubscription = new DbSubscription();
                }

                // AzureName is compared with the configured Name because no cloud name exists in
                // this case. Example: a record stored as Active under its cloud display name that
                // the cloud no longer reports differs in status and possibly in AzureName. Update
                // becomes true, and the record is rewritten as ActiveInConfig with AzureName set
                // to the configured name.
                var update = !dbSubscription.AzureName.Compare(subscriptionSettings.Name, true) ||
                             !dbSubscription.DisplayName.Compare(subscriptionSettings.Name, true) ||
                             dbSubscription.AzureId != subscriptionSettings.GetAzureId ||
                             dbSubscription.InternalStatus != InternalStatus.ActiveInConfig;

                if (insert || update)
                {
                    // The name logged here is the stored one, read before the assignments below.
                    _logger.LogTrace("Setting dbSubscription with AzureName {dbSubscription} to ActiveInConfig. Insert is: {insert}, Update is: {update}", dbSubscription.AzureName, insert, update);

                    // AzureName and DisplayName both take the configured Name, so the two are
                    // equal for records written with this status.
                    dbSubscription.AzureName = subscriptionSettings.Name;
                    dbSubscription.AzureId = subscriptionSettings.GetAzureId;
                    dbSubscription.DisplayName = subscriptionSettings.Name;
                    dbSubscription.InternalStatus = InternalStatus.ActiveInConfig;

                    if (insert)
                    {
                        // The record returned by InsertAsync replaces the local one and is what
                        // HandleResourceGroup receives.
                        dbSubscription = await _subscriptionsDataAccess.InsertAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Inserted new dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                    else if (update)
                    {
                        // Only an existing, changed record reaches this branch. A new record is
                        // written once, by the insert branch.
                        dbSubscription = await _subscriptionsDataAccess.UpdateAsync(dbSubscription).ConfigureAwait(false);
                        _logger.LogDebug("Updated dbSubscription with AzureName {dbSubscription}",
                            dbSubscription.AzureName);
                    }
                }
                else
                {
                    _logger.LogDebug("Subscription {SubscriptionName} already at {Status} in {ClassName}, no DB update needed",
                        subscriptionSettings.Name, InternalStatus.ActiveInConfig.ToString(), GetType().Name);
                }

                // Resource groups are processed even when no write happened. The return keeps the
                // successor from also handling this subscription.
                await HandleResourceGroup(subscriptionSettings.ResourceGroups, subscriptionSettings, dbSubscription).ConfigureAwait(false);
                return;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, message: "Error in {ClassName} - HandleRequest", GetType().Name);
                // After logging, the exception is rethrown: the successor is not called and the
                // caller sees the original exception.
                throw;
            }
        }

        // With no successor set, a request that no handler matched ends here without any write.
        if (_successor != null)
        {
            _logger.LogDebug(message: "Passing request to successor from {className} - HandleRequest", GetType().Name);
            await _successor.HandleRequest(subscriptionSettings, dbSubscription, azureSubscription)
                .ConfigureAwait(false);
        }
    }
}
