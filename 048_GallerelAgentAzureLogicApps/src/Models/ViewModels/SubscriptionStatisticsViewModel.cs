/*
 * Extends the subscription base model with its resource group statistics rows and their count.
 */
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;
/// <summary>
/// Subscription view models
/// </summary>
public class SubscriptionStatisticsViewModel : SubscriptionViewModelBase
{
    /// <summary>
    /// The resource groups in the subscription
    /// </summary>
    public List<ResourceGroupsInSubscriptionStatisticsViewModel> ResourceGroups { get; set; } = [];

    /// <summary>
    /// The number of resource groups
    /// </summary>
    public int ResourceGroupsCount
    {
        get
        {
            // Counts the current list, which starts empty, so a new model reports 0.
            return ResourceGroups.Count;
        }
    }
}
