/*
 * The two sort directions, ascending first as value 0.
 */
namespace Gallerel.MonitoringAgent.DataPower.Models
{
    public enum Order
    {
        ASC,
        DESC
    }
}
