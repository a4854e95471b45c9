/*
 * Defines the Event Hub pipeline's counters and latency histograms on one meter. All instruments
 * are created once, in the static initializer, and are shared process-wide. Callers bump the
 * counters for received events and checkpoints. They also start a TrackedProcess timer, which is
 * built around the matching histogram.
 */
using System.Diagnostics.Metrics;

using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource.Metrics;

/// <summary>
/// Centralized place for all metrics emitted by the Event‑Hub processing pipeline.
/// Naming convention:
/// {company}.{component}.{item}
/// </summary>
public static class EventHubProcessingMetrics
{
    /// <summary>
    /// Listeners select meters by this name, so renaming it hides these instruments from any
    /// listener configured for the old name.
    /// </summary>
    public const string MeterName = "EventHubProcessor";

    private static readonly Meter Meter = new(MeterName);

    /// <summary>
    /// The prefix joins each instrument name, e.g.
    /// "gallerel.pickupservice.eventhub.messages.received".
    /// </summary>
    public const string Prefix = "gallerel.pickupservice.eventhub";

    // ──────────────────────────────────────────────────────────────────────────
    #region Pull metrics
    private static readonly Counter<long> MessagesReceived =
        Meter.CreateCounter<long>($"{Prefix}.messages.received",
                                  description: "Number of events pulled from Event Hub");

    /// <summary>
    /// This histogram is not recorded into directly here; it is only handed to the TrackedProcess
    /// created by StartProcessingTimer.
    /// </summary>
    private static readonly Histogram<double> ProcessingLatencyMs =
        Meter.CreateHistogram<double>($"{Prefix}.processing_latency_ms",
                                      unit: "ms",
                                      description: "Latency in ms between EventHub EnqueuedTime and handler start");

    /// <summary>
    /// Adds exactly one per call, so callers must call it once per event pulled.
    /// </summary>
    public static void IncrementMessagesReceived() => MessagesReceived.Add(1);

    /// <summary>
    /// Each call builds a new TrackedProcess around the shared latency histogram.
    /// </summary>
    public static TrackedProcess StartProcessingTimer() => new(ProcessingLatencyMs);
    #endregion
    // ──────────────────────────────────────────────────────────────────────────

    // ──────────────────────────────────────────────────────────────────────────
    #region Checkpoint metrics
    private static readonly Counter<long> CheckpointsSent =
        Meter.CreateCounter<long>($"{Prefix}.checkpoints.sent",
                                  description: "Number of checkpoint operations performed");

    /// <summary>
    /// Values carry the unit "ms", and are reached only through StartCheckpointTimer.
    /// </summary>
    private static readonly Histogram<double> CheckpointLatencyMs =
        Meter.CreateHistogram<double>($"{Prefix}.checkpoint_latency_ms",
                                      unit: "ms",
                                      description: "Time in ms taken to complete a checkpoint call");

    /// <summary>
    /// Adds one per call, independently of the checkpoint timer, so a checkpoint counts only if
    /// this is called.
    /// </summary>
    public static void IncrementCheckpointsSent() => CheckpointsSent.Add(1);

    /// <summary>
    /// Each call returns a fresh TrackedProcess tied to the checkpoint latency histogram.
    /// </summary>
    public static TrackedProcess StartCheckpointTimer() => new(CheckpointLatencyMs);
    #endregion
    // ──────────────────────────────────────────────────────────────────────────
}
