using System;
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Threading.Channels;

namespace Gallerel.Agent.PickupService.Infrastructure.Metrics;

/// <summary>
/// Static holder for the channel gauges; all state is process-wide, so every channel that reports
/// here shares one size and one pair of rate windows.
/// </summary>
public static class ChannelMetrics
{
    public const string MeterName = "ChannelProcessor";
    public const string Prefix = "gallerel.pickupservice";

    private static readonly Meter Meter = new(MeterName);

    // Current items in channel - only remaining as a gauge
    private static readonly ObservableGauge<long> ChannelSize = Meter.CreateObservableGauge(
        name: $"{Prefix}.channel.items",
        observeValue: () => _currentChannelSize,
        description: "Current number of items in the processing channel");

    // Rate-based metrics for better Grafana visualization
    private static readonly ObservableGauge<double> ReadsPerSecond = Meter.CreateObservableGauge(
        name: $"{Prefix}.channel.reads_per_second",
        observeValue: () => CalculateCurrentReadsPerSecond(),
        description: "Channel reads per second (5-minute average)");

    private static readonly ObservableGauge<double> WritesPerSecond = Meter.CreateObservableGauge(
        name: $"{Prefix}.channel.writes_per_second",
        observeValue: () => CalculateCurrentWritesPerSecond(),
        description: "Channel writes per second (5-minute average)");

    /// <summary>
    /// Read and written from several threads; Interlocked keeps increment and decrement from losing
    /// updates.
    /// </summary>
    private static long _currentChannelSize = 0; // Track via method calls, not polling

    // Rate calculation infrastructure
    private static readonly ConcurrentQueue<DateTimeOffset> _readTimestamps = new();
    private static readonly ConcurrentQueue<DateTimeOffset> _writeTimestamps = new();
    /// <summary>
    /// Timestamps older than this are dropped, so each rate covers at most the last five minutes.
    /// </summary>
    private static readonly TimeSpan _metricWindow = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Increments the current channel size by one and records the write timestamp.
    /// </summary>
    public static void IncrementChannelSize()
    {
        System.Threading.Interlocked.Increment(ref _currentChannelSize);
        RecordWrite();
    }

    /// <summary>
    /// Decrements the current channel size by one and records the read timestamp.
    /// </summary>
    public static void DecrementChannelSize()
    {
        System.Threading.Interlocked.Decrement(ref _currentChannelSize);
        RecordRead();
    }

    /// <summary>
    /// Updates the channel size directly from the ChannelReader's Count property.
    /// </summary>
    public static void UpdateChannelSize<T>(ChannelReader<T> channelReader)
    {
        // Overwrites the counter with the reader's own count, which resets any drift left by the
        // increment and decrement calls.
        _currentChannelSize = channelReader.Count;
    }

    private static double CalculateCurrentReadsPerSecond()
    {
        return CalculateOperationsPerSecond(_readTimestamps);
    }

    private static double CalculateCurrentWritesPerSecond()
    {
        return CalculateOperationsPerSecond(_writeTimestamps);
    }

    private static void RecordRead()
    {
        var now = DateTimeOffset.UtcNow;
        _readTimestamps.Enqueue(now);
        CleanupOldTimestamps(_readTimestamps, now);
    }

    private static void RecordWrite()
    {
        var now = DateTimeOffset.UtcNow;
        _writeTimestamps.Enqueue(now);
        CleanupOldTimestamps(_writeTimestamps, now);
    }

    /// <summary>
    /// Rate over the window. 300 entries with the oldest 60 s back gives 300 / 60 = 5 per second.
    /// Once the oldest entry is a full window old, the divisor stays at 300 s.
    /// </summary>
    private static double CalculateOperationsPerSecond(ConcurrentQueue<DateTimeOffset> timestamps)
    {
        var now = DateTimeOffset.UtcNow;

        // Clean up old entries
        CleanupOldTimestamps(timestamps, now);

        // With nothing recorded in the window the gauge reports zero, not NaN.
        if (timestamps.IsEmpty)
        {
            return 0.0;
        }

        // Count operations within the window
        int operationCount = timestamps.Count;

        // For time span, use the actual time range of the data within our window
        var timeSpan = _metricWindow;
        if (timestamps.TryPeek(out var oldest) && now - oldest < timeSpan)
        {
            timeSpan = now - oldest;
            // If the oldest entry carries the current instant, the span is zero; returning early
            // avoids dividing by zero.
            if (timeSpan.TotalSeconds <= 0)
            {
                return 0.0;
            }
        }

        return operationCount / timeSpan.TotalSeconds;
    }

    /// <summary>
    /// The queue is kept in time order, so removal stops at the first entry still inside the
    /// window.
    /// </summary>
    private static void CleanupOldTimestamps(ConcurrentQueue<DateTimeOffset> timestamps, DateTimeOffset now)
    {
        lock (timestamps)
        {
            while (timestamps.TryPeek(out var oldest) && now - oldest > _metricWindow)
            {
                timestamps.TryDequeue(out _);
            }
        }
    }
}
