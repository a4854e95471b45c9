namespace Gallerel.Agent.PickupService.Sources.ActiveMqSource.Metrics;

using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;
using System.Diagnostics.Metrics;

/// <summary>
/// Static holder for the ActiveMQ meter and its instruments; every method is a one-line
/// pass-through, so callers never touch the instruments directly.
/// </summary>
public static class ActiveMqProcessingMetrics
{
    /// <summary>
    /// A metrics exporter has to subscribe to this exact meter name to collect any of the
    /// instruments below.
    /// </summary>
    public const string MeterName = "ActiveMqProcessor";

    /// <summary>
    /// Created once per process and never disposed, so the instruments stay live for the lifetime
    /// of the service.
    /// </summary>
    private static readonly Meter Meter = new(MeterName);
    /// <summary>
    /// Every instrument name starts with this prefix, e.g.
    /// "gallerel.pickupservice.activemq.messages.read".
    /// </summary>
    private const string Prefix = "gallerel.pickupservice";

    // Counters
    private static readonly Counter<long> MessagesRead = Meter.CreateCounter<long>($"{Prefix}.activemq.messages.read", null, "Number of ActiveMQ messages read");
    /// <summary>
    /// Counts failed acknowledgements and failed dead-letter sends, as the handler uses it; it is
    /// not limited to processing failures.
    /// </summary>
    private static readonly Counter<long> Errors = Meter.CreateCounter<long>($"{Prefix}.activemq.messages.errors", null, "Number of ActiveMQ processing errors");
    private static readonly Counter<long> MessagesAcknowledged = Meter.CreateCounter<long>($"{Prefix}.activemq.messages.acknowledged", null, "Number of ActiveMQ messages acknowledged");
    private static readonly Counter<long> MessagesSentToDLQ = Meter.CreateCounter<long>($"{Prefix}.activemq.messages.dlq", null, "Number of ActiveMQ messages sent to dead letter queue");
    private static readonly Counter<long> ValidationFailures = Meter.CreateCounter<long>($"{Prefix}.activemq.validation.failures", null, "Number of ActiveMQ message validation failures");
    private static readonly Counter<long> ConnectionIssues = Meter.CreateCounter<long>($"{Prefix}.activemq.connection.issues", null, "Number of ActiveMQ connection issues");

    // Histogram
    private static readonly Histogram<double> QueueTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.activemq.queue_time_ms", "ms", "Time between broker publish and consumer receipt");
    /// <summary>
    /// Each histogram is recorded only through a TrackedProcess returned by the matching Start
    /// method below, apart from queue time, which can also be recorded directly.
    /// </summary>
    private static readonly Histogram<double> ReceiveTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.activemq.receive_time_ms", "ms", "Time taken to enter and start processing a message");
    private static readonly Histogram<double> ProcessingTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.activemq.processing_time_ms", "ms", "Time taken to process one ActiveMQ message");
    private static readonly Histogram<double> AckTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.activemq.ack_time_ms", "ms", "Time taken to acknowledge a message");
    private static readonly Histogram<double> DlqTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.activemq.dlq_time_ms", "ms", "Time taken to send message to DLQ");

    /// <summary>
    /// Helper methods to increment the messages read counter.
    /// </summary>
    public static void IncrementMessagesRead() => MessagesRead.Add(1);

    /// <summary>
    /// Helper methods to increment the errors counter.
    /// </summary>
    public static void IncrementErrors() => Errors.Add(1);

    /// <summary>
    /// Helper methods to increment the acknowledgement counter.
    /// </summary>
    public static void IncrementMessagesAcknowledged() => MessagesAcknowledged.Add(1);

    /// <summary>
    /// Helper methods to increment the DLQ counter.
    /// </summary>
    public static void IncrementMessagesSentToDLQ() => MessagesSentToDLQ.Add(1);

    /// <summary>
    /// Helper methods to increment the validation failures counter.
    /// </summary>
    public static void IncrementValidationFailures() => ValidationFailures.Add(1);

    /// <summary>
    /// Helper methods to increment the connection issues counter.
    /// </summary>
    public static void IncrementConnectionIssues() => ConnectionIssues.Add(1);

    /// <summary>
    /// Starts a timer for queue time, used to track time between broker publish and consumer receipt.
    /// </summary>
    public static TrackedProcess StartQueueTimer() => new(QueueTimeMs);

    /// <summary>
    /// Starts a timer for receive time, used to track time taken to enter and start processing a message.
    /// </summary>
    public static TrackedProcess StartReceiveTimer() => new(ReceiveTimeMs);

    /// <summary>
    /// Starts a timer for processing time, used to track time taken to process one ActiveMQ message.
    /// </summary>
    public static TrackedProcess StartProcessingTimer() => new(ProcessingTimeMs);

    /// <summary>
    /// Starts a timer for acknowledgement time, used to track time taken to acknowledge a message.
    /// </summary>
    public static TrackedProcess StartAckTimer() => new(AckTimeMs);

    /// <summary>
    /// Starts a timer for DLQ time, used to track time taken to send message to DLQ.
    /// </summary>
    public static TrackedProcess StartDlqTimer() => new(DlqTimeMs);

    /// <summary>
    /// Records the time taken between broker publish and consumer receipt.
    /// </summary>
    /// <param name="ms">The elapsed time in milliseconds.</param>
    public static void RecordQueueTime(double ms) => QueueTimeMs.Record(ms);
}
