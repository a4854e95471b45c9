using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class ResourceGroupViewModel.
    /// </summary>
    public class ResourceGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceGroupViewModel"/> class.
        /// </summary>
        public ResourceGroupViewModel()
        {
            this.ResourceGroups = new List<MonitoredResourceGroup>();
        }

        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <value>The status icon.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the subscription policies.
        /// </summary>
        /// <value>The subscription policies.</value>
        public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }

        /// <summary>
        /// Gets or sets the authorization source.
        /// </summary>
        /// <value>The authorization source.</value>
        public string AuthorizationSource { get; set; }

        /// <summary>
        /// Gets the resource group count.
        /// </summary>
        /// <value>The resource group count.</value>
        public int ResourceGroupCount
        {
            // Throws if ResourceGroups has been set to null.
            get { return this.ResourceGroups.Count; }
        }

        /// <summary>
        /// Gets or sets the resource groups.
        /// </summary>
        /// <value>The resource groups.</value>
        public List<MonitoredResourceGroup> ResourceGroups { get; set; }

        /// <summary>
        /// Gets or sets the sort.
        /// </summary>
        /// <value>The sort.</value>
        public Order Sort { get; set; }

        /// <summary>
        /// Gets the order icon.
        /// </summary>
        /// <value>The order icon.</value>
        public string OrderIcon
        {
            // Any value other than Asc shows the descending icon.
            get { return this.Sort == Order.ASC ? "fa-sort-up" : "fa-sort-down"; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [state is disabled].
        /// </summary>
        /// <value><c>true</c> if [state is disabled]; otherwise, <c>false</c>.</value>
        public bool StateIsDisabled { get; set; }

        /// <summary>
        /// Gets the state icon.
        /// </summary>
        /// <value>The state icon.</value>
        public string StatusIcon { get; set; }
    }
}
