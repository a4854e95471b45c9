using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.ViewModels
{
    /// <summary>
    /// Used to populate list of Resource Groups
    /// </summary>
    public class ResourceGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts with an empty list so ResourceGroupCount is 0 and never throws before groups are
        /// added.
        /// </summary>
        public ResourceGroupViewModel()
        {
            this.ResourceGroups = new List<MonitoredResourceGroup>();
        }
        /// <summary>
        /// Is Resource Group disabled = true, or is it enabled = false
        /// </summary>
        public string State { get; set; }

        public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }

        /// <summary>
        /// Used to display the source of the Authentiction
        /// Can be "Azure AD App" or other...
        /// </summary>
        public string AuthorizationSource { get; set; }

        public int ResourceGroupCount => this.ResourceGroups.Count;
        public List<MonitoredResourceGroup> ResourceGroups { get; set; }

        public Order Sort { get; set; }

        /// <summary>
        /// Any value other than Ascending shows the descending icon.
        /// </summary>
        public string OrderIcon => this.Sort == Order.ASC ? "fa-sort-up" : "fa-sort-down";

        /// <summary>
        /// Can only be set inside this assembly; pages only read it.
        /// </summary>
        public bool StateIsDisabled
        {
            get; internal set;
        }
    }

    /// <summary>
    /// Subscription policy values as text, for display only.
    /// </summary>
    public class SubscriptionPoliciesViewModel
    {
        public string LocationPlacementId { get; set; }
        public string QuotaId { get; set; }
        public string SpendingLimit { get; set; }
    }
}
