namespace Gallerel.Core.McpServer.Authorization;

/// <summary>Marks an MCP endpoint as protected with OAuth.</summary>
public sealed class McpOAuthEndpointMetadata
{
}
