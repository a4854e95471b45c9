/*
 * Ping warning and error limits together with a Duration.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class PingThresholds : DataThreshold
{
    public int Duration { get; set; }

    public int ErrorLimit { get; set; }
    public int WarningLimit { get; set; }
}
