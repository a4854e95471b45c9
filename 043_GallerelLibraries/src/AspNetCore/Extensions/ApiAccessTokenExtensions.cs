/*
 * Registers a client-credentials access-token provider as the singleton IApiAccessTokenProvider.
 * The provider is built on first resolution from the container's configuration and a logger.
 * Because TryAddSingleton is used, an earlier registration of the interface takes precedence and
 * repeated calls add nothing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Services;
using Gallerel.Libraries.SecretManagement.Abstractions;
using System;
using System.Net.Http;

namespace Gallerel.Libraries.AspNetCore.Extensions
{
    /// <summary>
    /// Adds Gallerel API access-token support to host service collections.
    /// </summary>
    public static class ApiAccessTokenExtensions
    {
        /// <summary>
        /// Adds the built-in OAuth 2.0 client-credentials token provider.
        /// </summary>
        public static IServiceCollection AddClientCredentialsAccessTokenProvider(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            return AddProvider(services, null);
        }

        /// <summary>
        /// Adds the built-in OAuth 2.0 client-credentials token provider using an injected HTTP client for token requests.
        /// </summary>
        public static IServiceCollection AddClientCredentialsAccessTokenProvider(this IServiceCollection services, HttpClient httpClient)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(httpClient);
            return AddProvider(services, httpClient);
        }

        private static IServiceCollection AddProvider(IServiceCollection services, HttpClient httpClient)
        {
            // The factory closure captures httpClient; without one, null is passed to the
            // provider's constructor, and with one, that same client goes to the single provider
            // instance for the container's lifetime.
            services.TryAddSingleton<IApiAccessTokenProvider>(serviceProvider => new ClientCredentialsAccessTokenProvider(
                serviceProvider.GetRequiredService<IConfiguration>(),
                serviceProvider.GetRequiredService<ILogger<ClientCredentialsAccessTokenProvider>>(),
                httpClient));

            return services;
        }
    }
}
