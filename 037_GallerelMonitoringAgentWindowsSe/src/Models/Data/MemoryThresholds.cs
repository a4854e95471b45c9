/*
 * Memory warning and error thresholds, each given both as an absolute limit and as a percentage,
 * with a FreeEvaluationType attached.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class MemoryThresholds : DataThreshold
{
    public FreeEvaluationType EvaluationType { get; set; }

    public int ErrorLimit { get; set; }

    public int ErrorLimitPercentage { get; set; }

    public int WarningLimit { get; set; }

    public int WarningLimitPercentage { get; set; }
}
