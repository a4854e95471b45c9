/*
 * Per-application IIS performance figures, covering traffic, connections, errors, exceptions, time
 * spent in garbage collection, queued requests and request rate, together with a Name that
 * identifies the application.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// IIS Resource Usage.
/// <see href="https://docs.microsoft.com/en-us/aspnet/web-forms/overview/older-versions-getting-started/deploying-web-site-projects/testing-your-changes-for-an-application-hosted-on-multiple-web-servers-cs"/> Look for ASP.NET Applications v 4.0.30319 Performance Counters.
/// </summary>
public class IISUsage : BaseUsage
{
    /// <summary>
    /// Every counter here is an int, so a fractional sample such as 12.7 bytes per second needs an
    /// explicit cast, which truncates it to 12.
    /// </summary>
    public int BytesReceivedPerSec { get; set; }
    public int BytesSentPerSec { get; set; }
    public int CurrentConnections { get; set; }
    public int ErrorsTotalPerSec { get; set; }
    public int ErrorsUnhandledDuringExecution { get; set; }
    public string Name { get; set; }
    public int NumberOfExcepsThrown { get; set; }
    public int NumberOfExcepsThrownPerSec { get; set; }
    public int PercentTimeInGC { get; set; }
    public int RequestsInApplicationQueue { get; set; }
    
    public int RequestsPerSec { get; set; }
}
