using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace Gallerel.Agent.IBM.Telemetry;

/// <summary>
/// Custom metrics for monitoring the Gallerel.Agent.IBM Logging pipeline performance and health.
/// </summary>
/// <remarks>
/// Metric naming convention:
/// - ibmmq.logging.messages.*  - Message flow counters and rate gauges
/// - ibmmq.logging.*.latency   - Latency histograms
/// 
/// High cardinality mitigation:
/// - Log source names are limited to configured sources (not user-generated)
/// </remarks>
public sealed class LoggingPipelineMetrics : IDisposable
{
    public const string MeterName = "Gallerel.Agent.IBM.Logging";
    private readonly Meter _meter;

    // Message flow counters
    private readonly Counter<long> _messagesRead;
    private readonly Counter<long> _messagesLogged;
    private readonly Counter<long> _messagesFailed;
    private readonly Counter<long> _messagesMovedToBadQueue;

    // Latency histograms (measure where delays occur)
    private readonly Histogram<double> _readLatencyMs;
    private readonly Histogram<double> _processLatencyMs;
    private readonly Histogram<double> _logApiLatencyMs;

    // Observable gauges for per-second rates (calculated from counters)
    private readonly ObservableGauge<double> _messagesReadPerSecond;
    private readonly ObservableGauge<double> _messagesLoggedPerSecond;

    // Internal tracking for rate calculation (avoids re-reading counters)
    private long _lastReadCount = 0;
    /// <summary>
    /// Baselines of the last rate pass; changed only under _rateLock.
    /// </summary>
    private long _lastLoggedCount = 0;
    private double _readRate = 0d;
    private double _loggedRate = 0d;
    /// <summary>
    /// Running totals kept beside the meter counters because instrument values can't be read back;
    /// updated with Interlocked so recording threads need no lock.
    /// </summary>
    private long _totalMessagesRead = 0;
    private long _totalMessagesLogged = 0;
    private long _totalMessagesFailed = 0;
    private long _totalMessagesMovedToBadQueue = 0;
    /// <summary>
    /// Starts at construction, so no rate is computed until one second has passed and both rates
    /// read 0 before that.
    /// </summary>
    private DateTime _lastRateCalculation = DateTime.UtcNow;
    private readonly Lock _rateLock = new();

    public LoggingPipelineMetrics(IMeterFactory? meterFactory = null)
    {
        // A factory-created meter is owned by the factory; the fallback meter is owned by this
        // instance and released in Dispose.
        _meter = meterFactory?.Create(MeterName) ?? new Meter(MeterName, "1.0.0");

        // Counters for message flow
        _messagesRead = _meter.CreateCounter<long>(
            "ibmmq.logging.messages.read",
            unit: "messages",
            description: "Total number of messages read from IBM MQ queues");

        _messagesLogged = _meter.CreateCounter<long>(
            "ibmmq.logging.messages.logged",
            unit: "messages",
            description: "Total number of messages successfully logged to LogAPI");

        _messagesFailed = _meter.CreateCounter<long>(
            "ibmmq.logging.messages.failed",
            unit: "messages",
            description: "Total number of messages that failed to process");

        _messagesMovedToBadQueue = _meter.CreateCounter<long>(
            "ibmmq.logging.messages.bad_queue",
            unit: "messages",
            description: "Total number of messages moved to bad message queue");

        // Histograms for latency tracking
        _readLatencyMs = _meter.CreateHistogram<double>(
            "ibmmq.logging.read.latency",
            unit: "ms",
            description: "Time to read a batch of messages from IBM MQ");

        _processLatencyMs = _meter.CreateHistogram<double>(
            "ibmmq.logging.process.latency",
            unit: "ms",
            description: "Time to process a batch (parse, transform, send to LogAPI)");

        _logApiLatencyMs = _meter.CreateHistogram<double>(
            "ibmmq.logging.logapi.latency",
            unit: "ms",
            description: "Time for LogAPI to respond to a batch send");

        // Observable gauges for per-second rates (calculated from counters)
        _messagesReadPerSecond = _meter.CreateObservableGauge<double>(
            "ibmmq.logging.messages.read.rate",
            () => GetReadRate(),
            unit: "messages/s",
            description: "Messages read per second (calculated over last interval)");

        _messagesLoggedPerSecond = _meter.CreateObservableGauge<double>(
            "ibmmq.logging.messages.logged.rate",
            () => GetLoggedRate(),
            unit: "messages/s",
            description: "Messages logged per second (calculated over last interval)");
    }

    /// <summary>
    /// Record that messages were successfully read from IBM MQ queues.
    /// Also increments internal counter for rate calculation.
    /// </summary>
    public void RecordMessagesRead(int count, string logSourceName)
    {
        // Each distinct log source name becomes its own time series, so names should come from
        // configuration only.
        _messagesRead.Add(count, new KeyValuePair<string, object?>("log_source", logSourceName));
        Interlocked.Add(ref _totalMessagesRead, count);
    }

    /// <summary>
    /// Record that messages were successfully logged to LogAPI.
    /// Also increments internal counter for rate calculation.
    /// </summary>
    public void RecordMessagesLogged(int count, string logSourceName)
    {
        _messagesLogged.Add(count, new KeyValuePair<string, object?>("log_source", logSourceName));
        Interlocked.Add(ref _totalMessagesLogged, count);
    }

