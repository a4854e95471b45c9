/*
 * Holds a shared Polly retry pipeline and a helper that scales a query timeout with the number of
 * rows to fetch.
 */
using Polly;
using Polly.Retry;

namespace Gallerel.Agent.PickupService.Helpers;

public static class SourceHelper
{
    /// <summary>
    /// Retries any exception up to two more times with a fixed 250 ms wait, giving at most three
    /// attempts.
    /// </summary>
    internal static readonly ResiliencePipeline Pipeline = new ResiliencePipelineBuilder()
        .AddRetry(new RetryStrategyOptions
        {
            MaxRetryAttempts = 2,
            Delay = TimeSpan.FromMilliseconds(250),
            BackoffType = DelayBackoffType.Constant,
            ShouldHandle = new PredicateBuilder().Handle<Exception>()
        })
        .Build();

    internal static int CalculateTimeoutBasedOnRowNumbersToFetch(int cfgSqlLimit)
    {
        // This is integer division: 30,000 rows gives 30, which the 60-second floor raises to 60,
        // while 250,000 rows gives 250.
        var t = cfgSqlLimit / 1000; // 1s per 1000 rows → 100,000 rows ≈ 100s
        const int minTimeout = 60; // for tiny batches
        return Math.Max(minTimeout, t);
    }
}
