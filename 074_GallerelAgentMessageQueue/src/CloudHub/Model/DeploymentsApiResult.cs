/*
 * Wraps a list of deployments together with a total count.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    internal class DeploymentsApiResult
    {
        public List<Deployment> data { get; set; }
        public int total { get; set; }
    }
}
