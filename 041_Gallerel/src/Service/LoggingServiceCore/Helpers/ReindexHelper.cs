/*
 * Flags Log events for reindexing across Log databases and describes the result for the Audit Log.
 * FlagInLogDatabasesAsync runs each database's steps through the supplied setToReindex delegate,
 * several databases in parallel. It adds one ReindexOutcome per step, or per skipped, failed or
 * unfinished database, to a shared ConcurrentBag. Merge can fold those outcomes into one, which
 * DescribeOutcome turns into a message, status and severity. ProcessedBefore and
 * DescribeAlreadyRunning supply the time cut-off and the text sent back while a Message Type
 * reindex is running.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Service.LoggingServiceCore.BackgroundServices;
using Gallerel.Service.LoggingServiceCore.Services;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// One Reindex step's outcome: the number of Log events flagged for reindexing and the Log databases that were skipped
/// because they are read-only, that could not be reached, or that the run did not get to because it stopped.
/// </summary>
public sealed record ReindexOutcome(
    int NumberOfEvents,
    IReadOnlyList<string> SkippedReadOnlyLogDatabases,
    IReadOnlyList<string> FailedLogDatabases)
{
    /// <summary>
    /// The Log databases the run did not get to because it stopped.
    /// </summary>
    public IReadOnlyList<string> NotFinishedLogDatabases { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Adds up several Reindex steps' outcomes into one.
    /// </summary>
    public static ReindexOutcome Merge(IEnumerable<ReindexOutcome> outcomes)
    {
        // The outcomes are enumerated once here, so the four aggregations below all see the same
        // items.
        var collected = outcomes.ToList();

        // Counts are summed, and database names are de-duplicated and sorted. For example, failed
        // lists ["B","A"] and ["A"] merge to ["A","B"]. A database can end up in both the failed
        // and the not-finished list when one step failed before the run stopped.
        return new ReindexOutcome(
            collected.Sum(outcome => outcome.NumberOfEvents),
            collected.SelectMany(outcome => outcome.SkippedReadOnlyLogDatabases).Distinct().Order().ToList(),
            collected.SelectMany(outcome => outcome.FailedLogDatabases).Distinct().Order().ToList())
        {
            NotFinishedLogDatabases = collected.SelectMany(outcome => outcome.NotFinishedLogDatabases)
                                               .Distinct()
                                               .Order()
                                               .ToList()
        };
    }
}

/// <summary>
/// Helpers for the Reindex administrative endpoints: describing a Reindex outcome for the Audit Log and flagging Log
/// events for reindexing in the Log databases, a few Log databases at a time.
/// </summary>
public static class ReindexHelper
{
    /// <summary>
    /// The most Log databases flagged for Reindex at once.
    /// </summary>
    public const int MaxLogDatabasesAtOnce = 4;

    /// <summary>
    /// The margin added to the start of a Reindex: <see cref="EventProcessingDatabaseBase.SearchFieldsMaxAge"/> plus
    /// one minute.
    /// </summary>
    public static readonly TimeSpan ProcessedAfterStartMargin = EventProcessingDatabaseBase.SearchFieldsMaxAge + TimeSpan.FromMinutes(1);

    /// <summary>
    /// The Audit Log message of one Reindex step's outcome and the status and severity to log it at: a failed Log
    /// database is an error, a run that did not get to all of them is a warning, a read-only Log database left
    /// unchanged is a warning. A run counts as completed only when it had no Log databases left to get to.
    /// </summary>
    public static (string Message, LogAuditStatus Status, LogAuditLevel Severity) DescribeOutcome(
        ReindexOutcome outcome,
        string subject,
        TimeSpan duration)
    {
        // Any unfinished database switches the message from the "finished" wording to the
        // "stopped" wording.
        var notFinished = outcome.NotFinishedLogDatabases.Count > 0;
        var message = new System.Text.StringBuilder(notFinished
            ? $"Reindex of {subject} stopped after {duration:hh\\:mm\\:ss} because the Logging Service stopped: {outcome.NumberOfEvents} event(s) set to be reindexed. Not finished in: {string.Join(", ", outcome.NotFinishedLogDatabases)}. Run the reindex again to set the rest."
            : $"Reindex of {subject} finished in {duration:hh\\:mm\\:ss}: {outcome.NumberOfEvents} event(s) set to be reindexed.");

        if (outcome.SkippedReadOnlyLogDatabases.Count > 0)
        {
            message.Append($" Read-only Log databases skipped: {string.Join(", ", outcome.SkippedReadOnlyLogDatabases)}.");
        }

        // Failures take precedence: the result is Failed at Error even when the run also did not
        // finish.
        if (outcome.FailedLogDatabases.Count > 0)
        {
            message.Append($" Failed in: {string.Join(", ", outcome.FailedLogDatabases)}, see the Logging Service log.");

            return (message.ToString(), LogAuditStatus.Failed, LogAuditLevel.Error);
        }

        // A run that stopped without failures is still Failed, but only at Warning.
        if (notFinished)
        {
            return (message.ToString(), LogAuditStatus.Failed, LogAuditLevel.Warning);
        }

        // Completed is returned only here; read-only databases that were skipped raise the
        // severity from Information to Warning.
        return (message.ToString(), LogAuditStatus.Completed, outcome.SkippedReadOnlyLogDatabases.Count > 0 ? LogAuditLevel.Warning : LogAuditLevel.Information);
    }

    /// <summary>
    /// The Audit Log message of a Reindex run that failed outside the per Log database work.
    /// </summary>
    public static (string Message, LogAuditStatus Status, LogAuditLevel Severity) DescribeFailure(string subject, TimeSpan duration, Exception exception)
    {
        return (
            $"Reindex of {subject} failed after {duration:hh\\:mm\\:ss}: {exception.Message} See the Logging Service log.",
            LogAuditStatus.Failed,
            LogAuditLevel.Error);
    }

    /// <summary>
    /// The start of a Reindex request plus <see cref="ProcessedAfterStartMargin"/>.
    /// </summary>
    public static DateTimeOffset ProcessedBefore(DateTimeOffset requestStarted)
    {
        return requestStarted + ProcessedAfterStartMargin;
    }

    /// <summary>
    /// The words of the HTTP 429 a second Message Type Reindex request gets while one is already running.
    /// </summary>
    public static string DescribeAlreadyRunning(MessageTypeReindexRunInfo running)
    {
        // Started is converted to UTC and formatted with the invariant culture, so the text is the
        // same whatever the server's offset and culture.
        return $"A reindex of {running.NumberOfMessageTypes} Message Type(s) is already running, started {running.Started.UtcDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} UTC. Its Log Audit shows when it has finished. Start this reindex again after that.";
    }

    /// <summary>
    /// Flags Log events for reindexing in the given Log databases, a Log database's steps handled one after the other,
    /// up to <see cref="MaxLogDatabasesAtOnce"/> Log databases at once.
    /// </summary>
    /// <remarks>
    /// The cancellation token stops the flagging between steps; a Log database that was not finished by then is
    /// reported as not finished.
    /// </remarks>
    public static async Task FlagInLogDatabasesAsync<TStep>(
        IEnumerable<(LogDatabase LogDatabase, IReadOnlyList<TStep> Steps)> work,
        Func<LogDatabase, bool> isAvailable,
        Func<LogDatabase, TStep, CancellationToken, Task<int>> setToReindex,
        ConcurrentBag<ReindexOutcome> outcomes,
        ILogger logger,
        CancellationToken cancellationToken = default)
    {
        // Steps run one after another within a database. The token is not handed to ForEachAsync,
        // and its own token is ignored, so every database is still visited after a stop and
        // reported as not finished rather than left out.
        await Parallel.ForEachAsync(
            work,
            new ParallelOptions { MaxDegreeOfParallelism = MaxLogDatabasesAtOnce },
            async (item, _) =>
            {
                var logDatabase = item.LogDatabase;

                // The read-only check comes before the cancellation check, so a read-only database
                // is reported as skipped even after a stop.
                if (logDatabase.IsReadOnly)
                {
                    outcomes.Add(new ReindexOutcome(0, new[] { logDatabase.Database }, Array.Empty<string>()));
                    return;
                }

                // A database with no steps is not marked unfinished; it still gets the
                // availability check, which can report it as failed, and otherwise adds no
                // outcome.
                if (item.Steps.Count > 0 && cancellationToken.IsCancellationRequested)
                {
                    outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), Array.Empty<string>()) { NotFinishedLogDatabases = new[] { logDatabase.Database } });
                    return;
                }

                // An unavailable database counts as failed; IsAvailable writes the log entry.
                if (!IsAvailable(logDatabase, isAvailable, logger))
                {
                    outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), new[] { logDatabase.Database }));
                    return;
                }

                foreach (var step in item.Steps)
                {
                    // Cancellation is checked before every step; steps already done keep their
                    // counts in the bag.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), Array.Empty<string>()) { NotFinishedLogDatabases = new[] { logDatabase.Database } });
                        return;
                    }

                    try
                    {
                        var numberOfEvents = 0;
                        // Each attempt the policy runs overwrites numberOfEvents, so only the
                        // count of the attempt that returns is recorded.
                        await DeadlockRetryPolicy.Instance.ExecuteAsync(async () =>
                        {
                            numberOfEvents = await setToReindex(logDatabase, step, cancellationToken);
                        });
                        // One outcome per successful step; Merge adds the counts up.
                        outcomes.Add(new ReindexOutcome(numberOfEvents, Array.Empty<string>(), Array.Empty<string>()));
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        // This catch applies only when this run's token was cancelled; any other
                        // OperationCanceledException falls to the general catch and counts as a
                        // failure.
                        logger.LogWarning("Setting events to be reindexed in {logDatabase} was stopped at step {step}, the Logging Service stops", logDatabase.DatabaseOnServerToString(), step);
                        outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), Array.Empty<string>()) { NotFinishedLogDatabases = new[] { logDatabase.Database } });
                        return;
                    }
                    catch (Exception exception)
                    {
                        logger.LogError(exception, "Failed to set events to be reindexed in {logDatabase}, step {step}", logDatabase.DatabaseOnServerToString(), step);
                        // A failed step does not stop the database's later steps, so the same name
                        // can be added several times; Merge removes the duplicates.
                        outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), new[] { logDatabase.Database }));
                    }
                }
            });
    }

    /// <summary>
    /// Is the Log database available to set events to be reindexed in, a failed check counts as unavailable?
    /// </summary>
    private static bool IsAvailable(LogDatabase logDatabase, Func<LogDatabase, bool> isAvailable, ILogger logger)
    {
        try
        {
            // Exceptions from the check delegate are caught here, so one failing check cannot
            // abort the whole parallel loop.
            if (isAvailable(logDatabase))
            {
                return true;
            }

            logger.LogError("Events were not set to be reindexed in {logDatabase}, it is not available", logDatabase.DatabaseOnServerToString());
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Events were not set to be reindexed in {logDatabase}, checking whether it is available failed", logDatabase.DatabaseOnServerToString());
        }

        return false;
    }
}
