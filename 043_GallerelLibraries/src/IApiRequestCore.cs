using System;
using System.Collections.Generic;

/// <summary>
/// Generic Api Request
/// </summary>
public interface IApiRequestCore
{
    /// <summary>
    /// Body to send with request
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Headers to send with request
    /// </summary>
    public Dictionary<string, string> Headers { get; set; }

    /// <summary>
    /// HTTP method to use for request (standard = GET)
    /// </summary>
    public ApiRequestMethodCore Method { get; set; }

    /// <summary>
    /// Complete URI (also containing Query String) for Api Request to use
    /// </summary>
    public string Uri { get; set; }
}
