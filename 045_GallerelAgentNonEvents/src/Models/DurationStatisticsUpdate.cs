namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// A message addressed to the durations statistics actor.
/// </summary>
public abstract record DurationStatisticsUpdate;

/// <summary>
/// Asks the durations statistics actor to clear its sample table.
/// </summary>
public sealed record ClearStatisticsRequest : DurationStatisticsUpdate
{
    /// <summary>The shared clear message — it carries no data.</summary>
    public static ClearStatisticsRequest Instance { get; } = new();
}

/// <summary>
/// The configured view set the statistics actor takes in, carrying each
/// view's monitoring facts.
/// </summary>
public sealed record ConfiguredViewSet(
    IReadOnlyDictionary<(ViewType Type, string Name), MonitoredViewFacts>
    ConfiguredViews) : DurationStatisticsUpdate;

/// <summary>
/// What the statistics actor needs to know about a monitored view: whether
/// it has a schedule, measurement coverage, and interval shape.
/// </summary>
public sealed record MonitoredViewFacts(
    bool HasSchedule,
    bool IsFullInterval,
    bool HasPartialIntervals,
    bool HasMonthlyIntervals);

/// <summary>
/// One query duration sample, observed for a named view — what the runner
/// notifies the statistics actor with after each clean query.
/// </summary>
/// <remarks>
/// <see cref="MeasuredAtUtc"/> is the cycle's UTC measurement instant.
/// </remarks>
public sealed record QueryDurationSample(
    ViewType ViewType,
    string ViewName,
    long DurationMs,
    DateTime MeasuredAtUtc,
    MonitoredViewFacts Facts) : DurationStatisticsUpdate;
