/*
 * Lists IIS runtime states. No values are set, so Starting is 0 and Unavailable is 5.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
    /// <summary>
    /// Represents IIS runtime state.
    /// </summary>
    public enum IISResourceState
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Unknown,
        Unavailable
    }
}
