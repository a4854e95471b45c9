/*
 * Rebuilds request URLs from an HttpContext: the full encoded URL, a version of it passed through
 * LogHelper.CleanString for logs, and base URLs made of host and port, with or without the scheme.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using System;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    /// <summary>
    /// Hosts the extension method <see cref="HttpExtensions.GetRequestUri"/> for <see cref="HttpContext"/>
    /// </summary>
    public static class HttpExtensions
    {
        public static Uri GetRequestUri(this HttpContext httpContext)
        {
            if (httpContext?.Request == null)
                return new Uri(string.Empty);
            var request = httpContext.Request;

            // GetEncodedUrl joins scheme, host, path base, path and query string with encoding
            // applied, so the result can be parsed as an absolute URI.
            return new Uri(UriHelper.GetEncodedUrl(request), UriKind.Absolute); ;
        }

        /// <summary>
        /// Cleaned url
        /// </summary>
        public static string GetRequestUriString(this HttpContext httpContext)
        {
            // Builds on GetRequestUri, so it shares that method's handling of a missing context or
            // request.
            return LogHelper.CleanString(httpContext.GetRequestUri().ToString());
        }

        /// <summary>
        /// E.g. http://example.1:444/
        /// </summary>
        public static Uri GetBaseRequestUri(this HttpContext httpContext)
        {
            if (httpContext == null)
                return new Uri(string.Empty);

            var request = httpContext.Request;
            if (request == null)
                return new Uri(string.Empty);

            int defaultPort = 80;
            if (Strings.Compare(request.Scheme, "https"))
                defaultPort = 443;

            return new UriBuilder
            {
                Scheme = request.Scheme,
                Host = request.Host.Host,
                Port = request.Host.Port ?? defaultPort
            }.Uri;
        }

        /// <summary>
        /// E.g. example.1:444
        /// </summary>
        public static Uri GetBaseRequestUriWithNoSchema(this HttpContext httpContext)
        {
            if (httpContext == null)
                return new Uri(string.Empty);

            var request = httpContext.Request;
            if (request == null)
                return new Uri(string.Empty);

            // No scheme is set, so UriBuilder uses its default of http, and a missing port becomes
            // 80 whatever scheme the request used.
            return new UriBuilder
            {
                Host = request.Host.Host,
                Port = request.Host.Port ?? 80
            }.Uri;
        }
    }
}
