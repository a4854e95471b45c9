/*
 * Builds WWW-Authenticate header values as plain strings: WithScope adds a scope parameter to an
 * authentication challenge, InsufficientScope adds the RFC 6750 error, scope and description
 * parameters.
 */
namespace Gallerel.Core.McpServer.Authorization;

/// <summary>
/// Pure RFC 6750 WWW-Authenticate composition (no HttpContext required).
/// </summary>
public static class BearerChallenge
{
    /// <summary>Append scope="..." after the authenticate-phase realm/metadata params.</summary>
    public static string WithScope(string bearerChallenge, IEnumerable<string> scopes)
    {
        // A challenge that already carries a scope is left untouched.
        if (bearerChallenge.Contains("scope=", StringComparison.Ordinal)) return bearerChallenge;
        // Scopes are joined with single spaces, e.g. "Bearer realm=\"x\"" with [a, b] becomes
        // "Bearer realm=\"x\", scope=\"a b\""; an empty scope list yields scope="".
        return bearerChallenge + ", scope=\"" + string.Join(' ', scopes) + "\"";
    }

    /// <summary>
    /// error="insufficient_scope" plus the required scopes and a human-readable
    /// description — the authorization-phase challenge per RFC 6750. Backslash
    /// and double-quote are escaped so the description cannot break the `key="value"` format.
    /// </summary>
    public static string InsufficientScope(string bearerChallenge, IEnumerable<string> scopes, string description)
    {
        // Backslashes are escaped before quotes so the backslashes added for quotes are not
        // doubled again, e.g. a"b → a\"b and a\b → a\\b.
        string safeDescription = description
            .Replace(@"\", @"\\", StringComparison.Ordinal)
            .Replace("\"", "\\\"", StringComparison.Ordinal);
        return $"{bearerChallenge}, error=\"insufficient_scope\", scope=\"{string.Join(' ', scopes)}\", error_description=\"{safeDescription}\"";
    }
}
