/*
 * Derives a grace interval for acknowledgement monitoring from the second entry of a view's
 * matching events and ignores every other entry.
 */
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Extensions;

/// <summary>
/// Provides extension methods for <see cref="AckNackView"/> helper calculations.
/// </summary>
public static class AckNackViewExtensions
{
    /// <summary>
    /// Gets the grace interval of an ACK/NACK view.
    /// </summary>
    /// <param name="view">The ACK/NACK view containing the matching events.</param>
    /// <returns>
    /// The grace interval taken from the second matching event.
    /// </returns>
    /// <remarks>
    /// The interval is calculated as follows:
    /// - Returns <see cref="TimeSpan.Zero"/> when at least two matching events are not available
    /// - Otherwise returns the smaller of the warning and error time spans of the second matching event
    /// </remarks>
    public static TimeSpan Grace(this AckNackView view)
    {
        // A null list or one with fewer than two entries gives zero, so callers get no grace
        // instead of an index error.
        if (view.MatchingEvents is null || view.MatchingEvents.Count < 2)
            return TimeSpan.Zero;
        // Picks the smaller of the two spans; for example, warning 90 s and error 60 s give 60 s.
        return view.MatchingEvents[1].WarningTimeSpan <= view.MatchingEvents[1].ErrorTimeSpan
            ? view.MatchingEvents[1].WarningTimeSpan
            : view.MatchingEvents[1].ErrorTimeSpan;
    }

    /// <summary>
    /// True when advanced segmentation is on and at least one segment is configured.
    /// </summary>
    public static bool IsSegmented(this AckNackView view) => view.AdvancedSegmentation && view.Segments is { Count: > 0 };
}
