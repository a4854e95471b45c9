/*
 * Timestamped memory snapshot. The copying constructor first chains to the empty constructor
 * through this(), then copies free and total memory and stamps the current UTC time.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class MemoryUsageStatistic : MemoryStatistic
{
    public MemoryUsageStatistic(MemoryUsage memoryUsage) : this()
    {
        FreeMemory = memoryUsage.FreeMemory;
        LogDateTime = System.DateTime.UtcNow;
        TotalMemory = memoryUsage.TotalMemory;
    }

    public MemoryUsageStatistic()
    {
    }

    public double FreeMemory { get; set; }
    public double TotalMemory { get; set; }
}
