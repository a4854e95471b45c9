namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

/// <summary>
/// Thresholds for Azure Logic App Workflow Execution and Duration Monitoring 
/// </summary>
public abstract class ExecutionAndDurationSettings
{
    /// <summary>
    /// Defaults to empty. Can be used to describe the settings added to the Service Instance Description.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Span of time to lookbackwards when verifying the Log Analytics query.<para> />
    /// Examples: P5M = 5 min, P15M = 15 min, P1H = 1 hr, P1D = 1 day
    /// </summary>
    public LookBackTimeSpanEnum LookbackTimeSpan { get; set; } = LookBackTimeSpanEnum.P15M;

    /// <summary>
    /// Activity Duration (ms)
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int DurationWarning { get; set; } = -1;

    /// <summary>
    /// Activity Duration (ms)
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int DurationError { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MinExecutionCountWarning { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MinExecutionCountError { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxExecutionCountWarning { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxExecutionCountError { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxInvocationCountWarning { get; set; } = -1;

    /// <summary>
    /// Number of Executions.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxInvocationCountError { get; set; } = -1;

    /// <summary>
    /// Days of run history the workflow keeps in Azure.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MinRetentionDaysWarning { get; set; } = -1;

    /// <summary>
    /// Days of run history the workflow keeps in Azure.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MinRetentionDaysError { get; set; } = -1;

    /// <summary>
    /// Days of run history the workflow keeps in Azure.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxRetentionDaysWarning { get; set; } = -1;

    /// <summary>
    /// Days of run history the workflow keeps in Azure.
    /// <para />
    /// Set the value to -1 to disable the threshold.
    /// </summary>
    public int MaxRetentionDaysError { get; set; } = -1;

    /// <summary>Whether any of the run history retention thresholds is set (not -1).</summary>
    public bool HasRunHistoryRetentionThreshold() =>
        MinRetentionDaysWarning > -1 || MinRetentionDaysError > -1 || MaxRetentionDaysWarning > -1 || MaxRetentionDaysError > -1;
}

/// <summary>
/// Turns lookback settings into text labels and minute values. Both sides list the same nine spans
/// in the same order.
/// </summary>
public static class LookBack
{
    /// <summary>
    /// Get the description (text) for the LookbackTimeSpanEnum
    /// </summary>
    /// <param name="value">LookbackTimeSpanEnum</param>
    /// <returns>Description</returns>
    public static string GetDescription(this LookBackTimeSpanEnum value)
    {
        // Any value not listed maps to an empty string rather than throwing.
        return value switch
        {
            LookBackTimeSpanEnum.P5M => "5 minutes",
            LookBackTimeSpanEnum.P15M => "15 minutes",
            LookBackTimeSpanEnum.P30M => "30 minutes",
            LookBackTimeSpanEnum.P1H => "1 hour",
            LookBackTimeSpanEnum.P6H => "6 hours",
            LookBackTimeSpanEnum.P12H => "12 hours",
            LookBackTimeSpanEnum.P1D => "1 day",
            LookBackTimeSpanEnum.P7D => "1 week",
            LookBackTimeSpanEnum.P28D => "4 weeks",
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Mapping dictionary between lookback minutes and a string description. 
    /// </summary>
    public static Dictionary<int, string> LookbackTimeSpans
    {
        // A new dictionary is built on every access, so callers may change their copy without
        // affecting others.
        get
        {
            // The keys are minutes. For example 1440 = 24 × 60 for a day, 10080 = 7 × 1440 for a
            // week, and 40320 = 28 × 1440 for four weeks. Each label matches the one
            // GetDescription returns.
            return new Dictionary<int, string>
            {
                { 5, "5 minutes" },
                { 15, "15 minutes" },
                { 30, "30 minutes" },
                { 60, "1 hour" },
                { 360, "6 hours" },
                { 720, "12 hours" },
                { 1440, "1 day" },
                { 10080, "1 week" },
                { 40320, "4 weeks" },
            };
        }
    }
}
