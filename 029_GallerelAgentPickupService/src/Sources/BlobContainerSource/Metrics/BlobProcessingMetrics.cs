using System.Diagnostics.Metrics;

using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.BlobContainerSource.Metrics;

/// <summary>
/// Process-wide counters and one histogram on the "BlobProcessor" meter; every instrument name
/// starts with Prefix, e.g. "gallerel.pickupservice.blobs.read".
/// </summary>
public static class BlobProcessingMetrics
{
    public const string MeterName = "BlobProcessor";
    public const string Prefix = "gallerel.pickupservice"; // Standardized prefix for all pickup service metrics
    /// <summary>
    /// Static, so the meter lives for the process and all callers share the same instruments.
    /// </summary>
    private static readonly Meter Meter = new(MeterName);

    // Blob processing metrics
    private static readonly Counter<long> BlobsRead =
        Meter.CreateCounter<long>($"{Prefix}.blobs.read", description: "Number of blobs read from Azure");

    private static readonly Counter<long> ProcessingErrors =
        Meter.CreateCounter<long>($"{Prefix}.blobs.errors", description: "Number of errors during blob processing");

    private static readonly Counter<long> BlobsAcknowledged =
        Meter.CreateCounter<long>($"{Prefix}.blobs.acknowledged", description: "Number of blobs acknowledged by LogAPI");

    private static readonly Histogram<double> EnumeratePageTimeMs =
        Meter.CreateHistogram<double>($"{Prefix}.blobs.enumerate_page_time_ms", unit: "ms", description: "Time taken to enumerate one page of blobs");

    // Public methods to record metrics
    public static void IncrementBlobsRead() => BlobsRead.Add(1);
    /// <summary>
    /// Incremented by the delete service once per failed batch group, not per blob.
    /// </summary>
    public static void IncrementErrors() => ProcessingErrors.Add(1);
    public static void IncrementBlobsAcknowledged() => BlobsAcknowledged.Add(1);

    // Helper method to start a tracked timer operation
    public static TrackedProcess StartEnumeratePageTimer()
    {
        // The returned TrackedProcess records into the page-enumeration histogram, in
        // milliseconds.
        return new TrackedProcess(EnumeratePageTimeMs);
    }
}
