/*
 * Network warning and error thresholds with limits, quotas, a Duration and a FreeEvaluationType.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class NetworkThresholds : DataThreshold
{
    public int Duration { get; set; }

    public int ErrorLimit { get; set; }

    public int ErrorQuota { get; set; }
    public FreeEvaluationType EvaluationType { get; set; }

    public int WarningLimit { get; set; }

    public int WarningQuota { get; set; }

}
