/*
 * Lists the HTTP methods a generic API request may use.
 */
using System;

/// <summary>
/// With Flags, ToString renders a combined value as a comma-separated list of member names.
/// </summary>
[Flags]
/// <summary>
/// Enum for Http Method to use for Request<br/>
/// Supports GET, HEAD, POST, PUT and DELETE.<br/>
/// </summary>
public enum ApiRequestMethodCore
{
    /// <summary>
    /// GET - Default value
    /// </summary>
    GET = 0b101,

    /// <summary>
    /// HEAD
    /// </summary>
    HEAD = 0b1001,

    /// <summary>
    /// POST
    /// </summary>
    POST = 0b10010,

    /// <summary>
    /// PUT
    /// </summary>
    PUT = 0b100010,

    /// <summary>
    /// DELETE
    /// </summary>
    DELETE = 0b1000010
}
