/*
 * Subscription statistics with one row per resource group; ResourceGroupsCount counts the list on
 * each read.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels
{
    public class SubscriptionStatisticsViewModel : SubscriptionViewModelBase
    {
        public int ResourceGroupsCount => this.ResourceGroups.Count;

        public List<ResourceGroupsInSubscriptionStatisticsViewModel> ResourceGroups { get; set; } = new List<ResourceGroupsInSubscriptionStatisticsViewModel>();
    }
}
