/*
 * Registers sign-in for an interactive web client. Without a discovery address it uses Negotiate.
 * Otherwise it reads the discovery document at startup and uses its issuer as the OpenID Connect
 * authority. Cookies is the default scheme and OpenID Connect handles challenges, so an anonymous
 * request to a protected endpoint is redirected to the provider. The returned authorization code
 * is redeemed with the configured client id and secret, and the resulting identity and tokens are
 * stored in the cookie.
 */
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.AspNetCore.Services;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using System.Threading;

namespace Gallerel.Libraries.Authorization.Authentication.Registration;

public static class WebClientAuthConfiguration
{
    public static void AddWebClientAuthentication(this WebApplicationBuilder builder)
    {
        var services = builder.Services;        
        var wellKnownDocument = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        if (string.IsNullOrEmpty(wellKnownDocument))
        {            
            services
                .AddAuthentication(NegotiateDefaults.AuthenticationScheme)
            .AddNegotiate();
        }
        else
        {            
            // Either value is null when its Authentication key is absent from configuration.
            var clientId = builder.Configuration.GetValue<string>("Authentication:ClientId");
            var clientSecret = builder.Configuration.GetValue<string>("Authentication:ClientSecret");

            // HTTPS unless Authentication:RequireHttpsMetadata is set to false for a plain-http provider.
            var requireHttpsMetadata = builder.Configuration.GetValue(ClientCredentialsAccessTokenProvider.RequireHttpsMetadataKey, true);
            var documentRetriever = new HttpDocumentRetriever { RequireHttps = requireHttpsMetadata };
            // This is the same blocking startup fetch as in the API setup, but here only its
            // Issuer is used. With Authority set and no MetadataAddress, the handler builds the
            // discovery path from the issuer itself. So the issuer must serve discovery at that
            // standard path.
            var openidConfiguration = OpenIdConnectConfigurationRetriever.GetAsync(wellKnownDocument, documentRetriever, CancellationToken.None).GetAwaiter().GetResult();

            services.AddAuthentication(options =>
                    {
                        // Cookies authenticates ordinary requests. An authentication challenge
                        // goes to OpenIdConnect, which starts the redirect to the provider.
                        options.DefaultScheme = "Cookies";
                        options.DefaultChallengeScheme = "OpenIdConnect";
                    }
                )
                .AddCookie(options =>
                {
                    options.AccessDeniedPath = "/";
                })
                .AddOpenIdConnect(options =>
                {
                    // After the callback, the validated identity is written into the Cookies
                    // scheme, so later requests need no round trip.
                    options.SignInScheme = "Cookies";

                    options.Authority = openidConfiguration.Issuer;
                    options.ClientId = clientId;
                    options.ClientSecret = clientSecret;

                    // Code, form_post - Used by the WebApp
                    options.ResponseType = "code";
                    // The provider returns the code in a POST form body to the callback path, not
                    // in the query string.
                    options.ResponseMode = "form_post";

                    options.Resource = "";

                    // Pushed authorization requests are turned off, so authorization parameters
                    // travel in the browser redirect even if the provider advertises a PAR
                    // endpoint.
                    options.PushedAuthorizationBehavior = PushedAuthorizationBehavior.Disable;

                    // Clearing first removes the default scopes, leaving exactly these three.
                    // offline_access asks the provider for a refresh token.
                    options.Scope.Clear();
                    options.Scope.Add("openid");
                    options.Scope.Add("profile");
                    options.Scope.Add("offline_access");

                    // adds the user's access token to the auth cookie so that
                    //  it's available in the pipeline.
                    options.SaveTokens = true;

                    // This also governs the handler's own metadata fetch from Authority; false
                    // lets a plain-http issuer work.
                    options.RequireHttpsMetadata = requireHttpsMetadata;

                    // Only claim mapping is set here, so User.Identity.Name and role checks read
                    // the "name" and "roles" claims. Other validation uses the handler defaults
                    // with issuer and keys from metadata.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        NameClaimType = "name",
                        RoleClaimType = "roles"
                    };

                    // Each handler returns a completed task without changing the context, so
                    // default handling applies to every redirect, validation and failure.
                    options.Events = new OpenIdConnectEvents
                    {
                        OnTokenValidated = ctx =>
                        {
                            _ = ctx.HttpContext;
                            return Task.CompletedTask;
                        },

                        OnRedirectToIdentityProvider = ctx =>
                        {
                            _ = ctx.HttpContext;
                            return Task.CompletedTask;
                        },

                        OnRedirectToIdentityProviderForSignOut = ctx =>
                        {
                            _ = ctx.HttpContext;
                            return Task.CompletedTask;
                        },

                        OnRemoteFailure = ctx =>
                        {
                            var httpContext = ctx.HttpContext;
                            return Task.CompletedTask;
                        },
                        OnAuthenticationFailed = ctx =>                        
                        {
                            _ = ctx.HttpContext;
                            return Task.CompletedTask;
                        }                     
                    };

                    // After sign-out the provider returns to SignedOutCallbackPath, and the
                    // handler then sends the browser to the site root.
                    options.SignedOutRedirectUri = "/";
                    options.SignedOutCallbackPath = "/signout-callback-oidc";
                });
        }
    }
}
