using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Contains a count of active instances.
    /// </summary>
    public class InstancesCount
    {       
        /// <summary>
        /// Gets the count of instances.
        /// </summary>
        /// <value>
        /// The count of instances.
        /// </value>
        public double ActiveInstances { get; internal set; }
    }
}
