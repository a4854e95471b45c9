/*
 * Statistics views for resource groups, each holding one statistics row per workflow.
 * WorkflowCount is read live from the list, so it throws if Workflows is set to null.
 */
using Gallerel.Contracts.Agent.ApiCollection;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels
{
    public class ResourceGroupsInSubscriptionStatisticsViewModel
    {
        public string Name { get; set; }
        public string LinkToAzure { get; set; }
        public int WorkflowCount => this.Workflows.Count;
        public List<WorkflowStatisticsRowViewModel> Workflows { get; set; } = new List<WorkflowStatisticsRowViewModel>();
    }

    public class ResourceGroupStatisticsViewModel : ResourceGroupViewModelBase
    {
        public int WorkflowCount => this.Workflows.Count;
        /// <summary>
        /// True for any non-null name, including an empty string.
        /// </summary>
        public bool HasWebSiteName => this.WebSiteName != null;
        public string WebSiteName { get; set; }
        public ErrorDto Error { get; set; }
        public bool HasError => this.Error != null;
        public List<WorkflowStatisticsRowViewModel> Workflows { get; set; } = new List<WorkflowStatisticsRowViewModel>();
    }
}
