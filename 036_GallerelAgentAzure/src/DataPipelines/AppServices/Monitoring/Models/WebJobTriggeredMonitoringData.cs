namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Models;

/// <summary>
/// Monitoring data for a triggered WebJob.
/// </summary>
public class WebJobTriggeredMonitoringData
{
    /// <summary>
    /// Subscription display name.
    /// </summary>
    public string SubscriptionDisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the WebJob.
    /// </summary>
    public required string WebJobName { get; set; }

    /// <summary>
    /// Name of the App Service containing the WebJob.
    /// </summary>
    public required string AppServiceName { get; set; }

    /// <summary>
    /// Resource group name.
    /// </summary>
    public required string ResourceGroupName { get; set; }

    /// <summary>
    /// Current status of the WebJob.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Timestamp of last execution.
    /// </summary>
    public DateTimeOffset? LastRunTime { get; set; }

    /// <summary>
    /// Duration of last execution.
    /// </summary>
    public TimeSpan? LastRunDuration { get; set; }

    /// <summary>
    /// Error message from last run, if available.
    /// </summary>
    public string? LastRunError { get; set; }

    /// <summary>
    /// Duration warning threshold in seconds.
    /// </summary>
    public int DurationWarning { get; set; } = -1;

    /// <summary>
    /// Duration error threshold in seconds.
    /// </summary>
    public int DurationError { get; set; } = -1;

    /// <summary>
    /// Warning time threshold for last run time check (TimeSpan string, e.g., "00:15:00").
    /// </summary>
    public string? WarningTimeSpan { get; set; }

    /// <summary>
    /// Error time threshold for last run time check (TimeSpan string, e.g., "00:30:00").
    /// </summary>
    public string? ErrorTimeSpan { get; set; }

    /// <summary>
    /// Indicates if the thresholds are specific to this WebJob (resource enrichment).
    /// </summary>
    public bool UsesSpecificThresholds { get; set; } = false;

    /// <summary>
    /// Indicates if the WebJob is not found in Azure.
    /// </summary>
    public bool IsUnavailable { get; set; } = false;

    /// <summary>
    /// Log text for unavailable WebJob scenario.
    /// </summary>
    public string? UnavailableLogText { get; set; }

    /// <summary>
    /// Current state of the parent Web App/Function App.
    /// </summary>
    public string? AppServiceState { get; set; }

    /// <summary>
    /// Marks this data as a resource deletion marker (original resource was deleted).
    /// When true, the processor should remove the resource from its collection.
    /// </summary>
    public bool Delete { get; set; } = false;
}
