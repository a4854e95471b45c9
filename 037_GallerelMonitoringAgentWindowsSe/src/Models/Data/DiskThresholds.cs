/*
 * Disk warning and error thresholds, each given both as a limit and as a quota, with a
 * FreeEvaluationType attached.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class DiskThresholds : DataThreshold
{
    public int WarningLimit { get; set; }

    public int ErrorLimit { get; set; }

    public int WarningQuota { get; set; }

    public int ErrorQuota { get; set; }

    public FreeEvaluationType EvaluationType { get; set; }
}
