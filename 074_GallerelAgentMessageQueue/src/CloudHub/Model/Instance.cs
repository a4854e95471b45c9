/*
 * One instance: its id, public IP address, status and region, all as strings.
 */
namespace Gallerel.Agent.MessageQueue.CloudHub.Model
{
    [Serializable()]
    public class Instance
    {
        public string instanceId { get; set; }
        public string publicIPAddress { get; set; }
        public string status { get; set; }
        public string region { get; set; }
    }
}
