using System.Collections.Generic;
using Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// A monitored Mule source as the settings file holds it (Enabled, Name, Address), with what its
    /// worker item last found; the worker replaces the lists and the SourceManager reads them while
    /// Updating is false.
    /// </summary>
    public class MuleObjectBase
    {
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        [JsonIgnore]
        public bool Updating { get; set; }

        [JsonIgnore]
        public int PollingInterval { get; set; }

        [JsonIgnore]
        public int ApplicationIdOffset { get; set; }

        [JsonIgnore]
        public List<InternalApplication> Applications { get; set; }

        [JsonIgnore]
        public List<InternalResource> ResourceApplications { get; set; }

        [JsonIgnore]
        public List<InternalResource> EndPoints { get; set; }

        [JsonIgnore]
        public List<InternalResource> Connectors { get; set; }

        [JsonIgnore]
        public List<InternalResource> Servers { get; set; }

        [JsonIgnore]
        public List<InternalResource> Flows { get; set; }
    }
}
