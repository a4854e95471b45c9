/*
 * Timestamped CPU snapshot. The copying constructor stamps the current UTC time and widens the
 * integer usage to double, while the empty constructor leaves LogDateTime at its default.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class CpuUsageStatistic : CpuStatistic
{
    public CpuUsageStatistic(CpuUsage cpuUsage)
    {
        LogDateTime = System.DateTime.UtcNow;
        Usage = cpuUsage.Usage;
    }

    public CpuUsageStatistic()
    {
    }

    public double Usage { get; set; }
}
