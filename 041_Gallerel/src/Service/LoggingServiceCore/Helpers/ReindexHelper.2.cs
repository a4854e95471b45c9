using System.Collections.Concurrent;
using System.Text;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;

using Polly;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// The outcome of marking a reindex across one or more Log databases: how many events were marked,
/// the Log databases that were skipped as read-only, and those that were unavailable or failed to be marked.
/// </summary>
public sealed record ReindexOutcome(
    int NumberOfEvents,
    IReadOnlyList<string> SkippedReadOnlyLogDatabases,
    IReadOnlyList<string> FailedLogDatabases)
{
    /// <summary>
    /// Combines several outcomes into one.
    /// </summary>
    public static ReindexOutcome Merge(IEnumerable<ReindexOutcome> outcomes)
    {
        // Materialized once because the sequence is enumerated three times.
        var all = outcomes.ToList();

        // Duplicate database names from several steps or outcomes are listed once, sorted for a
        // stable message.
        return new ReindexOutcome(
            all.Sum(outcome => outcome.NumberOfEvents),
            all.SelectMany(outcome => outcome.SkippedReadOnlyLogDatabases).Distinct().Order().ToList(),
            all.SelectMany(outcome => outcome.FailedLogDatabases).Distinct().Order().ToList());
    }
}

/// <summary>
/// Marks events for reindexing across Log databases and turns the result into Audit Log text and
/// status.
/// </summary>
public static class ReindexHelper
{
    /// <summary>
    /// At most this many Log databases are processed at once, so that SQL Server is not flooded
    /// with requests when there are many Log databases.
    /// </summary>
    public const int MaxLogDatabasesAtOnce = 4;

    /// <summary>
    /// Describes the outcome of a reindex for the Audit Log: how many events were marked, and which
    /// Log databases were skipped or failed.
    /// </summary>
    public static (string Message, LogAuditStatus Status, LogAuditLevel Level) DescribeOutcome(
        ReindexOutcome outcome, string subject, TimeSpan duration)
    {
        // The hh format drops days, so a run of 25 hours shows as 01:00:00.
        var message = new StringBuilder($"Reindex of {subject} finished in {duration:hh\\:mm\\:ss}: {outcome.NumberOfEvents} event(s) set to be reindexed.");

        if (outcome.SkippedReadOnlyLogDatabases.Count > 0)
        {
            message.Append($" Read-only Log databases skipped: {string.Join(", ", outcome.SkippedReadOnlyLogDatabases)}.");
        }

        if (outcome.FailedLogDatabases.Count > 0)
        {
            // Any failed database makes the whole reindex Failed, even when events were marked
            // elsewhere.
            message.Append($" Failed in: {string.Join(", ", outcome.FailedLogDatabases)}, see the Logging Service log.");
            return (message.ToString(), LogAuditStatus.Failed, LogAuditLevel.Error);
        }

        // Read-only skips alone still count as completed, only raised to Warning level.
        return (message.ToString(), LogAuditStatus.Completed, outcome.SkippedReadOnlyLogDatabases.Count > 0 ? LogAuditLevel.Warning : LogAuditLevel.Information);
    }

    /// <summary>
    /// Describes a reindex that stopped with an exception for the Audit Log.
    /// </summary>
    public static (string Message, LogAuditStatus Status, LogAuditLevel Level) DescribeFailure(
        string subject, TimeSpan duration, Exception exception)
    {
        return (
            $"Reindex of {subject} failed after {duration:hh\\:mm\\:ss}: {exception.Message} See the Logging Service log.",
            LogAuditStatus.Failed,
            LogAuditLevel.Error);
    }

    /// <summary>
    /// Runs a reindex of Log databases in parallel, at most <see cref="MaxLogDatabasesAtOnce"/>
    /// Log databases at once, as setting many Log databases at once floods SQL Server with requests.
    /// Each Log database is checked with <paramref name="isAvailable"/> before
    /// <paramref name="setToReindex"/> runs its steps one after the other.
    /// Each Log database's outcome is added to <paramref name="outcomes"/>.
    /// </summary>
    public static void FlagInLogDatabases<TStep>(
        IEnumerable<(LogDatabase LogDatabase, IReadOnlyList<TStep> Steps)> work,
        Func<LogDatabase, bool> isAvailable,
        Func<LogDatabase, TStep, int> setToReindex,
        ConcurrentBag<ReindexOutcome> outcomes,
        ILogger logger)
    {
        // Outcomes go to a ConcurrentBag because several databases add to it at the same time.
        Parallel.ForEach(
            work,
            new ParallelOptions { MaxDegreeOfParallelism = MaxLogDatabasesAtOnce },
            item =>
            {
                var (logDatabase, steps) = item;

                // A read-only Log database is never written to, so it is reported as skipped.
                if (logDatabase.IsReadOnly)
                {
                    outcomes.Add(new ReindexOutcome(0, new[] { logDatabase.Database }, Array.Empty<string>()));
                    return;
                }

                // An unavailable Log database is reported as failed.
                if (!IsAvailable(logDatabase, isAvailable, logger))
                {
                    outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), new[] { logDatabase.Database }));
                    return;
                }

                // Steps of one database run in order; a failing step is recorded and the next step
                // still runs, so a database can appear in failed more than once before Merge
                // deduplicates it.
                foreach (var step in steps)
                {
                    try
                    {
                        // Retried when SQL Server picks the command as a deadlock victim.
                        var numberOfEventsToBeReIndexed = DeadlockRetryPolicy.Instance.Execute(() => setToReindex(logDatabase, step));

                        outcomes.Add(new ReindexOutcome(numberOfEventsToBeReIndexed, Array.Empty<string>(), Array.Empty<string>()));
                    }
                    catch (Exception ex)
                    {
                        // Any exception is caught so one database's failure does not stop the
                        // others in Parallel.ForEach.
                        logger.LogError(ex, "Failed to set events to be reindexed in {logDatabase}, step {step}", logDatabase.DatabaseOnServerToString(), step);
                        outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), new[] { logDatabase.Database }));
                    }
                }
            });
    }

    /// <summary>
    /// Whether a Log database is available in SQL Server right now; failures are logged.
    /// </summary>
    private static bool IsAvailable(LogDatabase logDatabase, Func<LogDatabase, bool> isAvailable, ILogger logger)
    {
        // A throwing availability check is logged and treated as unavailable, not propagated.
        try
        {
            if (isAvailable(logDatabase))
            {
                return true;
            }

            logger.LogError("Events were not set to be reindexed in {logDatabase}, it is not available", logDatabase.DatabaseOnServerToString());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Events were not set to be reindexed in {logDatabase}, checking whether it is available failed", logDatabase.DatabaseOnServerToString());
        }

        return false;
    }
}