    /// <summary>
    /// Record that messages failed to process.
    /// Also increments internal total counter.
    /// </summary>
    public void RecordMessagesFailed(int count, string logSourceName, string reason)
    {
        // Every distinct reason string adds a series per source, so reasons should be a small
        // fixed set.
        _messagesFailed.Add(count,
            new KeyValuePair<string, object?>("log_source", logSourceName),
            new KeyValuePair<string, object?>("reason", reason));
        Interlocked.Add(ref _totalMessagesFailed, count);
    }

    /// <summary>
    /// Record that messages were moved to the bad message queue.
    /// Also increments internal total counter.
    /// </summary>
    public void RecordMessagesMovedToBadQueue(int count, string logSourceName)
    {
        _messagesMovedToBadQueue.Add(count, new KeyValuePair<string, object?>("log_source", logSourceName));
        Interlocked.Add(ref _totalMessagesMovedToBadQueue, count);
    }

    /// <summary>
    /// Record read latency for a batch of messages.
    /// </summary>
    public void RecordReadLatency(double milliseconds, string logSourceName, int messageCount)
    {
        // Message count is a tag, so each distinct batch size makes a separate histogram series.
        _readLatencyMs.Record(milliseconds,
            new KeyValuePair<string, object?>("log_source", logSourceName),
            new KeyValuePair<string, object?>("message_count", messageCount));
    }

    /// <summary>
    /// Record processing latency (transformation + LogAPI call).
    /// </summary>
    public void RecordProcessLatency(double milliseconds, string logSourceName, int messageCount)
    {
        _processLatencyMs.Record(milliseconds,
            new KeyValuePair<string, object?>("log_source", logSourceName),
            new KeyValuePair<string, object?>("message_count", messageCount));
    }

    /// <summary>
    /// Record LogAPI response latency.
    /// </summary>
    public void RecordLogApiLatency(double milliseconds, string logSourceName, int messageCount)
    {
        _logApiLatencyMs.Record(milliseconds,
            new KeyValuePair<string, object?>("log_source", logSourceName),
            new KeyValuePair<string, object?>("message_count", messageCount));
    }

    /// <summary>
    /// Create a stopwatch for timing operations.
    /// </summary>
    public static Stopwatch StartTiming() => Stopwatch.StartNew();

    /// <summary>
    /// Get current pipeline statistics.
    /// </summary>
    public LoggingPipelineStats GetCurrentStats()
    {
        // Update rates before returning stats
        UpdateRates();

        return new LoggingPipelineStats
        {
            TotalMessagesRead = Interlocked.Read(ref _totalMessagesRead),
            TotalMessagesLogged = Interlocked.Read(ref _totalMessagesLogged),
            TotalMessagesFailed = Interlocked.Read(ref _totalMessagesFailed),
            TotalMessagesMovedToBadQueue = Interlocked.Read(ref _totalMessagesMovedToBadQueue),
            MessagesReadPerSecond = _readRate,
            MessagesLoggedPerSecond = _loggedRate,
            Timestamp = DateTime.UtcNow
        };
    }

    private double GetReadRate()
    {
        // The read and logged gauges each call this, but the one-second guard means the second
        // call in the same collection returns the rates computed by the first rather than a
        // near-zero interval.
        UpdateRates();
        return _readRate;
    }

    private double GetLoggedRate()
    {
        UpdateRates();
        return _loggedRate;
    }

    private void UpdateRates()
    {
        // Both the gauge callbacks and GetCurrentStats come through here, so the lock keeps the
        // counts, rates and timestamp updated together; without it two callers could each use the
        // same baseline and overwrite one another.
        using (_rateLock.EnterScope())
        {
            var now = DateTime.UtcNow;
            // The first call made a second or more after construction measures from construction
            // time, so the first rate covers the whole span since then.
            var elapsed = (now - _lastRateCalculation).TotalSeconds;

            // Only recalculate rates every second (avoid noise from rapid calls)
            if (elapsed < 1.0)
                return;

            var currentRead = Interlocked.Read(ref _totalMessagesRead);
            var currentLogged = Interlocked.Read(ref _totalMessagesLogged);

            // Rate is the counter growth divided by real elapsed seconds, e.g. 1,500 reads over
            // 2.5 s gives 600 messages/s. Counts recorded between the two reads of a pass land in
            // the next interval.
            _readRate = (currentRead - _lastReadCount) / elapsed;
            _loggedRate = (currentLogged - _lastLoggedCount) / elapsed;

            _lastReadCount = currentRead;
            _lastLoggedCount = currentLogged;
            _lastRateCalculation = now;
        }
    }

    /// <summary>
    /// After disposal the instruments stop reporting, but the Record methods still add to the
    /// internal totals.
    /// </summary>
    public void Dispose()
    {
        _meter.Dispose();
    }
}

/// <summary>
/// Snapshot of current logging pipeline statistics.
/// </summary>
public record LoggingPipelineStats
{
    public long TotalMessagesRead { get; init; }
    public long TotalMessagesLogged { get; init; }
    public long TotalMessagesFailed { get; init; }
    public long TotalMessagesMovedToBadQueue { get; init; }
    public double MessagesReadPerSecond { get; init; }
    public double MessagesLoggedPerSecond { get; init; }
    public DateTime Timestamp { get; init; }
}
