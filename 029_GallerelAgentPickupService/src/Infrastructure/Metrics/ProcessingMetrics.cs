/*
 * Defines one Meter named LogProcessor, and every instrument name on it carries the
 * gallerel.pickupservice prefix. Callers record LogAPI outcomes directly on the public counters.
 * Timed work goes through the Start timer methods, which return a TrackedProcess bound to a
 * private histogram. Per-event outcomes go through TrackSuccessfulEvent and TrackFailedEvent,
 * which choose the counter for the given source type. All instruments are static, created once
 * when the class is first used.
 */
using System.Diagnostics.Metrics;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Infrastructure.Metrics;

public static class ProcessingMetrics
{
    public const string MeterName = "LogProcessor";

    private static readonly Meter _meter = new(MeterName);
    /// <summary>
    /// Joined with each instrument suffix, so LogApiErrors is published as
    /// gallerel.pickupservice.logapi.errors.
    /// </summary>
    static readonly string prefix = "gallerel.pickupservice";

    public static readonly Counter<long> LogApiSuccessful = _meter.CreateCounter<long>($"{prefix}.logapi.successful", null, description: "Number of successful LogAPI calls");
    public static readonly Counter<long> LogApiErrors = _meter.CreateCounter<long>($"{prefix}.logapi.errors", null, description: "Number of failed LogAPI calls");
    /// <summary>
    /// Both histograms use milliseconds and are private, so values reach them only through the
    /// TrackedProcess returned by the timer methods.
    /// </summary>
    private static readonly Histogram<double> LogApiRequestTimeMs = _meter.CreateHistogram<double>($"{prefix}.logapi.request_time_ms", "ms", "Time taken for one Log API request");
    private static readonly Histogram<double> BatchProcessingTimeMs = _meter.CreateHistogram<double>($"{prefix}.batch_processing_time_ms", "ms", "Time taken to process a batch of events (all sources)");

    /// <summary>
    /// These per-source counters are increased by one per event through the Track methods below.
    /// </summary>
    public static readonly Counter<long> FileSourceSuccessful = _meter.CreateCounter<long>($"{prefix}.file.source.successful", null, description: "Number of successful file source events");
    public static readonly Counter<long> FileSourceErrors = _meter.CreateCounter<long>($"{prefix}.file.source.errors", null, description: "Number of failed file source events");

    public static readonly Counter<long> AmqpSourceSuccessful = _meter.CreateCounter<long>($"{prefix}.amqp.source.successful", null, description: "Number of successful amqp source events");
    public static readonly Counter<long> AmqpSourceErrors = _meter.CreateCounter<long>($"{prefix}.amqp.source.errors", null, description: "Number of failed amqp source events");

    public static readonly Counter<long> BlobSourceSuccessful = _meter.CreateCounter<long>($"{prefix}.blob.source.successful", null, description: "Number of successful blob source events");
    public static readonly Counter<long> BlobSourceErrors = _meter.CreateCounter<long>($"{prefix}.blob.source.errors", null, description: "Number of failed blob source events");

    /// <summary>
    /// Each call returns a new TrackedProcess holding the matching histogram, so every timed
    /// request or batch needs its own call.
    /// </summary>
    public static TrackedProcess StartLogApiTimer() => new(LogApiRequestTimeMs);
    public static TrackedProcess StartBatchTimer() => new(BatchProcessingTimeMs);

    public static void TrackSuccessfulEvent(SourceType sourceType)
    {
        // Track processed logEvents, not gated by number of active connected
        switch (sourceType)
        {
            // Only File, Amqp and BlobContainer have counters, so any other source type falls to
            // default and is not counted.
            case SourceType.File: ProcessingMetrics.FileSourceSuccessful.Add(1); break;
            case SourceType.Amqp: ProcessingMetrics.AmqpSourceSuccessful.Add(1); break;
            case SourceType.BlobContainer:
                ProcessingMetrics.BlobSourceSuccessful.Add(1);
                break;
            default: break;
        }
    }

    public static void TrackFailedEvent(SourceType sourceType)
    {
        // Track failed logEvents, not gated by number of active connections
        switch (sourceType)
        {
            // Mirrors the success switch with the error counters. For example, a failed Amqp event
            // adds 1 to gallerel.pickupservice.amqp.source.errors.
            case SourceType.File: ProcessingMetrics.FileSourceErrors.Add(1); break;
            case SourceType.Amqp: ProcessingMetrics.AmqpSourceErrors.Add(1); break;
            case SourceType.BlobContainer:
                ProcessingMetrics.BlobSourceErrors.Add(1);
                break;
            default: break;
        }
    }
}
