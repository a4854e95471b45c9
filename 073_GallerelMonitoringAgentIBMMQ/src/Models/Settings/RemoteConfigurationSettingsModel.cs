using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Base.Data;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.Settings
{
    /// <summary>
    /// Remote Configuration Settings from Gallerel ServiceBus
    /// </summary>
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        /// <summary>
        /// ProtectedValues
        /// </summary>
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
