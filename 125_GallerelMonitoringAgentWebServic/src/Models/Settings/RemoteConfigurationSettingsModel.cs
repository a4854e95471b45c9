/*
 * Settings model that also carries a map of protected values by name. The map is serialized last
 * and left out of the JSON when null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.WebServices.Models.Settings;

public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
{
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, Order = int.MaxValue)]
    public Dictionary<string, string> ProtectedValues { get; set; }
}
