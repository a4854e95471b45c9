/*
 * Prepares a WebClientExtension for an HTTP call through extension methods that change the given
 * client in place. They set a JSON content type plus caller headers, an optional proxy, a timeout
 * given in seconds, and the text encoding. Each method returns without changes when its input is
 * absent, except SetEncoding, which throws on null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Text;

using log4net;

using Gallerel.Agent.MessageQueue.CloudHub.Shared;

namespace Gallerel.Agent.MessageQueue.CloudHub.Extensions;

[SuppressMessage("Design", "S1118:Utility classes should not have public constructors", Justification = "<Pending>")]
[SuppressMessage("Design", "S127:\"for\" loop stop conditions should be invariant",
    Justification = "<Pending>")]
[SuppressMessage("Design", "S6608:Prefer indexing instead of \"Enumerable\" methods on types implementing \"IList\"",
    Justification = "<Pending>")]
[SuppressMessage("Design", "RCS1213:Remove unused member declaration.", Justification = "<Pending>")]
public static class ManagersExtensions
{
    private static readonly ILog _log = LogManager.GetLogger("ManagersExtensions - Lib");

    public static void AddCustomHeadersWithDefaultJsonContentType(
        this WebClientExtension webClient,
        Dictionary<string, string> headers)
    {
        // The JSON content type is written before the caller's headers. Pairs with an empty or
        // null key or value are skipped instead of raising an error.
        webClient.Headers[HttpRequestHeader.ContentType] = "application/json";
        foreach (var item in headers)
        {
            if (string.IsNullOrEmpty(item.Key) || string.IsNullOrEmpty(item.Value))
            {
                continue;
            }

            webClient.Headers.Add(item.Key, item.Value);
        }
    }

    public static void SetProxyIfRequired(
        this WebClientExtension webClient,
        bool useProxy,
        string? proxyUri,
        int? proxyPort,
        ICredentials? proxyCredential)
    {
        if (!useProxy)
        {
            return;
        }

        // The proxy is applied only when it is enabled and both host and port are supplied.
        // Otherwise the client's current proxy is left as it is.
        if (string.IsNullOrEmpty(proxyUri) || proxyPort == null)
        {
            return;
        }

        var proxy = new WebProxy(proxyUri, (int)proxyPort);
        _log.Info($"Proxy address: {proxy?.Address}");

        // With no credential, the proxy's Credentials stay unset.
        if (proxyCredential != null)
        {
            proxy.Credentials = proxyCredential;
        }

        webClient.Proxy = proxy;
    }

    public static void SetTimeOutIfHasValue(this WebClientExtension webClient, int? timeout)
    {
        if (timeout.HasValue)
        {
            // Seconds become milliseconds, so 30 becomes 30000. A null timeout keeps the current
            // value.
            webClient.Timeout = timeout.Value * 1000;
        }
    }

    /// <summary>
    /// A null encoding throws rather than keeping the previous encoding.
    /// </summary>
    public static void SetEncoding(this WebClientExtension webClient, Encoding encoding) =>
        webClient.Encoding = encoding ?? throw new Exception("Encoding for HTTP request can not be null");
}
