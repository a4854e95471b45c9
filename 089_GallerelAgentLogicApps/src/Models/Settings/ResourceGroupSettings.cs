/*
 * Resource-group settings: a name, the per-app settings that get serialized, and a LogicApps list
 * that JsonIgnore keeps out of JSON. The constructor starts both lists empty.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Azure.Models.LogicApps;

using Newtonsoft.Json;

namespace Gallerel.Agent.LogicApps.Models.Settings
{
    public class ResourceGroupSettings
    {
        public ResourceGroupSettings()
        {
            LogicApps = new List<LogicApp>();
            LogicAppsSettings = new List<LogicAppSettings>();
        }

        public string Name { get; set; }

        public List<LogicAppSettings> LogicAppsSettings { get; set; }

        [JsonIgnore]
        public List<LogicApp> LogicApps { get; set; }
    }
}
