using Gallerel.Agent.Azure.Settings.Enums;

namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;

/// <summary>
/// Raw metrics data for a single Azure Function collected from Application Insights.
/// Contains aggregated performance metrics for monitoring and alerting.
/// </summary>
public class FunctionAppInsightsMetricData
{
    /// <summary>
    /// The name of the Azure Function.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// The name of the Function App (parent container).
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// The resource group containing the Function App.
    /// </summary>
    public required string ResourceGroup { get; set; }

    /// <summary>
    /// The Azure subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// The resource ID of the Application Insights component.
    /// </summary>
    public string? ApplicationInsightsResourceId { get; set; }

    /// <summary>
    /// The trigger type for this function (e.g., "HttpTrigger", "TimerTrigger", "ServiceBusTrigger").
    /// </summary>
    public string? TriggerType { get; set; }

    /// <summary>
    /// Number of successful executions in the lookback period.
    /// </summary>
    public int SuccessCount { get; set; }

    /// <summary>
    /// Number of failed executions in the lookback period.
    /// </summary>
    public int FailureCount { get; set; }

    /// <summary>
    /// Total number of executions in the lookback period.
    /// </summary>
    public int TotalCount => SuccessCount + FailureCount;

    /// <summary>
    /// Average execution duration.
    /// </summary>
    public TimeSpan? AverageDuration { get; set; }

    /// <summary>
    /// Maximum execution duration observed.
    /// </summary>
    public TimeSpan? MaxDuration { get; set; }

    /// <summary>
    /// Minimum execution duration observed.
    /// </summary>
    public TimeSpan? MinDuration { get; set; }

    /// <summary>
    /// 95th percentile execution duration.
    /// </summary>
    public TimeSpan? P95Duration { get; set; }

    /// <summary>
    /// Timestamp of the most recent function execution.
    /// </summary>
    public DateTimeOffset? LastExecutionTime { get; set; }

    /// <summary>
    /// Timestamp of the most recent successful execution.
    /// </summary>
    public DateTimeOffset? LastSuccessTime { get; set; }

    /// <summary>
    /// Timestamp of the most recent failed execution.
    /// </summary>
    public DateTimeOffset? LastFailureTime { get; set; }

    /// <summary>
    /// Most recent error message (if any failures occurred).
    /// </summary>
    public string? LastError { get; set; }

    /// <summary>
    /// Exception type of the most recent failure.
    /// </summary>
    public string? LastExceptionType { get; set; }

    /// <summary>
    /// Lookback period used for the metrics (e.g., 1 hour, 24 hours, 7 days).
    /// </summary>
    public LookbackTimeSpan LookbackPeriod { get; set; } = LookbackTimeSpan.P1H;

    /// <summary>
    /// Start of the lookback window.
    /// </summary>
    public DateTimeOffset? LookbackStart { get; set; }

    /// <summary>
    /// End of the lookback window.
    /// </summary>
    public DateTimeOffset? LookbackEnd { get; set; }

    /// <summary>
    /// Requests per minute during the lookback period.
    /// </summary>
    public double? RequestsPerMinute { get; set; }
}
