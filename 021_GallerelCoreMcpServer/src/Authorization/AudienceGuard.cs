/*
 * Two stateless audience predicates over a token's audience list.
 */
namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Audience checks for access tokens: detects tokens minted without any audience and
/// tokens carrying Keycloak's built-in 'account' audience.
/// </summary>
public static class AudienceGuard
{
    /// <summary>Keycloak's built-in 'account' client.</summary>
    public const string KeycloakAccountAudience = "account";

    /// <summary>
    /// Whitespace-only entries do not count, so an empty list or one holding only "" or " " returns
    /// false.
    /// </summary>
    public static bool HasAnyAudience(IEnumerable<string> audiences)
        => audiences.Any(a => !string.IsNullOrWhiteSpace(a));

    /// <summary>
    /// Exact, case-insensitive match on the whole entry, so "Account" counts but "account-x" does
    /// not.
    /// </summary>
    public static bool ContainsKeycloakAccountAudience(IEnumerable<string> audiences)
        => audiences.Contains(KeycloakAccountAudience, StringComparer.OrdinalIgnoreCase);
}
