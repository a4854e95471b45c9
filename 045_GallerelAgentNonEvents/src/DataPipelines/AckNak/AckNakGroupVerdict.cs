using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak;

/// <summary>
/// How a single correlation group evaluated against an ACK/NAK view's A/B/C rules.
/// </summary>
internal enum AckNakGroupOutcome
{
    /// <summary>Every configured rule matched within time — nothing is reported.</summary>
    Healthy,

    /// <summary>A threshold was violated (missing or late response) — the worst outcome folds into the view's status.</summary>
    Unhealthy,

    /// <summary>The group's first event falls on an ignored date — it is excluded from the health metrics.</summary>
    IgnoredByDate
}

/// <summary>
/// The outcome of evaluating one <see cref="DataPipelines.AckNak.Models.AckNakCorrelationGroup"/> against an <see cref="Gallerel.Agent.NonEvents.Models.Settings.AckNackView"/>.
/// Self-contained, so the Sequential and Pipelined pipelines can both fold verdicts into their resource the same way.
/// </summary>
/// <param name="Outcome">Whether every configured rule matched within time.</param>
/// <param name="TooManyEventsWarning">
/// True only when the WARNING threshold tripped (ERROR did not) — the group is still returned and reported, but the verdict
/// must not be cached across rollover boundaries.
/// </param>
/// <param name="StatusCode">The resource status the group adds (healthy when nothing failed).</param>
/// <param name="LogText">The full log text reported for the group — set when a threshold tripped (Max events in group, or missing response).</param>
/// <param name="DelayedLogText">The non-terminal late-response warning text — empty for a healthy group.</param>
internal readonly record struct AckNakGroupVerdict(
    AckNakGroupOutcome Outcome,
    bool TooManyEventsWarning,
    ResourceStatusCodeDto StatusCode,
    string LogText,
    string DelayedLogText)
{
    /// <summary>Whether the verdict may be cached across rollover boundaries.</summary>
    public bool IsCacheable => Outcome != AckNakGroupOutcome.Healthy && !TooManyEventsWarning;
}
