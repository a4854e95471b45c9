/*
 * Builds Polly retry pipelines for cloud API calls and sorts exceptions into transient and not
 * transient. The three public factories differ only in which exceptions trigger a retry. They
 * share the rest: a negative count is rejected, a count of zero gives a pipeline that never
 * retries, and otherwise each retry waits a fixed delay from DefaultRetryDelays and logs a warning
 * through the caller's logger. IsTransientException is a separate, narrower check that limits
 * RequestFailedException to a set list of status codes, whereas the pipelines retry every
 * RequestFailedException except a 404.
 */
using Azure;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace Gallerel.Agent.Azure.Resilience;

/// <summary>
/// Provides retry policies for Azure API calls.
/// </summary>
public static class AzureResiliencePolicies
{
    /// <summary>
    /// Default retry delays in seconds.
    /// </summary>
    public static readonly TimeSpan[] DefaultRetryDelays =
    [
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(6)
    ];

    /// <summary>
    /// Default retry count.
    /// </summary>
    public const int DefaultRetryCount = 3;

    /// <summary>
    /// Creates a retry policy for Azure operations with transient error handling.
    /// </summary>
    /// <param name="logger">Logger for retry attempts.</param>
    /// <param name="retryCount">Number of retry attempts (default: 3).</param>
    /// <returns>A resilience pipeline with retry logic.</returns>
    public static ResiliencePipeline CreateAzureRetryPolicy(ILogger logger, int retryCount = DefaultRetryCount)
    {
        // The conditions are OR-ed: network failures and cancellations always retry, and a
        // RequestFailedException retries for any status except 404, so a 400 or 403 is retried as
        // well.
        var shouldHandle = new PredicateBuilder()
            .Handle<HttpRequestException>()
            .Handle<TaskCanceledException>()
            .Handle<RequestFailedException>(ex => !IsNotFoundException(ex));

        return BuildRetryPipeline(logger, retryCount, shouldHandle);
    }

    /// <summary>
    /// Creates a retry policy for Azure operations with specific exception types.
    /// </summary>
    /// <typeparam name="TException">Exception type to retry on.</typeparam>
    /// <param name="logger">Logger for retry attempts.</param>
    /// <param name="retryCount">Number of retry attempts (default: 3).</param>
    /// <returns>A resilience pipeline with retry logic.</returns>
    public static ResiliencePipeline CreateAzureRetryPolicyWithException<TException>(ILogger logger, int retryCount = DefaultRetryCount)
        where TException : Exception
    {
        // The extra Handle is OR-ed with the others, so if TException is a base type of
        // RequestFailedException, such as Exception, a 404 matches here and is retried despite the
        // filter above.
        var shouldHandle = new PredicateBuilder()
            .Handle<HttpRequestException>()
            .Handle<TaskCanceledException>()
            .Handle<RequestFailedException>(ex => !IsNotFoundException(ex))
            .Handle<TException>();

        return BuildRetryPipeline(logger, retryCount, shouldHandle);
    }

    /// <summary>
    /// Creates a typed retry policy for Azure operations.
    /// </summary>
    /// <typeparam name="TResult">Return type.</typeparam>
    /// <param name="logger">Logger for retry attempts.</param>
    /// <param name="retryCount">Number of retry attempts.</param>
    /// <returns>A typed resilience pipeline with retry logic.</returns>
    public static ResiliencePipeline<TResult> CreateAzureRetryPolicyWithResult<TResult>(
        ILogger logger,
        int retryCount = DefaultRetryCount)
    {
        // Validation runs before the zero check, so -1 throws ArgumentOutOfRangeException while 0
        // falls through to the no-retry pipeline.
        ValidateRetryCount(retryCount);

        if (retryCount == 0)
        {
            // Polly requires at least one retry attempt, so zero is expressed as one permitted
            // attempt with a predicate that never matches; the callback runs once and any
            // exception or result passes straight through.
            return new ResiliencePipelineBuilder<TResult>()
                .AddRetry(new RetryStrategyOptions<TResult>
                {
                    MaxRetryAttempts = 1,
                    ShouldHandle = static _ => PredicateResult.False()
                })
                .Build();
        }

        // Only exceptions are handled, so a returned TResult is never retried whatever its value.
        return new ResiliencePipelineBuilder<TResult>()
            .AddRetry(new RetryStrategyOptions<TResult>
            {
                ShouldHandle = new PredicateBuilder<TResult>()
                    .Handle<HttpRequestException>()
                    .Handle<TaskCanceledException>()
                    .Handle<RequestFailedException>(ex => !IsNotFoundException(ex)),
                MaxRetryAttempts = retryCount,
                BackoffType = DelayBackoffType.Constant,
                UseJitter = false,
                DelayGenerator = static args => GetRetryDelay(args.AttemptNumber),
                OnRetry = args => LogRetry(logger, args.Outcome.Exception, args.AttemptNumber, args.RetryDelay)
            })
            .Build();
    }

