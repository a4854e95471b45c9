/*
 * Sort direction with two values, ascending and descending.
 */
namespace Gallerel.MonitoringAgent.IBMMQ.Models
{
    public enum Order
    {
        ASC,
        DESC
    }
}
