using System.Collections.Generic;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Models
{
    /// <summary>
    /// The shared service settings plus the agent's database, culture and the Dynamics CRM
    /// instances it watches (Core.UpdateServiceSettingsFromModel fills them from the settings file).
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        public string CultureInfo { get; set; }
        public string MonitorAgentConnectionString { get; set; }
        public List<DynamicsCRMObject> DynamicCRMOnlines { get; set; } = new List<DynamicsCRMObject>();
    }
}
