/*
 * Registers API-key authentication in the service container, making "API Key" the default scheme
 * and supplying the accepted key from configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.Core.Authentication.XApiKey;

namespace Gallerel.Agent.AzureLogicApps.Authentication;

public static class AuthenticationExtensions
{
    public static IServiceCollection AddXApiKeyAuthentication(this IServiceCollection services)
    {
        // Both defaults name the same scheme, so endpoints that require authorization authenticate
        // and challenge through it without naming a scheme themselves.
        services.AddAuthentication(options => { options.DefaultAuthenticateScheme = "API Key"; options.DefaultChallengeScheme = "API Key"; })
            .AddApiKeySupport(options => { });
        // *****************************************************
        // * Use default or implement your own credential store
        // *****************************************************
        // The key is the XApiKey setting's, YOUR_API_KEY unless set.
        services.AddTransient<IGetApiKeyQuery, InMemoryGetApiKeyQuery>(imgaq => new InMemoryGetApiKeyQuery(true, imgaq.GetRequiredService<IConfiguration>().GetValue("XApiKey", "YOUR_API_KEY")));
        return services;
    }
}
