/*
 * Describes an API request by body, headers, URI and a flag-valued method. GET and HEAD share bit
 * 1, and the other methods share bit 2.
 */
using System;
using System.Collections.Generic;

[Flags]
public enum ApiRequestMethodCore
{
    GET = 1 | 4,
    HEAD = 1 | 8,
    POST = 2 | 16,
    PUT = 2 | 32,
    DELETE = 2 | 64
}

public interface IApiRequestCore
{
    string Body { get; set; }
    Dictionary<string, string> Headers { get; set; }
    ApiRequestMethodCore Method { get; set; }
    string Uri { get; set; }
}
