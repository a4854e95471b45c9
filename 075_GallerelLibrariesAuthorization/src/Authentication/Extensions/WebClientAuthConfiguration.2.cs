using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.Libraries.Authorization.Authentication.Extensions
{
    /// <summary>
    /// Extension methods for configuring web client authentication using Cookies and OpenID Connect.
    /// </summary>
    public static class WebClientAuthConfiguration
    {
        /// <summary>
        /// Configures authentication for ASP.NET Core web clients using Cookies and OpenID Connect.
        /// </summary>
        /// <param name="builder">The web application builder to extend with authentication services.</param>
        /// <remarks>
        /// <para>
        /// This extension method sets up cookie-based authentication as the primary authentication mechanism,
        /// with OpenID Connect as the challenge scheme for external identity provider authentication.
        /// </para>
        /// <para>
        /// <strong>Authentication Flow:</strong>
        /// </para>
        /// <list type="number">
        /// <item>User attempts to access a protected resource</item>
        /// <item>If not authenticated, redirects to OpenID Connect provider</item>
        /// <item>After successful authentication, identity is stored in a secure cookie</item>
        /// <item>Subsequent requests use the cookie for authentication</item>
        /// </list>
        /// </remarks>
        /// <example>
        /// <code>
        /// var builder = WebApplication.CreateBuilder(args);
        /// 
        /// // Configure authentication for web client
        /// builder.AddWebClientAuthentication();
        /// 
        /// // Continue with other service configuration
        /// builder.Services.AddMvc();
        /// </code>
        /// </example>
        public static void AddWebClientAuthentication(this WebApplicationBuilder builder)
        {
            // Hämtar referensen från den formen, så vi kan sätta upp autentiseringsmetoderna.
            IServiceCollection services = builder.Services;

            // Get Identity Provider Discovery Endpoint from configuration
            var identityProviderDiscoveryEndpoint = builder.Configuration
                .GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

            // Fallback to Windows Auth for backward compatibility
            if (string.IsNullOrWhiteSpace(identityProviderDiscoveryEndpoint))
            {
                // Without a discovery endpoint, only Windows sign-in is registered and it becomes
                // the default scheme. No cookie or OpenID Connect handler exists in this mode.
                services.AddAuthentication(NegotiateDefaults.AuthenticationScheme)
                    .AddNegotiate();
                // Returning here skips the rest of the method, so the "Authentication" section is
                // never read when Windows sign-in is used.
                return;
            }

            // This section is read only when a discovery endpoint is configured.
            IConfigurationSection authSection =
                builder.Configuration.GetSection("Authentication");

            // Gear up with our helper.
            AuthenticationSettingsModel authSettings =
                authSection.Get<AuthenticationSettingsModel>();

            // Creates a manager capable of retrieving and caching the latest version of discovery document.
            var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
                identityProviderDiscoveryEndpoint,
                new OpenIdConnectConfigurationRetriever(),
                new HttpDocumentRetriever { RequireHttps = authSettings.RequireHttpsMetadata }
            );

            // Register the configuration manager as a singleton so we can inject it into the auth handler. This allows us to dynamically resolve the authority URL based on the current environment configuration.
            builder.Services.AddKeyedSingleton<ConfigurationManager<OpenIdConnectConfiguration>>("webClientAuthSettings", configManager);

            // Add cookie and OIDC authentication with config
            services
                .AddAuthentication(options =>
                {
                    // The cookie scheme handles authenticate, sign-in and forbid by default.
                    // Requests carrying a valid cookie are authenticated without contacting the
                    // provider.
                    options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                    // Only challenges go to OpenID Connect, so an unauthenticated request is
                    // redirected to the provider instead of to a local login page.
                    options.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;
                })
                .AddCookie(options =>
                {
                    // Forbid falls to the cookie scheme, so authenticated users without access are
                    // redirected to this path.
                    options.AccessDeniedPath = authSettings.AccessDeniedPath;
                })
                .AddOpenIdConnect(options =>
                {
                    // After the tokens validate, the principal is written through the cookie
                    // scheme registered above. The two scheme names must match.
                    options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;

                    // Use the configuration manager to resolve the authority URL at runtime, ensuring it always points to the correct endpoint based on the current environment configuration.
                    options.ConfigurationManager = configManager;

                    // Metadata is fetched by the configuration manager built above, whose
                    // retriever takes its own RequireHttps from the same setting. Keep the two in
                    // agreement.
                    options.RequireHttpsMetadata = authSettings.RequireHttpsMetadata;
                    options.ClientId = authSettings.ClientId;
                    // This uses the authorization code flow; together with PKCE below, tokens are
                    // obtained from the token endpoint rather than from the redirect.
                    options.ResponseType = OpenIdConnectResponseType.Code;
                    // The provider posts the response as a form to the callback path. The
                    // correlation cookie must therefore accompany a cross-site POST.
                    options.ResponseMode = OpenIdConnectResponseMode.FormPost;
                    // Tokens are stored in the authentication properties inside the session
                    // cookie, which makes the cookie larger.
                    options.SaveTokens = true;
                    
                    // CRITICAL: Configure redirect URIs properly
                    options.SignedOutRedirectUri = authSettings.SignedOutRedirectUri;
                    // The provider returns here after sign-out, then the user is redirected to the
                    // signed-out URI above.
                    options.SignedOutCallbackPath = authSettings.SignedOutCallbackPath;
                    
                    // The authorization request is always sent as a plain redirect, even if the
                    // provider advertises pushed authorization requests.
                    options.PushedAuthorizationBehavior = PushedAuthorizationBehavior.Disable;
                    options.UsePkce = true;
                    
                    // Explicitly set callback path
                    options.CallbackPath = authSettings.CallbackPath ?? "/signin-oidc";
                    
                    // This removes the handler's default scopes so that only configured scopes are
                    // requested. If "openid" is not listed, it is not requested.
                    options.Scope.Clear();

                    // Configure correlation cookie settings for security
                    options.CorrelationCookie.SameSite = authSettings.CorrelationCookieSameSite.GetValueOrDefault();
                    // When unset, the correlation cookie is sent only over HTTPS.
                    options.CorrelationCookie.SecurePolicy = authSettings.CorrelationCookieSecure.GetValueOrDefault(CookieSecurePolicy.Always);

                    foreach (var scope in authSettings.Scopes)
                    {
                        // Blank entries and duplicates are skipped, so a repeated scope in
                        // configuration is requested once.
                        if (!string.IsNullOrWhiteSpace(scope) && !options.Scope.Contains(scope))
                        {
                            options.Scope.Add(scope);
                        }
                    }

                    // User.Identity.Name and IsInRole read the "name" and "roles" claims instead
                    // of the default claim types.
                    options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                    {
                        NameClaimType = "name",
                        RoleClaimType = "roles"
                    };

                    options.Events = new OpenIdConnectEvents
                    {
                        OnTokenValidated = ctx =>
                        {
                            // The logger is resolved per request from request services. Every
                            // claim type and value is written at Debug level.
                            var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("WebClientAuthConfiguration");

                            foreach (var c in ctx.Principal.Claims)
                            {
                                logger.LogDebug("Claim: {Type} = {Value}", c.Type, c.Value);
                            }

                            // Completing without calling HandleResponse leaves the default sign-in
                            // flow untouched.
                            return Task.CompletedTask;
                        },
                        OnRedirectToIdentityProvider = ctx =>
                        {
                            // Log for debugging
                            var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("WebClientAuthConfiguration");
                            // IssuerAddress is the provider's authorization endpoint taken from
                            // the discovery document.
                            logger.LogDebug("Redirecting to identity provider: {RedirectUri}", ctx.ProtocolMessage.IssuerAddress);
                            return Task.CompletedTask;
                        },
                        OnRedirectToIdentityProviderForSignOut = ctx =>
                        {
                            // Log for debugging
                            var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("WebClientAuthConfiguration");
                            logger.LogDebug("Redirecting to identity provider for sign out: {RedirectUri}", ctx.ProtocolMessage.IssuerAddress);
                            
                            // Don't handle the response here - let the default handler do it
                            // The middleware will handle the actual HTTP response
                            return Task.CompletedTask;
                        },
                        OnRemoteFailure = ctx =>
                        {
                            // Log the error for debugging
                            var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("WebClientAuthConfiguration");
                            // The failure is only logged. The handler's default failure handling
                            // still runs afterwards.
                            logger.LogError(ctx.Failure, "Remote failure during authentication.");
                            
                            // Don't handle the response here - let the middleware handle it
                            return Task.CompletedTask;
                        },
                        OnAuthenticationFailed = ctx =>
                        {
                            // Log the authentication failure
                            var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger("WebClientAuthConfiguration");
                            // The exception is logged, and the default handling of the failed
                            // authentication continues.
                            logger.LogError(ctx.Exception, "Authentication failed.");
                            
                            return Task.CompletedTask;
                        }
                    };
                });
        }
    }
}
