/*
 * Sort direction: ASC for ascending order, DESC for descending order.
 */
namespace Gallerel.MonitoringAgent.RabbitMQ.Models
{
    public enum Order
    {
        ASC,
        DESC
    }
}
