using Microsoft.AspNetCore.Authorization;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// A requirement expressed by its required scope string.
/// </summary>
public sealed class ScopeRequirement : IAuthorizationRequirement
{
    /// <summary>
    /// Initializes the requirement for the given scope.
    /// </summary>
    public ScopeRequirement(string scope)
    {
        // A null scope is rejected here so the handler's ordinal match never compares against
        // null.
        Scope = scope ?? throw new ArgumentNullException(nameof(scope));
    }

    /// <summary>
    /// Scope string that must be among the token's scopes.
    /// </summary>
    public string Scope { get; }
}
