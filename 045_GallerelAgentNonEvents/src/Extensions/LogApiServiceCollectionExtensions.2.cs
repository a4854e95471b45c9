using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Services;
using Polly;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace Gallerel.Agent.NonEvents.Extensions
{
    /// <summary>
    /// Registers the named Log API HTTP clients and the factory that
    /// hands them out.
    /// </summary>
    public static class LogApiServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the two named Log API HTTP clients, the credential
        /// registry, the impersonation configurator, and the factory service.
        /// </summary>
        /// <param name="services">Service collection.</param>
        /// <returns>The same collection for chaining.</returns>
        public static IServiceCollection AddLogApiClients(this IServiceCollection services) {
            // TryAdd keeps any registry registered earlier.
            services.TryAddSingleton<ImpersonationCredentialRegistry>();

            // Added with AddSingleton, so calling this twice registers the configurator twice.
            services.AddSingleton<IConfigureOptions<HttpClientFactoryOptions>, ImpersonationHttpClientConfigurator>();

            // The service-account client authenticates as the process identity with default
            // credentials. The bearer client gets no credentials.
            services.AddHttpClient("NonEvents.LogApi.ServiceAccount")
                .ConfigurePrimaryHttpMessageHandler(() => LogApiClientFactory.CreateHandler(CredentialCache.DefaultCredentials))
                .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
                .RemoveAllResilienceHandlers();

            services.AddHttpClient("NonEvents.LogApi.BearerToken")
                .ConfigurePrimaryHttpMessageHandler(() => LogApiClientFactory.CreateHandler(null))
                .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
                .RemoveAllResilienceHandlers();

            services.TryAddSingleton<ILogApiClientFactory, LogApiClientFactory>();

            return services;
        }
    }
}
