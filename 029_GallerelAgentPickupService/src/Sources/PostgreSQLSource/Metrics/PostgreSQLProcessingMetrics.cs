/*
 * Declares the PostgreSQL processing meter. It has counters for read, failed and acknowledged
 * messages and a millisecond histogram of per-message processing time.
 */
using System.Diagnostics.Metrics;

using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.PostgreSQLSource.Metrics;

public static class PostgreSQLProcessingMetrics
{
    /// <summary>
    /// Listeners must subscribe by this name to receive these instruments.
    /// </summary>
    public const string MeterName = "PostgreSQLProcessor";

    private const string Prefix = "gallerel.pickupservice";
    /// <summary>
    /// Static, so one meter and one set of instruments are shared by every caller in the process.
    /// </summary>
    private static readonly Meter Meter = new(MeterName);

    public static readonly Counter<long> MessagesRead = Meter.CreateCounter<long>(
        $"{Prefix}.postgresql.messages.read", null, "Number of PostgreSQL messages read");

    public static readonly Counter<long> Errors = Meter.CreateCounter<long>(
        $"{Prefix}.postgresql.messages.errors", null, "Number of PostgreSQL processing errors");

    public static readonly Counter<long> MessagesAcknowledged = Meter.CreateCounter<long>(
        $"{Prefix}.postgresql.messages.acknowledged", null, "Number of PostgreSQL messages acknowledged");

    public static readonly Histogram<double> ProcessingTimeMs = Meter.CreateHistogram<double>(
        $"{Prefix}.postgresql.processing_time_ms", "ms", "Time taken to process one PostgreSQL message");

    /// <summary>
    /// Each call returns a new tracker bound to the processing-time histogram.
    /// </summary>
    public static TrackedProcess StartProcessingTimer()
    {
        return new TrackedProcess(ProcessingTimeMs);
    }
}
