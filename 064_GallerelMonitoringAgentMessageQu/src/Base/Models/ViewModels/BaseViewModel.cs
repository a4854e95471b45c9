namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels
{
    using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

    /// <summary>
    /// Base ViewModel.
    /// </summary>
    public abstract class BaseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class.
        /// </summary>
        public BaseViewModel()
        {
            // Pagination starts non-null, so views can bind to it without checking for null first.
            this.Pagination = new PaginationViewModel();
        }

        /// <summary>
        /// Gets or sets Displayname.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets ResourceGroup Name.
        /// </summary>
        public string ResourceGroupName { get; set; }

        /// <summary>
        /// Gets or sets Subscription Name.
        /// </summary>
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Gets or sets the SubscriptionId.
        /// </summary>
        /// <value>The SubscriptionId.</value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets LinkAzurePortal.
        /// </summary>
        public string LinkToAzurePortal { get; set; }

        /// <summary>
        /// Gets or sets the TenantId.
        /// </summary>
        /// <value>The TenantId.</value>
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets Pagination.
        /// </summary>
        public PaginationViewModel Pagination { get; set; }
    }
}
