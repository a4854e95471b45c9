/*
 * Turns an endpoint's scheme, host and port into a base URL that another container can call,
 * replacing loopback hosts with the given container host and appending an optional path.
 */
using System.Net;

namespace Aspire.Hosting.ApplicationModel;

/// <summary>
/// Builds an outbound base URL for a project or container resource. When the upstream endpoint reports
/// loopback (<c>localhost</c>/<c>127.0.0.1</c>/<c>[::1]</c>) — typical when publishing under Aspire in run
/// mode — that address would be unreachable from inside another container, so it's rewritten to
/// <paramref name="containerHost"/> (commonly <c>host.docker.internal</c>).
/// </summary>
public static class GallerelAgentServiceUrl
{
    public static string Build(
        string scheme,
        string host,
        int port,
        string containerHost,
        string pathSuffix)
    {
        // Loopback addresses are only reachable from inside the same container/process. When the
        // upstream endpoint reports a loopback host (typical when Aspire is running locally), rewrite
        // it to the agent's container reach-back host so the agent can call back over HTTP.
        var resolvedHost = IsLoopback(host)
            ? containerHost
            : host;

        var baseUrl = $"{scheme}://{resolvedHost}:{port}";

        if (!string.IsNullOrEmpty(pathSuffix))
        {
            baseUrl += pathSuffix.StartsWith('/')
                ? pathSuffix
                : "/" + pathSuffix;
        }

        return baseUrl;
    }

    private static bool IsLoopback(string host)
    {
        if (host is "localhost" or "127.0.0.1" or "::1" or "[::1]")
        {
            return true;
        }

        return IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip);
    }
}
