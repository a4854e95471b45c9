/*
 * Data holder for an API call's outcome: the request sent, status code, any exception, body text
 * and headers.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Gallerel.Libraries.AspNetCore.Api;

public sealed class ApiResponseCore
{
    public IApiRequestCore Request { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    public Exception Exception { get; set; }
    public string Body { get; set; }
    public Dictionary<string, string> Headers { get; set; }
}
