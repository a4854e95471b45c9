/*
 * Configuration and runtime state for one monitored endpoint. Settings properties are read from
 * JSON. The JsonIgnore members hold state used while running: built resources, an Updating flag
 * that GetSource waits on, a fixed-size queue of up to 100 recent statistics, and longer-window
 * response-time metrics.
 */
using System;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Queues;
using Gallerel.MonitoringAgent.WebServices.Helpers;
using Gallerel.MonitoringAgent.WebServices.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Interfaces;
using Gallerel.MonitoringAgent.WebServices.Models.Metrics;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class WebService : INameUri
{
    public WebService()
    {
        ResponseTimesLastHistory = new FixedSizedQueue<IStatistic>(100);
    }

    public bool Enabled { get; set; }

    public string Name { get; set; }

    public string Uri { get; set; }

    [JsonIgnore] public string GeneratedURI
    {
        get
        {
            var generatedUri = Uri;
            if (!string.IsNullOrWhiteSpace(Uri) && Request.QueryParams.Count > 0 && !generatedUri.Contains("?"))
            {
                generatedUri += "?";
            }
            else if (Request.QueryParams.Count > 0)
            {
                generatedUri += "&";
            }

            return generatedUri + string.Join("&", Request.QueryParams.Select(x => x.Name + "=" + x.GetValue));
        }
    }

    public string Description { get; set; }

    public int? ApplicationId { get; set; }

    public int PollingInterval { get; set; }

    public Request Request { get; set; }

    public Response Response { get; set; }

    [JsonIgnore] public Gallerel.Libraries.Contracts.DataContracts.Resource Resource { get; internal set; }

    [JsonIgnore] public Gallerel.Libraries.Contracts.DataContracts.Resource ResourceCertificate { get; internal set; }

    /// <summary>
    /// Set only inside this assembly. GetSource blocks while it is true.
    /// </summary>
    [JsonIgnore] public bool Updating { get; internal set; }

    [JsonIgnore] public FixedSizedQueue<IStatistic> ResponseTimesLastHistory { get; internal set; }

    [JsonIgnore] public ValueMetrics ResponseTimesMetrics { get; set; }
}
