/*
 * Extension methods that derive URIs from the current HttpContext: the full encoded request URI, a
 * string form of it cleaned for logs, and base URIs holding only scheme, host and port.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using System;

namespace Gallerel.Libraries.AspNetCore.Extensions;

public static class HttpExtensions
{
    public static Uri GetRequestUri(this HttpContext? httpContext)
    {
        var httpRequest = httpContext?.Request;

        if (httpContext == null || httpRequest == null)
        {
            return new Uri(string.Empty);
        }

        // GetEncodedUrl joins scheme, host, path base, path and query, so the result is always
        // absolute.
        return new Uri(httpRequest.GetEncodedUrl(), UriKind.Absolute);
    }

    public static string GetRequestUriString(this HttpContext? httpContext)
    {
        return LogHelper.CleanString(httpContext.GetRequestUri().ToString());
    }

    public static Uri GetBaseRequestUri(this HttpContext? httpContext)
    {
        if (httpContext == null)
        {
            return new Uri(string.Empty);
        }

        var httpRequest = httpContext.Request;

        if (httpRequest == null)
        {
            return new Uri(string.Empty);
        }

        // Set Default HTTP Port
        int port = 80;

        // Is HTTPS?
        if (httpRequest.Scheme.Compare("https"))
            port = 443;

        // An explicit port in the Host header wins, and otherwise the scheme default is used.
        // Example: https with host 'h' and no port gives port 443, while 'h:8080' gives 8080. Path
        // and query are dropped.
        UriBuilder uriBuilder = new() { Scheme = httpRequest.Scheme, Host = httpRequest.Host.Host, Port = httpRequest.Host.Port ?? port };

        return uriBuilder.Uri;
    }

    public static Uri GetBaseRequestUriWithNoSchema(this HttpContext? httpContext)
    {
        if (httpContext == null)
        {
            return new Uri(string.Empty);
        }

        var httpRequest = httpContext.Request;

        if (httpRequest == null)
        {
            return new Uri(string.Empty);
        }

        // No scheme is set here, so UriBuilder's default http scheme applies, and the port falls
        // back to 80.
        UriBuilder uriBuilder = new() { Host = httpRequest.Host.Host, Port = httpRequest.Host.Port ?? 80 };

        return uriBuilder.Uri;
    }
}
