namespace Gallerel.Libraries.AspNetCore.Services;

using Gallerel.AspNetCore.Helpers;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.ServiceDefaults;

/// <summary>
/// Acquires and caches the identity provider access token for the built-in Web API OAuth 2.0 client.
/// </summary>
/// <remarks>
/// <para>
/// Reads the three configuration values the service host injects for its own identity link:
/// <c>Authentication:ClientId</c>, <c>Authentication:ClientSecret</c> and
/// <c>services:identity-provider-discovery-endpoint:http:0</c>. The link is off when neither
/// <c>Authentication:ClientId</c> nor <c>Authentication:ClientSecret</c> is set. A partial set (id
/// without secret, or one of the upstream values missing) fails fast with a descriptive exception.
/// </para>
/// <para>
/// <c>Authentication:RequireHttpsMetadata</c> defaults to <c>true</c>: the client secret must not travel
/// over plain http. Development setups that serve the discovery document over http set the flag to
/// <c>false</c>.
/// </para>
/// <para>
/// The cached token is reused until 60 seconds before its expiry. Acquisition is serialized per process
/// so concurrent callers share one identity provider call.
/// </para>
/// </remarks>
public sealed class ClientCredentialsAccessTokenProvider : IApiAccessTokenProvider
{
    /// <summary>
    /// The configuration key of the built-in Web API OAuth 2.0 client id
    /// (environment variable <c>Authentication__ClientId</c>).
    /// </summary>
    public const string ClientIdKey = "Authentication:ClientId";

    /// <summary>
    /// The configuration key of the built-in Web API OAuth 2.0 client secret
    /// (environment variable <c>Authentication__ClientSecret</c>).
    /// </summary>
    public const string ClientSecretKey = "Authentication:ClientSecret";

    /// <summary>
    /// The configuration key of the discovery document of the identity provider
    /// (environment variable <c>services__identity-provider-discovery-endpoint__http__0</c>).
    /// </summary>
    public const string DiscoveryEndpointKey = "services:identity-provider-discovery-endpoint:http:0";

    /// <summary>
    /// The configuration key of the discovery document transport flag, default <c>true</c>.
    /// </summary>
    public const string RequireHttpsMetadataKey = "Authentication:RequireHttpsMetadata";

    /// <summary>
    /// The configuration key of the requested scopes.
    /// </summary>
    public const string ScopesKey = "Authentication:Scopes";

    /// <summary>
    /// Subtracted from the expiry so a token is never handed out in its last minute; with
    /// expires_in 3600 the token is reused for 3540 seconds.
    /// </summary>
    private static readonly TimeSpan RefreshBuffer = TimeSpan.FromSeconds(60);

    /// <summary>
    /// One static client is shared by all instances without an injected client, avoiding a socket
    /// per provider.
    /// </summary>
    private static readonly HttpClient DefaultHttpClient = new();

    private readonly IConfiguration _configuration;
    private readonly ILogger<ClientCredentialsAccessTokenProvider> _logger;
    private readonly HttpClient _httpClient;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Capacity one: at most one caller talks to the identity provider at a time.
    /// </summary>
    private readonly SemaphoreSlim _acquisitionLock = new(1, 1);

    /// <summary>
    /// Volatile so the lock-free cache read in TryGetCachedToken sees the record published inside
    /// the lock; the record is replaced whole, never mutated.
    /// </summary>
    private volatile CachedToken? _cachedToken;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientCredentialsAccessTokenProvider"/> class.
    /// </summary>
    /// <param name="configuration">The application configuration of the running process.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="httpClient">
    /// An optional HTTP client for discovery and token requests; <c>null</c> uses a shared default
    /// client.
    /// </param>
    /// <param name="timeProvider">An optional clock; <c>null</c> uses <see cref="TimeProvider.System"/>.</param>
    public ClientCredentialsAccessTokenProvider(
        IConfiguration configuration,
        ILogger<ClientCredentialsAccessTokenProvider> logger,
        HttpClient? httpClient = null,
        TimeProvider? timeProvider = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(logger);

        this._configuration = configuration;
        this._logger = logger;
        this._httpClient = httpClient ?? DefaultHttpClient;
        this._timeProvider = timeProvider ?? TimeProvider.System;
    }

