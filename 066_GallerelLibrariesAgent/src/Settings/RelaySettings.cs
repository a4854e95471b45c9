using System.Net;

namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// The "Relay" section: the Azure Relay Hybrid Connection the agent listens on and how relayed
/// requests are forwarded to the local API.
/// </summary>
public class RelaySettings
{
    /// <summary>
    /// Upstream replies that are retried.
    /// </summary>
    public static readonly IReadOnlySet<HttpStatusCode> TransientStatusCodes = new HashSet<HttpStatusCode>
    {
        HttpStatusCode.BadGateway,
        HttpStatusCode.ServiceUnavailable,
        HttpStatusCode.GatewayTimeout
    };

    public bool Enabled { get; set; }

    public string? ConnectionString { get; set; }

    public string? HybridConnectionName { get; set; }

    public string? LocalBaseUrl { get; set; }

    public int HttpTimeoutSeconds { get; set; } = 300;

    public int MaxConcurrentRequests { get; set; } = 64;

    public int MaxRequestBodySizeMb { get; set; } = 64;

    /// <summary>
    /// Headers that are never passed on, in either direction (compared ignoring case).
    /// </summary>
    public List<string> BlockedHeaders { get; set; } = [];

    public Dictionary<string, string>? AdditionalRequestHeaders { get; set; }

    public Dictionary<string, string>? AdditionalResponseHeaders { get; set; }

    public bool BypassRedactHeader { get; set; }

    public bool LogRelayCorrelation { get; set; }

    /// <summary>
    /// The time one forwarded request may take: HttpTimeoutSeconds, at least one second.
    /// </summary>
    public TimeSpan EffectiveResponseTimeout => TimeSpan.FromSeconds(Math.Max(1, HttpTimeoutSeconds));

    public bool IsHeaderAllowed(string header)
        => !BlockedHeaders.Contains(header, StringComparer.OrdinalIgnoreCase);
}
