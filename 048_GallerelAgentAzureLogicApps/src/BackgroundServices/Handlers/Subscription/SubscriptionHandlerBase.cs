/*
 * Holds what every subscription handler shares: the link to the next handler and the
 * per-resource-group walk that each of them ends with. Handlers are chained through SetSuccessor,
 * and each HandleRequest override either handles a request or forwards it to _successor.
 * HandleResourceGroup loads the stored and the Azure resource groups of one subscription once. It
 * then pairs each configured group with its matches and passes them to the head of the resource
 * group handler chain.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription
{
    public abstract class SubscriptionHandlerBase
    {
        /// <summary>
        /// Null for the last handler in a chain, which is why the overrides check it before
        /// forwarding.
        /// </summary>
        protected SubscriptionHandlerBase _successor;
        protected readonly ISubscriptionsDataAccess _subscriptionsDataAccess;
        private readonly IResourceGroupsDataAccess _resourceGroupsDataAccess;
        private readonly IResourceGroupHandlerFactory _resourceGroupHandlerFactory;
        private readonly IAzureApiService _azureApiService;
        protected readonly ILogger _logger;

        public abstract Task HandleRequest(SubscriptionSettings settings, DbSubscription dbSubscription, SubscriptionDTO azureSubscription);

        public SubscriptionHandlerBase(IResourceGroupsDataAccess resourceGroupsDataAccess,
                                       ISubscriptionsDataAccess subscriptionsDataAccess,
                                       IResourceGroupHandlerFactory resourceGroupHandlerFactory,
                                       IAzureApiService azureApiService,
                                       ILogger logger)
        {
            _resourceGroupsDataAccess = resourceGroupsDataAccess;
            _subscriptionsDataAccess = subscriptionsDataAccess;
            _resourceGroupHandlerFactory = resourceGroupHandlerFactory;
            _azureApiService = azureApiService;
            _logger = logger;
        }

        /// <summary>
        /// Called once per handler when the chain is built. A later call replaces the link rather
        /// than adding a second one.
        /// </summary>
        public void SetSuccessor(SubscriptionHandlerBase successor)
        {
            _successor = successor;
        }

        /// <summary>
        /// Only groups listed in resourceGroupSettings are visited. Stored or Azure groups that are
        /// absent from the settings are not passed to any handler here.
        /// </summary>
        protected async Task HandleResourceGroup(List<ResourceGroupSettings> resourceGroupSettings, SubscriptionSettings subscriptionSettings, DbSubscription dbSubscription)
        {
            var resourceGroupHandler = _resourceGroupHandlerFactory.Get();

            // Both lookups run once before the loop, so each group is matched in memory instead of
            // by a query per group.
            var dbResourceGroups = await _resourceGroupsDataAccess.SelectBySubscriptionIdAsync(dbSubscription.SubscriptionId);
            List<ResourceGroupDTO> azureResourceGroups = await _azureApiService.GetResourceGroupsFromAzure(subscriptionSettings);

            _logger.LogDebug("HandleResourceGroup for subscription {SubscriptionName}. Settings RGs: {SettingsCount}, DB RGs: {DbCount}, Azure RGs: {AzureCount}",
                subscriptionSettings.Name, resourceGroupSettings.Count, dbResourceGroups.Count, azureResourceGroups.Count);

            foreach (ResourceGroupSettings resourceGroup in resourceGroupSettings)
            {
                try
                {
                    // FirstOrDefault takes the first match by name, so with duplicate names the
                    // later entries are ignored. When nothing matches, null is passed on as is.
                    var dbResourceGroup = dbResourceGroups.FirstOrDefault(dbRg => resourceGroup.Name.Compare(dbRg.Name, true));
                    var azureResourceGroup = azureResourceGroups.FirstOrDefault(a => resourceGroup.Name.Compare(a.Name, true));
                    
                    _logger.LogDebug("Processing resource group {ResourceGroupName}. DbMatch: {DbMatch}, AzureMatch: {AzureMatch}",
                        resourceGroup.Name, dbResourceGroup?.InternalStatus.ToString() ?? "not in db", azureResourceGroup != null ? "found" : "null");
                    
                    // The same chain head is reused for every group.
                    await resourceGroupHandler.HandleRequest(resourceGroup, dbResourceGroup, azureResourceGroup, dbSubscription, subscriptionSettings);
                }
                catch (Exception ex)
                {
                    // Logged and swallowed, so one failing group does not stop the others, and
                    // this method reports no failure for it.
                    _logger.LogError(ex, "Error when handling resourceGroup {resourceGroup} in (SubscriptionHandlerBase), Continue to the next resourceGroup", resourceGroup.Name);
                }
            }
        }
    }
}
