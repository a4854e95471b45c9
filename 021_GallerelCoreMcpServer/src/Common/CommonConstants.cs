namespace Gallerel.Core.McpServer.Common;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// MCP server constants: default URLs and HTTP routes.
/// </summary>
public static class CommonConstants
{
    /// <summary>
    /// Default URL constants used across environment-specific configuration.
    /// </summary>
    public static class Defaults
    {
        /// <summary>
        /// Default documentation URL used when <c>Mcp:DocumentationUrl</c> does not override it.
        /// </summary>
        public const string DocumentationUrl = "https://docs.gallerel.com";
    }


    /// <summary>
    /// HTTP route constants (paths relative to the application host base URL).
    /// </summary>
    public static class Routes
    {
        /// <summary>
        /// Routes are relative to the host base URL, so a path base on the host applies to each of
        /// them.
        /// </summary>
        public const string Mcp = "/mcp";
        /// <summary>
        /// Health and IsAlive are separate routes.
        /// </summary>
        public const string Health = "/health";

        /// <summary>
        /// Simple liveness probe route.
        /// </summary>
        public const string IsAlive = "/IsAlive";
    }
}

/// <summary>Provides the identity of the calling MCP client.</summary>
public interface IActingUserAccessor
{
    /// <summary>Identity of the acting user.</summary>
    string ActingUser { get; }
}
