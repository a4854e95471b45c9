/*
 * Helpers that set up a WebClientExtension before a request: a JSON content type with extra
 * headers, an optional proxy, a timeout given in seconds, and a required text encoding. Each
 * method changes only the client it is given, so a caller can apply them one after another before
 * sending.
 */
using log4net;

using Gallerel.Libraries.Api.Extensions;

using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

namespace Gallerel.Libraries.CloudHub.Extensions;

/// <summary>
/// Extension methods for configuring web clients used by the managers
/// </summary>
public static class ManagersExtensions
{
    private static readonly ILog _log = LogManager.GetLogger("ManagersExtensions - Lib");

    public static void AddCustomHeadersWithDefaultJsonContentType(this WebClientExtension webClient, Dictionary<string, string> headers)
    {
        // The indexer replaces any Content-Type the client already had.
        webClient.Headers[HttpRequestHeader.ContentType] = "application/json";

        // Apply custom headers
        foreach (var header in headers)
        {
            // Entries with a null or empty key or value are skipped, so an unset value adds no
            // header.
            if (!string.IsNullOrEmpty(header.Key) && !string.IsNullOrEmpty(header.Value))
            {
                webClient.Headers.Add(header.Key, header.Value);
            }
        }
    }

    public static void SetProxyIfRequired(this WebClientExtension webClient, bool useProxy, string proxyUri, int? proxyPort, ICredentials proxyCredential)
    {
        if (!useProxy)
        {
            // When useProxy is false, the client's current proxy is left as it is.
            return;
        }

        // Apply Proxy
        if (!string.IsNullOrEmpty(proxyUri) && proxyPort != null)
        {
            // A proxy is built only when both host and port are given; if either is missing,
            // nothing changes even with useProxy true.
            System.Net.WebProxy proxy;
            proxy = new System.Net.WebProxy(proxyUri, proxyPort.Value);

            _log.Info($"Proxy address: {proxy?.Address}");

            if (proxyCredential != null)
            {
                proxy.Credentials = proxyCredential;
            }

            webClient.Proxy = proxy;
        }
    }

    public static void SetTimeOutIfHasValue(this WebClientExtension webClient, int? timeout)
    {
        // Apply Timeout
        if (timeout != null)
        {
            // Seconds become milliseconds, so 30 becomes 30000.
            webClient.Timeout = timeout.Value * 1000;
        }
    }

    public static void SetEncoding(this WebClientExtension webClient, Encoding encoding)
    {
        if (encoding == null)
        {
            // A null encoding throws rather than silently keeping the client's current one.
            throw new Exception("Encoding for HTTP request can not be null");
        }

        webClient.Encoding = encoding;
    }
}
