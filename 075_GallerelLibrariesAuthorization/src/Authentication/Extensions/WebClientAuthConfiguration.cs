/*
 * Registers sign-in services for a web client, choosing between Windows Negotiate sign-in and
 * OpenID Connect from one configuration value. When an identity provider endpoint is present, a
 * single metadata ConfigurationManager is built, registered for injection and handed to the OpenID
 * Connect handler, so both share the cached discovery document. Cookies hold the session after
 * sign-in, and OpenID Connect handles challenges. The event handlers only write log entries and
 * return, so the framework's default handling still runs after each one.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.ServiceDefaults;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Authorization.Authentication.Extensions;

/// <summary>
/// Provides extension methods for configuring web client authentication.
/// </summary>
public static class WebClientAuthConfiguration
{
    /// <summary>
    /// Adds web client authentication to the specified web application builder.
    /// Based on the configuration, sets up either Windows Authentication or OpenID Connect authentication.
    /// </summary>
    /// <param name="builder">The web application builder instance.</param>
    public static void AddWebClientAuthentication(this WebApplicationBuilder builder)
    {
        var services = builder.Services;
        // Reads the first http entry under the identity provider discovery service key; a missing,
        // empty or whitespace value selects Windows sign-in.
        var identityProviderEndpoint = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        if (string.IsNullOrWhiteSpace(identityProviderEndpoint))
        {
            // Negotiate becomes the only scheme and the method returns early, so no cookie or
            // OpenID Connect scheme is registered on this path.
            services.AddAuthentication("Negotiate").AddNegotiate();
            return;
        }

        var authSection = builder.Configuration.GetSection("Authentication");
        var authSettings = authSection.Get<AuthenticationSettingsModel>();

        var httpRetriever = new HttpDocumentRetriever();
        // With RequireHttps true, metadata fetches from a plain http endpoint are refused,
        // matching the handler's RequireHttpsMetadata setting.
        httpRetriever.RequireHttps = authSettings.RequireHttpsMetadata;

        var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
            identityProviderEndpoint,
            new OpenIdConnectConfigurationRetriever(),
            httpRetriever
        );

        // Code that resolves the key "webClientAuthSettings" gets this same ConfigurationManager
        // instance, and so the same cached metadata the handler uses.
        builder.Services.AddKeyedSingleton("webClientAuthSettings", configManager);

        services
            .AddAuthentication(options =>
            {
                // Each request is authenticated from the cookie, while an unauthenticated
                // challenge is sent to OpenID Connect.
                options.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                options.DefaultChallengeScheme = OpenIdConnectDefaults.AuthenticationScheme;
            })
            .AddCookie(options =>
            {
                options.AccessDeniedPath = authSettings.AccessDeniedPath;
            })
            .AddOpenIdConnect(options =>
            {
                options.SignInScheme = CookieAuthenticationDefaults.AuthenticationScheme;
                options.ConfigurationManager = configManager;
                options.RequireHttpsMetadata = authSettings.RequireHttpsMetadata;

                options.ClientId = authSettings.ClientId;
                // This uses the authorization code flow with the response posted back as a form;
                // PKCE below binds the code to this client's request.
                options.ResponseType = "code";
                options.ResponseMode = "form_post";
                options.SaveTokens = true;
                options.SignedOutRedirectUri = authSettings.SignedOutRedirectUri;
                options.SignedOutCallbackPath = authSettings.SignedOutCallbackPath;
                // With pushed authorization turned off, the authorization request always travels
                // as a browser redirect.
                options.PushedAuthorizationBehavior = PushedAuthorizationBehavior.Disable;
                options.UsePkce = true;
                options.CallbackPath = authSettings.CallbackPath ?? "/signin-oidc";

                // Removes the handler's default scopes, so only scopes from settings are
                // requested; openid is sent only if settings list it.
                options.Scope.Clear();

                // The form_post response arrives as a cross-site POST, which needs a SameSite None
                // correlation cookie, and browsers accept None only on Secure cookies.
                options.CorrelationCookie.SameSite = authSettings.CorrelationCookieSameSite ?? SameSiteMode.None;
                options.CorrelationCookie.SecurePolicy = authSettings.CorrelationCookieSecure ?? CookieSecurePolicy.Always;

                var scopes = authSection.GetStringArray("Scopes");
                // Blank and repeated entries are skipped; for example, ["openid", "", "openid",
                // "api"] adds openid and api.
                foreach (var scope in scopes.Where(s => !string.IsNullOrWhiteSpace(s) && !options.Scope.Contains(s)))
                {
                    options.Scope.Add(scope);
                }

                // These claim types make User.Identity.Name read the "name" claim and IsInRole
                // check the "roles" claims.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    NameClaimType = "name",
                    RoleClaimType = "roles"
                };

                options.Events = new OpenIdConnectEvents
                {
                    OnTokenValidated = ctx =>
                    {
                        // The logger comes from the request's services on each call, and every
                        // claim type and value is written at Debug level.
                        var logger = ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
                                       .CreateLogger(nameof(WebClientAuthConfiguration));
                        foreach (var claim in ctx.Principal.Claims)
                        {
                            logger.LogDebug("Claim: {Type} = {Value}", claim.Type, claim.Value);
                        }
                        return Task.CompletedTask;
                    },
                    OnRedirectToIdentityProvider = ctx =>
                    {
                        // IssuerAddress holds the provider endpoint that the browser is about to
                        // be sent to.
                        ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
                            .CreateLogger(nameof(WebClientAuthConfiguration))
                            .LogDebug("Redirecting to identity provider: {RedirectUri}", ctx.ProtocolMessage.IssuerAddress);
                        return Task.CompletedTask;
                    },
                    OnRedirectToIdentityProviderForSignOut = ctx =>
                    {
                        ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
                            .CreateLogger(nameof(WebClientAuthConfiguration))
                            .LogDebug("Redirecting to identity provider for sign out: {RedirectUri}", ctx.ProtocolMessage.IssuerAddress);
                        return Task.CompletedTask;
                    },
                    OnRemoteFailure = ctx =>
                    {
                        // The failure is logged without calling HandleResponse, so the default
                        // remote-failure behaviour still follows.
                        ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
                            .CreateLogger(nameof(WebClientAuthConfiguration))
                            .LogError(ctx.Failure, "Remote failure during authentication.");
                        return Task.CompletedTask;
                    },
                    OnAuthenticationFailed = ctx =>
                    {
                        ctx.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>()
                            .CreateLogger(nameof(WebClientAuthConfiguration))
                            .LogError(ctx.Exception, "Authentication failed.");
                        return Task.CompletedTask;
                    }
                };
            });
    }
}
