/*
 * Registers two named Log API HTTP clients that differ only in the credentials given to their
 * primary handler. It also registers the impersonation registry, an options configurator for
 * HttpClientFactoryOptions, and the client factory. The TryAdd calls keep any earlier registration
 * of the registry or the factory.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Gallerel.Agent.NonEvents.Http;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class LogApiServiceCollectionExtensions
{
    /// <summary>
    /// Registers the named Log API HTTP clients, the impersonation support and
    /// the <see cref="ILogApiClientFactory"/>.
    /// </summary>
    public static IServiceCollection AddLogApiClients(this IServiceCollection services)
    {
        services.TryAddSingleton<ImpersonationCredentialRegistry>();
        services.AddSingleton<IConfigureOptions<HttpClientFactoryOptions>, ImpersonationHttpClientConfigurator>();

        // Service account client: authenticates with the process's default Windows credentials.
        services.AddHttpClient("NonEvents.LogApi.ServiceAccount")
            .ConfigurePrimaryHttpMessageHandler(() => LogApiClientFactory.CreateHandler(CredentialCache.DefaultCredentials))
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
            .RemoveAllResilienceHandlers();

        // Bearer token client: no Windows credentials.
        services.AddHttpClient("NonEvents.LogApi.BearerToken")
            .ConfigurePrimaryHttpMessageHandler(() => LogApiClientFactory.CreateHandler(null))
            .SetHandlerLifetime(Timeout.InfiniteTimeSpan)
            .RemoveAllResilienceHandlers();

        services.TryAddSingleton<ILogApiClientFactory, LogApiClientFactory>();

        return services;
    }
}
