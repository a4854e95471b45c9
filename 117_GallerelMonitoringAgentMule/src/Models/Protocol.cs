namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Connection protocols available for reaching a monitored server.
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// The JSON Protocol
        /// </summary>
        JSON,
        /// <summary>
        /// The SSH Protocol
        /// </summary>
        SSH,
        /// <summary>
        /// The Telnet Protocol
        /// </summary>
        Telnet
    }
}
