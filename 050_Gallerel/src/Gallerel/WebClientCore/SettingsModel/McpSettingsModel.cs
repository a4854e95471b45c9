namespace Gallerel.WebClientCore.SettingsModel;

using Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Typed configuration options for the Gallerel MCP (Model Context Protocol) layer.
/// Bound from the <c>"Mcp"</c> settings section.
/// </summary>
[SettingsSection("Mcp", Order = 250)]
public class McpSettingsModel
{
    /// <summary>
    /// URL path at which the MCP endpoint is exposed.
    /// </summary>
    public string McpEndpointPath { get; set; } = "/mcp";

    /// <summary>Idle timeout (minutes) before a conversation expires.</summary>
    public int ConversationIdleExpiryMinutes { get; set; } = 120;

    /// <summary>
    /// Upper limit on the number of MCP tools per request.
    /// </summary>
    public int MaxToolsPerRequest { get; set; } = 128;
}
