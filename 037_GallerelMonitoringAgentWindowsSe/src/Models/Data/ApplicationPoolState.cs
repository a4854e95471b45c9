namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// Application Pool State
    /// </summary>
    public enum ApplicationPoolState
    {
        /// <summary>
        /// The starting
        /// </summary>
        Starting,

        /// <summary>
        /// The started
        /// </summary>
        Started,

        /// <summary>
        /// The stopping
        /// </summary>
        Stopping,

        /// <summary>
        /// The stopped
        /// </summary>
        Stopped,

        /// <summary>
        /// The unknown
        /// </summary>
        Unknown
    }
}
