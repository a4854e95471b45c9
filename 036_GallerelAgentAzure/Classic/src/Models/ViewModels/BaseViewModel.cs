using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    /// <summary>
    /// What every action view shows of the Azure resource: where it lives (subscription, tenant,
    /// resource group, location), its portal link and tags, its state, and the list's paging.
    /// </summary>
    public class BaseViewModel
    {
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CategoryName { get; set; }
        public string ResourceType { get; set; }
        public string ResourceGroupName { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionId { get; set; }
        public string TenantId { get; set; }
        public string Location { get; set; }
        public string LinkToAzurePortal { get; set; }
        public List<KeyValuePair<string, string>> Tags { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The resource's state as Azure reports it, or Error with the message when it could not be read.
        /// </summary>
        public string Status { get; set; }
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }
        public DateTimeOffset LastUpdated { get; set; }

        /// <summary>
        /// The settings file the view formats its dates with (CultureInfo).
        /// </summary>
        public SettingsModel Settings { get; set; }

        /// <summary>
        /// The running service settings, for the views that format with them.
        /// </summary>
        public ExtendedServiceSettings ExtendedServiceSettings { get; set; }

        public PaginationViewModel Pagination { get; set; } = new PaginationViewModel();
    }
}
