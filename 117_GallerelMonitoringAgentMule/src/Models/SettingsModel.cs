using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Root of the settings file: Mule 3.x runtimes reached through the agent application at their
    /// Address, and Mule 4.x Anypoint organizations whose CloudHub and hybrid applications are read.
    /// </summary>
    public class SettingsModel
    {
        public string Environment { get; set; }

        public bool Debug { get; set; }

        public string Version { get; set; }

        public string CultureInfo { get; set; }

        public List<MuleObject> Mules { get; set; }

        public List<Mule4Object> Mules4 { get; set; }
    }

    /// <summary>
    /// Settings as stored remotely; ProtectedValues is written last and left out when null.
    /// </summary>
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        [JsonProperty(Order = Int32.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
