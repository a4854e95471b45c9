/*
 * Request fields an API response refers back to: body, headers, method and URI.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.AspNetCore.Api;

public interface IApiRequestCore
{
    string Body { get; set; }
    Dictionary<string, string> Headers { get; set; }
    ApiRequestMethodCore Method { get; set; }
    string Uri { get; set; }
}
