/*
 * Per-subscription settings: identity, credentials, endpoints, log and monitor options, and the
 * resource groups to watch. The constructor fills Log, Monitor and ResourceGroups, so a new
 * instance has none of them null. SettingsModel.IsValidConfiguration reads Log.LogAPI from each
 * subscription.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Azure.Connections.Interfaces;

using Newtonsoft.Json;

namespace Gallerel.Agent.LogicApps.Models.Settings
{
    public class SubscriptionSettings
    {
        public SubscriptionSettings()
        {
            Log = new LogSettings();
            Monitor = new MonitorSettings();

            this.ResourceGroups = new List<ResourceGroupSettings>();
        }

        /// <summary>
        /// Newtonsoft.Json leaves both JsonIgnore fields out when it serializes the settings, so
        /// they carry only in-memory state such as the API connection.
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

        public LogSettings Log { get; set; }

        public MonitorSettings Monitor { get; set; }
    }
}