    /// <inheritdoc />
    public async ValueTask<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        // Configuration is read on every call, so changed credentials, endpoint or scopes produce
        // a new Grant and miss the cache.
        Grant? grant = this.ReadGrant();

        if (grant is null)
        {
            return null;
        }

        // Fast path without the lock; most calls end here.
        if (this.TryGetCachedToken(grant, this._timeProvider.GetUtcNow(), out string? cached))
        {
            return cached;
        }

        await this._acquisitionLock.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // A concurrent caller may have acquired the token while this one waited for the lock.
            DateTimeOffset acquisitionStart = this._timeProvider.GetUtcNow();

            // The clock is read before the request, so the deadline counts from before the network
            // round trip and errs early rather than late.
            if (this.TryGetCachedToken(grant, acquisitionStart, out string? token))
            {
                return token;
            }

            TokenResponse tokenResponse = await TokenServiceHelper
                .GetTokenResponseAsync(grant.ToClientCredentialsAuth(), this._httpClient, cancellationToken)
                .ConfigureAwait(false);

            // An empty or missing token is an error, not an anonymous call; nothing is cached, so
            // the next call tries again.
            if (string.IsNullOrWhiteSpace(tokenResponse?.AccessToken))
            {
                throw new InvalidOperationException(
                    $"The token endpoint of the identity provider at '{grant.DiscoveryEndpoint}' returned no access_token for client '{grant.ClientId}'.");
            }

            // If expires_in is 60 or less the deadline is already past, so the token is returned
            // once but every later call fetches a new one.
            this._cachedToken = new CachedToken(grant, tokenResponse.AccessToken, acquisitionStart + TimeSpan.FromSeconds(tokenResponse.ExpiresIn) - RefreshBuffer);

            this._logger.LogDebug(
                "Acquired a Gallerel Web API access token for client '{ClientId}' from '{DiscoveryEndpoint}', expires in {ExpiresIn} seconds.",
                grant.ClientId,
                grant.DiscoveryEndpoint,
                tokenResponse.ExpiresIn);

