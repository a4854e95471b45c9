/*
 * Pairs one UTC instant with its wall-clock reading in a captured zone, and derives the instants
 * the monitor needs: lookback starts, the end of the local day, and month steps on the local
 * calendar. Every factory funnels through FromUtc, so the local value is always computed from the
 * UTC value and never read on its own. Conversions out to wall clock use TimeZoneInfo.ConvertTime,
 * while conversions in build on LocalToInstant. HostDayEndedBy re-clocks an arbitrary instant with
 * At and measures it against that clock's EndOfHostDay.
 */
using System;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Models
{
    /// <summary>
    /// Captured time-zone context for a monitoring host: the UTC wall-clock instant, the
    /// local time-zone instant, and <see cref="Zone"/> itself (which answers wall-clock
    /// questions: DST, ambiguous hours, overlapping offsets). Conversions both ways — local→UTC
    /// for lookback boundaries, UTC→local at the rendering boundary and for host-day decisions.
    /// No static clock reads: the struct carries all three values so the arithmetic is
    /// UT-testable without a clock seam. Snapshot once per cycle (<see cref="FromTimeProvider"/>)
    /// and thread the same value through an engine pass.
    /// </summary>
    public readonly record struct CycleClock : IEquatable<CycleClock>
    {
        /// <summary>
        /// Only FromUtc fills these, so local always matches utc; local's kind is whatever
        /// ConvertTimeFromUtc returns, which is why later methods reset it to Unspecified before
        /// asking the zone.
        /// </summary>
        private readonly DateTime utc, local;
        private readonly TimeZoneInfo zone;

        private CycleClock(DateTime utc, DateTime local, TimeZoneInfo zone)
        { this.utc = utc; this.local = local; this.zone = zone; }

        /// <summary>The UTC instant as UTC-kind wall-clock time. Lookback boundaries are
        /// anchored here; the operator's local wall clock is converted to this scale.</summary>
        public DateTime Utc => utc;
        /// <summary>The UTC instant as a <see cref="DateTimeOffset"/>.</summary>
        public DateTimeOffset UtcNow => new(Utc, TimeSpan.Zero);
        /// <summary>The same instant in the captured zone, unspecified-kind wall-clock time.</summary>
        public DateTime Local => local;
        /// <summary>The captured time zone. Wall-clock questions (DST, ambiguity, overlapping
        /// offsets) are answered by this zone.</summary>
        public TimeZoneInfo Zone => zone;

        /// <summary>Snapshot the engine's time seam. <see cref="TimeProvider.LocalTimeZone"/>
        /// is taken from the provider too, so a fake provider can drive the clock into
        /// spring-forward or fall-back transitions.</summary>
        public static CycleClock FromTimeProvider(TimeProvider timeProvider)
        {
            ArgumentNullException.ThrowIfNull(timeProvider);
            return FromUtc(timeProvider.GetUtcNow().UtcDateTime, timeProvider.LocalTimeZone);
        }

        /// <summary>A deterministic instant (tests, <c>at_time</c>). Local time is
        /// computed once here so ambiguous instants already carry the correct offset.</summary>
        public static CycleClock FromUtc(DateTime utc, TimeZoneInfo zone)
        {
            ArgumentNullException.ThrowIfNull(zone);
            // SpecifyKind relabels rather than converts: a Local-kind 10:00 passed in is treated
            // as 10:00 UTC.
            DateTime u = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            // Converting from UTC is never ambiguous, so in the fall-back hour utc still records
            // which occurrence of the repeated local wall time this is.
            return new CycleClock(u, TimeZoneInfo.ConvertTimeFromUtc(u, zone), zone);
        }

        /// <summary>A clock for another instant in the same zone (e.g. the lookback start).</summary>
        public CycleClock At(DateTime utc) => FromUtc(utc, Zone);

        /// <summary>Convert an unspecified-kind wall-clock value in the captured zone to an
        /// instant, using the offset <see cref="TimeZoneInfo.GetUtcOffset(DateTime)"/> gives for
        /// that wall time (the standard offset for ambiguous and invalid wall times). Never throws.</summary>
        public DateTimeOffset LocalToInstant(DateTime wallClock)
        {
            // Without the reset, GetUtcOffset would treat a Utc- or Local-kind value as an instant
            // to convert rather than as a wall time in Zone.
            DateTime unspecified = DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified);
            // Example with +1 standard and +2 daylight: an ambiguous 02:30 gets +1 and becomes
            // 01:30 UTC, and so does a spring-forward gap time of 02:30.
            return new DateTimeOffset(unspecified, Zone.GetUtcOffset(unspecified)).ToUniversalTime();
        }

        /// <summary>Start of a lookback window of <paramref name="span"/> ending at this
        /// clock's local instant, as an absolute instant. Differs from
        /// LocalToInstant(Local - span) when both ends lie in an ambiguous wall hour while
        /// daylight time is in force (the daylight offset is kept for the start), and when the
        /// start lies in a spring-forward gap (the offset in force at the converted instant is used).</summary>
        public DateTimeOffset GetLookbackStart(TimeSpan span)
        {
            DateTime endLocal = DateTime.SpecifyKind(Local, DateTimeKind.Unspecified);
            DateTime startLocal = endLocal - span;
            // Example, +1/+2 zone falling back at 03:00 daylight: Utc 00:40 reads 02:40 at +2, and
            // a 30-minute span gives an ambiguous start of 02:10, which becomes 00:10 UTC;
            // LocalToInstant would give 01:10 UTC, after the end.
            if (Zone.IsAmbiguousTime(startLocal) && Zone.IsAmbiguousTime(endLocal) && Zone.IsDaylightSavingTime(UtcNow))
            {
                // Both ends inside the ambiguous hour during DST: the end was the DST
                // occurrence, so the start keeps the current DST offset when it can carry it.
                TimeSpan daylightOffset = Zone.GetUtcOffset(UtcNow);
                // If the daylight offset is not one of the start's two offsets, the
                // standard-offset path at the end is used instead.
                if (Zone.GetAmbiguousTimeOffsets(startLocal).Contains(daylightOffset))
                    return new DateTimeOffset(startLocal, daylightOffset).ToUniversalTime();
            }
            // Example, same zone springing forward at 02:00: end 03:20 (01:20 UTC) minus 30
            // minutes is 02:50, which never occurs; LocalToInstant gives 01:50 UTC, where the
            // offset is already +2, so the start becomes 00:50 UTC rather than a time after the
            // end.
            if (Zone.IsInvalidTime(startLocal))
            {
                TimeSpan gapOffset = Zone.GetUtcOffset(LocalToInstant(startLocal));
                return new DateTimeOffset(startLocal, gapOffset).ToUniversalTime();
            }
            return LocalToInstant(startLocal);
        }

        /// <summary>Convert an instant to its unspecified-kind wall-clock value in the
        /// captured zone (rendering boundary, host-day tagging).</summary>
        public DateTime InstantToLocal(DateTimeOffset instant) =>
            TimeZoneInfo.ConvertTime(instant, Zone).DateTime;

        /// <summary>The instant projected into the captured zone — wall clock plus offset.</summary>
        public DateTimeOffset LocalOf(DateTimeOffset instant) =>
            TimeZoneInfo.ConvertTime(instant, Zone);
        /// <summary>The captured UTC instant projected into the captured zone — the operator's
        /// wall-clock story. <see cref="Local"/> is the zone's unspecified-kind view of <see cref="Utc"/>.</summary>
        public DateTimeOffset LocalNow => LocalOf(Utc);

        /// <summary>The host day's end boundary: the last tick of this clock's wall-clock day,
        /// in the captured zone. Computed in wall-clock terms (day + 1 → instant) to honour the
        /// host's local DST offsets: the next day's midnight minus one tick. When that midnight
        /// is ambiguous, the larger (daylight) offset is used.</summary>
        public DateTimeOffset EndOfHostDay
        {
            get
            {
                DateTime nextMidnightLocal = DateTime.SpecifyKind(Local.Date.AddDays(1), DateTimeKind.Unspecified);
                // In a zone that falls back from 01:00 to midnight, the larger offset picks the
                // first midnight: with +2/+1 that is 22:00 UTC rather than 23:00 UTC.
                DateTimeOffset nextMidnight = Zone.IsAmbiguousTime(nextMidnightLocal)
                    ? new DateTimeOffset(nextMidnightLocal,
                        Zone.GetAmbiguousTimeOffsets(nextMidnightLocal).Max())
                    : LocalToInstant(nextMidnightLocal);
                // Subtracting one tick keeps the boundary inside the current day, e.g.
                // 23:59:59.9999999, and LocalOf attaches the zone's offset at that instant.
                return LocalOf(nextMidnight.AddTicks(-1));
            }
        }

        /// <summary>When <paramref name="instant"/> lies within one second before (or at) a host
        /// day's end boundary, the host day that just ended; null for any other instant.
        /// Frames a scheduled full interval to the host day it closes
        /// (<c>DailyStatistics.Date</c>); mid-day instants return null.</summary>
        public DateOnly? HostDayEndedBy(DateTimeOffset instant)
        {
            // DateTimeOffset.DateTime / TimeZoneInfo.ConvertTime(…).DateTime overflow DateTime.MinValue/MaxValue
            // by hours; keep a 2-day band clear of the edges for projections.
            if (instant.UtcDateTime < DateTime.MinValue.AddDays(2)
                || instant.UtcDateTime > DateTime.MaxValue.AddDays(-2))
                return null;
            // At re-clocks to the instant's own day, so the boundary is that day's end, not this
            // clock's; with the end at 23:59:59.9999999, an instant at 23:59:59.0 is 0.9999999
            // seconds short and returns that date, while one tick earlier is exactly one second
            // short and returns null.
            TimeSpan untilLocalBoundary = At(instant.UtcDateTime).EndOfHostDay - instant;
            return untilLocalBoundary >= TimeSpan.Zero && untilLocalBoundary < TimeSpan.FromSeconds(1)
                ? DateOnly.FromDateTime(LocalOf(instant).DateTime)
                : null;
        }

        /// <summary>Date-based monthly navigation within the clock's zone: adds months
        /// to the local wall clock, then converts back to an instant.</summary>
        public DateTimeOffset AddMonthsOnHostCalendar(DateTimeOffset instant, int months) =>
            LocalToInstant(InstantToLocal(instant).AddMonths(months));
    }
}
