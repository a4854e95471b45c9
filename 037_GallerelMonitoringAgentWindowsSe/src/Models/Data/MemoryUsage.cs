/*
 * Free and total memory reading, copied by MemoryUsageStatistic.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class MemoryUsage : BaseUsage
{
    public double FreeMemory { get; set; }
    public double TotalMemory { get; set; }
}
