/*
 * Wraps a single HTTP status code as an object.
 */
using System.Net;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class WebServiceStatusCode
{
    public HttpStatusCode StatusCode { get; set; }
}
