using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// The cycle's time-window decision, as computed by <see cref="NonEventWindowPlanner"/>.
/// </summary>
/// <remarks>
/// A record, not a mutable holder — the planner's <c>with</c>-style refinements read as
/// immutable derivations. <see cref="CurrentFrom"/> is the clear-date-or-lookback bound,
/// and <see cref="HasClearDate"/> records which of the two it is.
/// </remarks>
public sealed record NonEventWindowPlan
{
    /// <summary>The cascade outcome; <see cref="NonEventWindowGate.Evaluate"/> is the only
    /// cascade-continuing gate.</summary>
    public required NonEventWindowGate Gate { get; init; }

    /// <summary>The lookback lower bound (the month start for the monthly pipeline).</summary>
    public DateTimeOffset LookbackFrom { get; init; }

    /// <summary>The lookback upper bound — the cycle's <see cref="CycleClock.UtcNow"/>
    /// instant (the month end for the monthly pipeline).</summary>
    public DateTimeOffset LookbackTo { get; init; }

    /// <summary>The clear-date-or-lookback bound — the later of the lookback start and
    /// the clear date.</summary>
    public DateTimeOffset CurrentFrom { get; init; }

    /// <summary>True when the clear date raised <see cref="CurrentFrom"/> off the lookback
    /// bound (a clear date at or before the lookback start reads as none).</summary>
    public bool HasClearDate { get; init; }

    /// <summary>The resolved evaluation-window lower bound; <c>null</c> when no window
    /// was resolved.</summary>
    public DateTimeOffset? WindowFrom { get; init; }

    /// <summary>The resolved evaluation-window upper bound; <c>null</c> when no window
    /// was resolved.</summary>
    public DateTimeOffset? WindowTo { get; init; }

    /// <summary>The resolver's window when the partial outcome is outside the sliding
    /// window; null otherwise.</summary>
    public PartialIntervalWindowResolver.PartialWindow? OutsideWindow { get; init; }

    /// <summary>The cycle's start day in local time; null when none applies.</summary>
    public DateTime? StartDay { get; init; }

    /// <summary>Diagnostics detail for <see cref="NonEventWindowGate.StartDayIgnored"/>.</summary>
    public IgnoreDateMatch? IgnoredDate { get; init; }

    /// <summary>Why the <see cref="NonEventWindowGate.NoWindow"/> gate was reached.
    /// Null for every other gate.</summary>
    public NoWindowReason? NoWindowReason { get; init; }
}
