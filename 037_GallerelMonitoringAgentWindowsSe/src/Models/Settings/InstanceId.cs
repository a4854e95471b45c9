namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Settings model holding the numeric identifier of a monitored instance; Value defaults to
    /// zero until set.
    /// </summary>
    public class InstanceId
    {      
        /// <summary>
        /// The id of an instance.
        /// </summary>
        public long Value { get; set; }
    }
}
