namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The MCP server's public resource identifier option.</summary>
public sealed class McpOptions
{
    /// <summary>
    /// The URL MCP clients use to reach this server (the RFC 9728 resource identifier); <c>null</c> when not set.
    /// </summary>
    public string? ResourceUrl { get; set; }
}
