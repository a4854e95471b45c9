/*
 * Holds the Mcp section's endpoint path, which defaults to /mcp.
 */
namespace Gallerel.WebClientCore.Models.Mcp
{
    public sealed class McpChatSettings
    {
        public const string SectionName = "Mcp";

        public string McpEndpointPath { get; set; } = "/mcp";
    }
}
