using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Gallerel.Core.McpServer.Models.Options;

namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Authorization handler that checks the authenticated Windows identity
/// against the configured list of allowed users.
/// </summary>
public sealed class AllowedUserAuthorizationHandler : AuthorizationHandler<AllowedUserRequirement>
{
    private readonly IOptions<AuthenticationOptions> _options;
    private readonly ILogger<AllowedUserAuthorizationHandler> _logger;

    public AllowedUserAuthorizationHandler(
        IOptions<AuthenticationOptions> options,
        ILogger<AllowedUserAuthorizationHandler> logger)
    {
        this._options = options;
        this._logger = logger;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        AllowedUserRequirement requirement)
    {
        var allowedUsers = this._options.Value.AllowedUsers;
        // An empty list denies everyone, because the requirement is never marked as succeeded; it
        // does not mean allow all.
        if (allowedUsers.Length == 0)
        {
            this._logger.LogWarning("Access denied — AllowedUsers is empty. Configure allowed users in appsettings.json");
            return Task.CompletedTask;
        }

        // A null name, from an anonymous or unnamed identity, is denied and logged as
        // "(anonymous)".
        var identityName = context.User.Identity?.Name;

        if (identityName != null && IsAllowed(identityName, allowedUsers))
        {
            context.Succeed(requirement);
        }
        else
        {
            this._logger.LogWarning("Access denied for user {User} — not in AllowedUsers list", identityName ?? "(anonymous)");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks if the identity name matches any allowed user.
    /// Supports exact match (case-insensitive) and allowed entries without a domain or machine
    /// prefix (optionally written with a ".\" prefix), which match accounts of the local machine.
    /// </summary>
    private static bool IsAllowed(string identityName, string[] allowedUsers)
    {
        // Example on machine SRV01: entries "bob" and ".\bob" both match "SRV01\bob" but not
        // "CORP\bob"; the entry "CORP\bob" matches only exactly.
        foreach (var allowed in allowedUsers)
        {
            // Exact match (case-insensitive)
            if (string.Equals(identityName, allowed, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // "user" and ".\user" entries refer to accounts of the local machine (MACHINE\user)
            var allowedName = allowed.StartsWith(".\\", StringComparison.Ordinal) ? allowed.Substring(2) : allowed;
            // A bare ".\" leaves an empty name and is skipped; names with a backslash keep their
            // own domain.
            if (allowedName.Length > 0 && !allowedName.Contains('\\'))
            {
                var localName = Environment.MachineName + "\\" + allowedName;
                if (string.Equals(identityName, localName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
