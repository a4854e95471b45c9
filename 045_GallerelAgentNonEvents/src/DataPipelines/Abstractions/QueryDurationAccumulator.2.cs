namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Sums the time spent running a processor's queries.
///
/// Measuring each query and adding the results with the processor's <see cref="TimeProvider"/>
/// records the total query time without also timing the work between queries and without owning a
/// timer.
///
/// <para>
/// Not thread-safe: one instance is meant to be used by a single processor.
/// </para>
/// </summary>
public sealed class QueryDurationAccumulator(TimeProvider timeProvider)
{
    private readonly TimeProvider _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));

    /// <summary>Total query time measured so far.</summary>
    public TimeSpan Elapsed { get; private set; }

    /// <summary>True when at least one query was measured.</summary>
    public bool HasMeasurement { get; private set; }

    /// <summary>The measurement in whole milliseconds, for fields carried as a millisecond value.</summary>
    public long ElapsedMilliseconds => (long)this.Elapsed.TotalMilliseconds;

    /// <summary>
    /// Runs <paramref name="query"/> and adds the time it took to <see cref="Elapsed"/>, returning the
    /// result unchanged. An exception propagates, and a faulted query is not timed.
    /// </summary>
    public async Task<T> MeasureAsync<T>(Func<Task<T>> query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // TimeProvider timestamps keep the measurement testable with a fake clock and independent
        // of wall-clock changes.
        var start = _timeProvider.GetTimestamp();
        var result = await query().ConfigureAwait(false);
        // Elapsed is only added after a successful await, so a faulted query adds no time and
        // leaves HasMeasurement unchanged.
        this.Elapsed += _timeProvider.GetElapsedTime(start);
        this.HasMeasurement = true;
        return result;
    }
}
