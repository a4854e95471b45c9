/*
 * Enumerates two agent states, each pinned to an explicit integer value.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public enum SQLServerAgentStatus
    {
        Running = 4,
        Stopped = 1,
    }
}
