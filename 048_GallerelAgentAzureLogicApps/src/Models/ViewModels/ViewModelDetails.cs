/*
 * Serializable view model that extends a Logic Apps workflow with subscription and settings
 * references for a details view.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Libraries.Azure.Models.LogicApps.Workflows;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

[System.Serializable]
public class ViewModelDetails : Workflow
{
    private SubscriptionSettings? subscription;
    private SettingsModel? settingsModel;

    /// <summary>
    /// Takes the workflow plus its subscription and settings.
    /// </summary>
    public ViewModelDetails(Workflow logicApp, SubscriptionSettings subscription, SettingsModel settings)
    {
    }
}
