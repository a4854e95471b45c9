using System.Collections.Generic;
using IM.Libraries.Azure.Utils.Managers;

using Newtonsoft.Json;

namespace Gallerel.Agent.LogicApps.Models.Settings
{
    /// <summary>
    /// Settings for one subscription. The connection manager and the resolved subscription name are
    /// runtime-only and are left out of JSON. Log and Monitor default to empty objects.
    /// </summary>
    public class SubscriptionSettings
    {
        public SubscriptionSettings()
        {
            Log = new LogSettings();
            Monitor = new MonitorSettings();

            this.ResourceGroups = new List<ResourceGroupSettings>();
        }

        [JsonIgnore]
        public IAzureConnectionManager AzureConnectionManager;

        [JsonIgnore]
        public string SubscriptionName;

        public string Name { get; set; }

        public string SubscriptionId { get; set; }

        public List<ResourceGroupSettings> ResourceGroups { get; set; }

        public string TenantId { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public LogSettings Log { get; set; }

        public MonitorSettings Monitor { get; set; }
    }
}
