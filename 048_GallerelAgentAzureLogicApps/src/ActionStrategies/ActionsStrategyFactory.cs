/*
 * Picks the action strategy of a request's category (the category names of CategoryTypes),
 * resolved from the request's services; a category none of them serves gets the base strategy.
 */
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.Core.Services;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies;

public class ActionsStrategyFactory(IServiceProvider serviceProvider)
{
    public ActionStrategyBase CreateStrategy(string categoryName, SettingsModel settingsModel, IViewRenderService viewRenderService, IServiceScopeFactory serviceScopeFactory)
    {
        if (categoryName == CategoryTypes.LOGICAPP.Name) return serviceProvider.GetRequiredService<LogicAppsActions>();
        if (categoryName == CategoryTypes.LOGICAPPFAILEDRUNS.Name) return serviceProvider.GetRequiredService<LogicAppsFailedRunsActions>();
        if (categoryName == CategoryTypes.AZURESUBSCRIPTION.Name) return serviceProvider.GetRequiredService<SubscriptionsActions>();
        if (categoryName == CategoryTypes.AZURERESOURCEGROUP.Name) return serviceProvider.GetRequiredService<ResourceGroupsActions>();
        if (categoryName == CategoryTypes.LOGCONFIGURATION.Name) return serviceProvider.GetRequiredService<LogConfigurationActions>();

        // Any other category gets the base, whose category-bound actions answer 404 "Wrong Category".
        return ActivatorUtilities.CreateInstance<ActionStrategyBase>(serviceProvider, serviceProvider.GetRequiredService<ILogger<ActionStrategyBase>>());
    }
}
