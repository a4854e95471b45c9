/*
 * A plain settings shape with environment, debug flag, version, culture name and subscriptions.
 * Unlike ExtendedServiceSettings, Subscriptions stays null until something sets it.
 */
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool Debug { get; set; }
        public string Version { get; set; }
        public string CultureInfo { get; set; }

        public List<SubscriptionSettings> Subscriptions { get; set; }
    }
}
