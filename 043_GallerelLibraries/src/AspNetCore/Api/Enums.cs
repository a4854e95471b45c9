/*
 * Connection kinds and HTTP request methods.
 */
using System;
namespace Gallerel.Libraries.AspNetCore.Api;

public enum ApiConnectionTypeCore
{
    Default,
    ServiceBusRelay,
}

[Flags]
public enum ApiRequestMethodCore
{
    /// <summary>
    /// GET and HEAD share the lowest bit; POST, PUT and DELETE share the second bit.
    /// </summary>
    GET     = 0b_0000_0101,
    HEAD    = 0b_0000_1001,
    POST    = 0b_0001_0010,
    PUT     = 0b_0010_0010,
    DELETE  = 0b_0100_0010,
}
