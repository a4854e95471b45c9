/*
 * Measures one operation: construction reads a high-resolution Stopwatch timestamp, and Dispose
 * records the elapsed milliseconds into the given histogram, so disposing twice records twice.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

public class TrackedProcess : IDisposable
{
    private readonly Histogram<double> _histogram;
    private readonly long _startTimestamp;

    public TrackedProcess(Histogram<double> histogram)
    {
        _histogram = histogram;
        _startTimestamp = Stopwatch.GetTimestamp();
    }

    public void Dispose()
    {
        var elapsed = Stopwatch.GetElapsedTime(_startTimestamp);
        _histogram.Record(elapsed.TotalMilliseconds);
    }
}
