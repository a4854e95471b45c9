using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Claim = Gallerel.Libraries.Model.Config.Claim;

namespace Gallerel.Libraries.Authorization.Authentication.Extensions;

/// <summary>
/// Core authentication configuration extensions for setting up JWT Bearer with OIDC and Cookies.
/// This class encapsulates the most reusable authentication patterns.
/// </summary>
public static class GallerelAuthConfiguration
{
    /// <summary>
    /// Configures standard Gallerel authentication (JWT Bearer + Cookies) for API applications.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder.</param>
    /// <param name="configSectionName">The configuration section name containing auth settings (e.g., "Authentication" or "LogApiAuthentication").</param>
    /// <param name="keyedSingletonName">The name for keyed singleton registration (e.g., "logApiAuthSettings", "webApiAuthSettings").</param>
    /// <param name="wellKnownDocument">The OIDC well-known configuration endpoint URL from IDP settings.</param>
    /// <returns>The configured WebApplicationBuilder for method chaining.</returns>
    /// <remarks>
    /// <para>
    /// This method configures:
    /// <list type="bullet">
    /// <item>OIDC Configuration Manager with automatic key rotation and token validation</item>
    /// <item>Keyed singleton registration for configuration manager access</item>
    /// <item>JWT Bearer authentication with OIDC token validation</item>
    /// <item>Cookie authentication for session management</item>
    /// <item>JWT token validation events</item>
    /// </list>
    /// </para>
    /// </remarks>
    public static Task<WebApplicationBuilder> AddGallerelAuthentication(
        this WebApplicationBuilder builder,
        string configSectionName,
        string keyedSingletonName,
        string wellKnownDocument)
    {
        var authSettingsSection = builder.Configuration.GetSection(configSectionName);
        // Get returns null when the section is missing. The null-forgiving operator hides that,
        // and the first member access below would then throw NullReferenceException.
        var authSettings = authSettingsSection.Get<AuthenticationSettingsModel>()!;


        // A single ConfigurationManager instance is shared between the JWT bearer options and the
        // keyed DI registration. Both therefore use the same cached metadata and signing keys.
        var configManager = new ConfigurationManager<OpenIdConnectConfiguration>(
            wellKnownDocument,
            new OpenIdConnectConfigurationRetriever(),
            new HttpDocumentRetriever { RequireHttps = authSettings.RequireHttpsMetadata }
        );

        // IMPORTANT: Register ConfigurationManager in DI for injection into endpoints/middleware
        builder.Services.AddKeyedSingleton(keyedSingletonName, configManager);

        // Configure authentication with JWT Bearer and OIDC
        builder.Services
            .AddAuthentication("Bearer")
            .AddJwtBearer("Bearer", options =>
                {
                    options.ConfigurationManager = configManager; // Auto-refresh keys on metadata refresh or HTTP 401 challenge
                    options.RequireHttpsMetadata = authSettings.RequireHttpsMetadata; // Ensure HTTPS for token metadata
                    options.SaveToken = true; // Store the token in the authentication ticket

                    // No ValidIssuer is set, so issuer validation falls back to the issuer in the
                    // metadata obtained through the ConfigurationManager.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = true, // Validate the token issuer
                        ValidateAudience = true, // Validate the token audience
                        ValidAudiences = authSettings.Audiences, // Valid audience from configuration
                        ValidateLifetime = true, // Validate token expiration
                        RequireSignedTokens = true, // Ensure tokens are signed
                        ValidateIssuerSigningKey = true, // Validate the signing key
                        ClockSkew = TimeSpan.FromMinutes(5), // Allow 5-minute clock skew for time synchronization

                        // Map JWT claims to .NET claim types
                        NameClaimType = "name", // JWT 'name' claim → ClaimTypes.Name
                        RoleClaimType = "role" // JWT 'role' claim → ClaimTypes.Role
                    };

                    // Configure JWT token validation events
                    options.Events = new JwtBearerEvents
                    {
                        // Successful token validation
                        OnTokenValidated = context =>
                        {
                            // The cast and raw token are computed but not used. The handler always
                            // completes without changing the principal.
                            var claimsIdentity = (ClaimsIdentity)context.Principal!.Identity!;
                            var rawToken = (context.SecurityToken as JwtSecurityToken)?.RawData;

                            return Task.CompletedTask;
                        },
                        // Token validation failed
                        OnAuthenticationFailed = context => Task.CompletedTask,
                        // User forbidden (insufficient claims/roles)
                        OnForbidden = context => Task.CompletedTask
                    };
                }
            )
            // Cookies for session management
            .AddCookie("Cookies", options => { options.AccessDeniedPath = authSettings.AccessDeniedPath; }
            );

        // The work here is synchronous. The Task only exists so the method fits the awaited call
        // sites.
        return Task.FromResult(builder);
    }
}

