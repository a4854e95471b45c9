/*
 * Lists the lifecycle states an IIS resource can report.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data
{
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
