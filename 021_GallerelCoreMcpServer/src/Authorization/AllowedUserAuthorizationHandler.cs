/*
 * Implements the Windows-mode allow-list check: each evaluation re-reads AllowedUsers from options
 * and calls Succeed only when the identity name matches an entry. It never calls Fail, so a
 * non-match simply leaves the requirement unmet and the policy is denied unless some other handler
 * succeeds it. An empty allow-list denies every user rather than allowing all.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Gallerel.Core.McpServer.Models.Options;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Handles <see cref="AllowedUserRequirement"/> by checking the authenticated user
/// against the configured allow-list.
/// </summary>
public sealed class AllowedUserAuthorizationHandler : AuthorizationHandler<AllowedUserRequirement>
{
    private readonly IOptions<AuthenticationOptions> _options;
    private readonly ILogger<AllowedUserAuthorizationHandler> _logger;

    public AllowedUserAuthorizationHandler(
        IOptions<AuthenticationOptions> options,
        ILogger<AllowedUserAuthorizationHandler> logger)
    {
        _options = options;
        _logger = logger;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        AllowedUserRequirement requirement)
    {
        // Read on every call through IOptions, so the list is taken from the bound configuration
        // each time a request is authorized.
        var allowedUsers = _options.Value.AllowedUsers;

        // Empty configuration is treated as deny-all; the method returns without Succeed, so the
        // requirement stays unmet.
        if (allowedUsers.Length == 0)
        {
            _logger.LogWarning("Access denied — AllowedUsers is empty. Configure allowed users in appsettings.json");
            return Task.CompletedTask;
        }

        // A missing identity or name is never matched and is logged as "(anonymous)".
        var identityName = context.User.Identity?.Name;
        if (identityName is not null && IsAllowed(identityName, allowedUsers))
        {
            context.Succeed(requirement);
            _logger.LogDebug("Access granted for user {User}", identityName);
        }
        else
        {
            _logger.LogWarning("Access denied for user {User} — not in AllowedUsers list", identityName ?? "(anonymous)");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Matches user against the allow-list, handling domain prefix normalization.
    /// Config entries like ".\USER" and "USER" both match "MACHINE\USER".
    /// </summary>
    private static bool IsAllowed(string identityName, string[] allowedUsers)
    {
        foreach (var allowed in allowedUsers)
        {
            // Direct match (case-insensitive)
            if (string.Equals(identityName, allowed, StringComparison.OrdinalIgnoreCase))
                return true;

            // Normalize ".\USER" → match against "...\USER" by comparing just the username portion
            var allowedUsername = allowed.StartsWith(@".\", StringComparison.Ordinal) ? allowed[2..] : allowed;
            // Keeps only the text after the first backslash, e.g. "MACHINE\USER" → "USER", which
            // then equals ".\USER" stripped to "USER"; a bare entry "USER" therefore matches that
            // user name only under the local machine prefix, while "DOMAIN\USER" entries only match
            // through the direct comparison above.
            var identityUsername = identityName.Contains('\\') ? identityName[(identityName.IndexOf('\\') + 1)..] : identityName;
            var identityDomain = identityName.Contains('\\') ? identityName[..identityName.IndexOf('\\')] : null;
            if (identityDomain is not null && !string.Equals(identityDomain, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                continue;

            if (string.Equals(identityUsername, allowedUsername, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
