/*
 * Sends backend requests as the signed-in caller over one of two channels, chosen by the host's
 * authentication mode. With an identity provider, the request carries a bearer token. That token
 * comes from the caller's session tokens when there are any, and otherwise from the tokens stored
 * with the cookie sign-in, which must be present and not about to expire. Without an identity
 * provider, the request goes out while impersonating the caller's Windows identity. The message is
 * supplied as a factory and is built only once the channel is settled.
 */
using System.Globalization;
using System.Security.Principal;
using Microsoft.AspNetCore.Authentication;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// Calls WebApi on the caller's behalf with whatever token fits how this host authenticates.
/// </summary>
public sealed class AssistantWebApi
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly AssistantAuthMode _authMode;

    public AssistantWebApi(IHttpClientFactory httpClientFactory, AssistantAuthMode authMode)
    {
        _httpClientFactory = httpClientFactory;
        _authMode = authMode;
    }

    /// <summary>
    /// Sends a request built for the MCP audience, on whichever channel fits how this host
    /// signed the caller in.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item><description>Under an identity provider the request carries a bearer: the
    /// session's access token, or the one stored with the cookie sign-in.</description></item>
    /// <item><description>Under Windows authentication there is no access token; the request
    /// is sent impersonated as the caller's Windows identity.</description></item>
    /// </list>
    /// </remarks>
    public async Task<HttpResponseMessage> SendAsync(
        AssistantCaller caller,
        Func<HttpRequestMessage> request,
        string clientName,
        HttpCompletionOption completion,
        CancellationToken ct)
    {
        var client = _httpClientFactory.CreateClient(clientName);

        if (!_authMode.UsesIdentityProvider)
        {
            // The IsWindows check also serves as the platform guard for the Windows-only
            // impersonation call below. Any caller whose identity is not a WindowsIdentity ends
            // the call with an exception.
            if (!OperatingSystem.IsWindows() || caller.User.Identity is not WindowsIdentity identity)
                throw new InvalidOperationException("Windows authentication needs a Windows host and a signed-in Windows identity.");

            // The request factory runs inside the impersonated delegate, so the message is both
            // built and sent under the caller's identity.
            return await WindowsIdentity.RunImpersonatedAsync(identity.AccessToken, () => client.SendAsync(request(), completion, ct));
        }

        var session = caller.Tokens;
        var accessToken = session is null
            ? await CookieTokenAsync(caller)
            : await session.GetAccessTokenAsync(ct);

        var message = request();
        message.Headers.Authorization = new("Bearer", accessToken);

        return await client.SendAsync(message, completion, ct);
    }

    /// <summary>
    /// The access token the cookie-backed hub actually holds. A token that is missing or
    /// within thirty seconds of expiry is reported, not sent.
    /// </summary>
    private static async Task<string> CookieTokenAsync(AssistantCaller caller)
    {
        var context = caller.HttpContext
            ?? throw new InvalidOperationException("The hub connection has no HTTP context.");

        var expiresAt = await context.GetTokenAsync("expires_at");
        var accessToken = await context.GetTokenAsync("access_token");

        // A null expires_at skips the expiry test, so only a missing token fails in that case.
        // Example: with expiry at 10:00:20 and now 10:00:00, 20 seconds remain, which is within
        // 30, so the session is reported expired.
        if (string.IsNullOrEmpty(accessToken)
            || expiresAt is not null
               && DateTimeOffset.Parse(expiresAt, CultureInfo.InvariantCulture) <= DateTimeOffset.UtcNow.AddSeconds(30))
        {
            throw new AssistantSessionExpiredException();
        }

        return accessToken;
    }
}
