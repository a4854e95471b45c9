/*
 * Persisted record of one endpoint's name, URI and response-time history. ResponseTime starts as
 * an empty history instead of null.
 */
using Gallerel.MonitoringAgent.WebServices.Models.Interfaces;

namespace Gallerel.MonitoringAgent.WebServices.Models.Metrics;

public class MetricsInFile : INameUri
{
    public MetricsInFile()
    {
        ResponseTime = new ResponseTimeMetricsInFile();
    }

    public string Name { get; set; }

    public string Uri { get; set; }

    public ResponseTimeMetricsInFile ResponseTime { get; set; }
}
