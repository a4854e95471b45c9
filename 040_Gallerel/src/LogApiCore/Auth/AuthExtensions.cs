/*
 * Registers authentication and the "Authenticated" authorization policy on the web application
 * builder. The mode depends on one configuration value. When the identity-provider discovery
 * endpoint is set, the OpenID Connect discovery document is fetched once at startup, and a JWT
 * bearer scheme named "Bearer" is registered alongside a "Cookies" scheme. When the value is
 * missing or empty, the mode is WindowsAuth and no scheme is registered here. In both modes
 * AddPolicies then adds the policy and its handler.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Server.IISIntegration;

using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;

namespace Gallerel.LogApiCore.Auth;

public static class AuthExtensions
{

    public static WebApplicationBuilder AddGallerelAuthorizationAndPolicies(
        this WebApplicationBuilder builder)
    {
        // Both variables are captured by the bearer options lambda, which runs later, when the
        // options are first built, not during this method.
        var audience = string.Empty;
        OpenIdConnectConfiguration openidConfiguration = null;

        var wellKnownDocumentUrl = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");
            
        // The switch has only an "OpenId" case, so "WindowsAuth" leaves it without registering
        // anything.
        var result = string.IsNullOrEmpty(wellKnownDocumentUrl) ? "WindowsAuth" : "OpenId";

        switch (result)
        {
            case "OpenId":
                // HTTPS unless Authentication:RequireHttpsMetadata is set to false for a plain-http provider.
                var requireHttpsMetadata = builder.Configuration.GetValue("Authentication:RequireHttpsMetadata", true);
                // Defaults to true, so a discovery URL over plain http is rejected unless the
                // setting is false.
                var configurationManager = new HttpDocumentRetriever() { RequireHttps = requireHttpsMetadata };

                // Blocks startup on the network call; a failed or unreachable fetch throws here
                // and stops the builder setup.
                openidConfiguration = OpenIdConnectConfigurationRetriever.GetAsync(wellKnownDocumentUrl, configurationManager, CancellationToken.None).GetAwaiter().GetResult();

                // Stays null when the ValidAudience setting is absent.
                audience = builder.Configuration.GetSection("ValidAudience").Value;

                builder.Services
                    .AddAuthentication("Bearer")
                    .AddJwtBearer("Bearer", async options =>
                    {
                        // The bearer handler reads this address itself to get signing keys, while
                        // the issuer below is fixed from the startup fetch.
                        options.MetadataAddress = wellKnownDocumentUrl;
                        options.Audience = audience;
                        options.RequireHttpsMetadata = requireHttpsMetadata;

                        // No ValidAudience is set here, so the audience check uses
                        // options.Audience.
                        options.TokenValidationParameters = new TokenValidationParameters
                        {
                            ValidIssuer = openidConfiguration.Issuer,
                            ValidateIssuer = true,
                            ValidateLifetime = true,
                            ValidateAudience = true,
                            RequireSignedTokens = true
                        };

                        // Keeps the raw bearer token in the authentication properties after
                        // validation.
                        options.SaveToken = true;
                       
                        // Each handler completes without changing the result.
                        options.Events = new JwtBearerEvents()
                        {
                            OnTokenValidated = context =>
                            {
                                var accessToken = (context.SecurityToken as JwtSecurityToken)?.RawData;
                                return Task.CompletedTask;
                            },

                            OnAuthenticationFailed = context =>
                            {
                                return Task.CompletedTask;
                            },

                            OnForbidden = context =>
                            {
                                return Task.CompletedTask;
                            }
                        };

                    }).AddCookie("Cookies", options =>
                    {
                        // Sends cookie-scheme access-denied redirects to the site root.
                        options.AccessDeniedPath = "/";
                    });

                break;
        }
        
        // Add policies
        builder.Services.AddPolicies();
      
        return builder;
    }

    /// <summary>
    /// Returns the same collection so calls can be chained.
    /// </summary>
    private static IServiceCollection AddPolicies(this IServiceCollection services)
    {

        services.AddAuthorization(options => options.AddPolicy("Authenticated",
            policy => policy.Requirements.Add(
                new AuthenticatedAuthorizationRequirement())));

        // A singleton works here because the handler's only dependency, IOptionsMonitor, is itself
        // a singleton.
        services.AddSingleton<IAuthorizationHandler, AuthenticatedAuthorizationHandler>();

        return services;
    }
}
