using Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.Core.Services;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies;

/// <summary>
/// Picks the action strategy of a category by its name (CategoryTypes), resolved from the request's services.
/// </summary>
public class ActionsStrategyFactory(IServiceProvider serviceProvider)
{
    public ActionStrategyBase CreateStrategy(string categoryName, SettingsModel settingsModel, IViewRenderService viewRenderService, IServiceScopeFactory serviceScopeFactory)
    {
        if (categoryName == CategoryTypes.LOGICAPP.Name) return serviceProvider.GetRequiredService<LogicAppsActions>();
        if (categoryName == CategoryTypes.LOGICAPPFAILEDRUNS.Name) return serviceProvider.GetRequiredService<LogicAppsFailedRunsActions>();
        if (categoryName == CategoryTypes.AZURESUBSCRIPTION.Name) return serviceProvider.GetRequiredService<SubscriptionsActions>();
        if (categoryName == CategoryTypes.AZURERESOURCEGROUP.Name) return serviceProvider.GetRequiredService<ResourceGroupsActions>();
        if (categoryName == CategoryTypes.LOGCONFIGURATION.Name) return serviceProvider.GetRequiredService<LogConfigurationActions>();

        throw new ArgumentException($"Unknown category '{categoryName}'", nameof(categoryName));
    }
}
