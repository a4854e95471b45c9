using Gallerel.Libraries.Contracts.DataContracts;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.Mule.Models.ExtendedContracts
{
    /// <summary>
    /// A resource of the Source with the id the Anypoint API knows it by (server or flow id), which
    /// the actions send back.
    /// </summary>
    public class InternalResource : Resource
    {
        [JsonIgnore]
        public int MuleResourceId { get; set; }
    }

    /// <summary>
    /// An application of the Source with the id of the hybrid application it stands for.
    /// </summary>
    public class InternalApplication : Application
    {
        [JsonIgnore]
        public int MuleApplicationId { get; set; }
    }
}
