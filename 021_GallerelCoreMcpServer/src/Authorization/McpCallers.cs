using Microsoft.AspNetCore.Http;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// MCP client-identity convention: a client may declare itself through the
/// X-Gallerel-Mcp-Client request header.
/// </summary>
public static class McpCallers
{
    /// <summary>True when the caller declares itself as the first-party web client.</summary>
    public static bool IsWebClient(HttpRequest request)
        => string.Equals(request.Headers["X-Gallerel-Mcp-Client"], "webclient", StringComparison.OrdinalIgnoreCase);
}
