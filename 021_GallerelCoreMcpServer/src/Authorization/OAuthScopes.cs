using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Converts the bare scope names of the tool catalogue into the scope strings a client asks for.
/// </summary>
public static class OAuthScopes
{
    /// <summary>
    /// Qualifies every scope with <paramref name="scopePrefix"/>, normalising it first; without a prefix the scopes are returned as they are.
    /// </summary>
    public static string[] Qualify(IEnumerable<string> scopes, string scopePrefix)
    {
        var prefix = NormalizePrefix(scopePrefix);

        return prefix.Length == 0 ? scopes.ToArray() : scopes.Select(scope => prefix + scope).ToArray();
    }

    /// <summary>
    /// Reduces a configured prefix to the resource identifier, ensuring it ends in a slash.
    /// </summary>
    public static string NormalizePrefix(string? scopePrefix)
    {
        if (string.IsNullOrWhiteSpace(scopePrefix))
        {
            return string.Empty;
        }

        var identity = scopePrefix.Trim();

        // Strip a trailing `.default`.
        if (identity.EndsWith(".default", System.StringComparison.OrdinalIgnoreCase))
        {
            identity = identity[..^".default".Length];
        }

        return identity.EndsWith('/') ? identity : identity + "/";
    }

    /// <summary>
    /// The baseline read scopes.
    /// </summary>
    public static readonly IReadOnlyList<string> Basic =
    [
        "mcp:monitoragents.read",
        "mcp:monitorviews.read",
        "mcp:integrations.read",
        "mcp:repository.read",
        "mcp:logviews.read",
    ];
}
