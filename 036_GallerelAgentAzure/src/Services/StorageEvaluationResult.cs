using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Structured evaluation result for an Azure storage resource (queue, blob container, or file share).
/// Pure domain object — no dependency on Gallerel WebApis models.
/// </summary>
public class StorageEvaluationResult
{
    /// <summary>
    /// The computed status code.
    /// 0 = OK, 1 = Warning, 2 = Error.
    /// </summary>
    public ResourceStatusCodeDto StatusCode { get; set; }

    /// <summary>
    /// Short singular explanation of the evaluation result. E.g. "Message count 150 exceeds maximum threshold".
    /// </summary>
    public string StatusReason { get; set; } = string.Empty;

    /// <summary>
    /// The count of items (messages in a queue, blobs in a container, files in a share).
    /// </summary>
    public long Count { get; set; }

    /// <summary>
    /// The age of the oldest item. Null when the resource is empty or age evaluation is not supported.
    /// </summary>
    public TimeSpan? OldestItemAge { get; set; }

    /// <summary>
    /// True when the count exceeds the configured threshold.
    /// </summary>
    public bool CountThresholdTriggered { get; set; }

    /// <summary>
    /// True when the oldest item age exceeds the configured threshold.
    /// </summary>
    public bool AgeThresholdTriggered { get; set; }

    // -----------------------------------------------------------------------
    // Factory methods — keep evaluation code concise at the call site.
    // -----------------------------------------------------------------------

    /// <summary>Returns an OK result with the supplied count and age.</summary>
    public static StorageEvaluationResult Ok(long count, TimeSpan? oldestItemAge = null) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.OK,
            StatusReason = "Within thresholds",
            Count = count,
            OldestItemAge = oldestItemAge,
            CountThresholdTriggered = false,
            AgeThresholdTriggered = false
        };

    /// <summary>Returns a WARNING result with the supplied reason and metrics.</summary>
    public static StorageEvaluationResult Warning(string reason, long count, TimeSpan? oldestItemAge = null, bool countTriggered = false, bool ageTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.WARNING,
            StatusReason = reason,
            Count = count,
            OldestItemAge = oldestItemAge,
            CountThresholdTriggered = countTriggered,
            AgeThresholdTriggered = ageTriggered
        };

    /// <summary>Returns an ERROR result with the supplied reason and metrics.</summary>
    public static StorageEvaluationResult Error(string reason, long count, TimeSpan? oldestItemAge = null, bool countTriggered = false, bool ageTriggered = false) =>
        new()
        {
            StatusCode = ResourceStatusCodeDto.ERROR,
            StatusReason = reason,
            Count = count,
            OldestItemAge = oldestItemAge,
            CountThresholdTriggered = countTriggered,
            AgeThresholdTriggered = ageTriggered
        };
}
