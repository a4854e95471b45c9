namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents execution metrics for an Azure Function.
/// </summary>
/// <remarks>
/// <para>
/// Metrics provide insights into function performance, reliability, and resource usage.
/// Include duration statistics, success/failure rates, and execution counts.
/// </para>
/// </remarks>
public class FunctionMetricModel
{
    /// <summary>
    /// Gets or sets the name of the function this metric is for.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Function App.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the name of the trigger type (e.g., HttpTrigger, QueueTrigger, TimerTrigger).
    /// </summary>
    public string? TriggerType { get; set; }

    /// <summary>
    /// Gets or sets the Azure resource group name.
    /// </summary>
    public required string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the Azure subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets the number of successful executions.
    /// </summary>
    public int SuccessCount { get; set; }

    /// <summary>
    /// Gets or sets the number of failed executions.
    /// </summary>
    public int FailureCount { get; set; }

    /// <summary>
    /// Gets the total number of executions (successes + failures).
    /// </summary>
    public int TotalCount => SuccessCount + FailureCount;

    /// <summary>
    /// Gets the success rate as a percentage (0-100).
    /// </summary>
    public double SuccessRate => TotalCount > 0 ? Math.Round((double)SuccessCount / TotalCount * 100.0, 2) : 0.0;

    /// <summary>
    /// Gets the failure rate as a percentage (0-100).
    /// </summary>
    public double FailureRate => TotalCount > 0 ? Math.Round((double)FailureCount / TotalCount * 100.0, 2) : 0.0;

    /// <summary>
    /// Gets or sets the average execution duration.
    /// </summary>
    public TimeSpan? AverageDuration { get; set; }

    /// <summary>
    /// Gets or sets the maximum execution duration observed.
    /// </summary>
    public TimeSpan? MaxDuration { get; set; }

    /// <summary>
    /// Gets or sets the minimum execution duration observed.
    /// </summary>
    public TimeSpan? MinDuration { get; set; }

    /// <summary>
    /// Gets or sets the 95th percentile execution duration.
    /// </summary>
    public TimeSpan? P95Duration { get; set; }

