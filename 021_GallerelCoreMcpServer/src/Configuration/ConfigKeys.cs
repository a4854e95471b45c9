/*
 * Gathers the configuration key strings the server reads, grouped by section; most are
 * colon-separated paths in the form IConfiguration uses.
 */
namespace Gallerel.Core.McpServer.Configuration;

/// <summary>Canonical configuration key strings shared across the MCP server.</summary>
public static class ConfigKeys
{
    public static class ConnectionStrings
    {
        /// <summary>
        /// Uses the double-underscore separator of environment variables, unlike the colon paths in
        /// the other groups.
        /// </summary>
        public const string GallerelConfig = "ConnectionStrings__GallerelConfig";
    }

    public static class Services
    {
        public const string IdentityProviderDiscoveryEndpoint = "services:identity-provider-discovery-endpoint:http:0";
    }

    public static class Mcp
    {
        /// <summary>
        /// Section holds the bare section name for binding; the other constants are full paths
        /// inside it.
        /// </summary>
        public const string Section = "Mcp";
        public const string ResourceUrl = "Mcp:ResourceUrl";
        public const string DocumentationUrl = "Mcp:DocumentationUrl";
    }

    public static class Authentication
    {
        public const string Section = "Authentication";
        public const string RequireHttpsMetadata = "Authentication:RequireHttpsMetadata";
        public const string Audiences = "Authentication:Audiences";
        public const string ScopePrefix = "Authentication:ScopePrefix";
    }

    public static class EFCore
    {
        public const string EnableSensitiveDataLogging = "EFCore:EnableSensitiveDataLogging";
    }
}
