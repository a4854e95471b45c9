using System.Diagnostics.Metrics;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.SqlServerSource.Metrics
{
    /// <summary>
    /// Contains metric instruments and helpers for SQL processing.
    /// </summary>
    public static class SqlProcessingMetrics
    {
        public const string MeterName = "SqlProcessor";
        public const string Prefix = "gallerel.pickupservice";
        /// <summary>
        /// Instruments created once per process on a meter named "SqlProcessor"; listeners
        /// subscribe by this name.
        /// </summary>
        private static readonly Meter Meter = new(MeterName);

        /// <summary>Counts each SQL row read and enqueued for ACK.</summary>
        private static readonly Counter<long> RowsRead = Meter.CreateCounter<long>(
            $"{Prefix}.sql.rows.read",
            description: "Number of SQL rows read and enqueued");

        /// <summary>Counts SQL processing errors (read, handle, ACK).</summary>
        private static readonly Counter<long> ProcessingErrors = Meter.CreateCounter<long>(
            $"{Prefix}.sql.errors",
            description: "Number of SQL processing errors");

        /// <summary>Counts each SQL row that was successfully ACKed (deleted/marked processed).</summary>
        private static readonly Counter<long> RowsAcknowledged = Meter.CreateCounter<long>(
            $"{Prefix}.sql.rows.acknowledged",
            description: "Number of SQL rows acknowledged downstream");

        /// <summary>Records per-row read time (ms).</summary>
        private static readonly Histogram<double> ReadTimeMs = Meter.CreateHistogram<double>(
            $"{Prefix}.sql.read_time_ms",
            unit: "ms",
            description: "Time taken to read one SQL row");

        /// <summary>Records per-row ACK (delete) time (ms).</summary>
        private static readonly Histogram<double> AckTimeMs = Meter.CreateHistogram<double>(
            $"{Prefix}.sql.ack_time_ms",
            unit: "ms",
            description: "Time taken to acknowledge one SQL row");

        /// <summary>Increment rows read counter.</summary>
        public static void IncrementRowsRead() => RowsRead.Add(1);

        /// <summary>Increment processing errors counter.</summary>
        public static void IncrementErrors() => ProcessingErrors.Add(1);

        /// <summary>Increment rows acknowledged (succesfully processed) counter.</summary>
        public static void IncrementRowsAcknowledged() => RowsAcknowledged.Add(1);

        /// <summary>
        /// Starts a timer that will record elapsed milliseconds into ReadTimeMs when disposed.
        /// </summary>
        public static TrackedProcess StartReadTimer()
        {
            // Records into ReadTimeMs only when the returned object is disposed; callers must use
            // a using block.
            return new TrackedProcess(ReadTimeMs);
        }

        /// <summary>
        /// Starts a timer that will record elapsed milliseconds into AckTimeMs when disposed.
        /// </summary>
        public static TrackedProcess StartAckTimer()
        {
            return new TrackedProcess(AckTimeMs);
        }
    }
}
