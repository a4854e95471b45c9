/*
 * Holds the resource group table with subscription policy details, and derives the row count and
 * the sort arrow. ResourceGroups is created in the constructor, and setting it to null makes
 * ResourceGroupCount throw. SubscriptionPoliciesViewModel is a plain holder for three policy
 * strings.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class ResourceGroupViewModel : BaseViewModel
    {
        public ResourceGroupViewModel()
        {
            ResourceGroups = new List<MonitoredResourceGroup>();
        }

        public string State { get; set; }
        public SubscriptionPoliciesViewModel SubscriptionPolicies { get; set; }
        public string AuthorizationSource { get; set; }
        public int ResourceGroupCount
        {
            get
            {
                return ResourceGroups.Count;
            }
        }

        public List<MonitoredResourceGroup> ResourceGroups { get; set; }

        public Order Sort { get; set; }

        /// <summary>
        /// Descending shows the up arrow and every other order shows the down arrow, the same
        /// mapping as the other models that use fa-sort.
        /// </summary>
        public string OrderIcon
        {
            get
            {
                if (Sort == Order.Descending)
                {
                    return "fa-sort-up";
                }
                else
                {
                    return "fa-sort-down";
                }
            }
        }
    }
    public class SubscriptionPoliciesViewModel
    {
        public string LocationPlacementId { get; set; }
        public string QuotaId { get; set; }
        public string SpendingLimit { get; set; }
    }
}
