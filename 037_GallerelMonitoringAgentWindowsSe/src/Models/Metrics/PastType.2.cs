/*
 * Picks a look-back window of an hour, a day or a week.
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
