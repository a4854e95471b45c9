/*
 * A named CPU reading whose integer Usage feeds CpuUsageStatistic.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class CpuUsage : NamedUsage
{
    public int Usage { get; set; }
}
