/*
 * Sort direction: ascending or descending.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    public enum Order
    {
        ASC,
        DESC
    }
}
