/*
 * One ping result: address, response time, status code and time to live.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class PingResponseTime : BaseUsage
{
    public string Address { get; set; }
    public double ResponseTime { get; set; }
    public int StatusCode { get; set; }
    public int TimeToLive { get; set; }
}
