using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.ViewModels
{
    /// <summary>
    /// Shared data for the screens that link to Azure: the subscription, tenant and resource group
    /// context, plus pagination.
    /// </summary>
    public class BaseViewModel
    {
        public BaseViewModel()
        {
            // Set up front so templates can read Pagination without a null check.
            this.Pagination = new Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel();
        }
        /// <summary>
        /// Azure Display Name
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Used to communicate Resource Group Name when opening links to Azure
        /// </summary>
        public string ResourceGroupName { get; set; }
        /// <summary>
        /// Used to communicate Subscription Name when opening links to Azure
        /// </summary>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Used to communicate Subscription Id when opening links to Azure
        /// </summary>
        public string SubscriptionId { get; set; }
        public string TenantId { get; set; }

        public string LinkToAzurePortal { get; set; }

        /// <summary>
        /// This object contains all data about the pagination...
        /// </summary>
        public PaginationViewModel Pagination { get; set; }
    }
}
