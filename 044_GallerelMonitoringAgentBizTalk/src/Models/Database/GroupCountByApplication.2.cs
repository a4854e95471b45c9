using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    /// <summary>
    /// Count items group by Application and ServiceName. 
    /// </summary>
    public class GroupCountByApplication
    {
        public string Application { get; set; }
        public int Count { get; set; }
        public string ServiceName { get; set; }

        /// <summary>
        /// Nullable so a count can exist before its service type is known; the constructed instance
        /// always sets a value, Unknown at minimum.
        /// </summary>
        public SuspendedInstanceServiceType? ServiceType { get; set; }
    }
}
