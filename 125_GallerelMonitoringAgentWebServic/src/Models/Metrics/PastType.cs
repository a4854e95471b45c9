/*
 * Chooses which ValueMetrics queue AddMissingValues fills: hour, day or week.
 */
namespace Gallerel.MonitoringAgent.WebServices.Models.Metrics
{
    public enum PastType
    {
        Hour,
        Day,
        Week
    }
}
