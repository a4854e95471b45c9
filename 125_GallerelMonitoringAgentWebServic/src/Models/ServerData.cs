/*
 * Result of one request to a monitored web service: status code, body text, elapsed response time,
 * any exception, timeout and internal-error flags, and the certificates seen.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.ServiceModel;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.WebServices.Helpers;
using Gallerel.MonitoringAgent.WebServices.Models.Metrics;
using Gallerel.MonitoringAgent.WebServices.Models.Settings;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class ServerData
{
    public HttpStatusCode HttpStatusCode { get; set; }

    public Exception Exception { get; set; }

    public string Result { get; set; }

    public long ResponseTime { get; set; }

    public bool InternalError { get; set; }

    public bool Timeout { get; set; }

    public List<ServerDataCertificate> Certificates { get; set; }

    /// <summary>
    /// Unlike the other properties, this can only be set within this assembly.
    /// </summary>
    public bool MissingCert { get; internal set; }
}
