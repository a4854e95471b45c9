using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.FlowSearch
{
    /// <summary>
    /// DTO to represent the Search Datasource
    /// </summary>
    public class FlowSeachDataSource
    {
        /// <summary>
        /// One or more integrationids
        /// </summary>
        public List<int> IntegrationIds { get; set; }
        /// <summary>
        /// One or more service ids
        /// </summary>
        public List<int> ServiceIds { get; set; }
        /// <summary>
        /// One or more system ids.
        /// </summary>
        public List<int> SystemIds { get; set; }
        /// <summary>
        /// One or more contract ids
        /// </summary>
        public List<int> ContractIds { get; set; }
        /// <summary>
        /// One or more messagetype ids.
        /// </summary>
        public List<int> MessageTypeIds { get; set; }
        /// <summary>
        /// One or more endpoint ids.
        /// </summary>
        public List<int> EndPointIds { get; set; }
        /// <summary>
        /// One or more LogAgent ids
        /// </summary>
        public List<int> LogAgentIds { get; set; }
        /// <summary>
        /// load all children Ids for all IntegrationIds <see cref="IntegrationIds"/>
        /// </summary>
        public bool LoadIntegrationIds { get; set; }
        /// <summary>
        /// load all children Ids for all ServiceIds <see cref="ServiceIds"/>
        /// </summary>
        public bool LoadServiceIds { get; set; }
        /// <summary>
        /// load all children Ids for all SystemIds <see cref="SystemIds"/>
        /// </summary>
        public bool LoadSystemIds { get; set; }
        /// <summary>
        /// load all children Ids for all ContractIds <see cref="ContractIds"/>
        /// </summary>
        public bool LoadContractIds { get; set; }
        /// <summary>
        /// load all children Ids for all MessageTypeIds <see cref="MessageTypeIds"/>
        /// </summary>
        public bool LoadMessageTypeIds { get; set; }
        /// <summary>
        /// load all children Ids for all EndPointIds <see cref="EndPointIds"/>
        /// </summary>
        public bool LoadEndPointIds { get; set; }
        /// <summary>
        /// load all children Ids for all LoadLogAgentIds <see cref="LogAgentIds"/>
        /// </summary>
        public bool LoadLogAgentIds { get; set; }
    }
}
