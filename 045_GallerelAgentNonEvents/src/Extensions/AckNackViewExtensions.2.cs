/*
 * Returns the grace period of an AckNackView as the smaller of the second matching event's warning
 * and error spans, or zero when fewer than two events match.
 */
using System;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Extensions;

public static class AckNackViewExtensions
{
    public static TimeSpan Grace(this AckNackView view)
    {
        if (
            view.MatchingEvents == null
            || view.MatchingEvents.Count < 2
        )
        {
            return TimeSpan.Zero;
        }

        return view.MatchingEvents[1].WarningTimeSpan > view.MatchingEvents[1].ErrorTimeSpan
            ? view.MatchingEvents[1].ErrorTimeSpan
            : view.MatchingEvents[1].WarningTimeSpan;
    }
}
