using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.WorkerItems;
using Gallerel.Libraries.Service.Models;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Models
{
    /// <summary>
    /// Service settings with the monitored subscriptions, as UpdateServiceSettingsFromModel copies
    /// them from the settings file.
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        public List<SubscriptionSettings> Subscriptions { get; set; } = new List<SubscriptionSettings>();

        /// <summary>
        /// The app services work item, set by Core so actions can reach the Web Jobs it found.
        /// </summary>
        public AzureAppServicesMonitorWorkItem WorkItemWebJobs { get; set; }

        public int DaysToKeepResourceLogs { get; set; }

        /// <summary>
        /// The culture dates are shown in, from the settings file.
        /// </summary>
        public string CultureInfo { get; set; }
    }
}
