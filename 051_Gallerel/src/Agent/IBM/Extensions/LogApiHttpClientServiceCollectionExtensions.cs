/*
 * Configures the named "Gallerel.LogApi" HttpClient with a single retry pipeline. Inherited
 * resilience handlers are stripped, so only the retry rule below decides which failures are
 * repeated.
 */
using Microsoft.Extensions.Http.Resilience;

using Polly;

using System.Net;

namespace Gallerel.Agent.IBM.Extensions;

public static class LogApiHttpClientServiceCollectionExtensions
{
    public static IServiceCollection AddLogApiHttpClient(this IServiceCollection services)
    {
        // Remove any inherited resilience handlers and give the Log API client a dedicated
        // pipeline: retry ONLY on confirmed "not received" conditions —
        // connection refused, transient HTTP errors — NEVER on timeout/cancellation where
        // Log API may still have processed the request.
        services.AddHttpClient("Gallerel.LogApi")
            .RemoveAllResilienceHandlers()
            .AddResilienceHandler("Gallerel.LogApi", pipeline =>
            {
                // Three retries means at most four attempts. With exponential backoff from 2 s,
                // the waits are roughly 2, 4 and 8 s before jitter spreads them.
                pipeline.AddRetry(new HttpRetryStrategyOptions
                {
                    MaxRetryAttempts = 3,
                    Delay = TimeSpan.FromSeconds(2),
                    BackoffType = DelayBackoffType.Exponential,
                    UseJitter = true,
                    ShouldHandle = args => ValueTask.FromResult(IsNotReceivedByLogApi(args.Outcome))
                });
            });

        return services;
    }

    /// <summary>
    /// Returns true only for conditions confirming that Log API did NOT receive the request.
    /// Deliberately excludes timeout (request may have been processed) and other client errors.
    /// </summary>
    private static bool IsNotReceivedByLogApi(Outcome<HttpResponseMessage> outcome)
    {
        // Network-level failure: DNS resolution failed, connection refused, secure connection failed —
        // all of these mean Log API never saw the request.
        if (outcome.Exception is HttpRequestException
                {
                    // Property pattern on the exception's error category. Other HttpRequestError
                    // values fall through to the status check, where Result is null, so they are
                    // not retried.
                    HttpRequestError: HttpRequestError.NameResolutionError or
                    HttpRequestError.ConnectionError or
                    HttpRequestError.SecureConnectionError
                })
        {
            return true;
        }

        // HTTP-level: transient server errors where retry is safe.
        var statusCode = outcome.Result?.StatusCode;
        // Only 429 and 503 are retried. Any other status, success or failure, and any other
        // exception, including timeouts and cancellations, returns false, so the response or
        // exception reaches the caller unchanged.
        return statusCode is HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable;
    }
}
