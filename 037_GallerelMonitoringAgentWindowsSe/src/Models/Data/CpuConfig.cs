/*
 * Groups two CpuUsageLimit settings, one for cores and one for overall usage.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class CpuConfig
{
    public CpuUsageLimit CpuUsageLimitCores { get; set; }
    public CpuUsageLimit CpuUsageLimitOverall { get; set; }
}
