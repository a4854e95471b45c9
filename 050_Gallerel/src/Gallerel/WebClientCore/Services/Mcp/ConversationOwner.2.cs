using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Identifies whose conversation this is.
///
/// Partitioning by user is what makes the conversation id safe to be client-generated:
/// forging one only ever reaches the forger's own partition.
/// </summary>
public static class ConversationOwner
{
    private const string ObjectId = "http://schemas.microsoft.com/identity/claims/objectidentifier";
    private const string TenantId = "http://schemas.microsoft.com/identity/claims/tenantid";

    public static string? From(ClaimsPrincipal? principal)
    {
        if (principal is null)
        {
            return null;
        }

        // A Windows account's SID is checked first and wins over any other claims the principal
        // carries.
        var sid = principal.FindFirstValue(ClaimTypes.PrimarySid);
        if (!string.IsNullOrEmpty(sid))
        {
            return $"win:{sid}";
        }

        // The short claim names first, then the long ones.
        var objectId = principal.FindFirst("oid")?.Value ?? principal.FindFirst(ObjectId)?.Value;
        var tenantId = principal.FindFirst("tid")?.Value ?? principal.FindFirst(TenantId)?.Value;

        // Both object and tenant id are needed; an object id alone is not taken as unique across
        // tenants.
        if (!string.IsNullOrEmpty(objectId) && !string.IsNullOrEmpty(tenantId))
        {
            return $"aad:{tenantId}:{objectId}";
        }

        // Issuer and subject together: the same subject at two issuers may be different
        // people.
        var subject = principal.FindFirst("sub")
            ?? principal.FindFirst(ClaimTypes.NameIdentifier);

        // Requires both a non-empty subject and a non-empty issuer, otherwise the next fallback is
        // tried.
        if (subject is { Value.Length: > 0, Issuer.Length: > 0 })
        {
            return $"oidc:{subject.Issuer}:{subject.Value}";
        }

        // The principal cannot be told apart from a neighbour's conversation, so the
        // caller must not be given one to write to. Null refuses.
        return null;
    }

    // A one-way digest of the owner key, salted with the application base, so a stored
    // key carries no plain tenant, object or issuer values.
    public static string? StorageKey(ClaimsPrincipal? principal, string? applicationBase)
    {
        var owner = From(principal);

        // Only the first 16 hex characters of the digest are kept, so the key is 64 bits; the same
        // owner and base always give the same key.
        return owner is null
            ? null
            : Convert.ToHexStringLower(
                SHA256.HashData(Encoding.UTF8.GetBytes(owner + "|" + applicationBase)))[..16];
    }
}
