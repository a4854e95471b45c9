using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.Authorization.Authentication.HttpHandlers;

/// <summary>
/// DelegatingHandler that forwards the current Windows identity via Kerberos
/// by impersonating the user's access token when making outgoing HTTP requests.
/// </summary>
public class KerberosTokenHandler : DelegatingHandler
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// Create a new <see cref="KerberosTokenHandler"/> using an <see cref="IHttpContextAccessor"/>.
    /// This allows reading the current user's windows identity/access token.
    /// </summary>
    /// <param name="httpContextAccessor">Accessor for the current <see cref="HttpContext"/>.</param>
    public KerberosTokenHandler(
        IHttpContextAccessor httpContextAccessor
    )
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Sends the HTTP request message while impersonating the current Windows user.
    /// </summary>
    /// <remarks>
    /// This method resolves the user's windows identity from the HTTP context and sends
    /// the request while impersonating that identity, so the Negotiate handshake uses the user's credentials.
    /// This is useful for transparent Kerberos authentication when communicating with APIs.
    /// </remarks>
    /// <param name="request">The request message to send.</param>
    /// <param name="cancellationToken">Token used to cancel the request if needed.</param>
    /// <returns>An asynchronous task that resolves to the response message.</returns>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Ensure we're running on Windows as Kerberos/impersonation is supported on Windows only.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) == false)
        {
            // The platform check runs before any HttpContext access. On other platforms this
            // exception is always thrown first.
            throw new PlatformNotSupportedException("Kerberos authentication is only supported on Windows.");
        }

        // The logger comes from the request's service scope, so there must be a current
        // HttpContext. Without one, the null-forgiving dereference throws NullReferenceException.
        var logger = _httpContextAccessor.HttpContext!.RequestServices.GetRequiredService<ILogger<KerberosTokenHandler>>();

        // An unauthenticated user is only logged here. What blocks the request is the
        // WindowsIdentity type check below.
        if (_httpContextAccessor?.HttpContext?.User.Identity!.IsAuthenticated == false)
        {
            logger.LogError("IsAuthenticated: {RequestUri}", _httpContextAccessor?.HttpContext?.User.Identity.IsAuthenticated);
        }

        // Resolve current user's Windows identity
        if (_httpContextAccessor?.HttpContext?.User.Identity is not WindowsIdentity identity)
        {
            // This is thrown for any principal whose identity is not a WindowsIdentity, for
            // example one signed in by the JWT or cookie schemes.
            throw new UnauthorizedAccessException("Kerberos authentication failed.");
        }

        // Run the HTTP send while impersonating the request originator 
        return await WindowsIdentity.RunImpersonatedAsync(identity.AccessToken, async () =>
        {
            // Forward the request to the inner handler while impersonating the user
            return await base.SendAsync(request, cancellationToken);
        });
    }
}
