/*
 * Sort direction values: ascending is 0, descending is 1.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Models
{
    public enum Order
    {
        ASC = 0,
        DESC = 1
    }
}