    /// <summary>
    /// Determines if the exception is a 404 Not Found.
    /// </summary>
    public static bool IsNotFoundException(RequestFailedException exception)
    {
        // Only the exact status 404 counts; other 4xx codes are not treated as not-found.
        return exception.Status == 404;
    }

    /// <summary>
    /// Determines if the exception is a transient error.
    /// </summary>
    public static bool IsTransientException(Exception exception)
    {
        // Example: status 503 gives true, 400 gives false, 404 is stopped by the guard, and any
        // exception type not listed gives false.
        return exception switch
        {
            HttpRequestException => true,
            TaskCanceledException => true,
            RequestFailedException { Status: var status } ex when !IsNotFoundException(ex) => IsTransientStatusCode(status),
            _ => false
        };
    }

    private static bool IsTransientStatusCode(int statusCode)
    {
        // Timeout, throttling and the listed 5xx codes are transient; 501 and every other status
        // are not.
        return statusCode switch
        {
            408 => true,
            429 => true,
            500 => true,
            502 => true,
            503 => true,
            504 => true,
            _ => false
        };
    }

    private static ResiliencePipeline BuildRetryPipeline(
        ILogger logger,
        int retryCount,
        PredicateBuilder<object> shouldHandle)
    {
        ValidateRetryCount(retryCount);

        if (retryCount == 0)
        {
            return new ResiliencePipelineBuilder()
                .AddRetry(new RetryStrategyOptions
                {
                    MaxRetryAttempts = 1,
                    ShouldHandle = static _ => PredicateResult.False()
                })
                .Build();
        }

        return new ResiliencePipelineBuilder()
            .AddRetry(new RetryStrategyOptions
            {
                ShouldHandle = shouldHandle,
                MaxRetryAttempts = retryCount,
                BackoffType = DelayBackoffType.Constant,
                UseJitter = false,
                DelayGenerator = static args => GetRetryDelay(args.AttemptNumber),
                OnRetry = args => LogRetry(logger, args.Outcome.Exception, args.AttemptNumber, args.RetryDelay)
            })
            .Build();
    }

    private static void ValidateRetryCount(int retryCount)
    {
        if (retryCount < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(retryCount), "Value must be greater than or equal to zero.");
        }
    }

    /// <summary>
    /// Polly numbers retry attempts from 0, so the first retry waits 1s, the second 3s and the
    /// third 6s. Math.Min clamps later attempts to the last entry, so retryCount 5 gives waits of
    /// 1, 3, 6, 6, 6 seconds. Because this always returns a delay, it sets the wait in place of the
    /// constant backoff setting.
    /// </summary>
    private static ValueTask<TimeSpan?> GetRetryDelay(int attemptNumber)
    {
        return new ValueTask<TimeSpan?>(DefaultRetryDelays[Math.Min(attemptNumber, DefaultRetryDelays.Length - 1)]);
    }

    private static ValueTask LogRetry(ILogger logger, Exception? exception, int attemptNumber, TimeSpan delay)
    {
        // Adds 1 to the zero-based attempt number so the log counts from 1: the first retry is
        // logged as retry 1, waiting 1s.
        logger.LogWarning(
            exception,
            "Transient Azure API error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
            attemptNumber + 1,
            delay.TotalSeconds);
        return ValueTask.CompletedTask;
    }
}
