/*
 * Collects a subscription's status, policies and a list of resource groups for one sortable
 * listing, and derives the group count and sort icon from that state.
 */
using System.Collections.Generic;

using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.ViewModels.Base;

namespace Gallerel.Agent.MessageQueue.ViewModels.ServicsBus
{
    public class ResourceGroupViewModel : BaseViewModel
    {
        public ResourceGroupViewModel()
        {
            // Starts with an empty list so ResourceGroupCount is 0 instead of throwing.
            ResourceGroups = new List<MonitoredResourceGroup>();
        }

        public string Status { get; set; }
        public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }
        public string AuthorizationSource { get; set; }

        /// <summary>
        /// Reads the list on each access, so it throws if ResourceGroups has been set to null.
        /// </summary>
        public int ResourceGroupCount => ResourceGroups.Count;
        public List<MonitoredResourceGroup> ResourceGroups { get; set; }

        public Order Sort { get; set; }

        public string OrderIcon
        {
            get
            {
                // Only Order.ASC gives fa-sort-up. Every other value gives fa-sort-down.
                if (Sort == Order.ASC)
                {
                    return "fa-sort-up";
                }

                return "fa-sort-down";
            }
        }

        public bool StateIsDisabled { get; set; }

        /// <summary>
        /// Status icon indicating the state of the subscription
        /// </summary>
        public string StatusIcon { get; set; }
    }
}
