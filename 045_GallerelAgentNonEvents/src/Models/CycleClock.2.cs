using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// The time pair a monitoring cycle evaluates with: the cycle’s UTC instant
/// and its operator-local clock reading, over the host’s zone.
/// </summary>
/// <remarks>
/// Monitoring durations are measured in UTC, so clock-time idioms ("this
/// calendar month", "fallen behind by days") anchor in the operator’s local
/// zone (<see cref="Local"/>) instead. The conversions all run over
/// <see cref="Zone"/>, so both clocks label the same instant.
/// </remarks>
[ExcludeFromCodeCoverage(Justification = "TimeProvider-backed wiring (local clock, config-driven zone lookup); the clock reads are exercised through the cycle tests that construct with an injected provider.")]
public readonly record struct CycleClock
{
    /// <summary>
    /// The cycle's UTC instant, as a <see cref="DateTime"/> with
    /// <see cref="DateTimeKind.Utc"/>.
    /// </summary>
    public DateTime Utc { get; }

    /// <summary>
    /// The cycle's UTC instant in the operator's local clock, as an
    /// unspecified-kind <see cref="DateTime"/>.
    /// </summary>
    public DateTime Local { get; }

    /// <summary>
    /// The operator's local time zone — the host's, in production, asked of
    /// the injected time provider per cycle.
    /// </summary>
    public TimeZoneInfo Zone { get; }

    /// <summary>
    /// Local is always Utc read in Zone; every path goes through FromUtc to keep the three fields
    /// agreeing.
    /// </summary>
    private CycleClock(DateTime utc, DateTime local, TimeZoneInfo zone)
    {
        Utc = utc;
        Local = local;
        Zone = zone;
    }

    /// <summary>
    /// The clocks at <paramref name="timeProvider"/>'s current instant, with
    /// the zone read from the provider.
    /// </summary>
    public static CycleClock FromTimeProvider(TimeProvider timeProvider)
    {
        // Fails early rather than letting a null provider surface later as a failure inside the
        // clock reads.
        ArgumentNullException.ThrowIfNull(timeProvider);

        // The zone is read from the provider on every call, so a changed host zone shows up in the
        // next cycle's clock.
        return FromUtc(
            timeProvider.GetUtcNow().UtcDateTime,
            timeProvider.LocalTimeZone);
    }

    /// <summary>
    /// Resolves both clocks — <see cref="Utc"/> and its
    /// <paramref name="zone"/>-local reading — for the UTC instant
    /// <paramref name="utc"/>. The seam the cycle tests drive.
    /// </summary>
    public static CycleClock FromUtc(DateTime utc, TimeZoneInfo zone)
    {
        ArgumentNullException.ThrowIfNull(zone);

        // SpecifyKind only relabels, it never shifts the value, so callers must pass a true UTC
        // reading; ConvertTimeFromUtc rejects a Local-kind input, which relabelling avoids.
        var instant = DateTime.SpecifyKind(utc, DateTimeKind.Utc);

        return new CycleClock(
            instant,
            TimeZoneInfo.ConvertTimeFromUtc(instant, zone),
            zone);
    }

    /// <summary>
    /// The clocks at another UTC instant in the same zone.
    /// </summary>
    public CycleClock At(DateTime utc) => FromUtc(utc, this.Zone);

    /// <summary>
    /// Converts an operator-local wall-clock <paramref name="wallClock"/> to
    /// its UTC instant over the zone.
    /// </summary>
    public DateTimeOffset LocalToInstant(DateTime wallClock)
    {
        // Forcing Unspecified makes the value read as a wall-clock reading in Zone; a Utc or Local
        // kind would make GetUtcOffset interpret it against that kind instead of as operator-local
        // time.
        var local = DateTime.SpecifyKind(
            wallClock,
            DateTimeKind.Unspecified);

        // GetUtcOffset picks the offset in force at this wall time; a time skipped by a forward
        // clock change has no real instant, and a repeated hour resolves to one of its two
        // offsets.
        return new DateTimeOffset(local, Zone.GetUtcOffset(local))
            .ToUniversalTime();
    }

    /// <summary>
    /// Reads the operator-local clock of a UTC-aware
    /// <paramref name="instant"/> over the cycle's zone.
    /// </summary>
    public DateTime InstantToLocal(DateTimeOffset instant)
        => TimeZoneInfo.ConvertTime(instant, Zone).DateTime;

    /// <summary>
    /// A UTC-aware <paramref name="instant"/> re-expressed in the cycle's
    /// operator-local zone — the same instant.
    /// </summary>
    public DateTimeOffset LocalOf(DateTimeOffset instant)
        => TimeZoneInfo.ConvertTime(instant, Zone);

    /// <summary>
    /// <see cref="Local"/> as a zone-aware wall-clock — for rendering, never
    /// for duration arithmetic.
    /// </summary>
    public DateTimeOffset LocalNow => this.LocalOf(this.Utc);

    /// <summary>
    /// Shifts a UTC-aware <paramref name="instant"/> by whole calendar
    /// <paramref name="months"/>: the operator's clock arithmetic, then back
    /// to the same wall time on the shifted calendar in the cycle's zone.
    /// </summary>
    /// <remarks>
    /// A day past the end of the target month clamps to its last day.
    /// </remarks>
    public DateTimeOffset AddMonthsOnHostCalendar(
        DateTimeOffset instant,
        int months)
        => LocalToInstant(InstantToLocal(instant).AddMonths(months));
}
