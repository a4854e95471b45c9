/*
 * Publishes the file source's telemetry on one static Meter: counters bumped one at a time by the
 * Increment methods, duration histograms fed through TrackedProcess objects returned by the Start
 * timer methods, and an observable gauge reporting a shared backlog count. The file source raises
 * the backlog when it queues a file into its internal channel and lowers it when a worker takes
 * that file out.
 */
using System.Diagnostics.Metrics;

namespace Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

public static class FileProcessingMetrics
{
    public const string MeterName = "FileProcessor";
    public const string Prefix = "gallerel.pickupservice";

    private static readonly Meter Meter = new(MeterName);

    private static readonly Counter<long> FilesRead =
        Meter.CreateCounter<long>($"{Prefix}.files.read", description: "Number of files read and enqueued");

    private static readonly Counter<long> ProcessingErrors =
        Meter.CreateCounter<long>($"{Prefix}.files.errors", description: "Number of file processing errors");

    private static readonly Counter<long> FilesAcknowledged =
        Meter.CreateCounter<long>($"{Prefix}.files.acknowledged", description: "Number of files acknowledged downstream");

    private static readonly Histogram<double> EnumerateTimeMs =
        Meter.CreateHistogram<double>($"{Prefix}.files.enumerate_time_ms", unit: "ms", description: "Time taken to enumerate a file path");

    private static readonly Histogram<double> CopyFileTimeMs =
        Meter.CreateHistogram<double>($"{Prefix}.files.copy_file_time_ms", unit: "ms", description: "Time taken to move/copy one file to in-process folder");

    private static readonly Histogram<double> BatchProcessingTime =
        Meter.CreateHistogram<double>($"{Prefix}.files.batch_processing_time_ms", unit: "ms", description: "Time taken to process a batch of files");

    /// <summary>
    /// Shared by all threads and changed only through Interlocked; the gauge callback reads it at
    /// each collection, so it reports the value at that moment.
    /// </summary>
    private static int _channelBacklog = 0;
    static FileProcessingMetrics()
    {
        Meter.CreateObservableGauge($"{Prefix}.files.channel_backlog",
            () => new Measurement<int>(_channelBacklog),
            description: "Number of files waiting in the processing channel");
    }

    public static void IncrementFilesRead()
    {
        FilesRead.Add(1);
    }

    public static void IncrementErrors()
    {
        ProcessingErrors.Add(1);
    }

    public static void IncrementFilesAcknowledged()
    {
        FilesAcknowledged.Add(1);
    }

    /// <summary>
    /// Timing runs until the returned object is disposed, so with a using declaration it covers the
    /// rest of the enclosing scope.
    /// </summary>
    public static TrackedProcess StartEnumerateTimer()
    {
        return new TrackedProcess(EnumerateTimeMs);
    }

    public static TrackedProcess StartCopyTimer()
    {
        return new TrackedProcess(CopyFileTimeMs);
    }

    public static TrackedProcess StartBatchTimer()
    {
        return new TrackedProcess(BatchProcessingTime);
    }

    // Increment/decrement
    public static void IncrementBacklog() => Interlocked.Increment(ref _channelBacklog);
    /// <summary>
    /// Each call should match one earlier IncrementBacklog, otherwise the gauge drifts from the
    /// true queue length.
    /// </summary>
    public static void DecrementBacklog() => Interlocked.Decrement(ref _channelBacklog);
}
