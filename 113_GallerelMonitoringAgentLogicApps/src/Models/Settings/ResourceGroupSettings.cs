/*
 * Names a resource group and holds per-logic-app settings, which are serialized, plus a LogicApps
 * list that Newtonsoft.Json skips. Both lists start empty.
 */
using Gallerel.Libraries.Azure.Models.LogicApps;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogicApps.Models.Settings
{
    public class ResourceGroupSettings
    {
        public ResourceGroupSettings()
        {
            this.LogicApps = new List<LogicApp>();
            this.LogicAppsSettings = new List<LogicAppSettings>();
        }

        public string Name { get; set; }

        public List<LogicAppSettings> LogicAppsSettings { get; set; } = new List<LogicAppSettings>();

        [JsonIgnore]
        public List<LogicApp> LogicApps { get; set; } = new List<LogicApp>();
    }
}
