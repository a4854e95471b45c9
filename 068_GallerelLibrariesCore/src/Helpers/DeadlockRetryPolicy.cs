/*
 * Runs synchronous and asynchronous work through one shared Polly retry pipeline. The work is
 * repeated only when SQL Server picks it as a deadlock victim (error 1205) while no ambient
 * transaction exists. Each wrapper catches the failure, digs a 1205 SqlException out of inner or
 * aggregate exceptions and rethrows it directly, because the pipeline's predicate only inspects
 * the thrown exception itself. Every other exception is rethrown unchanged and is not retried.
 */
using System.Runtime.ExceptionServices;
using Microsoft.Data.SqlClient;
using Polly;
namespace Gallerel.Libraries.Core.Helpers;

/// <summary>
/// Retry-on-deadlock policy used by the Log DAL to survive concurrent inserts from
/// many pods / replicas contending for the same log database. Backoffs are short
/// (1 + 3 + 6 + 15 = 25s total) to fit interactive browsing UX; persistent extreme
/// contention should be addressed by environment-specific capacity tuning.
/// </summary>
public sealed class DeadlockRetryPolicy
{
    private const int DeadlockVictimErrorNumber = 1205;

    /// <summary>
    /// Indexed by Polly's zero-based attempt number, so the first retry waits 1s and the fourth
    /// waits 15s. MaxRetryAttempts uses the same length, so the index stays within the array.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays = new[]
    {
        TimeSpan.FromSeconds(1),
        TimeSpan.FromSeconds(3),
        TimeSpan.FromSeconds(6),
        TimeSpan.FromSeconds(15)
    };

    private readonly ResiliencePipeline _pipeline;

    /// <summary>
    /// Built once on first use. Create runs the Polly validation warmup before the pipeline is
    /// built.
    /// </summary>
    public static DeadlockRetryPolicy Instance { get; } = Create();

    private DeadlockRetryPolicy()
    {
        // With four retries an operation runs at most five times. If the fifth attempt still
        // deadlocks, that SqlException propagates to the caller.
        _pipeline = new ResiliencePipelineBuilder()
            .AddRetry(new Polly.Retry.RetryStrategyOptions
            {
                ShouldHandle = new PredicateBuilder()
                    .Handle<SqlException>(IsRetryableDeadlockVictim),
                MaxRetryAttempts = RetryDelays.Length,
                DelayGenerator = args => new ValueTask<TimeSpan?>(RetryDelays[args.AttemptNumber])
            })
            .Build();
    }

    private static DeadlockRetryPolicy Create()
    {
        ResilienceValidationWarmup.EnsureInitialized();
        return new DeadlockRetryPolicy();
    }

    public void Execute(Action action)
    {
        _pipeline.Execute(() =>
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ThrowWrappedDeadlockVictim(ex);
                // Reached when the exception is itself the deadlock victim or holds none. The bare
                // rethrow keeps the original stack.
                throw;
            }
        });
    }

    public async Task ExecuteAsync(Func<Task> action)
    {
        await _pipeline.ExecuteAsync(async _ =>
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                ThrowWrappedDeadlockVictim(ex);
                throw;
            }
        });
    }

    public TResult Execute<TResult>(Func<TResult> func)
    {
        return _pipeline.Execute(() =>
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                ThrowWrappedDeadlockVictim(ex);
                throw;
            }
        });
    }

    /// <summary>
    /// Allows DAL call sites to keep their existing SQL exception handling shape:
    /// a retryable SQL 1205 wrapped in another exception is rethrown as the SqlException
    /// itself, so the retry pipeline can handle it.
    /// </summary>
    private static void ThrowWrappedDeadlockVictim(Exception exception)
    {
        var deadlockVictim = FindRetryableDeadlockVictim(exception);
        if (deadlockVictim != null && !ReferenceEquals(deadlockVictim, exception))
        {
            // ExceptionDispatchInfo keeps the SqlException's original stack trace while replacing
            // the wrapper as the thrown exception.
            ExceptionDispatchInfo.Capture(deadlockVictim).Throw();
        }
    }

    /// <summary>
    /// Searches depth-first: first a matching SqlException itself, then every inner exception of an
    /// AggregateException, otherwise the InnerException chain. The first match wins.
    /// </summary>
    private static SqlException FindRetryableDeadlockVictim(Exception exception)
    {
        if (exception is SqlException sqlException && IsRetryableDeadlockVictim(sqlException))
        {
            return sqlException;
        }

        if (exception is AggregateException aggregateException)
        {
            foreach (var innerException in aggregateException.InnerExceptions)
            {
                var deadlockVictim = FindRetryableDeadlockVictim(innerException);
                if (deadlockVictim != null)
                {
                    return deadlockVictim;
                }
            }

            return null;
        }

        return exception.InnerException == null
            ? null
            : FindRetryableDeadlockVictim(exception.InnerException);
    }

    /// <summary>
    /// A transaction already carries one victim rollback. Repeated attempts inside
    /// that same transaction will fail with XACT_ABORTED, so only outermost operations
    /// are retryable.
    /// </summary>
    private static bool IsRetryableDeadlockVictim(SqlException exception)
    {
        // The ambient-transaction check runs when the exception is evaluated. The same 1205 is
        // therefore retried at the outermost call but passed straight through inside a
        // TransactionScope.
        return exception.Number == DeadlockVictimErrorNumber
            && !TransactionScopeFactory.IsInAmbientTransaction;
    }
}
