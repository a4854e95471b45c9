/*
 * A settings model that also carries a string dictionary, ProtectedValues.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        /// <summary>
        /// Order int.MaxValue makes Json.NET write this property after all the others, and a null
        /// dictionary is left out of the output.
        /// </summary>
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
