/*
 * Sums the time spent awaiting outbound queries during one monitoring run. Each MeasureAsync call
 * reads a timestamp from the injected TimeProvider, awaits the query, then adds the elapsed span
 * to Elapsed and sets HasMeasurement. One instance accumulates across all queries of a run and has
 * no reset, so a new run needs a new instance.
 */
namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Sums the duration of every outbound query a monitoring run executes — the "E2E" half of the diagnostic
/// detail row (Elapsed = source query + pipeline evaluation + storage handoff, Query = summed round trips).
/// </summary>
/// <remarks>
/// A run may issue several queries, so the measurement is the Sum; a run that used no query reports
/// <c>HasMeasurement = false</c>. Timed with <see cref="TimeProvider"/> so tests can inject a deterministic clock.
/// </remarks>
public sealed class QueryDurationAccumulator
{
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryDurationAccumulator"/> class.
    /// </summary>
    /// <param name="timeProvider">The clock (injected so durations are deterministic under test).</param>
    public QueryDurationAccumulator(TimeProvider timeProvider)
    {
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    /// <summary>
    /// The summed query duration of the run so far; <see cref="TimeSpan.Zero"/> when no query ran.
    /// </summary>
    public TimeSpan Elapsed { get; private set; }

    /// <summary>
    /// Whether the run executed a query that completed and was measured; a query that threw does not set it.
    /// </summary>
    public bool HasMeasurement { get; private set; }

    /// <summary>
    /// The summed duration in milliseconds.
    /// </summary>
    public long ElapsedMilliseconds => (long)Elapsed.TotalMilliseconds;

    /// <summary>
    /// Measures one awaited outbound query and adds its duration to the run total, marking
    /// <see cref="HasMeasurement"/>.
    /// </summary>
    /// <typeparam name="T">The query result type.</typeparam>
    /// <param name="query">The awaited outbound query.</param>
    /// <returns>The query result.</returns>
    public async Task<T> MeasureAsync<T>(Func<Task<T>> query)
    {
        // A null delegate fails before any timestamp is taken, leaving the totals unchanged.
        ArgumentNullException.ThrowIfNull(query);

        var start = _timeProvider.GetTimestamp();
        // If the query throws, the exception propagates here, before Elapsed or HasMeasurement
        // change, so a failed query adds no time. For example, two successful queries of 120 ms
        // and 80 ms leave Elapsed at 200 ms, and ElapsedMilliseconds truncates any fraction.
        var result = await query().ConfigureAwait(false);
        Elapsed += _timeProvider.GetElapsedTime(start);
        HasMeasurement = true;

        return result;
    }
}
