/*
 * One deployment record: its id, its create, start and end times kept as strings, and its
 * instances.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class Deployment
    {
        public string deploymentId { get; set; }
        public string createTime { get; set; }
        public string startTime { get; set; }
        public string endTime { get; set; }
        public List<Instance> instances { get; set; }
    }
}
