namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;

using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// Produced by the non-event monitor data collector: carries the occurrence count of the
/// evaluated window, the warning/error thresholds it is classified against, and the
/// configuration details used to explain why no window was evaluated.
/// </summary>
public class NonEventMonitoringUnionType : MonitoringResultBase
{
    /// <summary>
    /// The occurrence count in the evaluated window — null when no search ran
    /// (see <see cref="NoWindowReason"/>).
    /// </summary>
    public long? Count { get; set; }

    /// <summary>
    /// Lower bound of the warning severity (default -1).
    /// </summary>
    public int WarningMin { get; set; } = -1;

    /// <summary>
    /// Upper bound of the warning severity (default -1).
    /// </summary>
    public int WarningMax { get; set; } = -1;

    /// <summary>
    /// Lower bound of the error severity (default -1).
    /// </summary>
    public int ErrorMin { get; set; } = -1;

    /// <summary>
    /// Upper bound of the error severity (default -1).
    /// </summary>
    public int ErrorMax { get; set; } = -1;

    /// <summary>
    /// The configured warning log text.
    /// </summary>
    public string? WarningLogText { get; set; }

    /// <summary>
    /// The configured error log text.
    /// </summary>
    public string? ErrorLogText { get; set; }

    /// <summary>
    /// The reason why no search ran; only meaningful when <see cref="Count"/> is null.
    /// </summary>
    public NoWindowReason NoWindowReason { get; set; }

    /// <summary>
    /// Resource configuration: the configured lookback.
    /// </summary>
    public string? LookbackTimeSpan { get; set; }

    /// <summary>
    /// Resource configuration: the configured start day of week.
    /// </summary>
    public DayOfWeek? StartDayOfWeek { get; set; }

    /// <summary>
    /// Resource configuration: the configured start time.
    /// </summary>
    public string? StartTime { get; set; }

    /// <summary>
    /// Resource configuration: the interval start date that was ignored.
    /// </summary>
    public DateTime? IgnoredStartDate { get; set; }

    /// <summary>
    /// End of the evaluation window in UTC.
    /// </summary>
    public DateTimeOffset WindowEndUtc { get; set; }

    /// <summary>
    /// The instant of the collection cycle that counted; the lower bounds apply once it has reached
    /// <see cref="WindowEndUtc"/>.
    /// </summary>
    public DateTimeOffset CycleUtc { get; set; }
}
