using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;

namespace Gallerel.Agent.Azure.Resilience;

/// <summary>
/// Registers Azure-specific resilience policies for dependency injection.
/// </summary>
public static class AzureResilienceServiceCollectionExtensions
{
    /// <summary>
    /// Registers Azure retry policies as a singleton factory function.
    /// Usage: inject <c>Func&lt;ILogger, AsyncPolicy&gt;</c> and call with your logger.
    /// </summary>
    public static IServiceCollection AddAzureResiliencePolicies(this IServiceCollection services)
    {
        // One factory delegate is held for the app's lifetime, but each call builds a new policy
        // bound to the caller's logger, so no policy state is shared between callers.
        services.AddSingleton<Func<ILogger, AsyncPolicy>>((_) => logger =>
            AzureResiliencePolicies.CreateAzureRetryPolicy(logger));

        return services;
    }

    /// <summary>
    /// Registers Azure retry policies with a custom retry count.
    /// </summary>
    public static IServiceCollection AddAzureResiliencePolicies(this IServiceCollection services, int retryCount)
    {
        // The retry count is captured once at registration. Registering both overloads adds two
        // singletons of the same delegate type; resolving one returns the one registered last.
        services.AddSingleton<Func<ILogger, AsyncPolicy>>((_) => logger =>
            AzureResiliencePolicies.CreateAzureRetryPolicy(logger, retryCount));

        return services;
    }
}
