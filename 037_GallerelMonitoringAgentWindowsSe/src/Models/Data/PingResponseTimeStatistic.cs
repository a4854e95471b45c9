/*
 * Timestamped ping snapshot. The copying constructor stamps the current UTC time and keeps the
 * response time and status code, dropping Address and TimeToLive.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class PingResponseTimeStatistic : PingStatistic
{
    public PingResponseTimeStatistic(PingResponseTime pingResponseTime)
    {
        LogDateTime = System.DateTime.UtcNow;
        ResponseTime = pingResponseTime.ResponseTime;
        StatusCode = pingResponseTime.StatusCode;
    }


    public PingResponseTimeStatistic()
    {
    }

    public double ResponseTime { get; set; }
    public int StatusCode { get; set; }
}
