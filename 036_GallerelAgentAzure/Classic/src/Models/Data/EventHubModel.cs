/*
 * Describes one event hub inside a namespace: its partitions, retention, consumer groups and
 * capture settings. The summary and unit conversions are computed on read. Its identifying fields
 * are declared here instead of coming from a base class.
 */
namespace Gallerel.Agent.Azure.Models.Data;

public class EventHubModel
{
    public required string Name { get; set; }
    public required string NamespaceName { get; set; }
    public required string ResourceGroupName { get; set; }
    public string? SubscriptionId { get; set; }
    public int PartitionCount { get; set; }
    public long? MessageRetentionInDays { get; set; }
    public string? Status { get; set; }
    public int ConsumerGroupCount { get; set; }
    public bool? CaptureEnabled { get; set; }
    public string? CaptureDestination { get; set; }
    public string? CaptureEncoding { get; set; }
    public int? CaptureIntervalInSeconds { get; set; }
    public int? CaptureSizeLimitInBytes { get; set; }
    public DateTimeOffset? CreatedOn { get; set; }
    public DateTimeOffset? LastModified { get; set; }

    public bool IsActive => string.Equals(Status, "Active", StringComparison.OrdinalIgnoreCase);
    public bool IsDisabled => string.Equals(Status, "Disabled", StringComparison.OrdinalIgnoreCase);
    public bool IsCaptureConfigured => CaptureEnabled == true && !string.IsNullOrWhiteSpace(CaptureDestination);
    /// <summary>
    /// Needs a count of at most 1 and a list that is either empty or holds only "$Default". The
    /// name match is exact and case-sensitive, so two groups, or one group with another name, give
    /// false.
    /// </summary>
    public bool HasOnlyDefaultConsumerGroup => ConsumerGroupCount <= 1 && (ConsumerGroups.Count == 0 || (ConsumerGroups.Count == 1 && ConsumerGroups[0] == "$Default"));

    public List<string> PartitionIds { get; set; } = new();
    public List<string> ConsumerGroups { get; set; } = new();

    /// <summary>
    /// Null retention prints as 0. Example: 4 partitions, null retention and 2 groups give "4
    /// partitions, 0 day retention, 2 consumer groups".
    /// </summary>
    public string ConfigurationSummary => $"{PartitionCount} partitions, {MessageRetentionInDays ?? 0} day retention, {ConsumerGroupCount} consumer groups";
    public TimeSpan? CaptureInterval => CaptureIntervalInSeconds.HasValue ? TimeSpan.FromSeconds(CaptureIntervalInSeconds.Value) : null;
    /// <summary>
    /// Divides by 1,048,576 in floating point: 314572800 bytes give 300.0.
    /// </summary>
    public double? CaptureSizeLimitInMb => CaptureSizeLimitInBytes.HasValue ? CaptureSizeLimitInBytes.Value / (1024.0 * 1024.0) : null;
}
