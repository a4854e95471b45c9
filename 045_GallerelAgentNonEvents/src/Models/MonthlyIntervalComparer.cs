using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Provides a custom comparer for ordering <see cref="MonthlyInterval"/> objects.
/// </summary>
public class MonthlyIntervalComparer : IComparer<MonthlyInterval>
{
    /// <summary>
    /// Compares this instance to a specified object and indicates whether this instance precedes, follows, or appears in the same position in the sort order as the specified object.
    /// </summary>
    /// <param name="x">The first object to compare.</param>
    /// <param name="y">The second object to compare.</param>
    /// <returns>
    /// A signed integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as obj.
    /// </returns>
    public int Compare(MonthlyInterval? x, MonthlyInterval? y)
    {
        // Null sorts first; two nulls compare equal.
        if (x == null)
        {
            return y == null ? 0 : -1;
        }

        if (y == null)
        {
            return 1;
        }

        // Intervals with equal keys compare as 0, so their relative order depends on the sort
        // algorithm.
        return SortKey(x).CompareTo(SortKey(y));
    }

    /// <summary>
    /// Computes the primary sort key for a <see cref="MonthlyInterval"/>. Wrap-around intervals
    /// (<c>StartDay &gt; EndDay</c>, e.g. late-Nov..early-Feb) are anchored at 0 so they sort
    /// ahead of forward intervals (e.g. July-Aug), keeping wrap-arounds together as an
    /// operator-readable block at the head of the holiday calendar. Forward intervals remain
    /// sorted ascending by their start day.
    /// </summary>
    private static int SortKey(MonthlyInterval interval)
    {
        // Wrap-arounds map to the negated start day, so they all sort below forward intervals. For
        // example, StartDay 330..EndDay 40 gives -330 and sorts ahead of 300..320 (key -300),
        // while 180..240 keeps key 180. Equal start and end day counts as forward.
        return interval.StartDay <= interval.EndDay
            ? interval.StartDay
            : 0 - interval.StartDay;
    }
}
