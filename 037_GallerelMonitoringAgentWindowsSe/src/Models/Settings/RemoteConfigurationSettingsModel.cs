/*
 * A settings model that also carries a dictionary of protected values.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class RemoteConfigurationSettingsModel : SettingsModel, IProtectedModel
{
    #region Public Properties

    /// <summary>
    /// Order int.MaxValue makes Json.NET write this dictionary after every other property, and a
    /// null dictionary is left out entirely.
    /// </summary>
    [JsonProperty(Order = int.MaxValue , NullValueHandling = NullValueHandling.Ignore)]
    public Dictionary<string, string> ProtectedValues { get; set; }

    #endregion
}
