namespace Gallerel.MonitoringAgent.MessageQueue.Models
{
    /// <summary>
    /// Settings of the standard monitors: how their alerts are formatted in the portal.
    /// </summary>
    public class StandardMonitors
    {
        public string AlertingFormat { get; set; }
    }
}
