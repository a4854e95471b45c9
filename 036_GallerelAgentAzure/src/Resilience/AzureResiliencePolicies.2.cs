/*
 * Builds Polly async retry policies for Azure calls. Each policy retries on HttpRequestException,
 * TaskCanceledException and any RequestFailedException except status 404. It waits 1, 3, then 6
 * seconds between attempts and logs a warning before each wait. The three factories share the same
 * delay table and log text; one also retries a caller-chosen exception type, and one returns a
 * result-typed policy. IsTransientException is a separate check that also requires a
 * RequestFailedException status from a fixed list, which the policies' filter does not.
 */
using System.Net.Http;
using Azure;
using Microsoft.Extensions.Logging;
using Polly;

namespace Gallerel.Agent.Azure.Resilience;

/// <summary>
/// Provides Azure-specific Polly resilience policy factories for Azure API calls.
/// </summary>
public static class AzureResiliencePolicies
{
    /// <summary>
    /// Retries come after the first attempt, so the default allows up to four calls in total.
    /// </summary>
    public const int DefaultRetryCount = 3;

    /// <summary>
    /// Polly numbers attempts from 1, so attempt n uses entry n-1. Any attempt past the table
    /// reuses the last entry; for example, retryCount 5 waits 1s, 3s, 6s, 6s, 6s.
    /// </summary>
    public static readonly TimeSpan[] DefaultRetryDelays = new[]
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(6)
    };

    public static AsyncPolicy CreateAzureRetryPolicy(ILogger logger, int retryCount = DefaultRetryCount)
    {
        // A 404 RequestFailedException is rethrown at once, while any other status, 400 included,
        // is retried.
        return Policy
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>()
            .Or<RequestFailedException>(ex => !IsNotFoundException(ex))
            .WaitAndRetryAsync(
                retryCount: retryCount,
                sleepDurationProvider: attempt => attempt <= DefaultRetryDelays.Length
                    ? DefaultRetryDelays[attempt - 1]
                    : DefaultRetryDelays[^1],
                onRetry: (exception, timespan, retryAttempt, context) =>
                {
                    logger.LogWarning(
                        exception,
                        "Transient Azure API error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
                        retryAttempt,
                        timespan.TotalSeconds);
                });
    }

    /// <summary>
    /// Retries on the same exceptions plus TException, with the same delays and log message.
    /// </summary>
    public static AsyncPolicy CreateAzureRetryPolicyWithException<TException>(
        ILogger logger,
        int retryCount = DefaultRetryCount)
        where TException : Exception
    {
        return Policy
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>()
            .Or<RequestFailedException>(ex => !IsNotFoundException(ex))
            .Or<TException>()
            .WaitAndRetryAsync(
                retryCount: retryCount,
                sleepDurationProvider: attempt => attempt <= DefaultRetryDelays.Length
                    ? DefaultRetryDelays[attempt - 1]
                    : DefaultRetryDelays[^1],
                onRetry: (exception, timespan, retryAttempt, context) =>
                {
                    logger.LogWarning(
                        exception,
                        "Transient Azure API error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
                        retryAttempt,
                        timespan.TotalSeconds);
                });
    }

    /// <summary>
    /// Only exceptions trigger a retry, so any returned TResult value is passed back as is. The
    /// warning logs outcome.Exception.
    /// </summary>
    public static AsyncPolicy<TResult> CreateAzureRetryPolicyWithResult<TResult>(
        ILogger logger,
        int retryCount = DefaultRetryCount)
    {
        return Policy<TResult>
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>()
            .Or<RequestFailedException>(ex => !IsNotFoundException(ex))
            .WaitAndRetryAsync(
                retryCount: retryCount,
                sleepDurationProvider: attempt => attempt <= DefaultRetryDelays.Length
                    ? DefaultRetryDelays[attempt - 1]
                    : DefaultRetryDelays[^1],
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                    logger.LogWarning(
                        outcome.Exception,
                        "Transient Azure API error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
                        retryAttempt,
                        timespan.TotalSeconds);
                });
    }

    /// <summary>
    /// Determines whether the RequestFailedException represents an expected non-transient error
    /// that should not be retried (e.g., 404 if the resource uses optional lookup).
    /// </summary>
    public static bool IsNotFoundException(RequestFailedException exception)
    {
        // Only status 404 is matched here; other client errors are not excluded by this check.
        return exception.Status == 404;
    }

    /// <summary>
    /// Determines whether an exception represents a transient failure that warrants retry.
    /// HttpRequestException and TaskCanceledException are always transient.
    /// RequestFailedException is transient for 408, 429 (rate limit), 500, 502, 503 and 504; NOT for 404 or 400.
    /// </summary>
    public static bool IsTransientException(Exception exception)
    {
        if (exception is HttpRequestException or TaskCanceledException)
        {
            return true;
        }

        if (exception is RequestFailedException requestFailedException)
        {
            // Status 429 gives true. Status 404 gives false here, and status 400 gives false
            // because it is not in the transient list.
            return !IsNotFoundException(requestFailedException)
                && IsTransientStatusCode(requestFailedException.Status);
        }

        return false;
    }

    private static bool IsTransientStatusCode(int statusCode)
    {
        return statusCode is 408 or 429 or 500 or 502 or 503 or 504;
    }
}