/// <summary>
/// Extension methods for ASP.NET Core application authentication configuration.
/// Provides convenient application startup configuration methods for Gallerel Blazor and API applications.
/// </summary>
public static class ApiAuthConfiguration
{
    /// <summary>
    /// Configures the Log Api application authentication using JWT bearer token validation.
    /// Sets up OIDC configuration and keyed singleton for token validation.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder.</param>
    /// <remarks>
    /// <para>
    /// This method configures authentication for the Log API application, which is typically accessed by:
    /// <list type="bullet">
    /// <item>ServiceControl clusters sending health metrics and telemetry</item>
    /// <item>Internal Gallerel services for data ingestion and processing</item>
    /// </list>
    /// </para>
    /// <para>
    /// Configuration sources:
    /// <list type="number">
    /// <item>Authentication section (Authentication.json or environment variables)</item>
    /// <item>Services:IdentityProviderDiscoveryEndpoint from Config files or environment variables</item>
    /// </list>
    /// </para>
    /// </remarks>
    public static async Task AddLogApiAuthentication(this WebApplicationBuilder builder)
    {
        // The key follows the service-discovery shape "services:<name>:<endpoint>:<index>", and
        // only the first "http" entry is read. If it is empty or missing, no authentication is
        // registered at all.
        var wellKnownDocument = builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        if (string.IsNullOrWhiteSpace(wellKnownDocument) == false)
        {
            await builder.AddGallerelAuthentication("Authentication", "logApiAuthSettings", wellKnownDocument);
        }
    }

    /// <summary>
    /// Configures the Web API application authentication supporting multiple authentication methods.
    /// Uses conditional configuration based on whether Identity Provider Discovery Endpoint is available.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder.</param>
    /// <remarks>
    /// <para>
    /// This method dynamically configures authentication based on the environment configuration:
    /// </para>
    /// <para>
    /// <para><strong>With Identity Provider Discovery Endpoint (via aspire-manifest.json):</strong></para>
    /// <list type="bullet">
    /// <item>Convenient when using Aspire for development and deployment</item>
    /// <item>Supports client credentials flow to call other projects without hardcoding endpoints</item>
    /// <item>Automatically configures JWT bearer token authentication with OIDC via aspire-manifest.json</item>
    /// <item>Users authenticate via Identity Provider Discovery Endpoint with OIDC tokens</item>
    /// <item>Configuration sources:
    /// <list type="number">
    /// <item>Authentication section (Authentication.json or environment variables)</item>
    /// <item>Services:IdentityProviderDiscoveryEndpoint from Config/*.Web.json files or environment variables</item>
    /// </list>
    /// </item>
    /// <item>Provides the same auth setup as used for Log API with keyed singleton registration</item>
    /// </list>
    /// </para>
    /// <para><strong>Without Identity Provider Discovery Endpoint:</strong></para>
    /// <list type="bullet">
    /// <item>Configures Kerberos (Windows Integrated Authentication) for traditional Windows deployments</item>
    /// <item>Users authenticate via Windows Negotiate with Kerberos tickets</item>
    /// <item>Doesn't provide other authentication methods or client credentials flow</item>
    /// <item>Allows other projects/handlers to call this project using Kerberos directly</item>
    /// </list>
    /// </para>
    /// </remarks>
    public static async Task AddWebApiAuthentication(this WebApplicationBuilder builder)
    {
        var wellKnownDocument =
            builder.Configuration.GetValue<string>("services:identity-provider-discovery-endpoint:http:0");

        // An empty or whitespace endpoint selects Windows Negotiate. Any other value selects JWT
        // bearer together with cookies. The two schemes are never registered together by this
        // method.
        if (string.IsNullOrWhiteSpace(wellKnownDocument))
        {
            builder.Services
                .AddAuthentication("Negotiate")
                .AddNegotiate();
        }
        else
        {
            await builder.AddGallerelAuthentication("Authentication", "webApiAuthSettings", wellKnownDocument);
        }
    }
}

/// <summary>
/// Extension methods for working with OAuth2/OIDC claims.
/// Provides convenient utilities for extracting and manipulating claim values from claim collections.
/// </summary>
public static class Oauth2Extensions
{
    /// <summary>
    /// Extracts the value of a specific claim from a collection of claims using case-insensitive key matching.
    /// Provides convenient access to claim values without manual iteration.
    /// </summary>
    /// <param name="source">The collection of claims to search in.</param>
    /// <param name="key">The claim key/name to search for (case-insensitive).</param>
    /// <returns>The value of the first matching claim, or <c>null</c> if no claim with the specified key is found.</returns>
    /// <remarks>
    /// This method performs case-insensitive comparison using <see cref="StringComparison.OrdinalIgnoreCase"/>
    /// and returns only the first matching claim if multiple exist.
    /// </remarks>
    /// <example>
    /// <code>
    /// // Extract a specific claim from a collection
    /// var email = claims.GetClaimValue("email");
    /// 
    /// // Works with any claim key (case-insensitive)
    /// var role = claims.GetClaimValue("Role"); // Works with "role", "Role", "ROLE", etc.
    /// 
    /// // Returns null if claim doesn't exist
    /// var missing = claims.GetClaimValue("nonexistent"); // null
    /// </code>
    /// </example>
    public static string? GetClaimValue(this IEnumerable<Claim> source, string key)
    {
        // Only the first claim with a matching key is used, and the comparison ignores case. With
        // claims "Role"=admin and "role"=user, looking up "ROLE" returns "admin". An empty
        // collection returns null.
        return source.FirstOrDefault(c => string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase))?.Value;
    }
}
