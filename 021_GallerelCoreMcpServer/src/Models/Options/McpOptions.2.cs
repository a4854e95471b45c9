namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>
/// Configuration for the MCP resource endpoint (<c>/mcp</c>).
/// </summary>
public sealed class McpOptions
{
    /// <summary>
    /// Canonical public URL of the MCP resource endpoint
    /// (<c>https://{gateway}/mcp</c>).
    /// </summary>
    public string? ResourceUrl { get; set; }

    /// <summary>
    /// Public URL of the gateway's MCP documentation page.
    /// </summary>
    public string? DocumentationUrl { get; set; }
}
