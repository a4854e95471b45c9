/*
 * Holds one subscription's settings: its name and ids, client credentials, the management and
 * sign-in endpoints, its resource groups with their logic apps, and nested log and monitor
 * switches. The resource group list and both switch objects start non-null.
 */
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogicApps.Models.Settings
{
    public class SubscriptionSettings
    {
        public SubscriptionSettings()
        {
            this.Log = new LogSettings();
            this.Monitor = new MonitorSettings();
            this.ResourceGroups = new List<ResourceGroupSettings>();
        }


        /// <summary>
        /// Newtonsoft.Json ignores this field and SubscriptionName, so JSON never reads or writes
        /// them and they must be filled in code.
        /// </summary>
        [JsonIgnore]
        public IAzureApiConnection AzureConnectionManager;

        [JsonIgnore]
        public string SubscriptionName;

        public string Name { get; set; }
        public string SubscriptionId { get; set; }
        public List<ResourceGroupSettings> ResourceGroups { get; set; }
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }

        /// <summary>
        /// The Azure management API and the sign-in it takes its token from (public Azure unless
        /// the settings name others).
        /// </summary>
        public string ManagementEndpoint { get; set; } = "https://management.azure.com/";
        public string AuthorityHost { get; set; } = "https://login.microsoftonline.com/";

        public LogSettings Log { get; set; } = new LogSettings();
        public MonitorSettings Monitor { get; set; } = new MonitorSettings();
    }
}
