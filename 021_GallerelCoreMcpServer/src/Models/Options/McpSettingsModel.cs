using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>Mcp</c> section for this package: the public resource URL.</summary>
[SettingsSection("Mcp", Order = 360)]
public class McpSettingsModel
{
    /// <summary>The public resource URL of the MCP server.</summary>
    public string? ResourceUrl { get; set; }
}
