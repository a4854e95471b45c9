using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Acquires and caches OAuth 2.0 client-credentials access tokens per
/// TenantId + ClientId + ClientSecret + Scope tuple. Thread-safe.
/// </summary>
public interface IOAuthTokenService
{
    /// <summary>
    /// Gets a usable access token for the configured tuple, acquiring it via the
    /// OAuth 2.0 client-credentials grant when the cached value is missing or
    /// within the expiry-skew window.
    /// </summary>
    /// <param name="settings">The OAuth2 client credentials settings.</param>
    /// <param name="cancellationToken">The cancellation token to observe.</param>
    /// <returns>The access token value.</returns>
    Task<string> GetAccessTokenAsync(OAuthSettings settings, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears every cached token (for example when the settings just
    /// changed).
    /// </summary>
    void InvalidateAll();

    /// <summary>
    /// Rejected-token invalidation: drops a cached token only when it is still
    /// the currently cached value - a token already replaced by a refreshed
    /// acquisition is NOT evicted. No-op for null/blank inputs or an unknown
    /// credential tuple.
    /// </summary>
    /// <param name="settings">The OAuth2 client credentials settings.</param>
    /// <param name="rejectedToken">The token that the endpoint rejected.</param>
    void Invalidate(OAuthSettings settings, string rejectedToken);
}
