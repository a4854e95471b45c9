/*
 * Extends the service settings with a subscriptions list. The work items and SourceManager cast
 * the shared settings to this type, and the constructor starts the list empty rather than null.
 */
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        public ExtendedServiceSettings()
        {
            this.Subscriptions = new List<SubscriptionSettings>();
        }

        public List<SubscriptionSettings> Subscriptions { get; set; }

    }
}
