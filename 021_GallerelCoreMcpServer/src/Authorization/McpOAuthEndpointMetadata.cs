namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// OAuth 2.0 endpoint metadata of the MCP server.
/// </summary>
public sealed class McpOAuthEndpointMetadata
{
}