    /// <summary>
    /// Gets or sets the 99th percentile execution duration.
    /// </summary>
    public TimeSpan? P99Duration { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last execution.
    /// </summary>
    public DateTimeOffset? LastExecutionTime { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last successful execution.
    /// </summary>
    public DateTimeOffset? LastSuccessTime { get; set; }

    /// <summary>
    /// Gets or sets the timestamp of the last failed execution.
    /// </summary>
    public DateTimeOffset? LastFailureTime { get; set; }

    /// <summary>
    /// Gets or sets the last error message (if any).
    /// </summary>
    public string? LastError { get; set; }

    /// <summary>
    /// Gets or sets the last exception type (if any).
    /// </summary>
    public string? LastExceptionType { get; set; }

    /// <summary>
    /// Gets or sets the time period this metric covers (start time).
    /// </summary>
    public DateTimeOffset? LookbackStart { get; set; }

    /// <summary>
    /// Gets or sets the time period this metric covers (end time).
    /// </summary>
    public DateTimeOffset? LookbackEnd { get; set; }

    /// <summary>
    /// Gets or sets the duration of the lookback period.
    /// </summary>
    public TimeSpan? LookbackDuration { get; set; }

    /// <summary>
    /// Gets or sets the requests per minute rate.
    /// </summary>
    public double? RequestsPerMinute { get; set; }

    /// <summary>
    /// Gets whether the function has any executions.
    /// </summary>
    public bool HasExecutions => TotalCount > 0;

    /// <summary>
    /// Gets whether the function has any failures.
    /// </summary>
    public bool HasFailures => FailureCount > 0;

    /// <summary>
    /// Gets whether the function is inactive (no executions in lookback period).
    /// </summary>
    public bool IsInactive => TotalCount == 0;

    /// <summary>
    /// Gets whether all executions were successful (100% success rate).
    /// </summary>
    public bool AllSucceeded => HasExecutions && FailureCount == 0;

    /// <summary>
    /// Gets whether all executions failed (100% failure rate).
    /// </summary>
    public bool AllFailed => HasExecutions && SuccessCount == 0;

    /// <summary>
    /// Gets whether duration metrics are available.
    /// </summary>
    public bool HasDurationData => AverageDuration.HasValue;

    /// <summary>
    /// Gets whether the function executed recently (within the last hour).
    /// </summary>
    public bool ExecutedRecently => LastExecutionTime.HasValue && LastExecutionTime.Value > DateTimeOffset.UtcNow.AddHours(-1);

    /// <summary>
    /// Gets the time since the last execution.
    /// </summary>
    public TimeSpan? TimeSinceLastExecution => LastExecutionTime.HasValue
        ? DateTimeOffset.UtcNow - LastExecutionTime.Value
        : null;

    /// <summary>
    /// Gets the time since the last failure.
    /// </summary>
    public TimeSpan? TimeSinceLastFailure => LastFailureTime.HasValue
        ? DateTimeOffset.UtcNow - LastFailureTime.Value
        : null;

    /// <summary>
    /// Gets whether this is an HTTP trigger function.
    /// </summary>
    public bool IsHttpTrigger => !string.IsNullOrWhiteSpace(TriggerType) &&
                                  TriggerType.Contains("Http", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a timer trigger function.
    /// </summary>
    public bool IsTimerTrigger => !string.IsNullOrWhiteSpace(TriggerType) &&
                                   TriggerType.Contains("Timer", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a queue trigger function.
    /// </summary>
    public bool IsQueueTrigger => !string.IsNullOrWhiteSpace(TriggerType) &&
                                   TriggerType.Contains("Queue", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a blob trigger function.
    /// </summary>
    public bool IsBlobTrigger => !string.IsNullOrWhiteSpace(TriggerType) &&
                                  TriggerType.Contains("Blob", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Determines whether the function exceeds the specified failure rate threshold.
    /// </summary>
    /// <param name="thresholdPercent">The threshold percentage (0-100).</param>
    /// <returns>True if failure rate exceeds threshold; otherwise, false.</returns>
    public bool ExceedsFailureThreshold(double thresholdPercent)
    {
        // The comparison is strict, so a rate equal to the threshold does not trip it. FailureRate
        // is already rounded to two decimals, so 1 failure in 3 runs gives 33.33 and exceeds a
        // threshold of 33.33 only if the threshold is lower. With no executions the rate is 0.0,
        // so any non-negative threshold returns false. That means an idle function never raises a
        // failure alert here.
        return FailureRate > thresholdPercent;
    }

    /// <summary>
    /// Determines whether the function exceeds the specified duration threshold.
    /// </summary>
    /// <param name="threshold">The duration threshold.</param>
    /// <returns>True if average duration exceeds threshold; otherwise, false.</returns>
    public bool ExceedsDurationThreshold(TimeSpan threshold)
    {
        // A missing average duration always returns false, so a function with no duration data is
        // never reported as slow. The comparison is strict, so an average exactly equal to the
        // threshold does not count.
        return AverageDuration.HasValue && AverageDuration.Value > threshold;
    }

    /// <summary>
    /// Determines whether the function has been inactive longer than the specified threshold.
    /// </summary>
    /// <param name="threshold">The inactivity threshold.</param>
    /// <returns>True if inactive longer than threshold; otherwise, false.</returns>
    public bool ExceedsInactivityThreshold(TimeSpan threshold)
    {
        // A function that has never executed, with LastExecutionTime null, is always treated as
        // exceeding the threshold. As an example, with a 24-hour threshold, a last run 25 hours
        // ago returns true and one 23 hours ago returns false. A last execution time in the future
        // yields a negative span and therefore false.
        return !LastExecutionTime.HasValue || (DateTimeOffset.UtcNow - LastExecutionTime.Value) > threshold;
    }
}
