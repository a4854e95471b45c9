/*
 * Look-back windows Hour, Day and Week, with implicit values 0, 1 and 2.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    public enum PastType
    {
        Hour,
        Day,
        Week
    }
}
