/*
 * Message shapes for Azure Functions monitoring: one union object carries either an
 * initial-collection marker or lists of per-function and per-app rows.
 * FunctionMonitorDataProcessor reads these rows and turns them into resources.
 */
namespace Gallerel.Agent.Azure.DataPipelines.Functions.Monitoring.Models;

public class FunctionsMonitoringUnionType
{
    /// <summary>
    /// When true, the processor treats the message only as a marker and ignores both lists in it.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }
    public List<FunctionMetricData> FunctionMetrics { get; set; } = new();
    public List<FunctionAppData> FunctionApps { get; set; } = new();
}

public class FunctionMetricData
{
    /// <summary>
    /// True makes the processor remove this function's Function and Failed Executions rows instead
    /// of evaluating it.
    /// </summary>
    public bool Delete { get; set; }
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public required string FunctionName { get; set; }
    public required string FunctionAppName { get; set; }
    public required string ResourceGroupName { get; set; }
    public string? TriggerType { get; set; }
    public bool IsDisabled { get; set; }
    public string? FunctionAppState { get; set; }
    public bool IsUnavailable { get; set; }
    public bool AzureMonitoringIsEnabled { get; set; }
    public int SuccessCount { get; set; }
    public int FailureCount { get; set; }
    /// <summary>
    /// Computed, not stored: 3 successes and 2 failures give 5. Count thresholds use ExecutionCount
    /// instead.
    /// </summary>
    public int TotalCount => SuccessCount + FailureCount;
    public TimeSpan? AverageDuration { get; set; }
    /// <summary>
    /// Converted to milliseconds for the duration thresholds; null counts as 0.
    /// </summary>
    public TimeSpan? MaxDuration { get; set; }
    public DateTimeOffset? LastExecutionTime { get; set; }
    public string? LastError { get; set; }
    /// <summary>
    /// Each threshold defaults to -1, and the processor only checks a threshold above -1, so -1
    /// leaves it off.
    /// </summary>
    public int MinExecutionCountWarning { get; set; } = -1;
    public int MinExecutionCountError { get; set; } = -1;
    public int MaxExecutionCountWarning { get; set; } = -1;
    public int MaxExecutionCountError { get; set; } = -1;
    public int DurationWarning { get; set; } = -1;
    public int DurationError { get; set; } = -1;
    /// <summary>
    /// Threshold checks run only when this and AzureMonitoringIsEnabled are both true.
    /// </summary>
    public bool HasExecutionMetrics { get; set; }
    public int ExecutionCount { get; set; }
}

public class FunctionAppData
{
    /// <summary>
    /// True makes the processor remove only this app's row, not the rows of its functions.
    /// </summary>
    public bool Delete { get; set; }
    public string SubscriptionDisplayName { get; set; } = string.Empty;
    public required string FunctionAppName { get; set; }
    public required string ResourceGroupName { get; set; }
    public string? State { get; set; }
    public bool Enabled { get; set; }
    public string? AvailabilityState { get; set; }
    public bool RuntimeUnreachable { get; set; }
    public string? RuntimeErrorMessage { get; set; }
    public string? ExpectedState { get; set; }
    public bool AzureMonitoringIsEnabled { get; set; }
    public bool AppSettingsRetrieved { get; set; }
    public string? AppInsightsInstrumentationKey { get; set; }
    public string? RuntimeVersion { get; set; }
    public string? HostingPlanType { get; set; }
    /// <summary>
    /// Zero makes the processor report a running app as Degraded.
    /// </summary>
    public int FunctionCount { get; set; }
    public int TotalSuccessCount { get; set; }
    public int TotalFailureCount { get; set; }
}
