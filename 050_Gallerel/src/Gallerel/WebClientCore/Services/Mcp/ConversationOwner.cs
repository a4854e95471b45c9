/*
 * Turns the authenticated caller into an owner identity and into a short hashed key, specific to
 * the deployment, for conversation storage.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Gallerel.Libraries.Authorization.Authentication;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Derives who a conversation handle is issued to, from the authenticated caller.
/// </summary>
/// <remarks>
/// The owner is server-derived and never client-chosen, so a conversation is reachable only
/// by the principal that started it. No token appears here.
/// </remarks>
public static class ConversationOwner
{
    /// <summary>
    /// The caller's stable identity, or null when there is none to key on.
    /// </summary>
    public static string? From(ClaimsPrincipal principal) => StableUserIdentity.From(principal);

    /// <summary>
    /// A fixed-length store key for the owner.
    /// </summary>
    /// <remarks>
    /// The identity is mixed with the application base before it is hashed, so the same user
    /// yields different keys in different deployments. Only the first 16 hex characters of
    /// the hash are kept, and the raw string is never used as the key.
    /// </remarks>
    public static string? StorageKey(ClaimsPrincipal principal, string applicationBase)
    {
        var from = From(principal);

        // Returns null when the caller has no stable identity. Otherwise the identity and the
        // application base are joined with a bar, UTF-8 encoded and hashed with SHA-256; the 16
        // hex characters kept carry 64 bits of the hash.
        return from is null
            ? null
            : Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(from + "|" + applicationBase)))[..16];
    }
}
