using Microsoft.AspNetCore.Http;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>Recognises the MCP clients this host exempts from the per-tool OAuth scope challenges.</summary>
public static class McpCallers
{
    /// <summary>
    /// Whether the request comes from the web client, identified by its client header.
    /// </summary>
    public static bool IsWebClient(HttpRequest request) =>
        string.Equals(request.Headers["X-Gallerel-Mcp-Client"], "webclient", System.StringComparison.OrdinalIgnoreCase);
}
