/*
 * Registers caching with the framework's in-memory distributed cache and InMemoryCacheService as
 * the one shared ICache.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.Services.Caching;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
    public static class CachingServiceExtensions
    {
        public static IServiceCollection AddCaching(this IServiceCollection services)
        {
            services.AddDistributedMemoryCache();
            // TryAdd keeps an ICache registered before this call, so an earlier registration takes
            // precedence.
            services.TryAddSingleton<ICache, InMemoryCacheService>();

            return services;
        }
    }
}
