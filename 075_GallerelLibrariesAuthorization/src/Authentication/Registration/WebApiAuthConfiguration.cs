/*
 * Registers API authentication based on configuration. Without an identity-provider discovery
 * address it falls back to Negotiate authentication. With one, it downloads the OpenID Connect
 * discovery document once during registration and sets up JWT bearer validation against that
 * document's issuer and signing keys, alongside a cookie scheme. The HTTPS requirement read from
 * configuration applies both to the startup download and to the bearer handler's own metadata
 * retrieval. A separate helper adds an OAuth2 authorization-code security definition to Swagger
 * generation options.
 */
using Gallerel.Libraries.AspNetCore.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Threading;

namespace Gallerel.Libraries.Authorization.Authentication.Registration;

public static class WebApiAuthConfiguration
{
    public static void AddWebApiAuthentication(this WebApplicationBuilder builder)
    {
        var services = builder.Services;

        // The colon-separated path reads element 0 of the http list under the
        // identity-provider-discovery-endpoint service section. A missing or empty value selects
        // Negotiate.
        var wellKnownDocument = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");
        
        if (string.IsNullOrEmpty(wellKnownDocument))
        {
            services.AddAuthentication(NegotiateDefaults.AuthenticationScheme)
                .AddNegotiate();
        }
        else
        {
            // HTTPS unless Authentication:RequireHttpsMetadata is set to false for a plain-http provider.
            var requireHttpsMetadata = builder.Configuration.GetValue(ClientCredentialsAccessTokenProvider.RequireHttpsMetadataKey, true);
            var documentRetriever = new HttpDocumentRetriever { RequireHttps = requireHttpsMetadata };
            // This blocks registration until the document is fetched and parsed. An unreachable
            // provider or an unparsable document throws here and stops startup. The issuer and
            // keys used below come from this single fetch.
            var openidConfiguration = OpenIdConnectConfigurationRetriever.GetAsync(wellKnownDocument, documentRetriever, CancellationToken.None).GetAwaiter().GetResult();

            services.AddAuthentication("Bearer")
                .AddJwtBearer("Bearer", options =>
                {
                    // The bearer handler fetches metadata from this address on its own, separately
                    // from the startup fetch above.
                    options.MetadataAddress = wellKnownDocument;                    
                    options.RequireHttpsMetadata = requireHttpsMetadata;

                    // A token passes only if its issuer equals the discovered issuer, its audience
                    // is "webapi", and it is signed by a discovered key. User.Identity.Name and
                    // role checks then read the "name" and "roles" claims.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        // Make sure Issuer is validated and valid
                        ValidateIssuer = true,
                        ValidIssuer = openidConfiguration.Issuer,

                        // Need to proveide relevant audiances.
                        ValidateAudience = true,
                        ValidAudiences = new[] { "webapi" },

                        RequireSignedTokens = true,
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKeys = openidConfiguration.SigningKeys,

                        NameClaimType = "name",
                        RoleClaimType = "roles"
                    };

                    // The raw bearer token is kept in the authentication properties, so later code
                    // can read it back with GetTokenAsync.
                    options.SaveToken = true;

                    // Each handler returns a completed task without touching the context, so the
                    // handler's default behaviour applies to validation, failure and forbidden
                    // responses.
                    options.Events = new JwtBearerEvents
                    {
                        OnTokenValidated = context =>
                        {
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

                }).AddCookie(options =>
                {
                    // A cookie-authenticated request that is forbidden is redirected to the site
                    // root.
                    options.AccessDeniedPath = "/";
                });
        }
    }

    /// <summary>
    /// Builds one security definition named "oauth2" using the authorization-code flow. new Uri
    /// throws UriFormatException if either URL is relative or malformed.
    /// </summary>
    static void AddSecurityDefinitionForGallerelSwaggerWebApi(SwaggerGenOptions swaggerGenOptions, string AuthorizationUrl, string TokenUrl, Dictionary<string, string> scopes)
    {
        swaggerGenOptions.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.OAuth2,
            Flows = new OpenApiOAuthFlows
            {
                AuthorizationCode = new OpenApiOAuthFlow
                {
                    AuthorizationUrl = new Uri(AuthorizationUrl),
                    TokenUrl = new Uri(TokenUrl),
                    Scopes = scopes
                }
            }
        });
    }
}
