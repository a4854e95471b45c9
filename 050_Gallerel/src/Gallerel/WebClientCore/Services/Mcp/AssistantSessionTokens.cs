/*
 * Holds one assistant connection's tokens and gives each tool call an access token, renewing
 * through AssistantTokenRenewer when the token is missing or within two minutes of expiring. The
 * fast path reads the volatile snapshot without locking. Renewal runs under a one-slot semaphore
 * and checks the snapshot again, so callers that all found the token stale cause only one refresh
 * and then share its result. The record is replaced whole after renewal, and RefreshToken exposes
 * the newest value for the cookie.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The user's access and refresh tokens for the assistant's connection to the MCP server, seeded
/// from the authentication cookie when the connection is opened and renewed with the refresh
/// token while the connection is open.
/// </summary>
public sealed class AssistantSessionTokens
{
    /// <summary>Renew the token when it is within this of expiring, leaving time to reach the server.</summary>
    private static readonly TimeSpan RenewWithin = TimeSpan.FromMinutes(2);

    /// <summary>A token handed out at all must still be unexpired this long from now.</summary>
    private static readonly TimeSpan UsableFor = TimeSpan.FromSeconds(30);

    public AssistantSessionTokens(string? accessToken, string refreshToken, DateTimeOffset? expiresAt, AssistantTokenRenewer renewer, ILogger logger)
    {
        this.current = new Tokens(accessToken, refreshToken, expiresAt);
        this.renewer = renewer;
        this.logger = logger;
    }

    /// <summary>The session's current refresh token, to persist into the authentication cookie.</summary>
    public string RefreshToken => this.current.RefreshToken;

    /// <summary>
    /// Gets the current access token, renewing it first when it is missing or close to
    /// expiring; null when the session can no longer be renewed (the refresh token was revoked).
    /// </summary>
    public async Task<string?> GetAccessTokenAsync(CancellationToken ct)
    {
        var tokens = this.current;

        // The current token is fresh enough to hand out without renewing.
        if (ValidFor(tokens, RenewWithin) is { } valid)
        {
            return valid;
        }

        await this.renewGate.WaitAsync(ct);

        try
        {
            tokens = this.current;

            // Another tool call may have renewed the session while this one waited.
            if (ValidFor(tokens, RenewWithin) is { } renewedMeanwhile)
            {
                return renewedMeanwhile;
            }

            // Without a refresh token nothing can be renewed, so the current token is still
            // returned while it is unexpired 30 seconds from now: 90 seconds left passes, 20
            // seconds left gives null.
            if (string.IsNullOrEmpty(tokens.RefreshToken))
            {
                return ValidFor(tokens, UsableFor);
            }

            // Runs while the gate is held, so every caller needing renewal waits on the identity
            // provider; if RenewAsync throws, the finally releases the gate and current is kept.
            var renewed = await this.renewer.RenewAsync(tokens.RefreshToken, ct);

            if (renewed is null)
            {
                // current stays unchanged, so the next call tries again with the same refresh
                // token.
                this.logger.LogWarning("The user's sign-in can no longer be renewed for the assistant's connection to the MCP server; it continues as anonymous");

                return null;
            }

            this.logger.LogDebug("Renewed the user's access token for the assistant's connection to the MCP server");

            this.current = new Tokens(renewed.AccessToken, renewed.RefreshToken, renewed.ExpiresAt);

            return renewed.AccessToken;
        }
        finally
        {
            this.renewGate.Release();
        }
    }

    /// <summary>
    /// The access token when it has no known expiry or is still unexpired <paramref name="margin"/>
    /// from now, otherwise null.
    /// </summary>
    private static string? ValidFor(Tokens tokens, TimeSpan margin)
    {
        // A present token with no known expiry always passes, whatever the margin; an empty or
        // null token never does.
        return !string.IsNullOrEmpty(tokens.AccessToken) &&
               (tokens.ExpiresAt is null || tokens.ExpiresAt > DateTimeOffset.UtcNow + margin) ? tokens.AccessToken : null;
    }

    private readonly AssistantTokenRenewer renewer;
    private readonly ILogger logger;

    /// <summary>The session's tokens; replaced wholesale on renewal so a reader sees old or new, never a mix.</summary>
    private volatile Tokens current;

    /// <summary>Serializes renewal, so concurrent callers share the one renewed token.</summary>
    private readonly SemaphoreSlim renewGate = new(1, 1);

    /// <summary>One consistent set of the session's tokens.</summary>
    private sealed record Tokens(string? AccessToken, string? RefreshToken, DateTimeOffset? ExpiresAt);
}
