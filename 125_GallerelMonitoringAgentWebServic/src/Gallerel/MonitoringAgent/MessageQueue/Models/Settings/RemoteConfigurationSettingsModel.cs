/*
 * Extends the settings model with a dictionary of protected string values, satisfying
 * IProtectedModel.
 */
using VALRITO.Models.Generic.Base.Data;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.WebServices.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Settings
{
    public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
    {
        /// <summary>
        /// Order int.MaxValue makes Json.NET write this last; a null dictionary is omitted from the
        /// JSON.
        /// </summary>
        [JsonProperty(Order = int.MaxValue, NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> ProtectedValues { get; set; }
    }
}
