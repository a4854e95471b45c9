/*
 * Registers a singleton factory delegate that builds a retry pipeline from AzureResiliencePolicies
 * for whatever logger the consumer passes in.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace Gallerel.Agent.Azure.Resilience;

/// <summary>
/// Service registration and DI helpers for Azure resilience components.
/// </summary>
public static class AzureResilienceServiceCollectionExtensions
{
    /// <summary>
    /// Registers Azure resilience policies in DI.
    /// </summary>
    public static IServiceCollection AddAzureResiliencePolicies(this IServiceCollection services)
    {
        // The singleton is the delegate, not a pipeline: each call builds a new pipeline with the
        // default three retries.
        services.AddSingleton(_ =>
            (Func<ILogger, ResiliencePipeline>)(logger => AzureResiliencePolicies.CreateAzureRetryPolicy(logger)));

        return services;
    }

    /// <summary>
    /// Registers Azure resilience policies with a custom retry count.
    /// </summary>
    public static IServiceCollection AddAzureResiliencePolicies(this IServiceCollection services, int retryCount)
    {
        // retryCount is captured and only validated when the delegate is invoked, so a negative
        // value throws at that call rather than at registration.
        services.AddSingleton(_ =>
            (Func<ILogger, ResiliencePipeline>)(logger => AzureResiliencePolicies.CreateAzureRetryPolicy(logger, retryCount)));

        return services;
    }
}
