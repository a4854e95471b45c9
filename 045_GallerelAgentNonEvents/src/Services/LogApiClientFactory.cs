/*
 * Hands out an HttpClient for one Log API fetch. It first refuses any view whose selected
 * authentication mode lacks credentials, then branches on that mode. The service-account branch
 * returns a plain named client. The OAuth branch gets a token through IOAuthTokenService and sets
 * it as the client's Bearer header. The impersonation branch builds an NTLM CredentialCache for
 * the view's URI and an optional second URI, and holds it in ImpersonationCredentialRegistry under
 * a keyed-hash client name while IHttpClientFactory creates that named client. The same
 * per-process keyed hash also yields a view's credential fingerprint, and CreateHandler supplies
 * the socket handler for the named clients.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Interfaces;
using Gallerel.Libraries.Models.Generic.Base.Windows;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Issues the agent's calls to the Log API, applying the authentication mode configured for the view.
///
/// <para>Three modes ride three named clients of the one HTTP pipeline; the pipeline knows nothing of
/// the mode.</para>
/// </summary>
public sealed class LogApiClientFactory : ILogApiClientFactory
{
    /// <summary>The agent's own service account, with automatic proxy authentication.</summary>
    public const string ServiceAccountClientName = "NonEvents.LogApi.ServiceAccount";

    /// <summary>The OAuth 2.0 Client Credentials mode.</summary>
    public const string BearerTokenClientName = "NonEvents.LogApi.BearerToken";

    /// <summary>The Windows Impersonation mode. The credential suffix keeps configurations apart, so one
    /// agent can serve several domains and views in parallel without borrowing another one's credential.</summary>
    public const string ImpersonationClientNamePrefix = "NonEvents.LogApi.Impersonation.";

    // A secret must never become a routing key. Hashing with a per-process random key keeps the credential
    // out of IHttpClientFactory's cache, its logs and any memory dump, while two configurations still map
    // to distinct names within one process lifetime.
    private static readonly byte[] ClientNameKey = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// Injected collaborators, stored as given; none is created or disposed by this class.
    /// </summary>
    private readonly IOAuthTokenService _oAuthTokenService;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ImpersonationCredentialRegistry _impersonationCredentials;

    public LogApiClientFactory(
        IOAuthTokenService oAuthTokenService,
        IHttpClientFactory httpClientFactory,
        ImpersonationCredentialRegistry impersonationCredentials)
    {
        _oAuthTokenService = oAuthTokenService;
        _httpClientFactory = httpClientFactory;
        _impersonationCredentials = impersonationCredentials;
    }

    /// <inheritdoc />
    /// <exception cref="FlowSearchRequestException">
    /// The mode is selected but its credentials are not usable. Raised before the request is issued, so
    /// no Web API receives a call it would only reject without naming cause.
    /// </exception>
    public async Task<HttpClient> CreateClientAsync(IBaseView view, string? additionalUri = null, CancellationToken cancellationToken = default)
    {
        // Runs before the switch so a refused view throws before any token request or client
        // creation. It also lets the impersonation branch dereference Impersonation and DomainUser
        // with the null-forgiving operator, because for that mode this call has already thrown if
        // either is missing or blank.
        RefuseIncompleteCredentials(view);

        // Any value other than the two credentialed modes, the service-account mode included,
        // falls to the default arm; only the OAuth arm awaits anything.
        return view.AuthenticationType switch
        {
            AuthenticationType.WindowsImpersonation => CreateImpersonatingClient(view, additionalUri),
            AuthenticationType.OAuth2ClientCredentials => await CreateBearerTokenClientAsync(view, cancellationToken),
            _ => CreateServiceAccountClient()
        };
    }

    private async Task<HttpClient> CreateBearerTokenClientAsync(IBaseView view, CancellationToken cancellationToken)
    {
        // The token is obtained before the client exists, so a failed token request throws
        // FlowSearchRequestException and no client is handed out.
        var accessToken = await AcquireBearerTokenAsync(view.OAuthSettings, cancellationToken);

        var client = _httpClientFactory.CreateClient(BearerTokenClientName);
        // The header goes on this instance's defaults. IHttpClientFactory returns a new HttpClient
        // on every CreateClient call, so the token is not shared with other callers of the same
        // name.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        return client;
    }

    private HttpClient CreateImpersonatingClient(IBaseView view, string? additionalUri)
    {
        // CredentialCache.Add keys on the URI's path, so it must be reduced to the same form.
        var logApiBase = PathOf(view.URI ?? string.Empty);
        // A blank additional URI means there is no second host. A non-blank one, like the view's
        // URI on the line above, must be absolute, because PathOf parses it with the Uri
        // constructor, which throws otherwise.
        var additionalBase = string.IsNullOrWhiteSpace(additionalUri) ? null : PathOf(additionalUri);

        // The endpoint's own behaviour can direct one request to a different host (the out-of-the-box
        // behaviours follow a PagingSuggestLink to its hostedUrl), so the credential is offered for
        // that host as well. CredentialCache keeps only one credential per URI, so when the two
        // hosts coincide one credential must serve both: registering both would silently replace
        // the first with the second and strip it off the request.
        if (additionalBase == logApiBase)
        {
            // Example: when both URIs reduce to the same scheme, host, port and path, only the
            // view's own entry is registered below, and it serves requests to both.
            additionalBase = null;
        }

        // DomainUser holds the account as DOMAIN\User or User@domain; the network credential needs them apart.
        var account = new DomainUser(view.Impersonation!.DomainUser!);
        // The password is passed exactly as configured; RefuseIncompleteCredentials has only
        // checked that it is not blank.
        var credential = new NetworkCredential(account.GetUser(), view.Impersonation.Password, account.GetDomain());

        // A fresh cache is built on each call, so a client's credentials come from this view
        // alone.
        var credentials = new CredentialCache();

        if (additionalBase != null)
        {
            // CredentialCache matches by path prefix, so this entry covers every request beneath
            // the reduced path on the other host.
            credentials.Add(additionalBase, "NTLM", credential);
        }

        credentials.Add(logApiBase, "NTLM", credential);

        // Only the configurations currently in flight are held.
        var clientName = ImpersonationClientName(view.Impersonation.DomainUser, view.Impersonation.Password, logApiBase.AbsoluteUri, additionalBase?.AbsoluteUri);

        // The name hashes the account, the password and both reduced URIs, so a change to any of
        // them gives a different named client and handler, while equal configurations share one
        // name within the process. The using scope ends as soon as CreateClient returns, so the
        // registry entry lasts only for that call.
        using (_impersonationCredentials.Hold(clientName, credentials))
        {
            return _httpClientFactory.CreateClient(clientName);
        }
    }

    /// <summary>
    /// Reduces an absolute URI to its scheme, host, port and path — the form a CredentialCache is
    /// keyed by, since it matches on the path rather than on the whole URI.
    /// </summary>
    private static Uri PathOf(string uri) => new(new Uri(uri).GetLeftPart(UriPartial.Path));

    /// <summary>
    /// Hashes the values into a keyed SHA256 digest, rendered as hex. Used both to derive a client name and
    /// to derive a settings fingerprint: the values are joined with a NUL separator, and a secret — a
    /// password, a client secret — never appears verbatim, only as a one-way digest. The key is random
    /// per process.
    /// </summary>
    private static string KeyedHash(params string?[] values) =>
        Convert.ToHexString(HMACSHA256.HashData(ClientNameKey, Encoding.UTF8.GetBytes(string.Join('\0', values))));

    /// <summary>
    /// Example: the result is the prefix followed by 64 hex characters, since an HMAC-SHA256 digest
    /// is 32 bytes.
    /// </summary>
    private static string ImpersonationClientName(params string?[] credentialSet) => ImpersonationClientNamePrefix + KeyedHash(credentialSet);

    /// <summary>
    /// The identity one view's fetch runs as, reduced to a keyed SHA256 digest whose key is random per
    /// agent process.
    /// </summary>
    public static string CredentialFingerprint(IBaseView view) =>
        view.AuthenticationType switch
        {
            AuthenticationType.WindowsImpersonation => KeyedHash(
                AuthenticationType.WindowsImpersonation.ToString(),
                view.Impersonation?.DomainUser,
                view.Impersonation?.Password),
            AuthenticationType.OAuth2ClientCredentials => KeyedHash(
                AuthenticationType.OAuth2ClientCredentials.ToString(),
                view.OAuthSettings?.TokenUrl,
                view.OAuthSettings?.ClientId,
                view.OAuthSettings?.ClientSecret,
                view.OAuthSettings?.Scope),
            _ => "ServiceAccount"
        };

    /// <summary>
    /// Returns the named client as registered and adds no header or credential of its own.
    /// </summary>
    private HttpClient CreateServiceAccountClient() => _httpClientFactory.CreateClient(ServiceAccountClientName);

    /// <summary>The handler for the Log API's named clients, with the given credentials.</summary>
    internal static SocketsHttpHandler CreateHandler(ICredentials? credentials) =>
        new()
        {
            Credentials = credentials,
            PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            UseCookies = false // Stateless API — no need for cookie tracking
        };

    /// <summary>
    /// Acquires the bearer token, naming the failure rather than letting the token request's exception
    /// surface unclassified. The message names the configured endpoint as the cause without repeating
    /// the inner exception's message, since a token endpoint's error bodies can carry secrets.
    /// Cancellation from a shutdown still propagates.
    /// </summary>
    private async Task<string> AcquireBearerTokenAsync(OAuthSettings? settings, CancellationToken cancellationToken)
    {
        // The filter lets OperationCanceledException escape only when this call's own token was
        // cancelled. Any other failure, including a cancellation from some other source, is
        // wrapped with OAuthTokenRequestFailed, and the original is kept as the inner exception.
        try
        {
            return await _oAuthTokenService.GetAccessTokenAsync(settings, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            throw new FlowSearchRequestException(
                FlowSearchFailureReason.OAuthTokenRequestFailed,
                "OAuth token request failed: the configured token endpoint did not return a usable access token.",
                ex);
        }
    }

    /// <summary>
    /// Stops before issuing any request when the selected mode's credentials are incomplete, so the
    /// request is never silently issued as the service account instead.
    /// </summary>
    private static void RefuseIncompleteCredentials(IBaseView view)
    {
        // The service-account mode has no case, so it is never refused here.
        switch (view.AuthenticationType)
        {
            case AuthenticationType.WindowsImpersonation:
                Refuse(view, MissingImpersonationSettings(view.Impersonation),
                    "Windows Impersonation", FlowSearchFailureReason.ImpersonationSettingsIncomplete, "NE-AUTH-001");
                break;
            case AuthenticationType.OAuth2ClientCredentials:
                // Scope is not among the checked fields, so an OAuth view without a scope passes.
                Refuse(view, MissingOAuthSettings(view.OAuthSettings),
                    "OAuth 2.0 Client Credentials", FlowSearchFailureReason.OAuth2SettingsIncomplete, "NE-AUTH-002");
                break;
        }
    }

    private static void Refuse(IBaseView view, List<string> missingSettings, string mode, FlowSearchFailureReason reason, string validationCode)
    {
        // An empty list means every required value is present, and the call goes on without
        // throwing.
        if (missingSettings.Count == 0)
        {
            return;
        }

        // Example: a view missing Client ID and Client Secret produces "is missing Client ID,
        // Client Secret", and a view with no OAuth settings object produces "is missing its OAuth
        // settings".
        throw new FlowSearchRequestException(
            reason,
            $"View '{view.Name}' (Log View {LogViewIdentity(view)}) is set to {mode} but is missing {string.Join(", ", missingSettings)}, " +
            "so no Web API request is issued. The agent does not fall back to " +
            "its own service account, which would read the Log View as a different identity than the one configured. " +
            $"Configuration validation reports the same problem as {validationCode}.");
    }

    /// <summary>
    /// The Log View by its identifier; a view without one falls back to the URI, and then to
    /// "not configured".
    /// </summary>
    private static string LogViewIdentity(IBaseView view)
    {
        // Blank or whitespace-only identifiers count as absent, as does a blank URI below.
        if (!string.IsNullOrWhiteSpace(view.LogViewId))
        {
            return view.LogViewId;
        }

        return string.IsNullOrWhiteSpace(view.URI) ? "not configured" : view.URI;
    }

    private static List<string> MissingOAuthSettings(OAuthSettings? settings)
    {
        // A missing settings object is reported as a single item instead of listing each of its
        // fields.
        if (settings == null)
        {
            return ["its OAuth settings"];
        }

        var missing = new List<string>();

        // Each blank field adds its display name in this fixed order, which is the order the
        // refusal message lists them.
        if (string.IsNullOrWhiteSpace(settings.TokenUrl))
        {
            missing.Add("Token URL");
        }

        if (string.IsNullOrWhiteSpace(settings.ClientId))
        {
            missing.Add("Client ID");
        }

        if (string.IsNullOrWhiteSpace(settings.ClientSecret))
        {
            missing.Add("Client Secret");
        }

        return missing;
    }

    private static List<string> MissingImpersonationSettings(Impersonation? impersonation)
    {
        // Mirrors the OAuth check: no settings object is one item, otherwise each blank field is
        // named.
        if (impersonation == null)
        {
            return ["its impersonation settings"];
        }

        var missing = new List<string>();

        if (string.IsNullOrWhiteSpace(impersonation.DomainUser))
        {
            missing.Add("Domain User");
        }

        if (string.IsNullOrWhiteSpace(impersonation.Password))
        {
            missing.Add("Password");
        }

        return missing;
    }
}
