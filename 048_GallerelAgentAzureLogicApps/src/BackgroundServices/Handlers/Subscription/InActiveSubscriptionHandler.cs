/*
 * Marks a subscription as Inactive in the database when its settings have it disabled and Azure
 * returned no matching subscription, and then still walks its configured resource groups. It is
 * one link of the subscription handler chain, so a request it does not match goes to _successor
 * unchanged. The stored row is written only when it is absent or when one of its name, id or
 * status fields differs from the settings, so repeated runs with the same settings cause no
 * writes.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription
{
    /// <summary>
    /// Subscription is found in the config but non existing in azure and are set to disabled.
    /// </summary>
    public class InActiveSubscriptionHandler(IResourceGroupsDataAccess resourceGroupsDataAccess,
                                             ISubscriptionsDataAccess subscriptionsDataAccess,
                                             IResourceGroupHandlerFactory resourceGroupHandlerFactory,
                                             IAzureApiService azureApiService,
                                             ILogger<InActiveSubscriptionHandler> logger) : SubscriptionHandlerBase(resourceGroupsDataAccess, subscriptionsDataAccess, resourceGroupHandlerFactory, azureApiService, logger)
    {
        public override async Task HandleRequest(SubscriptionSettings subscriptionSettings, DbSubscription dbSubscription, SubscriptionDTO azureSubscription)
        {
            _logger.LogDebug("Start in {className} - HandleRequest", GetType().Name);

            // Both conditions must hold. A disabled subscription that Azure still returns, or an
            // enabled one that Azure lacks, falls to the else branch.
            if (!subscriptionSettings.Enabled && azureSubscription == null)
            {
                try
                {
                    bool insert = false;
                    // With no stored row, a blank DbSubscription is filled and inserted below. The
                    // update flag is still computed against that blank object, but the insert
                    // branch takes precedence.
                    if (dbSubscription == null)
                    {
                        insert = true;
                        dbSubscription = new DbSubscription();
                    }

                    // The flag is true when any one of the four fields differs. For example, a
                    // stored row with matching names and id but InternalStatus Active gives true
                    // and is rewritten as Inactive. Both AzureName and DisplayName are checked
                    // against the settings Name.
                    bool update = !(dbSubscription.AzureName.Compare(subscriptionSettings.Name, true) && 
                                    dbSubscription.DisplayName.Compare(subscriptionSettings.Name, true) && 
                                    dbSubscription.AzureId == subscriptionSettings.GetAzureId && 
                                    dbSubscription.InternalStatus == InternalStatus.Inactive);

                    if (insert || update)
                    {
                        _logger.LogTrace("Setting dbSubscription with AzureName {dbSubscription} to Inactive. Insert is: {insert}, Update is: {update}", dbSubscription.AzureName, insert, update);

                        dbSubscription.AzureName = subscriptionSettings.Name;
                        dbSubscription.AzureId = subscriptionSettings.GetAzureId;
                        dbSubscription.DisplayName = subscriptionSettings.Name;
                        dbSubscription.InternalStatus = InternalStatus.Inactive;

                        if (insert)
                        {
                            // The record returned by the data access replaces the local one,
                            // because HandleResourceGroup reads dbSubscription.SubscriptionId from
                            // it to select the stored resource groups.
                            dbSubscription = await _subscriptionsDataAccess.InsertAsync(dbSubscription);
                            _logger.LogDebug("Inserted new dbSubscription with AzureName {dbSubscription}", dbSubscription.AzureName);
                        }
                        else if (update)
                        {
                            dbSubscription = await _subscriptionsDataAccess.UpdateAsync(dbSubscription);
                            _logger.LogDebug("Updated dbSubscription with AzureName {dbSubscription}", dbSubscription.AzureName);
                        }
                    }
                    else
                    {
                        _logger.LogDebug("Subscription {SubscriptionName} already at {Status} in {ClassName}, no DB update needed",
                            subscriptionSettings.Name, nameof(InternalStatus.Inactive), GetType().Name);
                    }

                    // Runs whether or not a write happened, so the resource groups of an unchanged
                    // inactive subscription are still reconciled.
                    await HandleResourceGroup(subscriptionSettings.ResourceGroups, subscriptionSettings, dbSubscription);
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "Error in {ClassName} - HandleRequest", GetType().Name);

                    // Rethrown after logging so the caller sees the failure. Errors in single
                    // resource groups are caught inside HandleResourceGroup and do not reach here.
                    throw;
                }
            }
            else
            {
                // SubscriptionHandlerFactory puts this handler last in the chain, so there
                // _successor is null and a request that no handler matched ends here with no
                // action.
                if (_successor != null)
                {
                    _logger.LogDebug("Passing request to successor from {className} - HandleRequest", GetType().Name);
                    await _successor.HandleRequest(subscriptionSettings, dbSubscription, azureSubscription);
                }
            }
        }
    }
}
