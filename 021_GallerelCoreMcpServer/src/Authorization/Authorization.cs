namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// ASP.NET Core authorization policy names and OAuth scopes for MCP tools.
/// </summary>
public static class AuthorizationConstants
{
    /// <summary>
    /// Policy names pair with the Scopes of the same member name, so adding one means adding the
    /// other.
    /// </summary>
    public static class Policies
    {
        public const string MonitorAgentsRead = "Policy.MonitorAgents.Read";
        public const string MonitorViewsRead = "Policy.MonitorViews.Read";
        public const string IntegrationsRead = "Policy.Integrations.Read";

        /// <summary>Read access to shared repository metadata (categories, services, systems, resources, and related read tools).</summary>
        public const string RepositoryRead = "Policy.Repository.Read";

        /// <summary>Create new shared repository metadata (categories, services, systems, resources, and related add tools).</summary>
        public const string RepositoryWrite = "Policy.Repository.Write";

        /// <summary>Logically remove shared repository metadata.</summary>
        public const string RepositoryDelete = "Policy.Repository.Delete";

        /// <summary>
        /// Creating and modifying diagram sets are separate policies, so a caller can hold one
        /// without the other.
        /// </summary>
        public const string C4DiagramSetsCreate = "Policy.C4DiagramSets.Create";
        public const string C4DiagramSetsModify = "Policy.C4DiagramSets.Modify";
        /// <summary>Read-only access to log views (CONFIG.LOGVIEW) and log view explainers.</summary>
        public const string LogViewsRead = "Policy.LogViews.Read";
    }

    /// <summary>
    /// Scope strings share the mcp: prefix; the configured Authentication:ScopePrefix is read
    /// through ConfigKeys.
    /// </summary>
    public static class Scopes
    {
        public const string MonitorAgentsRead = "mcp:monitoragents.read";
        public const string MonitorViewsRead = "mcp:monitorviews.read";
        public const string IntegrationsRead = "mcp:integrations.read";
        public const string RepositoryRead = "mcp:repository.read";

        /// <summary>OAuth scope for create-only repository MCP tools.</summary>
        public const string RepositoryWrite = "mcp:repository.write";

        /// <summary>OAuth scope for logical removal tools.</summary>
        public const string RepositoryDelete = "mcp:repository.delete";

        /// <summary>
        /// These scope values say c4diagrams, while the member and policy names say C4DiagramSets.
        /// </summary>
        public const string C4DiagramSetsCreate = "mcp:c4diagrams.create";
        public const string C4DiagramSetsModify = "mcp:c4diagrams.modify";
        /// <summary>OAuth scope for read-only MCP Log View tools.</summary>
        public const string LogViewsRead = "mcp:logviews.read";
    }
}

/// <summary>
/// HTTP listener authentication mode (<c>Authentication:AuthMode</c>).
/// </summary>
public enum AuthMode
{
    /// <summary>
    /// None, Windows and OAuth select the listener's authentication scheme.
    /// </summary>
    None,
    Windows,
    OAuth,
}
