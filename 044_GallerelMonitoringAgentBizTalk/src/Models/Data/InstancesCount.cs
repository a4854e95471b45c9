/*
 * Holds an active instance count that only its own assembly can set.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    public class InstancesCount
    {
        public double ActiveInstances { get; internal set; }
    }
}
