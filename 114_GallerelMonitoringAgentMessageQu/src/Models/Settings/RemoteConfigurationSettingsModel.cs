/*
 * Extends the shared settings model with a string-to-string map of protected values for JSON
 * serialization.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Settings
{
    /// <summary>
    /// ProtectedValues is given the highest serialization order, so it is written after
    /// lower-ordered properties, and it is left out when null.
    /// </summary>
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        /// <inheritdoc />
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
