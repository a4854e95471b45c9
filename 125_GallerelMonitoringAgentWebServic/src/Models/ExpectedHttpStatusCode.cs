/*
 * Wraps one expected HTTP status code and exposes its enum member name, such as NotFound for 404,
 * or null for a value the enum does not define.
 */
using System;
using System.Net;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class ExpectedHttpStatusCode
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public string HttpStatusCodeName => Enum.GetName(typeof(HttpStatusCode), HttpStatusCode);
    }
}
