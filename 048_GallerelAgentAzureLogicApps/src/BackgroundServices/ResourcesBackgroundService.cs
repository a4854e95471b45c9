using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices;

//Background service that periodically queries (task) Azure API (management.azure.com) for changes to flows (withing subscription selected in settings)
public class ResourcesBackgroundService(IAzureApiService azureApiService, IServiceScopeFactory scopeFactory, IOptionsMonitor<SettingsModel> optionsMonitor, ITokenService tokenService, ISettingsProtectionService<SettingsModel> settingsProtectionService, ILogger<ResourcesBackgroundService> logger) : AgentBackgroundService<SettingsModel>(logger, optionsMonitor, true)
{
    readonly IAzureApiService _azureApiService = azureApiService;
    readonly IServiceScopeFactory _scopeFactory = scopeFactory;
    readonly ITokenService _tokenService = tokenService;

    ISubscriptionsDataAccess _subscriptionsDataAccess;
    IResourceGroupsDataAccess _resourceGroupsDataAccess;
    IWorkflowsDataAccess _workflowsDataAccess;
    SubscriptionHandlerFactory _handlerFactory;

    DateTime _lastChange = DateTime.MinValue;

    /// <summary>
    /// Re-resolves the data access classes and handler factory only when more than one second has
    /// passed since the last re-resolve, so a burst of change notifications resolves once.
    /// _lastChange starts at DateTime.MinValue, so the first call always resolves.
    /// </summary>
    protected override Task SettingsUpdated(SettingsModel settings, CancellationToken a)
    {
        // This method is called when settings are updated, and we need to ensure that the DI container is re-initialized with the new settings.
        if (DateTime.UtcNow.Subtract(this._lastChange).TotalSeconds > 1)
        {
            this._logger.LogInformation("Settings updated, new settings will be used on next run");

            using var scope = _scopeFactory.CreateScope();
            _subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
            _resourceGroupsDataAccess = scope.ServiceProvider.GetRequiredService<IResourceGroupsDataAccess>();
            _workflowsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
            _handlerFactory = scope.ServiceProvider.GetRequiredService<SubscriptionHandlerFactory>();
            _lastChange = DateTime.UtcNow; // Update the last change timestamp to avoid multiple updates in quick succession
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// DoWorkAsync uses these fields without null checks, so they must be set here before the first
    /// run.
    /// </summary>
    protected override Task BeforeStart(SettingsModel settings, CancellationToken stoppingToken)
    {
        // Note: This method is called before the main work of the background service starts, allowing for any necessary initialization.

        // On first run, we may need to initialize the dependency injection container with database access classes and other dependencies.
        // This is important to ensure that all necessary services are available before the background service starts processing work.

        using var scope = _scopeFactory.CreateScope();
        _subscriptionsDataAccess = scope.ServiceProvider.GetRequiredService<ISubscriptionsDataAccess>();
        _resourceGroupsDataAccess = scope.ServiceProvider.GetRequiredService<IResourceGroupsDataAccess>();
        _workflowsDataAccess = scope.ServiceProvider.GetRequiredService<IWorkflowsDataAccess>();
        _handlerFactory = scope.ServiceProvider.GetRequiredService<SubscriptionHandlerFactory>();

        return base.BeforeStart(settings, stoppingToken);
    }

    protected override async Task DoWorkAsync(SettingsModel settings, CancellationToken stoppingToken)
    {
        // Note: This method is called periodically according to an interval defined in GetIntervalFromSettings()
        _logger.LogDebug("ResourcesBackgroundService is working.");

        var subscriptionsInSettings = settings.Subscriptions;

        var subscriptionsInDb = await _subscriptionsDataAccess.SelectAllAsync();

        // One handler from the factory serves every subscription in this run.
        var handler = _handlerFactory.Get();

        // Loop through all subscriptions in settings and get status from Azure API
        foreach (var subscriptionInSettings in subscriptionsInSettings)
        {
            // A failure for one subscription is logged and the loop moves on to the next, so the
            // cleanup below still runs.
            try
            {
                var subscriptionFromAzure = await _azureApiService.GetSubscriptionFromAzure(subscriptionInSettings, stoppingToken);
                // Stored rows are matched on AzureId. subInDb is null when the subscription is not
                // stored yet, and subscriptionFromAzure may be null; the handler receives both as
                // they are.
                var subInDb = subscriptionsInDb.FirstOrDefault(subInDb => subInDb.AzureId == subscriptionInSettings.GetAzureId);
                _logger.LogDebug("Processing subscription {SubscriptionName} (AzureId: {AzureId}). AzureApiResult: {AzureResult}, DbStatus: {DbStatus}, Enabled: {Enabled}",
                    subscriptionInSettings.Name, subscriptionInSettings.GetAzureId, subscriptionFromAzure != null ? "found" : "null", subInDb?.InternalStatus.ToString() ?? "not in db", subscriptionInSettings.Enabled);

                await handler.HandleRequest(subscriptionInSettings, subInDb, subscriptionFromAzure);

                // Clear local variables to avoid memory leaks
                subscriptionFromAzure = null;
                subInDb = null;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error when handling subscription {SubscriptionName}. Continue to the next subscription in settings to handle request", subscriptionInSettings.Name);
            }
        }

        // DB Cleanup & sanity check
        #region Step 1a: Make sure subscriptions in db match settings
        // Make sure subscriptions in db not in settings are set inactive
        var subscriptionsInDbNotInSettings = subscriptionsInDb.ExceptBy(subscriptionsInSettings.Select(subscriptionInSetting => subscriptionInSetting.GetAzureId), subscriptionInDb => subscriptionInDb.AzureId).ToList();
        // ExceptBy keeps stored subscriptions whose AzureId matches no configured GetAzureId, and
        // yields only the first of several stored rows sharing one AzureId.
        _logger.LogDebug("Subscriptions in db not in settings: {SubscriptionsInDbNotInSettings}", subscriptionsInDbNotInSettings.Select(subInDb => subInDb.DisplayName));
        foreach (var subInDbNotInSettings in subscriptionsInDbNotInSettings)
        {
            try
            {
                // If already set to inactive, no need to do this again.
                if (InternalStatus.Inactive == subInDbNotInSettings.InternalStatus)
                    continue;

                // Otherwise, set to inactive and update in DB.
                subInDbNotInSettings.InternalStatus = InternalStatus.Inactive;
                var result = await _subscriptionsDataAccess.UpdateAsync(subInDbNotInSettings);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error when trying to update subscription In Db Not In Settings {subInDbNotInSettings}. Continue to the next subscription", subInDbNotInSettings.DisplayName);
            }
        }
        #endregion

        #region Step 1b: Make sure resource groups in db match settings
        // Runs over every stored subscription, configured or not, using the list read before the
        // handler ran. Rows the handler adds in this run are only checked on the next run.
        foreach (var subscription in subscriptionsInDb)
        {
            try
            {
                var resourceGroupsInDb = await _resourceGroupsDataAccess.SelectBySubscriptionIdAsync(subscription.SubscriptionId);
                // When the stored subscription is no longer configured this is null, so the filter
                // below is skipped and all of its stored resource groups count as not in settings.
                var resourceGroupsInSetting = subscriptionsInSettings.FirstOrDefault(sub => sub.GetAzureId == subscription.AzureId)?.ResourceGroups;
                // Leave out resource groups that are in settings
                if (resourceGroupsInSetting != null)
                    resourceGroupsInDb = resourceGroupsInDb.ExceptBy(resourceGroupsInSetting.Select(rgInSettings => rgInSettings.Name.ToLower()), rgInDb => (rgInDb.AzureName?.ToLower() ?? rgInDb.Name.ToLower())).ToList();

                // Matching ignores case and uses AzureName, falling back to Name. A configured
                // "RG-Prod" keeps a stored group whose AzureName is "rg-prod" out of this list.
                _logger.LogDebug("Resource groups in db not in settings: {ResourceGroupsInDbNotInSettings}", resourceGroupsInDb.Select(rgInDb => rgInDb.AzureName ?? rgInDb.Name));
                foreach (var dbResourceGroup in resourceGroupsInDb)
                {
                    try
                    {
                        // If already set to inactive, no need to do this again.
                        if (InternalStatus.Inactive != dbResourceGroup.InternalStatus)
                        {
                            // Otherwise, set to inactive and update in DB.
                            dbResourceGroup.InternalStatus = InternalStatus.Inactive;
                            var result = await _resourceGroupsDataAccess.UpdateAsync(dbResourceGroup);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogError(ex, "Error when trying to update resource group In Db Not In Settings {dbResourceGroup}. Continue to the next resource group", dbResourceGroup.AzureName);
                    }

                    // Make sure flow in db not in settings are set inactive
                    var workflowsInDb = await _workflowsDataAccess.SelectByResourceGroupIdAsync(dbResourceGroup.ResourceGroupId);
                    // Workflows of a non-configured group are inactivated even when the group's
                    // own update failed. The read above sits outside the inner try, so if it
                    // throws, the outer catch abandons the remaining groups of this subscription.
                    _logger.LogDebug("Flows in db not in settings: {FlowsInDbNotInSettings}", workflowsInDb.Select(flowInDb => flowInDb.Name));
                    foreach (var dbFlow in workflowsInDb)
                    {
                        try
                        {
                            // If already set to inactive, no need to do this again.
                            if (InternalStatus.Inactive == dbFlow.InternalStatus)
                                continue;

                            // Otherwise, set to inactive and update in DB.
                            dbFlow.InternalStatus = InternalStatus.Inactive;
                            var resultFlow = await _workflowsDataAccess.UpdateAsync(dbFlow);
                        }
                        catch (Exception ex)
                        {
                            this._logger.LogError(ex, "Error when trying to update resource group (flow) In Db Not In Settings {dbFlow}. Continue to the next flow", dbFlow.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here skips the rest of this subscription only; the loop continues with
                // the next stored subscription.
                this._logger.LogCritical(ex, "Error while trying to perform sanity check (Inactivate) on Subscription, ResourceGroup and flows.");
            }
        }
        #endregion
    }

    /// <summary>
    /// Fixed at two minutes; nothing in settings changes it.
    /// </summary>
    protected override TimeSpan GetIntervalFromSettings(SettingsModel settings)
    {
        // This method returns the interval for the background service based on the settings.
        // In this case, it returns a fixed interval of 2 minutes.
        return TimeSpan.FromMinutes(2);
    }
}