            return tokenResponse.AccessToken;
        }
        finally
        {
            // Released in finally so a failed or cancelled request does not block later callers.
            this._acquisitionLock.Release();
        }
    }

    /// <summary>
    /// Returns true when a cached token exists for the grant and is still more than the refresh buffer
    /// away from its expiry.
    /// </summary>
    /// <param name="grant">The grant the cached token must belong to.</param>
    /// <param name="now">The current time.</param>
    /// <param name="accessToken">Receives the cached token on success.</param>
    private bool TryGetCachedToken(Grant grant, DateTimeOffset now, out string accessToken)
    {
        CachedToken? cached = this._cachedToken;

        // The token itself is only handed to the caller, never traced.
        if (cached is not null && cached.Grant == grant && now < cached.RefreshAt)
        {
            accessToken = cached.AccessToken;
            return true;
        }

        accessToken = string.Empty;
        return false;
    }

    /// <summary>
    /// Reads and validates the client credentials configuration. Returns null when the exchange is off
    /// (id and secret not set); throws <see cref="InvalidOperationException"/> on partial sets or an
    /// invalid discovery endpoint.
    /// </summary>
    private Grant? ReadGrant()
    {
        string? clientId = Trimmed(this._configuration[ClientIdKey]);
        string? clientSecret = Trimmed(this._configuration[ClientSecretKey]);
        string? discoveryEndpoint = Trimmed(this._configuration[DiscoveryEndpointKey]);

        // Only id and secret decide whether the link is on; a discovery endpoint alone leaves
        // calls anonymous.
        if (clientId is null && clientSecret is null)
        {
            // The link is not configured: calls go out anonymously.
            return null;
        }

        // Every missing value is collected before throwing, so one error names all keys to set.
        List<string> missing = new(3);

        if (clientId is null)
        {
            missing.Add(ClientIdKey);
        }

        if (clientSecret is null)
        {
            missing.Add(ClientSecretKey);
        }

        if (discoveryEndpoint is null)
        {
            missing.Add(DiscoveryEndpointKey);
        }

        if (missing.Count > 0)
        {
            throw new InvalidOperationException(
                $"The Gallerel Web API credentials are incomplete: {string.Join(", ", missing)} {(missing.Count == 1 ? "is" : "are")} missing. " +
                $"Set all of {ClientIdKey}, {ClientSecretKey} and {DiscoveryEndpointKey} " +
                $"(environment variables Authentication__ClientId, Authentication__ClientSecret and " +
                $"services__identity-provider-discovery-endpoint__http__0), or neither {ClientIdKey} nor {ClientSecretKey} to call the Web API anonymously.");
        }

        // Only absolute http and https URLs pass; relative paths and other schemes fail here.
        if (!Uri.TryCreate(discoveryEndpoint, UriKind.Absolute, out Uri? discoveryEndpointUri)
            || (discoveryEndpointUri.Scheme != Uri.UriSchemeHttp && discoveryEndpointUri.Scheme != Uri.UriSchemeHttps))
        {
            throw new InvalidOperationException(
                $"The configuration value '{DiscoveryEndpointKey}' is not a valid absolute http or https URL: '{discoveryEndpoint}'.");
        }

        if (this.ReadRequireHttpsMetadata() && discoveryEndpointUri.Scheme != Uri.UriSchemeHttps)
        {
            // Rejects a plain http discovery document before any network call.
            throw new InvalidOperationException(
                $"The identity provider discovery document '{discoveryEndpoint}' ('{DiscoveryEndpointKey}') is served over " +
                $"plain http while '{RequireHttpsMetadataKey}' is true (the default). Use an https discovery URL, or set " +
                $"'{RequireHttpsMetadataKey}' (environment variable Authentication__RequireHttpsMetadata) to false for a " +
                "development identity provider served over http.");
        }

        // The null-forgiving operators rest on the missing check above. Scopes are joined with
        // spaces as OAuth expects; with no scopes configured the scope is empty.
        return new Grant(discoveryEndpoint, clientId!, clientSecret!, string.Join(' ', this._configuration.GetStringArray(ScopesKey)));
    }

    /// <summary>
    /// Reads the discovery document transport flag, default <c>true</c>.
    /// </summary>
    /// <exception cref="InvalidOperationException">The configured value is not a boolean.</exception>
    private bool ReadRequireHttpsMetadata()
    {
        string? value = Trimmed(this._configuration[RequireHttpsMetadataKey]);

        if (value is null)
        {
            // The secure default.
            return true;
        }

        // bool.TryParse accepts true and false in any case with surrounding whitespace; anything
        // else, such as 1 or yes, throws rather than silently choosing.
        if (!bool.TryParse(value, out bool requireHttpsMetadata))
        {
            throw new InvalidOperationException(
                $"The configuration value '{RequireHttpsMetadataKey}' must be 'true' or 'false'; got '{value}'.");
        }

        return requireHttpsMetadata;
    }

    /// <summary>
    /// Trims a configuration value, mapping null and whitespace to null.
    /// </summary>
    private static string? Trimmed(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Identity of the grant a cache entry was acquired for; any change re-acquires the token.
    /// </summary>
    private sealed record Grant(string DiscoveryEndpoint, string ClientId, string ClientSecret, string Scope)
    {
        /// <summary>
        /// The identity provider connection of this grant.
        /// </summary>
        public ClientCredentialsAuth ToClientCredentialsAuth()
        {
            ClientCredentialsAuth auth = new();
            ((Authentication)auth).Enabled = true;
            auth.OpenIdEndpointConfiguration = this.DiscoveryEndpoint;
            auth.ClientId = this.ClientId;
            auth.ClientSecret = this.ClientSecret;
            auth.Scope = this.Scope;
            return auth;
        }

        /// <inheritdoc />
        public override string ToString() =>
            $"Grant {{ DiscoveryEndpoint = {this.DiscoveryEndpoint}, ClientId = {this.ClientId}, Scope = {this.Scope} }}";
    }

    /// <summary>
    /// One acquired access token with its reuse deadline.
    /// </summary>
    private sealed record CachedToken(Grant Grant, string AccessToken, DateTimeOffset RefreshAt)
    {
        /// <inheritdoc />
        public override string ToString() =>
            $"CachedToken {{ Grant = {this.Grant}, RefreshAt = {this.RefreshAt:O} }}";
    }
}
