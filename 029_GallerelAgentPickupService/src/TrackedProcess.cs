using System.Diagnostics;
using System.Diagnostics.Metrics;

/// <summary>
/// Records the elapsed time in milliseconds of a tracked process to a histogram when disposed.
/// </summary>
public class TrackedProcess : IDisposable
{
    /// <summary>
    /// Histogram that receives the elapsed time.
    /// </summary>
    private readonly Histogram<double> _histogram;

    /// <summary>
    /// Timestamp taken when tracking started.
    /// </summary>
    private readonly long _startTimestamp;

    /// <summary>
    /// TrackedProcess Constructor, starts tracking.
    /// </summary>
    /// <param name="histogram">Histogram that receives the elapsed time.</param>
    public TrackedProcess(Histogram<double> histogram)
    {
        _histogram = histogram;
        // Uses a raw timestamp rather than a Stopwatch instance, so nothing is allocated per
        // tracked process.
        _startTimestamp = Stopwatch.GetTimestamp();
    }

    /// <summary>
    /// Stops tracking and records the elapsed time.
    /// </summary>
    public void Dispose()
    {
        // Each Dispose records one more sample. Disposing twice records the duration twice.
        var elapsed = Stopwatch.GetElapsedTime(_startTimestamp);
        _histogram.Record(elapsed.TotalMilliseconds);
    }
}
