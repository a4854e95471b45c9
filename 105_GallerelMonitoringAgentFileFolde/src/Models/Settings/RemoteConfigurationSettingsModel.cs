/*
 * A settings model that carries protected values by key; Json.NET writes them last and omits the
 * property when it is null.
 */
using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.Base.Data;

using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
