/*
 * Makes the API key scheme the default for authenticating and challenging requests, handled by
 * XApiKeyAuthenticationMiddleware, and registers the query that supplies the expected key from
 * configuration. AddApiKeySupport wraps the scheme registration and passes it an empty options
 * callback.
 */
using System;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.Core.Authentication.XApiKey;

namespace Gallerel.Service.MonitoringServiceCore.Extensions;

#pragma warning disable S1144 // Unused private types or members should be removed
public static class XApiKeyAuthenticationExtensions
{
    public static IServiceCollection AddMonitoringServiceXApiKeyAuthentication(this IServiceCollection services)
    {
        services.AddAuthentication(options =>
            {
                // Both defaults must match the name given to AddScheme in AddApiKeySupport
                // exactly; ASP.NET Core throws at request time when a default scheme has no
                // registered handler.
                options.DefaultAuthenticateScheme = "API Key";
                options.DefaultChallengeScheme = "API Key";
            })
        .AddApiKeySupport(options => { });

        // A new in-memory key query is created for each resolution because the registration is
        // transient; its key is the XApiKey setting's, the built-in one unless set.
        services.AddTransient<IGetApiKeyQuery>(sp =>
        {
            return new InMemoryGetApiKeyQuery(true, sp.GetRequiredService<IConfiguration>().GetValue("XApiKey", "71B32996-908E-4690-B63E-E5018FD4A3B4"));
        });

        return services;
    }

    private static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, 
		Action<ApiKeyAuthenticationOptions> options)
    {
#pragma warning disable CS8604 // Possible null reference argument.
        // Adding a scheme name that is already registered throws, so this extension can run only
        // once per service collection.
        return authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, XApiKeyAuthenticationMiddleware>(
	        "API Key", options);
#pragma warning restore CS8604 // Possible null reference argument.
    }
}
#pragma warning restore S1144 // Unused private types or members should be removed
