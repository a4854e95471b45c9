using System.Text.Json.Serialization;

namespace Gallerel.Agent.Boomi.Settings.Models;

/// <summary>
/// Thresholds for one watched process, bound from settings. A new instance is evaluated
/// (EnableThresholdEvaluation true) with clear date and trend evaluation off, zero retries and zero
/// retry time. The three strings default to empty, never null, so an unset name reads as "".
/// ClearDateTime has no default and stays null unless set, even when EnableClearDateTime is true.
/// Nothing here checks ranges or combinations: negative counts or spans, or the warning span being
/// longer than the error span as in the defaults (4h and 1h), pass through unchanged to whatever
/// evaluates them.
/// </summary>
public class ProcessThreshold
{
    /// <summary>
    /// Name of the Boomi Process.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Name of the started Boomi Atom.
    /// </summary>
    public string AtomName { get; set; } = string.Empty;

    /// <summary>
    /// Full folder path in Boomi (e.g. Folder/Folder1).
    /// </summary>
    public string FolderFullPath { get; set; } = string.Empty;

    /// <summary>
    /// Enables Clear Date Time for the ProcessThresholdItem. Not used if EnabledTrendErrorEvaluation is true. Use this as the TimeSpan objects when Error and Warning should be cleared for the ProcessThresholdItem start. Not use as the time being shown in the last Boomi ExecutionRecord page load or refresh.
    /// </summary>
    public bool EnableClearDateTime { get; set; } = false;

    /// <summary>
    /// A ClearDateTime - as a UTC value - for the ProcessThresholdItem start that is used if EnableClearDateTime = true.
    /// </summary>
    public DateTimeOffset? ClearDateTime { get; set; }

    /// <summary>
    /// Enables TrendErrorEvaluation for the ProcessThresholdItem. The Clear Date Time is still used and OR in addition with it. NumberOfRetries and TotalTimeForRetrying are still used regardless of if TrendErrorEvaluation is enabled or not.
    /// </summary>
    public bool EnabledTrendErrorEvaluation { get; set; } = false;

    /// <summary>
    /// How many ERROR:s can a ProcessThresholdItem get away with when combining it with the TotalTimeForRetrying property span.
    /// </summary>
    public int NumberOfRetries { get; set; } = 0;

    /// <summary>
    /// Used in combination with NumberOfRetries when expanding the ERROR-span DateTime-span. The Status is not regarded as an ERROR-status until the ERROR no longer is regarded as an "active ERROR". It continues to be WARNING until the expanded total time span has been exceeded. There may be several ERROR:s in this period of time. If the maximum ERROR:s are reached during this time it turns into an ERROR-status.
    /// </summary>
    public int TotalTimeForRetrying { get; set; } = 0;

    /// <summary>
    /// Use this if you want to ignore Failure:s or Errors: in the Boomis execution for this Process. The end execution is determinted by the value from "Execution end" or "Latest execution date". Time Span thresholds are still applicable but if ExecutionStatus equals "Failure" = no error is triggered.
    /// </summary>
    public bool IgnoreFailedExecutions { get; set; } = false;

    /// <summary>
    /// If WarningTimeSpan.TotalHours is exceeded - AND EnableTrendErrorEvaluation is TRUE or EnableClearDateTime is TRUE - the ProcessThresholdItem execution status is WARNING. Regardless if timestamp is behind EnableClearDateTime or not.
    /// </summary>
    public TimeSpan WarningTimeSpan { get; set; } = new(hours: 4, minutes: 0, seconds: 0);

    /// <summary>
    /// If ErrorTimeSpan.TotalHours is exceeded - AND EnableTrendErrorEvaluation is TRUE or EnableClearDateTime is TRUE - the ProcessThresholdItem execution status is ERROR. Regardless if timestamp is behind EnableClearDateTime or not.
    /// </summary>
    public TimeSpan ErrorTimeSpan { get; set; } = new(hours: 1, minutes: 0, seconds: 0);

    /// <summary>
    /// The ProcessThresholdItem enabled for evaluation or not.
    /// </summary>
    public bool EnableThresholdEvaluation { get; set; } = true;
}
