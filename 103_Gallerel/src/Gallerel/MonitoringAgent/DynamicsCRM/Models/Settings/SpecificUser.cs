using System;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings
{
    /// <summary>
    /// A user left out of the inactive-user check, matched on the user name.
    /// </summary>
    public class SpecificUser : IUsername
    {
        public string Username { get; set; }
        public bool Evaluate { get; set; }

        [JsonIgnore]
        public DateTimeOffset? LastLogon => null;
    }
}
