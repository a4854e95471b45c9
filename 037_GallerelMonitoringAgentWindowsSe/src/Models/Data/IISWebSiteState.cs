namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// IISWebSiteState enum
    /// </summary>
    public enum IISWebSiteState
    {
        /// <summary>
        /// Starting
        /// </summary>
        Starting,
        /// <summary>
        /// Started
        /// </summary>
        Started,
        /// <summary>
        /// Stopping
        /// </summary>
        Stopping,
        /// <summary>
        /// Stopped
        /// </summary>
        Stopped,
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Unavailable
        /// </summary>
        Unavailable
    }
}
