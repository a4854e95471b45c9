/*
 * Timestamped disk snapshot. The copying constructor stamps the current UTC time and stores the
 * long total and free sizes as doubles, which are exact only up to 2^53.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class DiskUsageStatistic : DiskStatistic
{
    public DiskUsageStatistic(DiskUsage diskUsage)
    {
        LogDateTime = System.DateTime.UtcNow;
        TotalSize = diskUsage.TotalSize;
        FreeSpace = diskUsage.TotalFreeSpace;
    }

    public DiskUsageStatistic()
    {
    }

    public double TotalSize { get; set; }
    public double FreeSpace { get; set; }
}
