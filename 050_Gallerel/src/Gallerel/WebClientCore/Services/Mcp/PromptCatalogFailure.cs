namespace Gallerel.WebClientCore.Services.Mcp;

using System.Linq;

using Polly;

/// <summary>
/// Works out whether a failed catalogue fetch was a <b>transport</b>, <b>authorization</b> or <b>protocol</b>
/// fault, so the hint under the heading says the thing that is <i>true</i>.
/// </summary>
public static class PromptCatalogFailure
{
    public const string Transport = "transport";

    public const string Unauthorized = "unauthorized";

    public const string Protocol = "protocol";

    /// <summary>The failure's reason, or null when the page has nothing stronger than its default to say.</summary>
    public static string? Reason(Exception exception)
    {
        // The chain is walked rather than the top exception, because the HTTP status sits on an
        // inner exception.
        var chain = McpFailure.Chain(exception).ToList();

        // The server refused the request with 401 or 403.
        if (chain.Any(e => e is HttpRequestException request
            && (request.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)))
        {
            return Unauthorized;
        }

        // Polly's ExecutionRejectedException covers rejections such as an open circuit breaker,
        // counted as transport because the request never got through.
        if (McpFailure.IsTransport(exception) || chain.Any(e => e is TimeoutException or ExecutionRejectedException))
        {
            return Transport;
        }

        // Null means no known category matched, and the page keeps its default hint.
        return chain.Any(e => e is ModelContextProtocol.McpProtocolException) ? Protocol : null;
    }
}
