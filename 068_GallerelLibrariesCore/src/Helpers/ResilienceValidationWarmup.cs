/*
 * Builds and discards a retry-plus-timeout Polly pipeline once per process, so later pipeline
 * builds skip the first-time validation cost.
 */
using Polly;
using Polly.Retry;
using Polly.Timeout;
namespace Gallerel.Libraries.Core.Helpers;

/// <summary>
/// Polly's first dynamically generated strategy validator can add visible
/// RequestHandler latency, so pay that one-time cost at startup.
/// </summary>
public static class ResilienceValidationWarmup
{
    /// <summary>
    /// ExecutionAndPublication runs Run exactly once, even when many threads call EnsureInitialized
    /// together.
    /// </summary>
    private static readonly Lazy<bool> Initialized = new(Run, LazyThreadSafetyMode.ExecutionAndPublication);

    public static void EnsureInitialized()
    {
        _ = Initialized.Value;
    }

    private static bool Run()
    {
        new ResiliencePipelineBuilder()
            .AddRetry(new RetryStrategyOptions())
            .AddTimeout(TimeSpan.FromSeconds(1))
            .Build();

        return true;
    }
}
