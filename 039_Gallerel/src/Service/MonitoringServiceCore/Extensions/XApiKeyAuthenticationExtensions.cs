/*
 * Makes the "API Key" scheme the default for authenticating and challenging requests.
 * XApiKeyAuthenticationMiddleware handles the scheme and takes its keys from an
 * InMemoryGetApiKeyQuery.
 */
using Microsoft.AspNetCore.Authentication;
using Gallerel.Agent.Core.Authentication.XApiKey;

namespace Gallerel.Service.MonitoringServiceCore.Extensions
{
    public static class XApiKeyAuthenticationExtensions
    {
        public static IServiceCollection AddMonitoringServiceXApiKeyAuthentication(this IServiceCollection services)
        {
            services.AddAuthentication(options =>
            {
                // Both names must match the scheme name passed to AddScheme in AddApiKeySupport,
                // or the defaults point at a scheme with no handler.
                options.DefaultAuthenticateScheme = "API Key";
                options.DefaultChallengeScheme = "API Key";
            })
            .AddApiKeySupport(options => { });

            // Registered as transient, so a new query is built on every resolution, with the key of
            // the XApiKey setting (API_KEY_PLACEHOLDER unless set).
            services.AddTransient<IGetApiKeyQuery, InMemoryGetApiKeyQuery>(sp =>
            {
                
                return new InMemoryGetApiKeyQuery(true, sp.GetRequiredService<IConfiguration>().GetValue("XApiKey", "API_KEY_PLACEHOLDER"));
            });

            return services;
        }

        private static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, Action<ApiKeyAuthenticationOptions> options)
        {
            return authenticationBuilder.AddScheme<ApiKeyAuthenticationOptions, XApiKeyAuthenticationMiddleware>("API Key", options);
        }
    }
}
