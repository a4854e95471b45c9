/*
 * Holds one static meter with two counters and two latency histograms for Service Bus processing.
 * The instruments are private, so callers reach them only through the increment methods and the
 * timer factories, and each factory hands one histogram to a TrackedProcess.
 */
using System.Diagnostics.Metrics;

namespace Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Metrics;

public static class ServiceBusProcessingMetrics
{
    public const string MeterName = "ServiceBusProcessor";
    /// <summary>
    /// Matches the leading part of every instrument name below, though those names are written out
    /// as literals rather than built from it.
    /// </summary>
    public const string Prefix = "gallerel.pickupservice.servicebus";

    /// <summary>
    /// Created once per process under MeterName; a listener subscribes by that name to see all four
    /// instruments.
    /// </summary>
    static readonly Meter Meter = new (MeterName);

    // Counter for messages pulled
    static readonly Counter<long> MessagesReceived = Meter.CreateCounter<long>(
        "gallerel.pickupservice.servicebus.messages.received",
        description: "Number of messages pulled from Service Bus");

    // Histogram for e2e latency
    static readonly Histogram<double> ReceiveLatencyMs = Meter.CreateHistogram<double>(
        "gallerel.pickupservice.servicebus.receive_latency_ms",
        unit: "ms",
        description: "Latency in ms between SB EnqueuedTime and handler invocation");

    // Counter for acks sent
    static readonly Counter<long> AcksSent = Meter.CreateCounter<long>(
        "gallerel.pickupservice.servicebus.acks.sent",
        description: "Number of CompleteAsync (ACK) operations performed");

    // Histogram for ack latency
    static readonly Histogram<double> AckLatencyMs = Meter.CreateHistogram<double>(
        "gallerel.pickupservice.servicebus.ack_latency_ms",
        unit: "ms",
        description: "Time in ms taken to complete a Service Bus ack call");

    /// <summary>
    /// Adds one per call, so callers invoke it once for each message pulled.
    /// </summary>
    public static void IncrementMessagesReceived()
        => MessagesReceived.Add(1);

    /// <summary>
    /// Starts a tracked process for handler latency.
    /// </summary>
    public static FileSource.Metrics.TrackedProcess StartReceiveTimer()
        => new(ReceiveLatencyMs);

    public static void IncrementAcksSent()
        => AcksSent.Add(1);

    /// <summary>
    /// Starts a tracked process for ack latency.
    /// </summary>
    public static FileSource.Metrics.TrackedProcess StartAckTimer()
        => new(AckLatencyMs);
}
