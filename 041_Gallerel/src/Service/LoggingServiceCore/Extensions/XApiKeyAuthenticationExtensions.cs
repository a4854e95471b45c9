using LazyCache;
using Microsoft.AspNetCore.Authentication;
using Gallerel.Agent.Core.Authentication.XApiKey;
using Gallerel.Service.LoggingServiceCore.BackgroundServices;
using Gallerel.Service.LoggingServiceCore.Services;

namespace Gallerel.Service.LoggingServiceCore.Extensions;

/// <summary>
/// We support our own authentication scheme. 
/// Use custom XApi key authentication middleware to verify api key is present in request. x-api-key header is the accepted header key.
/// </summary>
public static class XApiKeyAuthenticationExtensions {
    /// <summary>
    /// Use authentication middleware
    /// </summary>
    public static IServiceCollection AddLoggingServiceXApiKeyAuthentication(this IServiceCollection services) {
        // The scheme name "API Key" must match the defaults set here and the name passed to
        // AddScheme, or authentication falls back to no scheme.
        AddApiKeySupport(services.AddAuthentication(options =>
                                    {
                                        options.DefaultAuthenticateScheme = "API Key";
                                        options.DefaultChallengeScheme = "API Key";
                                    }), options => {
                                    });

        // Transient, so each resolution reads XApiKey from global state as it is at that moment,
        // picking up the value set during startup.
        services.AddTransient<IGetApiKeyQuery>(sp =>
        {
            var loggingServicePluginState = sp.GetRequiredService<LoggingServiceGlobalState>();
            return new InMemoryGetApiKeyQuery(true, loggingServicePluginState.XApiKey);
        });

        return services;
    }

    private static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, Action<ApiKeyAuthenticationOptions> options) =>
        authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, XApiKeyAuthenticationMiddleware>("API Key", options);
}
