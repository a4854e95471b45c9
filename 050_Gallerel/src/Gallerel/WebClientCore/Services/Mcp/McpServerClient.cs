/*
 * Sets up the HTTP side of the MCP link. Configure gives a client the server's base address and an
 * origin header, and McpBearerHandler, placed in front of an inner handler, stamps each request
 * with a token fetched at send time.
 */
using Gallerel.ServiceDefaults.Constants;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The Web Client's own HTTP client to the MCP server, shared so every caller reaches the
/// same server.
/// </summary>
public static class McpServerClient
{
    /// <summary>
    /// The name the client is registered under with the HTTP client factory.
    /// </summary>
    public const string Name = "McpServerClient";

    /// <summary>
    /// Sets the MCP server's base address and the header that marks the Web Client as the origin.
    /// </summary>
    public static void Configure(HttpClient client)
    {
        client.BaseAddress = ProjectConstants.McpServer.BaseAddressUri;
        // Run once per client: Add appends, so a second call would send the header value twice.
        client.DefaultRequestHeaders.Add("X-Gallerel-Mcp-Client", "webclient");
    }
}

/// <summary>
/// Puts a session's bearer token on each request to the MCP server.
/// </summary>
/// <remarks>
/// The token is fetched per request, so it is always this caller's and for the scope the
/// client connects under.
/// </remarks>
public sealed class McpBearerHandler : DelegatingHandler
{
    private readonly IMcpTokenProvider tokenProvider;
    private readonly string scope;
    private readonly AssistantSessionTokens? session;

    public McpBearerHandler(IMcpTokenProvider tokenProvider, string scope, AssistantSessionTokens? session)
    {
        this.tokenProvider = tokenProvider;
        this.scope = scope;
        this.session = session;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Asked on every send, so a renewed sign-in is picked up on the next request without
        // rebuilding the client.
        var token = await tokenProvider.GetAccessTokenAsync(scope, session, cancellationToken);
        // With a null or empty token the request goes on without this handler setting an
        // Authorization header.
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new("Bearer", token);
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
