namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// One duration-statistics sample for a single configured view.
/// </summary>
/// <param name="Family">Monitor family the sample belongs to.</param>
/// <param name="ViewName">Name of the view that was sampled.</param>
/// <param name="EvaluatedAtUtc">UTC time at which the sample was evaluated.</param>
/// <param name="Facts">Duration-statistics facts for the sample.</param>
public sealed record ViewEvaluatedSample(
    MonitorFamily Family,
    string ViewName,
    DateTime EvaluatedAtUtc,
    MonitoredViewFacts Facts) : DurationStatisticsSignal;
