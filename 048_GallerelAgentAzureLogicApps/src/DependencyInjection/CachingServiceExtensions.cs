/*
 * Registers an in-memory distributed cache and a generic typed cache wrapper that sits over it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Gallerel.Agent.AzureLogicApps.Caching;

namespace Gallerel.Agent.AzureLogicApps.DependencyInjection;

public static class CachingServiceExtensions
{
  public static IServiceCollection AddCaching(this IServiceCollection services)
  {
    services.AddDistributedMemoryCache();

    // TryAdd leaves any existing registration intact, and each type argument gets its own
    // singleton.
    services.TryAddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));

    return services;
  }
}
