using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Services;

namespace Gallerel.Libraries.AspNetCore.Services.CopyFromDevKit;

/// <summary>
/// Extension methods for configuring cache services.
/// </summary>
public static class CacheExtensions
{
    /// <summary>
    /// Adds HybridCache services to the DI container for Gallerel.Agent.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder instance.</param>
    /// <param name="defaultExpiration">Optional default entry expiration (defaults to 1 hour).</param>
    /// <returns>The WebApplicationBuilder for chaining.</returns>
    public static WebApplicationBuilder AddHybridCacheForAgent(
        this WebApplicationBuilder builder,
        TimeSpan? defaultExpiration = null)
    {
        // The same value sets both distributed and in-memory lifetimes; e.g. passing 10 minutes
        // makes both 10 minutes, and omitting it uses one hour.
        builder.Services.AddHybridCache(cacheOptions =>
        {
            cacheOptions.DefaultEntryOptions = new HybridCacheEntryOptions
            {
                Expiration = defaultExpiration ?? TimeSpan.FromHours(1),
                LocalCacheExpiration = defaultExpiration ?? TimeSpan.FromHours(1)
            };
        });

        // Register ICacheService with HybridCache implementation
        builder.Services.AddSingleton<ICacheService, HybridCacheService>();

        return builder;
    }
}
